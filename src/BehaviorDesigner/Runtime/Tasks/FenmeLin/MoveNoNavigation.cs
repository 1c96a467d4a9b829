/*
 * Drives a CharacterControl toward a destination Transform with navigation off, as a Behavior
 * Designer action. OnStart finds the character, issues the move once and records whether to wait.
 * While waiting is on, OnUpdate polls the character's no-navigation move flag each tick until it
 * clears; with waiting off it succeeds at once. moveComplete is the only state carried from
 * OnStart to OnUpdate.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskDescription("Move a character with Navigation turned OFF")]
    [TaskCategory("FenmeLin.Character")]
	public class MoveNoNavigation : Action
	{
		public SharedGameObject character;
		public SharedGameObject destination;
		public SharedFloat duration = 0;
		public SharedBool easeInOut = false;
		public SharedBool waitForCompletion = true;

		private CharacterControl cc;
		private bool moveComplete;

		public override void OnStart()
		{
			// A null character value falls back to the task's own GameObject.
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			moveComplete = true;
			if (cc != null)
			{
				// Cleared only when waiting is requested, so OnUpdate keeps polling; left true,
				// the first update returns Success.
				if (waitForCompletion.Value) moveComplete = false;

				if (destination.Value != null)
				{
					cc.MoveNoNavigation(destination.Value.transform, duration.Value, easeInOut.Value);
				}
				else Debug.LogError("FenmeLin.MoveNoNavigation error: destination not found!");
			}
			else Debug.LogError("FenmeLin.MoveNoNavigation error: character not found!");	
		}

		public override TaskStatus OnUpdate()
		{
			if (waitForCompletion.Value && cc != null)
			{
				// Re-read every tick, so the task succeeds on the first tick the character no
				// longer reports this kind of move.
				moveComplete = !cc.IsMovingNoNavigation();
			}

			return moveComplete ? TaskStatus.Success : TaskStatus.Running;
		}

		public override void OnReset()
		{
			character = null;
			destination = null;
			duration.Value = 0f;
			easeInOut.Value = false;
			waitForCompletion = true;
		}
	}
}
