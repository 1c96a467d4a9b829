// Stand-in for FinalIK (RootMotion, RootMotion.FinalIK): FullBodyBipedIK and LookAtIK keep the
// references, effector targets, bend goals and weights the game sets and reads; no IK is solved.
using UnityEngine;

namespace RootMotion {
	public class BipedReferences {
		public Transform root, pelvis, head;
		public Transform leftThigh, leftCalf, leftFoot, rightThigh, rightCalf, rightFoot;
		public Transform leftUpperArm, leftForearm, leftHand, rightUpperArm, rightForearm, rightHand;
		public Transform[] spine = new Transform[0];
	}
}

namespace RootMotion.FinalIK {
	public class FullBodyBipedIK : MonoBehaviour {
		public bool fixTransforms = true;
		public BipedReferences references = new BipedReferences();
		public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();

		/// <summary>
		/// rootNode is ignored in this stub and only the references are stored, unlike FinalIK,
		/// which also sets up the solver from the references and root node.
		/// </summary>
		public void SetReferences(BipedReferences references, Transform rootNode) { this.references = references; }
	}

	public class IKSolverFullBodyBiped {
		public IKEffector leftHandEffector = new IKEffector(), rightHandEffector = new IKEffector();
		public IKEffector leftFootEffector = new IKEffector(), rightFootEffector = new IKEffector();
		public FBIKChain leftArmChain = new FBIKChain(), rightArmChain = new FBIKChain();
	}

	public class IKEffector {
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public float positionWeight, rotationWeight;
	}

	public class FBIKChain {
		public IKConstraintBend bendConstraint = new IKConstraintBend();
	}

	public class IKConstraintBend {
		public Transform bendGoal;
		public float weight;
	}

	public class LookAtIK : MonoBehaviour {
		public IKSolverLookAt solver = new IKSolverLookAt();
	}

	public class IKSolverLookAt {
		public Vector3 IKPosition;
		public float IKPositionWeight, bodyWeight, headWeight;
		public LookAtBone[] spine = new LookAtBone[0];
		public LookAtBone head;

		public class LookAtBone {
			public Transform transform;
			public LookAtBone(Transform transform) { this.transform = transform; }
		}
	}
}
