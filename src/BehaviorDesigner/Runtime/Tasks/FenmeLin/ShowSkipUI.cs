/*
 * Shows or hides the skip UI through the scene's UiManager and passes it two GameObjects, the
 * disable and enable targets for a skip. A null disable target falls back to the task's own
 * GameObject, while the enable target is passed exactly as given, even null. OnUpdate succeeds
 * only when a UiManager was found.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskDescription("Show Skip UI - uncheck to hide")]
    [TaskCategory("FenmeLin")]
	public class ShowSkipUI : Action
	{
		public SharedBool show = true;
        public SharedGameObject disableBehaviorOnSkip;
        public SharedGameObject enableBehaviorOnSkip;

		private UiManager _ui;
        private GameObject _disable;
        private GameObject _enable;

		public override void OnStart()
		{
            _disable = GetDefaultGameObject(disableBehaviorOnSkip.Value);
            _enable = enableBehaviorOnSkip.Value;
			_ui = GameObject.FindObjectOfType<UiManager>();
			if (_ui != null)
			{                
				_ui.ShowSkipUI(show.Value, _disable, _enable);
			}
		}

		public override TaskStatus OnUpdate()
		{
            return _ui != null ? TaskStatus.Success : TaskStatus.Failure;
		}

		public override void OnReset()
		{
            disableBehaviorOnSkip = null;
            enableBehaviorOnSkip = null;
			show = true;
		}
	}
}
