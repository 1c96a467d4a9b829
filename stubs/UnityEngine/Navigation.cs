// Stand-in for the Unity engine's navigation agent (Unity 5: NavMeshAgent in UnityEngine). There
// is no navmesh: the ground is flat at the agent's height, SetDestination gives the agent a
// straight path to the point above or below the target on it, and each frame it moves its
// transform toward that destination at speed, turning about the vertical
// toward the motion at angularSpeed degrees per second, with Time.deltaTime (so not while time is
// stopped). On arrival (within stoppingDistance) the path ends: hasPath turns false. Stop halts
// the agent, on this path and any later one, until Resume; disabling the agent drops its path.
namespace UnityEngine {
	public class NavMeshAgent : Behaviour {
		public float speed = 3.5f;
		public float angularSpeed = 120;
		public float stoppingDistance;
		public float radius = 0.5f;
		public float baseOffset;

		Vector3 _destination;
		bool _hasPath, stopped;

		public Vector3 destination {
			get { return _destination; }
			set { SetDestination(value); }
		}
		public bool hasPath { get { return _hasPath; } }
		/// <summary>Paths are straight lines, ready at once.</summary>
		public bool pathPending { get { return false; } }

		// The agent's point on the ground, below the transform by baseOffset.
		Vector3 Position { get { return transform.position - Vector3.up * baseOffset; } }

		bool Usable(string call) {
			if (isActiveAndEnabled) return true;
			Debug.LogError("\"" + call + "\" can only be called on an active agent that has been placed on a NavMesh.");
			return false;
		}

		public bool SetDestination(Vector3 target) {
			if (!Usable("SetDestination")) return false;
			_destination = new Vector3(target.x, Position.y, target.z);
			_hasPath = true;
			return true;
		}
		public void ResetPath() {
			if (Usable("ResetPath")) _hasPath = false;
		}
		public void Stop() {
			if (Usable("Stop")) stopped = true;
		}
		public void Resume() {
			if (Usable("Resume")) stopped = false;
		}

		void OnDisable() {
			_hasPath = false;
			stopped = false;
		}
		internal override Component Copy() {
			var a = (NavMeshAgent)base.Copy();
			a._hasPath = a.stopped = false;
			return a;
		}

		internal override void EngineUpdate() {
			float dt = Time.deltaTime;
			if (!_hasPath || stopped || dt <= 0) return;
			Vector3 to = _destination - Position;
			float distance = to.magnitude;
			float step = speed * dt;
			if (distance - stoppingDistance <= step) {
				if (distance > stoppingDistance) transform.position += to / distance * (distance - stoppingDistance);
				_hasPath = false;
			} else {
				transform.position += to / distance * step;
			}
			var flat = new Vector3(to.x, 0, to.z);
			if (flat.sqrMagnitude > 1e-8f)
				transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
		}
	}
}
