/*
 * Keeps the night-vision and heat-vision effects exclusive by toggling their components, and both
 * start disabled. Turning one on first turns the other off, so the lights it switched off are
 * restored before the newly enabled effect records which lights are on.
 */
using UnityEngine;

public class GoggleManager : MonoBehaviour {
    private NightVision _nightVision;
    private HeatVision  _heatVision;

    // Use this for initialization
    private void Start() {
        _nightVision = FindObjectOfType<NightVision> ();
        _heatVision  = FindObjectOfType<HeatVision> ();
        _nightVision.enabled = false;
        _heatVision.enabled  = false;
    }

    public void EnableNightVision(bool isEnabled) {
        if (isEnabled && _heatVision.enabled) {
            EnableHeatVision (false);
        }
        _nightVision.enabled = isEnabled;
    }
    
    public void EnableHeatVision(bool isEnabled) {
        if (isEnabled && _nightVision.enabled) {
            EnableNightVision (false);
        }
        _heatVision.enabled = isEnabled;
    }
    
    /// <summary>
    /// Each effect is switched off only if it is on, and the other is left alone.
    /// </summary>
    public void DisableAll() {
        if (IsHeatVisionEnabled()) {
            EnableHeatVision (false);
        }
        if (IsNightVisionEnabled()) {
            EnableNightVision (false);
        }
    }
    
    public bool IsNightVisionEnabled() {
        return _nightVision.enabled;
    }
    
    public bool IsHeatVisionEnabled() {
        return _heatVision.enabled;
    }
}
