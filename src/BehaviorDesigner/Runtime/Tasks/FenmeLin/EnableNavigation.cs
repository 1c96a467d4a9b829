/*
 * Behavior-tree action that passes enableNavigation to a character's CharacterControl. The
 * component is fetched in OnStart. The call is made on the first OnUpdate, which then succeeds, or
 * fails without a call when the component is missing.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
  [BehaviorDesigner.Runtime.Tasks.TaskDescription("Enables/disables the navigation of a character")]
  [BehaviorDesigner.Runtime.Tasks.TaskCategory("FenmeLin.Character")]
public class EnableNavigation : Action {
	public SharedGameObject character;
  public SharedBool enableNavigation = true;
	  CharacterControl cc;

    public override void OnStart()
    {
      cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
    }

  public override TaskStatus OnUpdate()
  {
 		if(cc == null)
 			return TaskStatus.Failure;
      cc.EnableNavigation(enableNavigation.Value);
			return TaskStatus.Success;
  }

    public override void OnReset()
    {
      character = null;
      enableNavigation = true;
    }

}
}
