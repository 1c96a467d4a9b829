// Stand-in for Behavior Designer's task base classes, task status and task attributes: the hooks
// the game's tasks override, called by the BehaviorTree stand-in.
using System;
using System.Reflection;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks {
	public enum TaskStatus { Inactive, Failure, Success, Running }

	public abstract class Task {
		// The object of the tree running this task.
		protected internal GameObject gameObject;
		protected internal Transform transform;

		public virtual void OnAwake() {}
		public virtual void OnStart() {}
		public virtual TaskStatus OnUpdate() { return TaskStatus.Success; }
		public virtual void OnEnd() {}
		// Editor call (reset in the inspector); not run at play time.
		public virtual void OnReset() {}

		protected GameObject GetDefaultGameObject(GameObject go) { return go == null ? gameObject : go; }

		// A copy for one tree, with copies of its Shared fields.
		internal Task Clone() {
			Task copy = (Task)MemberwiseClone();
			foreach (FieldInfo f in GetType().GetFields()) {
				SharedVariable v = f.GetValue(this) as SharedVariable;
				if (v != null) f.SetValue(copy, v.Clone());
			}
			return copy;
		}
	}

	public abstract class Action : Task {}
	public abstract class Conditional : Task {}

	public class TaskCategoryAttribute : Attribute { public TaskCategoryAttribute(string category) {} }
	public class TaskDescriptionAttribute : Attribute { public TaskDescriptionAttribute(string description) {} }
	public class RequiredFieldAttribute : Attribute {}
	public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) {} }
}
