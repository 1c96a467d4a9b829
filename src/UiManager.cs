using UnityEngine;
using UnityEngine.UI;
using BehaviorDesigner.Runtime;

/// <summary>
/// In-level HUD panels: level complete, game over, paused, timed messages, the Skip button and the
/// selection of a scene object as if the player tapped it. Message times are unscaled, so a
/// message also ends while time is frozen.
/// </summary>
public class UiManager : MonoBehaviour {
	public GameObject levelCompleteUI;
	public GameObject gameOverUI;
	public GameObject pausedUI;
	public GameObject skipUI;
	public GameObject messageUI;
	public Text messageText;
	// Optional; hidden for a message without icon.
	public Image messageIcon;

	private float _messageTime;
	private GameObject _disableOnSkip;
	private GameObject _enableOnSkip;

	void Update() {
		if (messageUI.activeSelf) {
			_messageTime -= Time.unscaledDeltaTime;
			if (_messageTime <= 0) messageUI.SetActive(false);
		}
	}

	public void ShowLevelCompleteUI(bool show) {
		levelCompleteUI.SetActive(show);
	}

	public void ShowGameOverUI(bool show) {
		gameOverUI.SetActive(show);
	}

	public void ShowPausedUI(bool show) {
		pausedUI.SetActive(show);
	}

	/// <summary>
	/// Null clears the selection and the interaction menu; an object gets its interaction menu
	/// opened as if tapped.
	/// </summary>
	public bool SelectObject(GameObject go) {
		if (go == null) {
			FindObjectOfType<InteractionsUIHandler>().ClearUI();
			return true;
		}
		return FindObjectOfType<InputManager>().SelectObject(go);
	}

	public void ShowMessage(string message, float time) {
		ShowMessage(null, message, time);
	}

	/// <summary>
	/// Replaces any message shown. A time of 0 or less keeps it until the next message; an empty
	/// message hides it.
	/// </summary>
	public void ShowMessage(Sprite icon, string message, float time) {
		if (messageIcon) {
			messageIcon.sprite = icon;
			messageIcon.gameObject.SetActive(icon != null);
		}
		messageText.text = message;
		_messageTime = time > 0 ? time : Mathf.Infinity;
		messageUI.SetActive(!string.IsNullOrEmpty(message));
	}

	public bool IsShowingMessage() {
		return messageUI.activeSelf;
	}

	/// <summary>
	/// Shows or hides the Skip button. Skip() stops the behavior trees on disableOnSkip and starts
	/// those on enableOnSkip (either may be null).
	/// </summary>
	public void ShowSkipUI(bool show, GameObject disableOnSkip, GameObject enableOnSkip) {
		_disableOnSkip = show ? disableOnSkip : null;
		_enableOnSkip = show ? enableOnSkip : null;
		skipUI.SetActive(show);
	}

	// The Skip button's click.
	public void Skip() {
		skipUI.SetActive(false);
		if (_disableOnSkip)
			foreach (BehaviorTree bt in _disableOnSkip.GetComponents<BehaviorTree>()) bt.DisableBehavior();
		if (_enableOnSkip)
			foreach (BehaviorTree bt in _enableOnSkip.GetComponents<BehaviorTree>()) {
				bt.enabled = true;
				bt.EnableBehavior();
			}
		_disableOnSkip = _enableOnSkip = null;
	}
}
