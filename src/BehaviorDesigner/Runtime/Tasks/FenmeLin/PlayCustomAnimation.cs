/*
 * Plays a one-off AnimationClip on a character, with a cross-fade time and a duration, and can
 * then wait until it ends. OnStart finds the CharacterControl and starts playback once. While
 * waitForCompletion is set, OnUpdate polls IsPlayingCustomAnimation. animComplete carries the
 * result from one call to the other.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskDescription("Play a custom animation for character")]
    [TaskCategory("FenmeLin.Character")]
	public class PlayCustomAnimation : Action
	{
		public SharedGameObject character;
		public SharedObject animationClip;
		public SharedFloat crossFadeTime = 0.5f;
		public SharedFloat duration = -1f;
		public SharedBool waitForCompletion = true;

		private CharacterControl cc;
		private bool animComplete;

		public override void OnStart()
		{
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			animComplete = true;
			if (cc != null)
			{
				// Cleared only when waiting is requested; without waiting, the first update
				// returns Success.
				if (waitForCompletion.Value) animComplete = false;
				AnimationClip clip = animationClip.Value as AnimationClip;

				if (animationClip.Value != null)
				{
					cc.PlayCustomAnimation(clip, crossFadeTime.Value, duration.Value);
				}
				else Debug.LogError("FenmeLin.PlayCustomAnimation error: no AnimationClip!");
			}
			else Debug.LogError("FenmeLin.MoveTo error: character not found!");
		}

		public override TaskStatus OnUpdate()
		{
			if (waitForCompletion.Value && cc != null)
			{
				// Success comes on the first tick the character stops reporting a custom
				// animation.
				animComplete = !cc.IsPlayingCustomAnimation();
			}

			return animComplete ? TaskStatus.Success : TaskStatus.Running;
		}

		public override void OnReset()
		{
			character = null;
			animationClip = null;
			// OnReset writes the defaults into the existing shared variables instead of replacing
			// them.
			crossFadeTime.Value = 0.5f;
			duration.Value = -1f;
			waitForCompletion = true;
		}
	}
}
