/*
 * While enabled, switches off every scene light, turns on every ObjectShaderFX and tells each
 * LightHandler that heat vision is on, and disabling reverses all three. Each object list is found
 * once and cached, so objects created later are not affected.
 */
using FenmeLin.MultiTag;
using UnityEngine;

public class HeatVision : MonoBehaviour {
    private ObjectShaderFX[] _heats;
    private Light[] lights;
    private Light[] lightsOn;
    private LightHandler[] lightHandlers;
    
    private void OnEnable() {
        if (_heats == null) {
            _heats = FindObjectsOfType<ObjectShaderFX>();
        }

        EnableLights(false);
        FixLightHandler(true);
        foreach (var h in _heats) {
            h.enabled = true;
        }
    }
    
    private void OnDisable() {
        // The cached lights that were on before heat vision are switched on again.
        EnableLights(true);
        FixLightHandler(false);
        foreach (var h in _heats) {
            h.enabled = false;
        }
    }

    private void EnableLights(bool enable) {
        if (lights == null) {
            lights = FindObjectsOfType<Light>();
        }

        // Only lights that are on when switching off are saved, so restoring leaves lights that
        // were already off unchanged.
        if (!enable) lightsOn = System.Array.FindAll(lights, l => l.enabled);
        foreach (var l in enable ? lightsOn : lights) {
            l.enabled = enable;
        }
    }
    
    private void FixLightHandler(bool heatOn) {
        if (lightHandlers == null) {
            lightHandlers = FindObjectsOfType<LightHandler>();
        }

        foreach (var lh in lightHandlers) {
            lh.HeatVision(heatOn);
        }
    }
}
