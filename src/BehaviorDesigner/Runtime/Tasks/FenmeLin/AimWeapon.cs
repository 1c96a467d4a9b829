/*
 * Behavior-tree action that makes a character aim its weapon at a target GameObject. OnStart does
 * one of three things: it starts aiming, it does nothing if the character is already aimed at that
 * target, or it stops a different aim and sets reaim. OnUpdate restarts the aim once the old one
 * has ended. If waiting is on, it then stays Running until the character aims at the target. The
 * flags failed, reaim and animComplete carry this state from OnStart to OnUpdate.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
  [TaskCategory("FenmeLin.Character")]
  [TaskDescription("Aim selected character weapon")]
  public class AimWeapon : Action {
    public SharedGameObject character;
    public SharedGameObject target;
    public SharedBool waitForCompletion = true;

    private CharacterControl cc;
    private GameObject cctarget;
    private bool animComplete;
    private bool failed;
    private bool reaim;

    public override void OnStart()
    {
      cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
      if(target.Value != null) {
        cctarget = target.Value;
      }
      else {
        cctarget = null;
      }
      animComplete = true;
      failed = false;
      reaim = false;
      if(cc != null) {
        if(waitForCompletion.Value)
          animComplete = false;
        if(cc.IsAimingWeapon()) {
          // When the character is already aimed at this target, no order is issued. If waiting is
          // on, OnUpdate still confirms the aim with IsAimingWeaponAt.
          if(cc.IsAimingWeaponAt(cctarget))
            return;
          reaim = true;
          cc.StopAimWeapon();
        }
        else if(cc.CanAimWeapon(cctarget)) {
          cc.AimWeapon(cctarget);
        }
        else failed = true;
      }
      else {
        failed = true;
        Debug.LogError("FenmeLin.AimWeapon error: character not found!");
      }
    }

    public override TaskStatus OnUpdate()
    {
      if(failed)
        return TaskStatus.Failure;
      else if(reaim) {
        // The task stays Running while the old aim is still ending. The new aim is issued on the
        // first tick that IsAimingWeapon is false, or the task fails if CanAimWeapon refuses.
        reaim = cc.IsAimingWeapon();
        if(!reaim) {
          if(cc.CanAimWeapon(cctarget)) {
            cc.AimWeapon(cctarget);
          }
          else {
            failed = true;
            return TaskStatus.Failure;
          }
        }
        return TaskStatus.Running;
      }
      if(waitForCompletion.Value)
        animComplete = cc.IsAimingWeaponAt(cctarget);
      return animComplete ? TaskStatus.Success: TaskStatus.Running;
    }

    public override void OnReset()
    {
      character = null;
      target = null;
      waitForCompletion = true;
    }
  }
}
