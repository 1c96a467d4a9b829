/*
 * Backs one button in the interaction menu, set to one of three modes: run an interaction, cancel
 * a running one, or close the menu. DoInteraction acts on the mode, hides any object named
 * takeDownSelector, and clears the menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class InteractionButtonUI : MonoBehaviour {
	public Text label;
	
	private ObjectInteraction theInteraction;

	private GameObject goParam;
	private Vector3 posParam;

	private InteractionsUIHandler iui;

	private RenderPath _rp;

	private bool isCancelUI;
	private bool isCancelInteraction;

	void Start() {
		iui = FindObjectOfType<InteractionsUIHandler>();
		_rp = FindObjectOfType<RenderPath>();
	}

	public void DoInteraction() {
		// Clicks are ignored while game input is blocked or time is frozen.
		if (GameManager.instance.IsAllGameInputBlocked()) return;

		GameObject to = GameObject.Find("takeDownSelector");
		if (to)
			to.SetActive (false);
		if (isCancelUI) {
			iui.ClearUI();
			if(_rp)
				_rp.DisablePath();
			return;
		}
		if (isCancelInteraction) {
			if(_rp)
				_rp.DisablePath();
			// Stopping happens before the menu is cleared, and the drawn path is hidden first.
			if (theInteraction)
				theInteraction.StopInteraction();
			iui.ClearUI();

		} else {
			// A greyed-out (AvailableDisabled) interaction only tells why it can't run.
			if (theInteraction && theInteraction.GetAvailability() == ObjectInteraction.AvailabilityState.AvailableDisabled)
				GameManager.instance.GetUiManager().ShowMessage(theInteraction.icon, theInteraction.shortMessage, 2f);
			else if (theInteraction)
				theInteraction.Interact(goParam, posParam);
			iui.ClearUI();
		}
	}

	public void SetInteraction(ObjectInteraction oi, GameObject go, Vector3 pos) {
		isCancelInteraction = false;
		isCancelUI = false;
		theInteraction = oi;
		goParam = go;
		posParam = pos;
		if(label != null) {
			label.text = oi.GetLabel();
		}
	}
	
	public void SetCancelInteraction(ObjectInteraction oi) {
		// Only the interaction is kept, for StopInteraction. The stored position keeps its earlier
		// value.
		isCancelInteraction = true;
		isCancelUI = false;
		theInteraction = oi;
		goParam = null;
		if(label != null) {
			label.text = "CANCEL";
		}
	}

	public void SetCancelUI() {
		isCancelInteraction = false;
		// This mode holds no interaction, so DoInteraction only clears the menu and hides the
		// path.
		isCancelUI = true;
		theInteraction = null;
		goParam = null;
		if(label != null) {
			label.text = "CANCEL";
		}
	}
}
