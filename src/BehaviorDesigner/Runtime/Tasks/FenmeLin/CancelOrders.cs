/*
 * Behavior-tree action that cancels a character's orders in OnStart. Three flags choose whether
 * weapon selection, aiming and dragging are cancelled too. If waiting is on, OnUpdate stays
 * Running until HasActiveOrders reports nothing left for the same flags; otherwise it succeeds at
 * once. A missing CharacterControl logs an error and fails.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
 [TaskCategory("FenmeLin.Character")]
 [TaskDescription("Cancel the order of a character")]
 public class CancelOrders : Action {
  public SharedGameObject character;
  public SharedBool includeWeaponSelect = false;
  public SharedBool includeAim = false;
  public SharedBool includeDrag = false;
  public SharedBool waitForCompletion = true;
  private CharacterControl cc;
  private bool cancelComplete;
  public override void OnStart()
    {
        cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>(); 
        cancelComplete = false;
        if(cc != null) {
         cc.CancelOrders(includeWeaponSelect.Value, includeAim.Value, includeDrag.Value);
        }
        else {
          Debug.LogError("FenmeLin.CancelOrders error: character not found!");
        }
    }
    public override TaskStatus OnUpdate()
  {
      if(cc == null)
        return TaskStatus.Failure;
      if(waitForCompletion.Value) {
        // The same three flags are passed here as to CancelOrders, so the check covers what was
        // cancelled.
        if(!cc.HasActiveOrders(true,includeWeaponSelect.Value, includeAim.Value, includeDrag.Value)) {
          // Once set, cancelComplete stays true until the next OnStart. A later order therefore
          // does not turn the task back to Running.
          cancelComplete = true;
        }
      }
      else {
        cancelComplete = true;
      }
      return cancelComplete ? TaskStatus.Success: TaskStatus.Running;
  }

  public override void OnReset()
  {
    character = null;
    includeWeaponSelect = false;
    includeAim = false;
    includeDrag = false;
    waitForCompletion = true;
  }
 }
}
