using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	/// <summary>
	/// Conditional that succeeds when the source character is a player; a missing CharacterControl
	/// fails.
	/// </summary>
	[TaskCategory("FenmeLin.Character")]
    [TaskDescription("Is Character a Player")]
	public class IsPlayer : Conditional
	{
		public SharedGameObject source;               // The GameObject that the task operates on. If null the task GameObject is used.
		private CharacterControl _source;

        // Get initial references
		public override void OnStart()
		{
            // Resolved once per start; the resolved GameObject must exist.
            _source = GetDefaultGameObject(source.Value).GetComponent<CharacterControl>();
		}

        // Called when the task is updated
		public override TaskStatus OnUpdate()
		{
            if (_source == null) return TaskStatus.Failure;

            return ((_source.IsPlayer())? TaskStatus.Success : TaskStatus.Failure);
		}

		public override void OnReset()
		{
            source    = null;
		}
	}
}
