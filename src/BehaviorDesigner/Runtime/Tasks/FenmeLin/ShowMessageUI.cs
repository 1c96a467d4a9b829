/*
 * Displays an in-game message, with an optional sprite icon, through the GameManager's UiManager
 * and can wait while the message is on screen. OnStart shows the message and decides whether to
 * wait. OnUpdate then polls IsShowingMessage until it turns false.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskCategory("FenmeLin")]
	[TaskDescription("Show in-game message.")]
    public class ShowMessageUI : Action
	{
		public SharedString message; 
		public SharedFloat displayTime = 0f;
		public SharedBool waitForCompletion = false;
		public SharedObject icon;

		private bool showComplete;
		private UiManager uim;

        public override void OnStart()
        {
			uim = GameManager.instance.GetUiManager();
            if (icon.Value != null)
            {
                // The stored object is cast directly to Sprite, so it must hold a Sprite.
                uim.ShowMessage((Sprite)icon.Value, message.Value, displayTime.Value);
            }
            else
            {
                uim.ShowMessage(message.Value, displayTime.Value);
            }
            showComplete = true;
            // Waiting needs both the flag and a positive displayTime; for example, displayTime 0
            // with waitForCompletion set still succeeds at once.
            if (waitForCompletion.Value && displayTime.Value > 0f) showComplete = false;
        }
	
		public  override TaskStatus OnUpdate()
		{
			// Once showComplete is true it is not re-read, so a later message does not put the
			// task back into Running.
			if (!showComplete) showComplete = !uim.IsShowingMessage();
			return showComplete ? TaskStatus.Success : TaskStatus.Running;
		}

        public override void OnReset()
        {
            message = string.Empty;
            displayTime = 0f;
            waitForCompletion = false;
        }
    }
}
