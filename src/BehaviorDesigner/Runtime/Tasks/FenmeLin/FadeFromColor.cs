/*
 * Behavior-tree action that starts a screen fade from a color over transitionTime, through the
 * CameraManager of the GameManager singleton. With waitForCompletion on, it stays Running while
 * IsFading is true; otherwise it succeeds on its first update.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskDescription("Fade the screen from a color")]
  [TaskCategory("FenmeLin")]
public class FadeFromColor : Action {
	public SharedFloat transitionTime = 1f;
  public SharedColor color = Color.black;
  public SharedBool waitForCompletion = true;
	  bool moveComplete;
  CameraManager camMan;

  	public override void OnStart()
    {
       camMan = GameManager.instance.GetCameraManager();
       moveComplete = true;
       if(waitForCompletion.Value) {
        moveComplete = false;
       }
       if(camMan != null) {
 				 camMan.FadeFrom(color.Value, transitionTime.Value);
       }
       else {
         Debug.LogError("FenmeLin.FadeToColor error: no CameraManager found!");
       }
    }


    public override TaskStatus OnUpdate()
    {
      if(waitForCompletion.Value) {
       // If no CameraManager was found, moveComplete stays false, so a task with waiting on keeps
       // returning Running.
       if(camMan != null)
        moveComplete =! camMan.IsFading();
      }
     return moveComplete ? TaskStatus.Success: TaskStatus.Running;
    }

    public override void OnReset()
    {
    	transitionTime = 1f;
    	color = Color.black;
    	waitForCompletion = true;
    }
	}
}
