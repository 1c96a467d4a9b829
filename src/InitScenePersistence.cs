/*
 * Carries gadget counts, alarm time and stealth score between the scenes of one mission in static
 * fields. Awake fills them from MissionInfo on the mission's root level, or with a test loadout
 * when gadget_emp is negative. PersistLevelData copies the live values in before a level is left.
 * Start waits for the player to initialize, then InitLevelData applies the stored values to the
 * weapons, the alarm and the score.
 */
using System.Collections;
using System.Collections.Generic;
using LordaRel.Util;
using UnityEngine;

public class InitScenePersistence : MonoBehaviour {
    private CharacterControl _player;
    public  CharacterItem    empWeapon;
    public  CharacterItem    stunWeapon;

    public static int emp;
    public static int stun;
    public static int night;
    public static int thermo; 
    public static int map;
    public static int kungFu;
    public static float alarm;
    public static int stealthScore;
    
    // Use this for initialization
    private void Awake() {
        // A negative gadget_emp loads the test loadout and stores an empty root level, which Start
        // hands to GameManager as restartLevelName.
        if (MissionInfo.gadget_emp < 0) {
            LoadTestLoadout();
            StorageUtil.SetValue("gp.root-level", string.Empty);
        } else {
            // The statics are reset only when this scene matches gp.root-level, read with the
            // current scene name as fallback. Later scenes keep what PersistLevelData stored.
            if (Application.loadedLevelName == StorageUtil.GetValue("gp.root-level", Application.loadedLevelName)) {    
                emp         = MissionInfo.gadget_emp;
                stun        = MissionInfo.gadget_stun;
                night       = MissionInfo.gadget_gogglesNight;
                thermo      = MissionInfo.gadget_gogglesThermo;
                map         = MissionInfo.gadget_map;
                kungFu      = MissionInfo.gadget_kungFu;
                alarm       = 0f;
                stealthScore = 100;
            }
        }
    }

    /// <summary>
    /// Needs a SecuritySystemManager and a GameProgressBridge in the scene, and must run before the
    /// scene changes for the values to carry over.
    /// </summary>
    public void PersistLevelData() {
        emp    =  empWeapon.GetWeaponRemainingAmmo();
        stun   = stunWeapon.GetWeaponRemainingAmmo();

        var ssm = FindObjectOfType<SecuritySystemManager>();
        alarm = ssm.timeRemaining;
        
        var gpb = FindObjectOfType<GameProgressBridge>();
        stealthScore = gpb.stealthScore;
    }
    
    /// <summary>
    /// stealthScore starts fresh at 100, as on a mission's root level.
    /// </summary>
    private void LoadTestLoadout() {
        emp    = 2;
        stun   = 2;
        night  = 1;
        thermo = 1;
        map    = 1;
        kungFu = 1;
        alarm  = 0;
        stealthScore = 100;
    }
    
    // Use this for initialization
    private IEnumerator Start () {
        // set root-level
        FindObjectOfType<GameManager>().restartLevelName = StorageUtil.GetValue("gp.root-level", string.Empty);
        
        _player = GetComponent<CharacterControl>();
        
        // wait until the player is initialized, so the weapons are there to overwrite
        while (!_player.IsInitialized()) {
            yield return new WaitForEndOfFrame();
        }
        
        InitLevelData();
    }

    private void InitLevelData() {
        if (emp > 0) {
            // The EMP charge count becomes the weapon's maximum ammo.
            var gw = empWeapon.weaponObject.GetComponent<GunWeapon>();
            gw.MaxBulletAmmo = emp;

            // Two or more charges also lengthen the raycast by half, for example from 20 to 30.
            if (emp >= 2) {
                gw.RaycastMaxLength = gw.RaycastMaxLength * 1.5f;
            }
        } else {
            // With no charges, the weapon object is hidden and the item is removed from the
            // player, and the stun weapon below is handled the same way.
            empWeapon.weaponObject.gameObject.SetActive(false);
            _player.DeleteItem(empWeapon.id);
        }

        if (stun > 0) {
            var gw = stunWeapon.weaponObject.GetComponent<GunWeapon>();
            gw.MaxBulletAmmo = stun;
        } else {
            stunWeapon.weaponObject.gameObject.SetActive(false);
            _player.DeleteItem(stunWeapon.id);
        }

        // A positive saved alarm time resumes the alarm for that remaining time.
        if (alarm > 0) {
            var ssm = FindObjectOfType<SecuritySystemManager>();
            ssm.OnContinueAlarm(alarm);
        }
        
        // restore the persistent stealthscore (if we run a new game, it will be reset by GameProgress)
        var gpb = FindObjectOfType<GameProgressBridge>();
        gpb.stealthScore = stealthScore;
    }
}
