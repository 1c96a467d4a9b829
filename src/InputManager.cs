/*
 * Turns mouse and touch presses into taps, double taps and drags, and builds an interaction menu
 * for whatever a tap hits. LateUpdate reads the left button each frame. A release counts as a tap
 * when it is not a drag and did not begin over UI, and a second tap within doubleTapTime counts as
 * a double tap. A tap raycasts into the scene, climbs from the hit to the first object with
 * ObjectInteraction components, and fills InteractionsUIHandler with them. A double tap on that
 * same object runs the menu's default interaction.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

public class InputManager : MonoBehaviour {

	public LayerMask layerRaycast;

	public float doubleTapTime = 1f;
	/// <summary>
	/// The pointer must move this many pixels from the press point before the press counts as a
	/// drag.
	/// </summary>
	private float draggingMarging = 28f;

	private InteractionsUIHandler iui;
	private EventSystem eventsystem;

	private float lastClickTime = 0;
	private GameManager _gm;
	private RenderPath _rp;
	public bool displayPlayerPath = true;
	private GameObject takeDownSelector;
	/// <summary>
	/// This is the object whose menu the last tap opened. A double tap acts only when it hits this
	/// same object.
	/// </summary>
	Transform lastTap;

	bool pressed = false;
	bool dragging = false;
	bool skipTakedownselect = false;
	bool downOverUI = false;

	Vector3 pressPos = Vector3.zero;

	private GameObject _selected;
	
	void Start() {
		_gm = FindObjectOfType<GameManager>();
		_rp = GetComponent<RenderPath>();
		// Both lookups use fixed scene paths, so UI/EventSystem and UI/Canvas/InteractionUI must
		// exist when Start runs.
		eventsystem = GameObject.Find("UI/EventSystem").GetComponent<EventSystem>();
		iui = GameObject.Find("UI/Canvas/InteractionUI").GetComponent<InteractionsUIHandler>();
	}

	public bool IsDragging () {
		return dragging;
	}

	void LateUpdate() {

		// Nothing is read while input is blocked, so the press and drag flags carry over
		// unchanged.
		if (_gm.IsAllGameInputBlocked()) return;

		if (Input.GetMouseButtonDown (0) && IsInputOverUI())
			downOverUI = true;

		if(!dragging) {
			// This tap test runs before the release resets the flags below, so a release that ends
			// a drag, or a press that began over UI, is not a tap.
			if(Input.GetMouseButtonUp(0) && !downOverUI) {
				if(Time.time - lastClickTime < doubleTapTime) {
					OnDoubleTap();
					lastClickTime = 0;
				}
				else {
					OnTap();
					// A tap over UI clears the timer, so it cannot start a double tap.
					if(IsInputOverUI() == false) lastClickTime = Time.time; else lastClickTime = 0;
				}
			}
		}
		
		if(Input.GetMouseButtonDown(0)) {
			pressed = true;
			pressPos = Input.mousePosition;			
		}
		else if(Input.GetMouseButtonUp(0)) {
			pressed = false;
			dragging = false;
			downOverUI = false;
		}
		
		if(pressed && !dragging) {
			if(Vector3.Distance(Input.mousePosition, pressPos) > draggingMarging) {
				dragging = true;
			}
		}

		// A right click forgets the last tap and cancels any pending double tap.
		if (Input.GetMouseButtonDown (1)) {
			lastTap = null;
			lastClickTime = 0;
		}
	}

	public bool SelectObject(GameObject objectToSelect) {

		// The menu opens as it would for a tap, but with a zero position and no lastTap, so a
		// following double tap does nothing.
		lastTap = null;
		iui.ClearUI();
		ObjectInteraction[] ois = FindInteractions (objectToSelect.transform);
		if (ois != null && ois.Length > 0) {
			skipTakedownselect = true;
			FillInteractionsUI(ois, Vector3.zero);
		}
		return true;
	}

	void OnDrag(float xdrag, float ydrag) {
	}
	
	void OnTap() {
		lastTap = null;
		lastClickTime = 0;
		iui.ClearUI();
		if(IsInputOverUI() == false && Camera.main != null) {
			var hit = new RaycastHit();
			if (Physics.Raycast (Camera.main.ScreenPointToRay (Input.mousePosition), out hit, Mathf.Infinity, layerRaycast)) {
				ObjectInteraction[] ois = FindInteractions (hit.transform);

				if (ois != null && ois.Length > 0) {
					lastTap = ois [0].transform;
					FillInteractionsUI (ois, hit.point);
				}
			}
		}
	}

	IEnumerator ClearInfoIn(float tm) {
		yield return new WaitForSeconds(tm);
	}
	
	void OnDoubleTap() {
		if(IsInputOverUI() == false && lastTap != null && Camera.main != null) {
			var hit = new RaycastHit();
			if (Physics.Raycast (Camera.main.ScreenPointToRay (Input.mousePosition), out hit, Mathf.Infinity, layerRaycast)) {
				ObjectInteraction[] ois = FindInteractions (hit.transform);

				if (ois != null && ois.Length > 0) {
					if (lastTap == ois [0].transform) {
						iui.DoDefaultInteraction();

					} else {
						lastTap = null;
					}

				}

			}
		}
	}

	private bool IsInputOverUI () {
		if (eventsystem.IsPointerOverGameObject ())
			return true;
		// Touches are also checked by finger id, because the call without an argument covers only
		// the mouse pointer.
		foreach (Touch touch in Input.touches) {
			int id = touch.fingerId;
			if (EventSystem.current.IsPointerOverGameObject(id)) {
				return true;
			}
		}
		return false;
	}

	void FillInteractionsUI(ObjectInteraction[] ois, Vector3 pos) {
		StartCoroutine(_FillInteractionsUI(ois, pos));
	}

	/// <summary>
	/// Checks every interaction allowed in the UI for the current player, waits for the checks,
	/// then adds a cancel for each busy one and a button for each available one, in priority
	/// order, and a closing cancel button.
	/// </summary>
	IEnumerator _FillInteractionsUI(ObjectInteraction[] ois, Vector3 pos) {
		// With no current player, the checks run with a null source.
		GameObject source = _gm.currentPlayer ? _gm.currentPlayer.gameObject : null;
		int pending = 0;
		foreach (ObjectInteraction oi in ois) {
			if (oi.allowedInUI && !oi.IsBusy()) {
				pending++;
				// Each check reports through its callback, and the menu is built only after every
				// check started here has reported.
				oi.Check(source, pos, (o, state) => pending--);
			}
		}
		while (pending > 0) yield return new WaitForEndOfFrame();

		// The sort works in place, with lower priority values listed first.
		System.Array.Sort(ois, (a, b) => a.priority.CompareTo(b.priority));
		bool added = false;
		foreach (ObjectInteraction oi in ois) {
			if (!oi.allowedInUI) continue;
			if (oi.IsBusy()) {
				iui.AddInteractionCancel(oi);
				added = true;
			} else if (oi.GetAvailability() == ObjectInteraction.AvailabilityState.Available || oi.GetAvailability() == ObjectInteraction.AvailabilityState.AvailableDisabled) {
				iui.AddInteractionItem(oi, source, pos);
				added = true;
			}
		}
		if (added) iui.AddCancelUI();

		// The first interaction after sorting decides the selected object, which is sent
		// _OnSelectUI.
		_selected = ois[0].gameObject;
		_selected.SendMessage("_OnSelectUI", SendMessageOptions.DontRequireReceiver);
	}

	private void EnableTakeDownSelector(bool enabled) {
		if(takeDownSelector != null) {
			takeDownSelector.SetActive(enabled);
		}
	}
	
	private void _ClearSelection() {
		if(_selected) {
			_selected.SendMessage("_OnDeselectUI", SendMessageOptions.DontRequireReceiver);
			_selected = null;
		}
	}

	private ObjectInteraction[] FindInteractions(Transform thit) {
		// The search starts from the character root when the hit belongs to a character, then
		// climbs the parents. It returns null when no object up to the top has interactions.
		Transform t = thit;
		CharacterControl cc = CharacterUtil.GetCharacterRoot(t.gameObject);
		if(cc) t = cc.transform;
		while(t != null) {
			var interactions = t.gameObject.GetComponents<ObjectInteraction>();
			if(interactions != null && interactions.Length > 0)
				return interactions;
			t = t.parent;
		}

		
		return null;
	}

}
