/*
 * Calls LevelComplete on the GameManager singleton once at start. OnUpdate succeeds only while
 * that singleton exists and fails otherwise.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskCategory("FenmeLin")]
	[TaskDescription("Set Level Complete")]
    public class SetLevelComplete : Action
    {
        public override void OnStart()
        {
			if (GameManager.instance != null)
			{
				GameManager.instance.LevelComplete();
			}
        }

		public  override TaskStatus OnUpdate()
		{
			return GameManager.instance != null ? TaskStatus.Success : TaskStatus.Failure;
		}
    }
}
