/*
 * Action that loads a named level on its first update and succeeds at once; an empty name is
 * replaced with the currently loaded level, so the level reloads.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskCategory("FenmeLin")]
	[TaskDescription("Load a level. Empty level name will reload current!")]
	public class LoadLevel : Action
	{
		public SharedString levelName;

		public override void OnStart()
		{
			// The current name is written back into the shared variable, so other users of that
			// variable see it and later runs keep reloading that level.
			if (string.IsNullOrEmpty(levelName.Value))
				levelName.Value = Application.loadedLevelName;
		}

		public override TaskStatus OnUpdate()
		{
			Application.LoadLevel(levelName.Value);
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			levelName = string.Empty;
		}
	}
}
