/*
 * Switches a character between Crouch and Normal stance and can wait until the change shows.
 * OnStart maps stanceToCrouch to a CharacterStance and calls SetStance once. While
 * waitForCompletion is set, OnUpdate polls IsCrouched and compares it with the requested stance.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskDescription("Set the stance (Normal or Crouch) of the Character")]
    [TaskCategory("FenmeLin.Character")]
	public class SetStance : Action
	{
		public SharedGameObject character;
		public SharedBool stanceToCrouch = false;
		public SharedBool waitForCompletion = true;

		private CharacterControl cc;
		private bool moveComplete;

		public override void OnStart()
		{
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			moveComplete = true;
			if (cc != null)
			{
				// Left true when waiting is off, so the first update returns Success.
				if (waitForCompletion.Value) moveComplete = false;
			    cc.SetStance(stanceToCrouch.Value ? CharacterControl.CharacterStance.Crouch : CharacterControl.CharacterStance.Normal);
			}
			else Debug.LogError("FenmeLin.SetStance error: character not found!");
		}

		public override TaskStatus OnUpdate()
		{
			if (waitForCompletion.Value && cc != null)
			{
				// Crouch is done when IsCrouched is true and Normal when it is false; for example,
				// asking for Normal on a character that is already standing succeeds on the first
				// tick.
				if (stanceToCrouch.Value)
				{
					moveComplete = cc.IsCrouched();
				}
				else
				{
					moveComplete = !cc.IsCrouched();
				}
			}

			return moveComplete ? TaskStatus.Success : TaskStatus.Running;
		}

		public override void OnReset()
		{
			character = null;
			stanceToCrouch = false;
			waitForCompletion = true;
		}
	}
}
