/*
 * Action that asks a character to put its weapon away and can wait until the weapon is no longer
 * selected. OnStart issues StopSelectWeapon once, and OnUpdate then polls IsWeaponSelected(false)
 * when waiting is enabled.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskCategory("FenmeLin.Character")]
	[TaskDescription("Holster character weapon")]
	public class HolsterWeapon : Action
	{
		public SharedGameObject character;
        public SharedBool waitForCompletion = true;

		private CharacterControl cc;
		private bool animComplete;

		public override void OnStart()
		{
			cc            = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			// Starting true means a missing character or no waiting gives Success on the first
			// update.
			animComplete  = true;

			if (cc != null)
			{
                if (waitForCompletion.Value) animComplete = false;
				cc.StopSelectWeapon();
			}
			else
				Debug.LogError("FenmeLin.HolsterWeapon error: character not found!");
		}

		public override TaskStatus OnUpdate()
		{
            if (waitForCompletion.Value)
            {
                // Completion is the moment the character stops reporting any selected weapon;
                // before that the task returns Running.
                if (cc != null) animComplete = !cc.IsWeaponSelected(false);
            }
			return (animComplete)? TaskStatus.Success : TaskStatus.Running;
		}

        // Reset to the default values
		public override void OnReset()
		{
			character = null;
            waitForCompletion = true;
		}
	}
}
