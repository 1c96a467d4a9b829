/*
 * Behavior-tree action that passes the block flag to the GameManager singleton once, in OnStart.
 * It succeeds when that singleton exists and fails otherwise.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[BehaviorDesigner.Runtime.Tasks.TaskDescription("Blocks All Game User Input")]
	[BehaviorDesigner.Runtime.Tasks.TaskCategory("FenmeLin")]
public class BlockAllGameInput : Action {
	public SharedBool block = true;



		public override void OnStart()
    {
			if(GameManager.instance != null) {
				GameManager.instance.BlockAllGameInput(block.Value);
			}
    }


    public override TaskStatus OnUpdate()
    {
	    // The singleton is checked again at update time, so the result reflects it now, not as it
	    // was in OnStart.
	    return GameManager.instance != null ? TaskStatus.Success : TaskStatus.Failure;
    }

		public override void OnReset()
    {
    	block = true;
    }
	}
}
