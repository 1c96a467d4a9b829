/*
 * Behavior-tree action that forwards the block and cancelCurrent flags to a character's
 * CharacterControl. The component is looked up in OnStart. The call is made on the first OnUpdate,
 * which ends the task at once.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[BehaviorDesigner.Runtime.Tasks.TaskCategory("FenmeLin.Character")]
	[BehaviorDesigner.Runtime.Tasks.TaskDescription("Block incoming orders of a character")]
public class BlockOrders : Action {
	public SharedGameObject character;
    public SharedBool block = true;
    public SharedBool cancelCurrent = false;
	  CharacterControl cc;

	  public override void OnStart()
    {
        cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();	
    }

   	public override TaskStatus OnUpdate()
  	{
	 		// A character without CharacterControl yields Failure and no call is made.
	 		if(cc == null)
	 			return TaskStatus.Failure;
      cc.BlockOrders(block.Value, cancelCurrent.Value);  
	 		return TaskStatus.Success;
  	}

    public override void OnReset()
    {
        character = null;
        block = true;
        cancelCurrent = false;
    }
	}
}
