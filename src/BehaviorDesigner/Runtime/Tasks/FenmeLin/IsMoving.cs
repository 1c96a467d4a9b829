using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	/// <summary>
	/// Conditional checking whether the source character moves, counting pending moves when
	/// orPending is set.
	/// </summary>
	[TaskCategory("FenmeLin.Character")]
	[TaskDescription("Is Character moving")]
	public class IsMoving : Conditional
	{
		public SharedGameObject source;               // The GameObject that the task operates on. If null the task GameObject is used.
		private CharacterControl _source;
		public SharedBool orPending = true;

        // Get initial references
		public override void OnStart()
		{
            _source = GetDefaultGameObject(source.Value).GetComponent<CharacterControl>();
		}

        // Called when the task is updated
		public override TaskStatus OnUpdate()
		{
            if (_source == null) return TaskStatus.Failure;

            // orPending is read each update, so changes take effect while running.
            return ((_source.IsMoving(orPending.Value))? TaskStatus.Success : TaskStatus.Failure);
		}

		public override void OnReset()
		{
            source    = null;
         	orPending = true;
		}
	}
}
