/*
 * Tags its object LocationLight or LocationDark from an optional LightHandler and keeps the tag
 * current through the light's OnChangeState event until destroyed. With no light assigned it stays
 * LocationDark.
 */
using UnityEngine;
using FenmeLin.MultiTag;

public class Location : MonoBehaviour 
{
    public LightHandler withinLight;

	// Use this for initialization
	void Start () 
    {
        if (withinLight)
        {
            SetLocationTag(withinLight.IsOn(true));
            withinLight.OnChangeState += OnLightChange;
        }
        else
        {
            SetLocationTag(false);
        }
	}

    void OnDestroy()
    {
        if (withinLight)
        {
            withinLight.OnChangeState -= OnLightChange;
        }
    }

    private void OnLightChange(bool lightOn)
    {
        // Re-reads IsOn(true) rather than using the argument, so a flicker-off step keeps the
        // light tag while a destroyed light turns dark.
        SetLocationTag(withinLight.IsOn(true));
    }

    void SetLocationTag(bool lightOn)
    {
        // Both tags are removed first, so exactly one remains after each call.
        Tags.RemoveTag(this.gameObject, "LocationDark");
        Tags.RemoveTag(this.gameObject, "LocationLight");

        if (lightOn)
        {
            Tags.AddTag(this.gameObject, "LocationLight");
        }
        else
        {
            Tags.AddTag(this.gameObject, "LocationDark");
        }
    }
}
