/*
 * Behavior-tree action that kills a character. With a clip set, it calls DieWithAnimation with
 * that clip, the cross-fade time and the duration; with no clip, it calls plain Die. The local
 * wait flag copies waitForCompletion at start. OnUpdate keeps the task Running while
 * IsPlayingDyingAnimation is true. The plain Die path clears wait, so it succeeds at once.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
 [TaskDescription("Play a custom animation for character")]
 [TaskCategory("FenmeLin.Character")]
public class Die : Action {
  public SharedGameObject character;
  public SharedFloat crossFadeTime = 0f;
  public SharedFloat duration = -1f;
  public SharedObject animationClip;
  public SharedBool waitForCompletion = true;

  CharacterControl cc;
  bool animComplete;
  bool wait;

  public override  void OnStart()
    {
        cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
        animComplete = true;
        wait = waitForCompletion.Value;
        if(cc != null) {
         if(waitForCompletion.Value)
          animComplete = false;
         AnimationClip anim = animationClip.Value as AnimationClip;
         if(animationClip.Value != null) {
           cc.DieWithAnimation(anim, crossFadeTime.Value, duration.Value);
         }
         else {
           cc.Die();
           // Waiting is turned off for this run only; the shared value is kept.
           wait = false;
              animComplete = true;
         }
        }
        else {
          // With no CharacterControl the error is only logged. animComplete stays true, so
          // OnUpdate returns Success on its first tick.
          Debug.LogError("FenmeLin.MoveTo error: character not found!");
        }
    }

  public override TaskStatus OnUpdate()
  {
      // Using the local copy instead of waitForCompletion lets the plain Die path skip waiting for
      // this run only.
      if(wait) {
       if(cc != null)
          animComplete = !cc.IsPlayingDyingAnimation();
      }
      return animComplete ? TaskStatus.Success: TaskStatus.Running;
  }

  public override void OnReset()
  {
    character = null;
    animationClip = null;
    crossFadeTime.Value = 0;
    duration.Value = -1f;
    waitForCompletion = true;
  }

}
}
