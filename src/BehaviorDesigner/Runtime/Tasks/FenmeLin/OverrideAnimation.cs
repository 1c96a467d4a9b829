/*
 * Replaces a named standard animation of a character with a supplied AnimationClip in a single
 * tick. All the work happens in OnUpdate. It looks up the CharacterControl, passes the name and
 * clip, and returns Success. It logs and returns Failure when the character or the clip is
 * missing.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskDescription("Set a new animation clip for standard animation")]
    [TaskCategory("FenmeLin.Character")]
	public class OverrideAnimation : Action
	{
		public SharedGameObject character;
		public SharedString animationName;
		public SharedObject animationClip;

		private CharacterControl cc;

		public override void OnStart()
		{
		}

		public override TaskStatus OnUpdate()
		{
			// Resolved on every update rather than in OnStart; a null character means the task's
			// own GameObject.
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			if (cc != null)
			{
				// The as cast yields null when the stored object is not an AnimationClip.
				AnimationClip clip = animationClip.Value as AnimationClip;
				if (animationClip.Value != null)
				{
					cc.OverrideAnimation(animationName.Value, clip);
				}
				else
				{
					Debug.LogError("FenmeLin.OverrideAnimation error: no AnimationClip!");
					return TaskStatus.Failure;
				}
			}
			else
			{
				Debug.LogError("FenmeLin.OverrideAnimation error: character not found!");
				return TaskStatus.Failure;
			}

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			character = null;
			animationName = null;
			animationClip = null;
		}
	}
}
