/*
 * Action that resolves a CharacterControl once in OnStart, then stores that character's reported
 * position in storeValue on each update. It fails with a warning when no CharacterControl was
 * found.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskCategory("FenmeLin.Character")]
	[TaskDescription("Stores the position of the Character. Returns Success.")]
	public class GetCharacterPosition : Action
	{
        [Tooltip("The CharacterControl that the task operates on. If null the task GameObject is used.")]
        public SharedGameObject targetGameObject;

        [Tooltip("The position of the Transform")]
		[RequiredField]
		public SharedVector3 storeValue;

		/// <summary>
		/// Cached in OnStart, so changing targetGameObject while the task runs has no effect until
		/// it restarts.
		/// </summary>
		private CharacterControl targetCC;

		public override void OnStart()
		{
            GameObject go = GetDefaultGameObject(targetGameObject.Value);
            if (go)
            {
				// A GameObject without a CharacterControl leaves targetCC null, and OnUpdate then
				// fails.
				targetCC = go.GetComponent<CharacterControl>();
            }
		}

		// Got the position
		public override TaskStatus OnUpdate()
		{
			// The target is not set
        	if (targetCC == null) {
				Debug.LogWarning("No CharacterControl found!");
            	return TaskStatus.Failure;
			}

			// The character's own GetPosition is used rather than its transform position.
			storeValue.Value = targetCC.GetPosition();
			return TaskStatus.Success;
		}

        public override void OnReset()
        {
            targetGameObject = null;
			storeValue = Vector3.zero;
        }
	}
}
