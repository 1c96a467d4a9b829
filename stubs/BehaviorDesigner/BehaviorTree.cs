// Stand-in for Behavior Designer's BehaviorTree component and ExternalBehaviorTree asset: a tree is
// a plain sequence of tasks, run frame by frame from the component's Update.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime {
	// A tree asset: its tasks and named variables, copied by each BehaviorTree that runs it.
	public class ExternalBehaviorTree : ScriptableObject {
		public List<Task> tasks = new List<Task>();
		public List<SharedVariable> variables = new List<SharedVariable>();
	}

	public class BehaviorTree : MonoBehaviour {
		// Run in order; the first Failure fails the tree, all Success make it succeed.
		public List<Task> tasks = new List<Task>();
		public List<SharedVariable> variables = new List<SharedVariable>();
		public bool StartWhenEnabled = true;
		public TaskStatus ExecutionStatus { get; private set; }

		ExternalBehaviorTree external;
		bool begun, awake, taskStarted;
		int current;

		// Takes a copy of the asset's tasks and variables.
		public ExternalBehaviorTree ExternalBehavior {
			get { return external; }
			set {
				external = value;
				tasks = value.tasks.ConvertAll(t => t.Clone());
				variables = value.variables.ConvertAll(v => v.Clone());
				awake = false;
			}
		}

		public SharedVariable GetVariable(string name) { return variables.Find(v => v.Name == name); }

		public void EnableBehavior() {
			if (ExecutionStatus == TaskStatus.Running) return;
			foreach (Task t in tasks) Bind(t);
			if (!awake) foreach (Task t in tasks) t.OnAwake();
			awake = true;
			current = 0;
			taskStarted = false;
			ExecutionStatus = TaskStatus.Running;
		}

		public void DisableBehavior() {
			if (ExecutionStatus != TaskStatus.Running) return;
			ExecutionStatus = TaskStatus.Inactive;
			if (taskStarted) tasks[current].OnEnd();
			taskStarted = false;
		}

		// Unset Shared fields get a fresh value; a field named like a tree variable becomes it.
		void Bind(Task t) {
			t.gameObject = gameObject;
			t.transform = transform;
			foreach (FieldInfo f in t.GetType().GetFields()) {
				if (!typeof(SharedVariable).IsAssignableFrom(f.FieldType)) continue;
				SharedVariable s = (SharedVariable)f.GetValue(t);
				SharedVariable v = s == null ? null : GetVariable(s.Name);
				if (v != null) v.IsShared = true;
				f.SetValue(t, v ?? s ?? System.Activator.CreateInstance(f.FieldType));
			}
		}

		void Start() {
			begun = true;
			if (StartWhenEnabled) EnableBehavior();
		}
		void OnEnable() {
			if (begun && StartWhenEnabled) EnableBehavior();
		}
		void OnDisable() {
			DisableBehavior();
		}

		// Tasks that finish go on to the next in the same frame.
		void Update() {
			while (ExecutionStatus == TaskStatus.Running) {
				if (current == tasks.Count) {
					ExecutionStatus = TaskStatus.Success;
					return;
				}
				Task t = tasks[current];
				if (!taskStarted) {
					taskStarted = true;
					t.OnStart();
				}
				TaskStatus s = t.OnUpdate();
				if (s == TaskStatus.Running || ExecutionStatus != TaskStatus.Running) return;
				taskStarted = false;
				current++;
				t.OnEnd();
				if (s == TaskStatus.Failure) ExecutionStatus = TaskStatus.Failure;
			}
		}
	}
}
