using UnityEngine;

/// <summary>
/// Base of the menu blades (side panels). A blade is shown by activating its object.
/// </summary>
public class UiBlade : MonoBehaviour {

	/// <summary>
	/// Hook for a blade to re-read what it shows; the base has nothing to read.
	/// </summary>
	protected virtual void OnRefresh() {
	}

	/// <summary>
	/// Hides the blade at once, without its closing animation.
	/// </summary>
	public void CloseInstant() {
		gameObject.SetActive(false);
	}
}
