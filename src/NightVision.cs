/*
 * While enabled, sets the ambient light to full-intensity green, switches off every scene light
 * and enables an attached CameraFilterPack_NightVisionFX if there is one. Disabling restores the
 * saved ambient colour, intensity and lights, and turns the filter off. The light list is gathered
 * once in Awake, so lights created later are not touched.
 */
using UnityEngine;

[AddComponentMenu ("Image Effects/Night Vision")]
[ExecuteInEditMode]
public class NightVision : MonoBehaviour {
    public Shader shader;
    public Color luminence;
    public float noiseFactor = .005F;
    
    Material mat;
    private Light[] lights;
    private Light[] lightsOn;
    
    private Color memColor;
    private float memIntensity;

    private CameraFilterPack_NightVisionFX _nv;
    
    //Called when start
    void Awake () {
        lights = FindObjectsOfType<Light>();
        _nv    = GetComponent<CameraFilterPack_NightVisionFX>();
        // The filter stays off until night vision is enabled.
        if (_nv) {
            _nv.enabled = false;
        }

    }
    
    private void EnableLights(bool enable) {
        // Remembers only lights that are on at switch-off, so restoring leaves already-off lights
        // off.
        if (!enable) lightsOn = System.Array.FindAll(lights, l => l.enabled);
        foreach (var l in enable ? lightsOn : lights) {
            l.enabled = enable;
        }
    }
    
    //Called when -Start()
    void Start () {}
    
    //Called when enabled
    void OnEnable(){
        // Ambient settings are saved before they are overwritten, so OnDisable can put them back.
        memColor                  = RenderSettings.ambientLight;
        memIntensity              = RenderSettings.ambientIntensity;
        RenderSettings.ambientIntensity = 1;
        RenderSettings.ambientLight     = Color.green;
        EnableLights(false);
        if (_nv) {
            _nv.enabled = true;
        }

    }
 
    //Called when disabled
    void OnDisable() {
        RenderSettings.ambientIntensity = memIntensity;
        RenderSettings.ambientLight     = memColor;
        EnableLights(true);
        if (_nv) {
            _nv.enabled = false;
        }
    }
}
