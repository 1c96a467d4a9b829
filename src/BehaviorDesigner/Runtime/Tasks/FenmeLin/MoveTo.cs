/*
 * Sends a CharacterControl to a position taken from one of three sources and can hold the task in
 * Running until the character stops moving. OnStart picks the target and issues a single MoveTo
 * call. While waitForCompletion is set, OnUpdate polls IsMoving(true). The private moveComplete
 * flag carries the result from OnStart to OnUpdate.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskDescription("Moves a Character to a given position")]
    [TaskCategory("FenmeLin.Character")]
	public class MoveTo : Action
	{
		public SharedGameObject character;
		public SharedGameObject moveTo;
		public SharedVector3 moveToVector3;
		public SharedBool waitForCompletion = true;

		private CharacterControl cc;
		private bool moveComplete;

		public override void OnStart()
		{
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			moveComplete = true;
			if (cc != null)
			{
				if (waitForCompletion.Value) moveComplete = false;

				// A moveTo object takes priority; moveToVector3 is used only when no GameObject is
				// given.
				if (moveTo.Value != null)
				{
					// For a character target, the position comes from its character root rather
					// than from the given object's transform.
					if (CharacterUtil.IsCharacter(moveTo.Value))
					{
						cc.MoveTo(CharacterUtil.GetCharacterRoot(moveTo.Value).GetPosition());
					}
					else
					{
						cc.MoveTo(moveTo.Value.transform.position);
					}
				}
				else
				{
					cc.MoveTo(moveToVector3.Value);
				}
			}
			else Debug.LogError("FenmeLin.MoveTo error: character not found!");
		}

		public override TaskStatus OnUpdate()
		{
			if (waitForCompletion.Value && cc != null)
			{
				// Re-read each tick; Success comes on the first tick IsMoving(true) returns false.
				moveComplete = !cc.IsMoving(true);
			}

			return moveComplete ? TaskStatus.Success : TaskStatus.Running;
		}

		public override void OnReset()
		{
			character = null;
			moveTo = null;
			moveToVector3 = Vector3.zero;
			waitForCompletion = true;
		}
	}
}
