using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	/// <summary>
	/// Conditional that succeeds when the source character lies within distance of the target,
	/// measured inclusively.
	/// </summary>
	[TaskCategory("FenmeLin.Character")]
	[TaskDescription("Is Character with range of other character or object")]
	public class IsWithinRange : Conditional
	{
		public SharedGameObject source;               // The GameObject that the task operates on. If null the task GameObject is used.
		[RequiredField]
		public SharedGameObject target;
		public SharedFloat      distance;
		private CharacterControl _source;
		private CharacterControl _target;
		private Transform        _targetOther;

        // Get initial references
		public override void OnStart()
		{
            _source      = GetDefaultGameObject(source.Value).GetComponent<CharacterControl>();
			_targetOther = null;
			_target      = null;
			if (target.Value != null) 
			{
				// Targets with a CharacterControl use its position; others fall back to the
				// transform.
				_target = target.Value.GetComponent<CharacterControl>();
				if (_target == null) _targetOther = target.Value.transform;
			}
		}
		// Called when the task is updated
		public override TaskStatus OnUpdate()
		{
			// A missing source or target fails.
			if (_source == null || (_target == null && _targetOther == null)) return TaskStatus.Failure;

			// Boundary counts as in range: exactly distance away succeeds.
			if (_target)
	            return ((Vector3.Distance(_source.GetPosition(), _target.GetPosition()) <= distance.Value)? TaskStatus.Success : TaskStatus.Failure);

    	    return ((Vector3.Distance(_source.GetPosition(), _targetOther.position) <= distance.Value)? TaskStatus.Success : TaskStatus.Failure);
		}

		public override void OnReset()
		{
            source   = null;
            target   = null;
			distance = 0;
		}
	}
}
