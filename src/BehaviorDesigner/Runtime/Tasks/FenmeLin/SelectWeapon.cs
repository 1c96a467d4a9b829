/*
 * Draws a character's weapon, chosen by ID or by index, and can wait until the draw finishes. If a
 * weapon is already out, OnStart either leaves it alone (onlyIfUnarmed) or holsters it and sets
 * reselect. In the reselect case, OnUpdate waits for IsWeaponSelected(false) to turn false before
 * it calls SelectWeaponImpl. Each OnStart resets failed, reselect and animComplete, and OnUpdate
 * checks them in that order: failed first, then the reselect phase, then the completion wait.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskDescription("Select (draw) character weapon")]
    [TaskCategory("FenmeLin.Character")]
	public class SelectWeapon : Action
	{
		public SharedGameObject character;
		public SharedBool onlyIfUnarmed = false;
        public SharedInt weaponIndex;
        public SharedString weaponID;
        public SharedBool waitForCompletion = true;

		private CharacterControl cc;
		private bool animComplete;
        private bool failed;
        private bool reselect;

		public override void OnStart()
		{
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			animComplete = true;
            failed = false;
            reselect = false;

			if (cc != null)
			{
				if (waitForCompletion.Value) animComplete = false;

                // With onlyIfUnarmed set and a weapon already drawn, nothing is called; OnUpdate
                // then waits on IsWeaponSelected(false) just as it does after a new selection.
                if (cc.IsWeaponSelected(true))
                {
                    if (onlyIfUnarmed.Value)
                    {
                    }
                    else
                    {
                        cc.HolsterWeapon(false);
                        reselect = true;
                    }
                }
                else
                {
                    // An unarmed character gets its weapon at once, and a refused selection makes
                    // the first update return Failure.
                    failed = !SelectWeaponImpl();
                }
			}
            else
            {
                failed = true;
                Debug.LogError("FenmeLin.SelectWeapon error: character not found!");
            }
		}
        
        /// <summary>
        /// A non-empty weaponID takes precedence over weaponIndex. The method returns false,
        /// without calling SelectWeapon, when CharacterControl reports that the chosen weapon
        /// cannot be selected.
        /// </summary>
        private bool SelectWeaponImpl()
        {
            bool result = true;
            if (string.IsNullOrEmpty(weaponID.Value))
            {
                if (cc.CanSelectWeapon(weaponIndex.Value))
                {
                    cc.SelectWeapon(weaponIndex.Value);                    
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                if (cc.CanSelectWeapon(weaponID.Value))
                {
                    cc.SelectWeapon(weaponID.Value);                    
                }
                else
                {
                    result = false;
                }
            }
            return result;      
        }

		public override TaskStatus OnUpdate()
		{
		    if (failed)
            {
                return TaskStatus.Failure;
            }

            if (reselect)
            {
                // Holstering counts as done once IsWeaponSelected(false) turns false; until then
                // the task stays Running.
                reselect = cc.IsWeaponSelected(false);
                if (!reselect)
                {
                    failed = !SelectWeaponImpl();
                    if (failed)
                    {
                        return TaskStatus.Failure;
                    }
                }
                // Running is returned even on the tick the new selection is made, so completion is
                // checked from the next tick on.
                return TaskStatus.Running;
            }

			if (waitForCompletion.Value && cc != null)
			{
				// With waiting on, Success comes once IsWeaponSelected(false) reports true.
				animComplete = cc.IsWeaponSelected(false);
			}

			return animComplete ? TaskStatus.Success : TaskStatus.Running;
		}

		public override void OnReset()
		{
            character = null;
            weaponIndex.Value = 0;
            weaponID.Value = string.Empty;
			waitForCompletion = true;
		}
	}
}
