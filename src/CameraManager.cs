using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Owns the active camera and the screen fade. A switch flies the transition camera from the
/// active camera's pose to the new camera's pose, then hands over to the new camera. Switches and
/// fades run on unscaled time, so they still end while the game is paused or over.
/// </summary>
public class CameraManager : MonoBehaviour {
	public Camera transitionCamera;
	// Full-screen overlay whose colour is the fade; it starts clear.
	public Image fadeImage;

	private Camera _current;
	private Camera _prev;
	private Coroutine _switch;
	private Coroutine _fade;
	private bool _fading;

	void Awake() {
		_current = Camera.main;
		transitionCamera.enabled = false;
		fadeImage.color = Color.clear;
	}

	public Camera GetTransitionCamera() {
		return transitionCamera;
	}

	/// <summary>
	/// Switches to cam over time seconds (0 cuts at once); the camera left becomes the previous one.
	/// </summary>
	public void SwitchToCam(Camera cam, float time) {
		Camera from = StopSwitch();
		_prev = _current;
		_current = cam;
		from.enabled = false;
		if (time > 0) _switch = StartCoroutine(Transition(from, cam, time));
		else cam.enabled = true;
	}

	/// <summary>
	/// Switches back to the previous camera. With keepHistory the camera left becomes the previous
	/// one again, otherwise there is none until the next switch.
	/// </summary>
	public void SwitchToPrevCam(float time, bool keepHistory) {
		if (!_prev) return;
		SwitchToCam(_prev, time);
		if (!keepHistory) _prev = null;
	}

	/// <summary>
	/// Undoes the last switch, running or done: the previous camera is back at once.
	/// </summary>
	public void CancelSwitch() {
		SwitchToPrevCam(0f, false);
	}

	// Stops a running transition; returns the camera now showing.
	Camera StopSwitch() {
		if (_switch == null) return _current;
		StopCoroutine(_switch);
		_switch = null;
		transitionCamera.enabled = false;
		return transitionCamera;
	}

	IEnumerator Transition(Camera from, Camera to, float time) {
		Transform t = transitionCamera.transform;
		Vector3 pos = from.transform.position;
		Quaternion rot = from.transform.rotation;
		transitionCamera.enabled = true;
		for (float e = 0; e < time; e += Time.unscaledDeltaTime) {
			t.position = Vector3.Lerp(pos, to.transform.position, e / time);
			t.rotation = Quaternion.Slerp(rot, to.transform.rotation, e / time);
			yield return null;
		}
		transitionCamera.enabled = false;
		to.enabled = true;
		_switch = null;
	}

	/// <summary>
	/// Fades the screen to color over time seconds, from the overlay's current colour when it shows.
	/// </summary>
	public void FadeTo(Color color, float time) {
		Fade(fadeImage.color.a > 0 ? fadeImage.color : Clear(color), color, time);
	}

	/// <summary>
	/// Fades the screen from color back to clear over time seconds.
	/// </summary>
	public void FadeFrom(Color color, float time) {
		Fade(color, Clear(color), time);
	}

	public bool IsFading() {
		return _fading;
	}

	static Color Clear(Color c) {
		return new Color(c.r, c.g, c.b, 0);
	}

	void Fade(Color from, Color to, float time) {
		if (_fade != null) StopCoroutine(_fade);
		_fading = true;
		_fade = StartCoroutine(Fading(from, to, time));
	}

	IEnumerator Fading(Color from, Color to, float time) {
		for (float e = 0; e < time; e += Time.unscaledDeltaTime) {
			fadeImage.color = Color.Lerp(from, to, e / time);
			yield return null;
		}
		fadeImage.color = to;
		_fading = false;
	}
}
