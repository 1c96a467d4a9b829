using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	/// <summary>
	/// Conditional checking whether the source character is alive; a missing CharacterControl
	/// fails.
	/// </summary>
	[TaskCategory("FenmeLin.Character")]
	[TaskDescription("Is Character alive")]
	public class IsAlive : Conditional
	{
		public SharedGameObject source;               // The GameObject that the task operates on. If null the task GameObject is used.
		private CharacterControl _source;

        // Get initial references
		public override void OnStart()
		{
            // Looked up once per start; the resolved GameObject must not be null.
            _source = GetDefaultGameObject(source.Value).GetComponent<CharacterControl>();
		}

        // Called when the task is updated
		public override TaskStatus OnUpdate()
		{
            if (_source == null) return TaskStatus.Failure;

            return ((_source.IsAlive())? TaskStatus.Success : TaskStatus.Failure);
		}

		public override void OnReset()
		{
            source    = null;
		}
	}
}
