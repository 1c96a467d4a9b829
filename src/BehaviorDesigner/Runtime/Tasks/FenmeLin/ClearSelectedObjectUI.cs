/*
 * Behavior-tree action that finds the scene's UiManager and passes null to its SelectObject. It
 * succeeds whether or not a UiManager exists.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskDescription("Clear any selected scene object.")]
	[TaskCategory("FenmeLin.UI")]
	public class ClearSelectedObjectUI : Action {
		UiManager _ui;
		public override void OnStart()
		{
			_ui = GameObject.FindObjectOfType<UiManager>();
			if(_ui!=null)
				_ui.SelectObject(null);
		}
		public override TaskStatus OnUpdate()
		{
			return TaskStatus.Success;
		}
	}
}
