using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskDescription("Select object to be highlighted in UI (as if user clicked item)")]
    [TaskCategory("FenmeLin.UI")]
	public class SelectObjectUI : Action
	{
		public SharedGameObject selectObject;

		private UiManager _ui;
		private bool _selected;

		public override void OnStart()
		{
			// A null selection falls back to the task's own GameObject; the shared value is kept.
			GameObject go = GetDefaultGameObject(selectObject.Value);
			_ui = GameObject.FindObjectOfType<UiManager>();
			_selected = false;
			if (_ui != null)
			{                
				_selected = _ui.SelectObject(go);
			}
		}

		public override TaskStatus OnUpdate()
		{
            // Failure also results when no UiManager exists.
            return _selected ? TaskStatus.Success : TaskStatus.Failure;
		}

		public override void OnReset()
		{
			selectObject = null;
		}
	}
}
