/*
 * Action that asks the source character for its takedown target and stores that target's
 * GameObject. It fails when the source has no CharacterControl or reports no target.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject
{
	[TaskCategory("FenmeLin.Character")]
	[TaskDescription("Returns the target of a takedown")]
	public class GetTakeDownTarget : Action
	{
        public SharedGameObject source;

		[RequiredField]
		public SharedGameObject storeValue;

        /// <summary>
        /// Looked up again on every update, so a changed source value takes effect on the next
        /// tick.
        /// </summary>
        private CharacterControl _cc;

		// got the objct
		public override TaskStatus OnUpdate()
		{
			_cc = GetDefaultGameObject(source.Value).GetComponent<CharacterControl>();

			if (_cc != null) 
			{
				CharacterControl target = _cc.GetTakeDownTarget();
				if (target != null)
				{
					storeValue.Value = target.gameObject;
					return TaskStatus.Success;
				}
				// The source is a character but has no current target.
				return TaskStatus.Failure;
			}

			return TaskStatus.Failure;
		}
		// Reset to the default values
		public override void OnReset()
		{
			storeValue = null;
		}
	}
}
