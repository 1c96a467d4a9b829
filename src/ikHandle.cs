using System.Collections;
using UnityEngine;
using RootMotion.FinalIK;

/// <summary>
/// One IK target of a character's body part. While in control, its transform and weights are fed
/// each frame to the character's IK: the hand and foot effectors of FullBodyBipedIK, or the
/// look-at position of LookAtIK for the head. Control starts from the bone's pose and ends with
/// Release, which fades the weights out first.
/// </summary>
public class ikHandle : MonoBehaviour {
	public enum BodyPart { HeadLookAt, LeftHand, RightHand, LeftFoot, RightFoot }

	public BodyPart bodyPart;

	private static readonly HumanBodyBones[] bones = {
		HumanBodyBones.Head, HumanBodyBones.LeftHand, HumanBodyBones.RightHand,
		HumanBodyBones.LeftFoot, HumanBodyBones.RightFoot
	};

	private GameObject _character;
	private FullBodyBipedIK _ik;
	private LookAtIK _ikLook;
	private bool _system;
	private bool _control;
	private float _posWeight, _rotWeight;

	public bool HasControl() {
		return _control;
	}

	/** The character's bone for this body part */
	public Transform GetBodyPartTransform() {
		return _character.GetComponent<Animator>().GetBoneTransform(bones[(int)bodyPart]);
	}

	/** Sets the weights; a running release is cancelled, the handle keeps control */
	public void SetWeights(float pos, float rot) {
		StopAllCoroutines();
		_posWeight = pos;
		_rotWeight = rot;
	}

	/** Fades the weights to 0 over the duration, then gives up control */
	public void Release(float duration) {
		StopAllCoroutines();
		if (_control) StartCoroutine(_Release(duration));
	}

	IEnumerator _Release(float duration) {
		float pos = _posWeight, rot = _rotWeight;
		for (float t = 0f; t < duration; t += Time.deltaTime) {
			_posWeight = pos * (1f - t / duration);
			_rotWeight = rot * (1f - t / duration);
			yield return null;
		}
		_posWeight = _rotWeight = 0f;
		Feed();
		_control = false;
	}

	/** Handles of the character's own sequences; only these can be taken by _SysTakeControl */
	void _SetSystem() {
		_system = true;
	}

	void _LinkCharacter(GameObject character) {
		_character = character;
		_ik = character.GetComponent<FullBodyBipedIK>();
		_ikLook = character.GetComponent<LookAtIK>();
	}

	void _SysTakeControl(float rotWeight) {
		if (!_system) return;
		Transform bone = GetBodyPartTransform();
		if (bone != null) {
			transform.position = bone.position;
			transform.rotation = bone.rotation;
		}
		SetWeights(1f, rotWeight);
		_control = true;
		Feed();
	}

	void LateUpdate() {
		if (_control) Feed();
	}

	void Feed() {
		if (bodyPart == BodyPart.HeadLookAt) {
			if (_ikLook == null) return;
			_ikLook.solver.IKPosition = transform.position;
			_ikLook.solver.IKPositionWeight = _posWeight;
			return;
		}
		if (_ik == null) return;
		IKSolverFullBodyBiped s = _ik.solver;
		IKEffector e = bodyPart == BodyPart.LeftHand ? s.leftHandEffector
			: bodyPart == BodyPart.RightHand ? s.rightHandEffector
			: bodyPart == BodyPart.LeftFoot ? s.leftFootEffector : s.rightFootEffector;
		e.position = transform.position;
		e.rotation = transform.rotation;
		e.positionWeight = _posWeight;
		e.rotationWeight = _rotWeight;
	}
}
