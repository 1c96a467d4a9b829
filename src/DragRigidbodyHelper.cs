using UnityEngine;

/// <summary>
/// The grip of a dragged body, on the limb being held. While attached, the body (the whole
/// character the rigidbody belongs to) is moved along the ground so the grip stays at the
/// dragger's hand.
/// </summary>
public class DragRigidbodyHelper : MonoBehaviour {
	private Transform _hand;
	private Transform _body;

	public void Attach(Transform handBone, Rigidbody body) {
		_hand = handBone;
		_body = CharacterUtil.GetNormalizedObject(body.gameObject).transform;
	}

	public void Release() {
		_hand = null;
		_body = null;
	}

	void FixedUpdate() {
		if (_hand == null || _body == null) return;
		Vector3 offset = _hand.position - transform.position;
		offset.y = 0f;
		_body.position += offset;
	}
}
