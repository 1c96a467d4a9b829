using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	/// <summary>
	/// Conditional that succeeds while the source character is inside the zone's TriggerZone.
	/// </summary>
	[TaskCategory("FenmeLin.Character")]
	[TaskDescription("Is the character is a specific zone")]
	public class IsInZone : Conditional
	{
		public SharedGameObject source;               // The GameObject that the task operates on. If null the task GameObject is used.
		public SharedGameObject zone;
		private CharacterControl _source;
		private TriggerZone      _zone;

        // Get initial references
		public override void OnStart()
		{
            _source = GetDefaultGameObject(source.Value).GetComponent<CharacterControl>();
			// Cleared each start so a stale zone from a previous run is never tested.
			_zone               = null;
			if (zone.Value != null) _zone = zone.Value.GetComponent<TriggerZone>();
		}

        // Called when the task is updated
		public override TaskStatus OnUpdate()
		{
            if (_source == null) return TaskStatus.Failure;
            // A zone object without TriggerZone fails like an unset zone.
            if (_zone == null) return TaskStatus.Failure;

            return ((_zone.IsCharacterInZone(_source))? TaskStatus.Success : TaskStatus.Failure);
		}

		public override void OnReset()
		{
            source      = null;
			zone        = null;
		}
	}
}
