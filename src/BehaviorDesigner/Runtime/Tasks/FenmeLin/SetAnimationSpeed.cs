/*
 * Sets a character's current animation speed once, in OnStart. OnUpdate returns Success if a
 * CharacterControl was found and Failure otherwise.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskDescription("Set current animation speed of the character")]
    [TaskCategory("FenmeLin.Character")]
	public class SetAnimationSpeed : Action
	{
		public SharedGameObject character;
		/// <summary>
		/// Default of 1, which OnReset restores by writing into the shared value.
		/// </summary>
		public SharedFloat speed = 1f;
		private CharacterControl cc;

		public override void OnStart()
		{
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			if (cc != null)
			{
			    cc.SetAnimationSpeed(speed.Value);
			}
			else Debug.LogError("FenmeLin.MoveTo error: character not found!");
		}

		public override TaskStatus OnUpdate()
		{
			if (cc != null)
			{
				return TaskStatus.Success;
			}

			return TaskStatus.Failure;
		}

		public override void OnReset()
		{
			character = null;
		    speed.Value = 1f;
		}
	}
}
