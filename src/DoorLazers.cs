using UnityEngine;
using LordaRel.Util;
using FenmeLin.SceneManagement;
using FenmeLin.Tween;

/// <summary>
/// The lasers are on only while no prop is in the NPC pass zone. They raise the alarm while on,
/// intact and occupied by a character.
/// </summary>
public class DoorLazers : MonoBehaviour {
    public GameObject rootLazers;
    public TriggerZone tzNPCLazerPass;
    public TriggerZone tzPlayer;

    private bool _isOn       = true;
    private bool isDestroyed = false;
    private bool isOptimizedOff = false;

    private SecuritySystemManager _ssm;
    
    // Use this for initialization
    private void Start() {
        _ssm = FindObjectOfType<SecuritySystemManager>();
    }

    // Update is called once per frame
    private void Update() {
        // If no one inside the lazer troll trigger, activate the lazers
        TurnOn(tzNPCLazerPass.PropsInZoneCount() == 0);

        // If player in lazer area and lazers are on, setoff alarms
        if (_isOn) {
            if (!isDestroyed) {
                if (tzPlayer.CharactersInZoneCount() > 0) {
                    // Called every frame while a character stays in the zone, not once per entry.
                    _ssm.OnSecurityLazerDetection(gameObject);
                }
            }
        }
    }
    
    /// <summary>
    /// Destroyed and optimized-off states override _isOn, so TurnOn cannot bring back destroyed
    /// lasers.
    /// </summary>
    public void KillLazers(bool killed) {
        isDestroyed = killed;
        UpdateLazersActive();
    }

    public void TurnOn(bool turnOn) {
        this._isOn = turnOn;
        UpdateLazersActive();
    }

    private void UpdateLazersActive() {
        if (isDestroyed || isOptimizedOff) {
            rootLazers.SetActive(false);
        } else {
            rootLazers.SetActive(_isOn);
        }
    }
}
