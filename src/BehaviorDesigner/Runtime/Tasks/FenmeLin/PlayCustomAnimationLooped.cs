/*
 * Starts a looped AnimationClip on a character with a cross-fade and does not wait for it. OnStart
 * finds the CharacterControl and starts playback. OnUpdate returns Success whenever a
 * CharacterControl was found and Failure otherwise, so the task ends without waiting on the loop.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskDescription("Play a LOOPED custom animation for character")]
    [TaskCategory("FenmeLin.Character")]
	public class PlayCustomAnimationLooped : Action
	{
		public SharedGameObject character;
		public SharedObject animationClip;
		public SharedFloat crossFadeTime = 0.5f;

		private CharacterControl cc;
		private bool animComplete;

		public override void OnStart()
		{
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			animComplete = true;
			if (cc != null)
			{
				AnimationClip clip = animationClip.Value as AnimationClip;

				if (animationClip.Value != null)
				{
					cc.PlayCustomAnimationLooped(clip, crossFadeTime.Value);
				}
				else Debug.LogError("FenmeLin.PlayCustomAnimation error: no AnimationClip!");
			}
			else Debug.LogError("FenmeLin.MoveTo error: character not found!");
		}

		public override TaskStatus OnUpdate()
		{
			// Only the character lookup decides the result; a missing clip is logged in OnStart
			// and does not change it.
			if (cc != null)
			{
				return TaskStatus.Success;
			}

			return TaskStatus.Failure;
		}

		public override void OnReset()
		{
			character = null;
			animationClip = null;
			crossFadeTime.Value = 0.5f;
		}
	}
}
