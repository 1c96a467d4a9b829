using UnityEngine;

/// <summary>
/// A menu tab: its button shows the tab's content panel.
/// </summary>
public class UiTabButton : MonoBehaviour {
	public GameObject content;

	public void OnCloseTab() {
		content.SetActive(false);
	}
}
