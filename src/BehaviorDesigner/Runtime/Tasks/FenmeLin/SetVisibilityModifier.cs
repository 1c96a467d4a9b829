/*
 * Applies a visibility modifier to a character once in OnStart, to the secondary value when
 * setToSecondaryVisibility is set. OnUpdate returns Success when a CharacterControl was found and
 * Failure otherwise.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskDescription("Set the visibility modifier of the Character")]
    [TaskCategory("FenmeLin.Character")]
	public class SetVisibilityModifier : Action
	{
		public SharedGameObject character;
		public SharedFloat visibilityModifier = 1f;
	    public SharedBool setToSecondaryVisibility = false;
		private CharacterControl cc;

		public override void OnStart()
		{
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			if (cc != null)
			{
			    cc.SetVisibilityModifier(visibilityModifier.Value, setToSecondaryVisibility.Value);
			}
			else Debug.LogError("FenmeLin.SetVisibilityModifier error: character not found!");
		}

		public override TaskStatus OnUpdate()
		{
			// The result rests on the lookup made in OnStart, not on the value that was applied.
			return cc != null ? TaskStatus.Success : TaskStatus.Failure;
		}

		public override void OnReset()
		{
			character = null;
			visibilityModifier = 1f;
		    setToSecondaryVisibility = false;
		}
	}
}
