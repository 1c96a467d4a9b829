using UnityEngine;

/// <summary>
/// Pans the object (a security camera) back and forth about its up axis while enabled.
/// </summary>
public class AutoPan : MonoBehaviour {
	/*! @brief Degrees to each side of the starting direction */
	public float panAngle = 45f;
	/*! @brief Degrees per second */
	public float panSpeed = 15f;

	private Quaternion _start;
	private float _angle;
	private float _dir = 1f;

	void Awake() {
		_start = transform.localRotation;
	}

	void Update() {
		_angle += _dir * panSpeed * Time.deltaTime;
		if (_angle >= panAngle || _angle <= -panAngle) {
			_angle = Mathf.Clamp(_angle, -panAngle, panAngle);
			_dir = -_dir;
		}
		transform.localRotation = _start * Quaternion.Euler(0f, _angle, 0f);
	}
}
