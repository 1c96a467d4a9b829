/*
 * Behavior tree action that asks the GameManager singleton for the current player character and
 * stores that character's GameObject in storeValue, succeeding only when a player is returned.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject
{
	[TaskCategory("FenmeLin.Character")]
	[TaskDescription("Returns the current Player Character")]
	public class GetCurrentPlayer : Action
	{
		[RequiredField]
		[Tooltip("The current Player")]
		public SharedGameObject storeValue;

		// got the objct
		public override TaskStatus OnUpdate()
		{

			CharacterControl player = GameManager.instance.GetCurrentPlayer();
			if (player != null) 
			{
				storeValue.Value = player.gameObject;
				return TaskStatus.Success;
			}
			// With no current player, storeValue keeps whatever it held before.
			return TaskStatus.Failure;
		}
		// Reset to the default values
		public override void OnReset()
		{
			storeValue = null;
		}
	}
}
