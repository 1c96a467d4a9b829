/*
 * Shows or hides the game over UI through the scene's UiManager, which FindObjectOfType finds at
 * start. OnUpdate succeeds when a UiManager was found and fails otherwise.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskDescription("Show GameOver UI - uncheck to hide")]
    [TaskCategory("FenmeLin.UI")]
	public class ShowGameOverUI : Action
	{
		public SharedBool show = true;

		private UiManager _ui;

		public override void OnStart()
		{
			_ui = GameObject.FindObjectOfType<UiManager>();
			if (_ui != null)
			{                
				_ui.ShowGameOverUI(show.Value);
			}
		}

		public override TaskStatus OnUpdate()
		{
            return _ui != null ? TaskStatus.Success : TaskStatus.Failure;
		}

		public override void OnReset()
		{
			show = true;
		}
	}
}
