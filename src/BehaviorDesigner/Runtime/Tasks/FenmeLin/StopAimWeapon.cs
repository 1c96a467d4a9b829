/*
 * Tells a character to stop aiming its weapon and can wait until it no longer aims. OnStart finds
 * the CharacterControl and calls StopAimWeapon once. While waitForCompletion is set, OnUpdate
 * polls IsAimingWeapon(true) and succeeds on the first tick it returns false.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskDescription("Stop Aim character weapon")]
    [TaskCategory("FenmeLin.Character")]
	public class StopAimWeapon : Action
	{
		public SharedGameObject character;
		public SharedBool waitForCompletion = true;

		private CharacterControl cc;
		private bool animComplete;

		public override void OnStart()
		{
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			animComplete = true;
			if (cc != null)
			{
				// Left true when waiting is off, so the first update returns Success.
				if (waitForCompletion.Value) animComplete = false;
				cc.StopAimWeapon();
			}
			else Debug.LogError("FenmeLin.StopAimWeapon error: character not found!");
		}

		public override TaskStatus OnUpdate()
		{
			if (waitForCompletion.Value && cc != null)
			{
				animComplete = !cc.IsAimingWeapon(true);
			}

			return animComplete ? TaskStatus.Success : TaskStatus.Running;
		}

		public override void OnReset()
		{
			character = null;
			waitForCompletion = true;
		}
	}
} 
