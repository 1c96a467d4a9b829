using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	/// <summary>
	/// Conditional that succeeds while the source character collides with the target character.
	/// </summary>
	[TaskCategory("FenmeLin.Character")]
	[TaskDescription("Is Character colliding with other character?")]
	public class IsCollidingWith : Conditional
	{
		public SharedGameObject source;               // The GameObject that the task operates on. If null the task GameObject is used.
		public SharedGameObject target;
		private CharacterControl _source;
		private CharacterControl _target;

        // Get initial references
		public override void OnStart()
		{
            _source = GetDefaultGameObject(source.Value).GetComponent<CharacterControl>();
			_target = null;
			if (target.Value != null) _target = target.Value.GetComponent<CharacterControl>();
		}

        // Called when the task is updated
		public override TaskStatus OnUpdate()
		{
            // Either side lacking a CharacterControl fails rather than erroring.
            if (_source == null || _target == null) return TaskStatus.Failure;

            return ((_source.IsColliding(_target))? TaskStatus.Success : TaskStatus.Failure);
		}

		public override void OnReset()
		{
            source   = null;
            target   = null;
		}
	}
}
