using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	/// <summary>
	/// Conditional that succeeds when the source character is an NPC; a missing CharacterControl
	/// fails.
	/// </summary>
	[TaskCategory("FenmeLin.Character")]
	[TaskDescription("Is Character a Player")]
	public class IsNPC : Conditional
	{
		public SharedGameObject source;               // The GameObject that the task operates on. If null the task GameObject is used.
		private CharacterControl _source;

        // Get initial references
		public override void OnStart()
		{
            // The resolved GameObject is dereferenced directly and must exist.
            _source = GetDefaultGameObject(source.Value).GetComponent<CharacterControl>();
		}

        // Called when the task is updated
		public override TaskStatus OnUpdate()
		{
            if (_source == null) return TaskStatus.Failure;

            return ((_source.IsNPC())? TaskStatus.Success : TaskStatus.Failure);
		}

		public override void OnReset()
		{
            source    = null;
		}
	}
}
