/*
 * Behavior-tree action that cancels a camera switch on the CameraManager of the GameManager
 * singleton, in OnStart. It then succeeds if a manager was found and fails otherwise.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
  [BehaviorDesigner.Runtime.Tasks.TaskDescription("Cancel switch between cams.")]
  [BehaviorDesigner.Runtime.Tasks.TaskCategory("FenmeLin")]
public class CancelSwitchCamera : Action {

  CameraManager camMan;



    public override void OnStart()
    {
      camMan = GameManager.instance.GetCameraManager();
      if(camMan != null) {
        camMan.CancelSwitch();
      }
      else {
        Debug.LogError("FenmeLin.CancelSwitchCamera error: no CameraManager found!");
      }
    }


    public override TaskStatus OnUpdate()
    {
      // camMan keeps the value from OnStart, so the result only reports whether the cancel call
      // was made.
      return camMan != null ? TaskStatus.Success : TaskStatus.Failure;
    }

    public override void OnReset()
    {
      
    }
  }
}
