/*
 * Action that starts a camera fade to a colour and can hold the tree in Running until the
 * CameraManager reports the fade finished. OnStart starts the fade once, and OnUpdate then polls
 * IsFading when waiting is enabled.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskCategory("FenmeLin")]
	[TaskDescription("Fade the screen to color")]
	public class FadeToColor : Action
	{
		public SharedFloat transitionTime = 1;
		public SharedColor color = Color.black;
		public SharedBool waitForCompletion = true;

		CameraManager camMan;
		bool moveComplete;


		public override void OnStart()
		{
			camMan = GameManager.instance.GetCameraManager();
			// moveComplete starts true, so a task that does not wait succeeds on its first update.
			moveComplete = true;

			if (waitForCompletion.Value) moveComplete = false;

			if (camMan != null)
			{
				camMan.FadeTo(color.Value, transitionTime.Value);
			}
			else
				Debug.LogError("FenmeLin.FadeToColor error: no CameraManager found!");
		}

		public override TaskStatus OnUpdate()
		{
			if (waitForCompletion.Value)
			{
				// A finished fade is detected only by IsFading turning false; until then the task
				// keeps returning Running.
				if (camMan != null) moveComplete = !camMan.IsFading();
			}
			return (moveComplete ? TaskStatus.Success : TaskStatus.Running);
		}

		public override void OnReset()
		{
			transitionTime = 1;
			color = Color.black;
			waitForCompletion = true;
		}
	}
}
