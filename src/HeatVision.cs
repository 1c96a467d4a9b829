using FenmeLin.MultiTag;
using UnityEngine;

/// <summary>
/// While enabled, all lights are off, light handlers are in heat mode and the shader effects run.
/// OnDisable reverses all three.
/// </summary>
public class HeatVision : MonoBehaviour {
    private ObjectShaderFX[] _heats;
    private Light[] lights;
    private LightHandler[] lightHandlers;
    
    private void OnEnable() {
        // Objects are gathered once, so anything spawned after the first enable is not affected.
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
        // Every cached light is switched on, whatever state it had before heat vision.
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

        foreach (var l in lights) {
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
