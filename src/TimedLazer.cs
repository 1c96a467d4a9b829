/*
 * Cycles a laser root off for timeOff and on for timeOn. On every frame where the lasers are on
 * and not destroyed and tzPlayer holds a character, it reports a laser detection to
 * SecuritySystemManager, whose StartAlarm absorbs repeat reports.
 */
using UnityEngine;
using System.Collections;
using FenmeLin.MultiTag;

public class TimedLazer : MonoBehaviour 
{
    public GameObject rootLazers;
    public TriggerZone tzPlayer;
    public float timeOff = 1;
    public float timeOn = 1;

	bool isOn = true;
	bool isDestroyed;
    bool isOptimizedOff;
	SecuritySystemManager _ssm;

	// Use this for initialization
	void Start () 
    {
		_ssm = FindObjectOfType<SecuritySystemManager>();
        StartCoroutine(ToggleLazer());
	}

	IEnumerator ToggleLazer()
	{
		// With either time at zero or below, the loop never runs and nothing is toggled.
		while (timeOff > 0 && timeOn > 0)
		{
			if (timeOff > 0)
			{
				TurnOn(false);
				yield return new WaitForSeconds(timeOff);
			}
			
			if (timeOn > 0)
			{
				TurnOn(true);
				yield return new WaitForSeconds(timeOn);
			}
		}
		yield return new WaitForEndOfFrame();
	}

	void Update()
	{
        if (isOn && !isDestroyed && tzPlayer.CharactersInZoneCount() > 0)
		{
			_ssm.OnSecurityLazerDetection(this.gameObject);
		}
    }

	public void KillLazers(bool killed)
	{
		isDestroyed = killed;
		UpdateLazersActive();
	}

	public void TurnOn(bool turnOn)
	{
		isOn = turnOn;
		UpdateLazersActive();
	}

    private void UpdateLazersActive()
    {
        // Destroyed or optimized-off hides the lasers whatever isOn says.
        if (isDestroyed || isOptimizedOff)
        {
            rootLazers.SetActive(false);
        }
        else
        {
            rootLazers.SetActive(isOn);
        }
    }
}
