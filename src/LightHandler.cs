/*
 * Drives one scene light: it rates how strongly the light hits a character, animates its intensity
 * and plays its destruction. CalcLightOnPlayer returns 0, 0.5 or 1 from the head's distance to the
 * LightDetectionManager and, optionally, a raycast back to the light. Wobble and flicker run as
 * coroutines started by name from OnEnable or OnAlarmed. A PropControl hit stops them and runs
 * DestroyLight. TurnOn switches intensity and alive/dead models and raises OnChangeState, and
 * every instance sits in a static list while it exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using HeavyDutyInspector;
using FenmeLin.MultiTag;



public class LightHandler : MonoBehaviour 
{
    //Static source
    public bool isStaticSource = false;

    //Security Camera
    public bool isSecurityCam = false;

    /// <summary>
    /// When set, SecuritySystemManager's alarm handling leaves this light's color and wobble
    /// untouched.
    /// </summary>
    public bool blockAlarmEffect = false;

    [HideConditional("isStaticSource", false)]
    public Light attachedLight = null;
    
    public LightDetectionManager lightDetection;

    //Animation
    //if these are provided, the light will play dead model etc 
    [HideConditional("isStaticSource", false)]
    public GameObject modelAlive;

    [HideConditional("isStaticSource", false)]
    public GameObject modelDead;

    [HideConditional("isStaticSource", false)]
    public GameObject modelHeat;


    //Light randomization
    [HideConditional("isStaticSource", false)]
    public float intensityWobble = 0;
    [HideConditional("isStaticSource", false)]
    public float intensityWobbleSpeed = 1f;
    [HideConditional("isStaticSource", false)]
    public bool flicker = false;
    /// <summary>
    /// Intensity read in Awake; TurnOn(true) restores it and the wobble climbs back up to it.
    /// </summary>
    float intesityOrig;

    //state
    GameManager _gm;
    /// <summary>
    /// Set by onHit and never cleared here; it makes IsOn false for non-static lights and stops
    /// OnEnable and OnAlarmed from restarting effects.
    /// </summary>
    bool died;
    /// <summary>
    /// Original parent of modelHeat, saved in Awake so HeatVision(false) can reattach it.
    /// </summary>
    Transform _parentModelHeat;
    bool currentlyOn = true;

    /// <summary>
    /// Raised by TurnOn on every switch, including each flicker and destruction step; Location
    /// listens to it.
    /// </summary>
    public event System.Action<bool> OnChangeState;

	void Awake () 
    {
        if (attachedLight)
        {
            intesityOrig = attachedLight.intensity;
        }

        PropControl pc = GetComponent<PropControl>();
        if (pc)
        {
            // Any PropControl hit on this object destroys the light through onHit.
            pc.OnHit += onHit;
        }

        _gm = FindObjectOfType<GameManager>();
        _allLights.Add(this);

        if (modelHeat)
        {
            _parentModelHeat = modelHeat.transform.parent;
            // The heat model starts hidden and under its parent.
            HeatVision(false);
        }
	}
	
    public float CalcLightOnPlayer(CharacterControl cc)
    {
        // Uses IsOn(false), so a flickering light in its off step gives no light.
        if (!IsOn(false)) return 0f;

        // Distance runs from the detection object to the head. With radius 5 and margin 0.8: 3 m
        // gives 1, 4.5 m gives 0.5, 6 m gives 0.
        float r = lightDetection.lightRadius;
        Vector3 posLight = lightDetection.transform.position;
        float dist = Vector3.Distance(cc.GetPositionHead(), posLight);
        if (dist <= r)
        {
            if (lightDetection.raycastLight)
            {
                // do a raycast
                posLight = transform.position;
                Vector3 dirToCharacter = posLight - cc.GetPositionHead();

                Debug.DrawRay(cc.GetPositionHead(), dirToCharacter, Color.yellow, 2);

                RaycastHit hit;

                LayerMask mask = 1 << 8;
                mask= ~mask;

                if (Physics.Raycast(cc.GetPositionHead(), dirToCharacter.normalized, out hit, Mathf.Infinity, mask))
                {
                    LightHandler lh = hit.collider.gameObject.GetComponent<LightHandler>();
                    if (lh != null)
                    {
                        //Character visible by light
                        if (dist <= (lightDetection.lightRadius - lightDetection.marginHighIntensity))
                        {
                            return 1f;
                        }
                        else
                        {
                            return 0.5f;
                        }

                    }
                }
            }
            else
            {
                if (dist <= (lightDetection.lightRadius - lightDetection.marginHighIntensity))
                {
                    return 1f;
                }
                else
                {
                    return 0.5f;
                }
            }
        }

        return 0f;
    }

    void OnDestroy()
    {
        _allLights.Remove(this);
    }

    /// <summary>
    /// Play effect for alarmed etc
    /// </summary>
    public void OnAlarmed()
    {    
        if ( !died && enabled && gameObject.activeInHierarchy && intensityWobble > 0)
        {
            // Stopping first restarts a running wobble rather than adding a second instance, so
            // the new target and speed take effect.
            StopCoroutine("WobbleIntensity");
            StartCoroutine("WobbleIntensity");
       }
    }

	void OnEnable () 
    {
        if ( !died )
        {
            // Wobble takes precedence; flicker runs only for lights without wobble.
            if (intensityWobble > 0)
            {
                StartCoroutine("WobbleIntensity");
            }
            else if (flicker)
            {
                StartCoroutine("FlickerIntensity");
            }
        }
	}

    IEnumerator FlickerIntensity()
    {
        while (true)
        {
            // Loops until onHit stops it, with off and on steps of 0.01–0.25 s each.
            TurnOn(false);
            yield return new WaitForSeconds(Random.Range(0.01f, 0.25f));
            TurnOn(true);
            yield return new WaitForSeconds(Random.Range(0.01f, 0.25f));
        }
    }

    IEnumerator WobbleIntensity()
    {
        // Target is fixed at start: intensity 2 with wobble 0.5 gives 1. At speed 5 it falls 5
        // units per second to 1, rises back to the Awake intensity, and repeats.
        float targetIntensity = attachedLight.intensity * intensityWobble;
        while (true)
        {
            while (attachedLight.intensity > targetIntensity)
            {
                attachedLight.intensity -= Time.deltaTime * intensityWobbleSpeed;
                yield return new WaitForEndOfFrame();
            }

            while (attachedLight.intensity < intesityOrig)
            {
                attachedLight.intensity += Time.deltaTime * intensityWobbleSpeed;
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForEndOfFrame();
        }
    }

    void onHit(int damage)
    {
        died = true;
        currentlyOn = false;
        StopCoroutine("WobbleIntensity");
        StopCoroutine("FlickerIntensity");
        StartCoroutine(DestroyLight());
    }

    void TurnOn(bool turnOn)
    {
        attachedLight.intensity = (turnOn) ? intesityOrig : 0;
        
        if (modelAlive && modelDead)
        {
            modelAlive.SetActive(turnOn);
            modelDead.SetActive(!turnOn);
        }

        currentlyOn = turnOn;

        if (OnChangeState != null)
        {
            OnChangeState(turnOn);
        }
    }

    public bool IsOn(bool ignoreFlicker)
    {
        if (isStaticSource) return true;

        if (died) return false;
        
        if (currentlyOn) return true;

        // Reached only by a live light that is momentarily off, as in a flicker step; passing true
        // counts that as on.
        return ignoreFlicker;
    }

    IEnumerator DestroyLight()
    {
        float intens = attachedLight.intensity;

        //Stop searchlight section
        if (isSecurityCam)
        {
            AutoPan ap = GetComponent<AutoPan>();
            AudioSource audioS = GetComponent<AudioSource>();
            if (audioS)
            {
                audioS.Stop();
                audioS.enabled = false;
            }
            if (ap) ap.enabled = false;
        }

        TurnOn(false);
        yield return new WaitForSeconds(0.1f);

        // Six rounds of off, on, off with 0.01–0.1 s waits, ending off.
        for (int i = 0; i < 6 ;i++ )
        {
            TurnOn(false);
            yield return new WaitForSeconds(Random.Range(0.01f, 0.1f));
            TurnOn(true);
            yield return new WaitForSeconds(Random.Range(0.01f, 0.1f));
            TurnOn(false);
        }

        RecalcGuardVisibility();
    }

    public static List<LightHandler> GetAllLights()
    {
        return _allLights;
    }

    void RecalcGuardVisibility()
    {

        System.Collections.ObjectModel.ReadOnlyCollection<GameObject> guards = Tags.FindGameObjectsWithTag("DeadGuard");

        foreach (GameObject guard in guards)
        {
            CharacterControl cc = guard.GetComponent<CharacterControl>();

            // Each DeadGuard needs a CharacterControl; its body position is checked against the
            // detection radius.
            float d = Vector3.Distance(cc.GetPosition(), lightDetection.transform.position);
            if (d <= lightDetection.lightRadius)
            {
                // DontRequireReceiver avoids an error when no script handles the message.
                guard.SendMessage("RecalculateRagdollVisibility", SendMessageOptions.DontRequireReceiver);
            }
        }

    }

    /// <summary>
    /// Shared by all instances; GetAllLights returns this list itself, not a copy.
    /// </summary>
    static List<LightHandler> _allLights = new List<LightHandler>();

    public void HeatVision(bool heatOn)
    {
        if (modelHeat)
        {
            if (heatOn)
            {
                
                // Detached from its parent while shown, so the parent's transform and active state
                // no longer affect it.
                modelHeat.transform.parent = null;
                modelHeat.SetActive(true);
            }
            else
            {
                modelHeat.SetActive(false);
                modelHeat.transform.parent = _parentModelHeat;
            }
        }
    }

}
