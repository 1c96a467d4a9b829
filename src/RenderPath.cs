using UnityEngine;

/// <summary>
/// Beside InputManager: while the current player walks and InputManager.displayPlayerPath is set,
/// shows the path object (a marker the scene provides) at the end of the player's walk.
/// DisablePath hides it for the rest of that walk; the next walk shows it again.
/// </summary>
public class RenderPath : MonoBehaviour {
	public GameObject path;

	private InputManager _im;
	private bool _walking;
	private bool _disabled;

	void Awake() {
		_im = GetComponent<InputManager>();
		path.SetActive(false);
	}

	void LateUpdate() {
		CharacterControl player = GameManager.instance.GetCurrentPlayer();
		bool walking = player != null && player.IsMoving(false);
		if (walking && !_walking) _disabled = false;
		_walking = walking;
		walking = walking && !_disabled && _im.displayPlayerPath;
		if (walking) path.transform.position = player.GetComponent<NavMeshAgent>().destination;
		path.SetActive(walking);
	}

	public void DisablePath() {
		_disabled = true;
		path.SetActive(false);
	}
}
