using UnityEngine;

/// <summary>
/// HUD button shown by InteractionsUIHandler while the current player drags a body (or walks to
/// grab one); its click lets go. It asks GameManager each time, so it works before its own Start
/// and while its object is hidden.
/// </summary>
public class StopDragButton : MonoBehaviour {

	public bool CheckForActive() {
		CharacterControl player = GameManager.instance.GetCurrentPlayer();
		return player != null && player.IsDragging(true);
	}

	// Called by the pointer click on the button.
	public void OnClick() {
		if (CheckForActive()) GameManager.instance.GetCurrentPlayer().StopDrag();
	}
}
