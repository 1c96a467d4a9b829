/*
 * Runs the level's alarm. Camera, laser and guard detections all go through StartAlarm, which
 * charges the stealth score at most once per five-second window. Only the first alarm enables the
 * onAlarmed behaviour tree, starts a countdown from secondsToCloseDown, shows the alarm UI, plays
 * the siren sequence and turns the lights red. Update counts down while play runs and calls
 * GameOver below zero. OnContinueAlarm restores an alarm with a given remaining time but without
 * score hit, siren or behaviour tree.
 */
using UnityEngine;
using System.Collections;
using FenmeLin.MultiTag;

public class SecuritySystemManager : MonoBehaviour 
{
    private AudioSource _as;

    public AudioClip audioAmbientStealth;
    public AudioClip audioAmbientAlarmed;
    public AudioSource audioAlarm;

    public BehaviorDesigner.Runtime.BehaviorTree onAlarmed;

    private RoomManager _rm;
    private GameObject _rootAlarmedUI;
    private UnityEngine.UI.Text _alarmedTitle;
    private UnityEngine.UI.Text _alarmedTime;

    private bool _alarmOn;
    
    [HideInInspector]
    public float timeRemaining;

    private bool blockScoreImpact;

    private GameManager _gm;

    public int secondsToCloseDown = 120;

    
    string alarmedInfo = "DETECTED BY SECURITY CAM";

    /// <summary>
    /// Needs scene objects named AlarmedUI, AlarmedUI_Title and AlarmedUI_Time; the UI root stays
    /// hidden until an alarm starts.
    /// </summary>
    void Awake()
    {
        _gm = FindObjectOfType<GameManager>();
        _as = GetComponent<AudioSource>();
        _rm = FindObjectOfType<RoomManager>();
        _rootAlarmedUI =  GameObject.Find("AlarmedUI");
        _alarmedTitle = GameObject.Find("AlarmedUI_Title").GetComponent<UnityEngine.UI.Text>();
        _alarmedTime = GameObject.Find("AlarmedUI_Time").GetComponent<UnityEngine.UI.Text>();
        _rootAlarmedUI.SetActive(false);

        PlayAudioStealth();
    }

    void Update()
    {
        if (_alarmOn)
        {
            // Pause, game over and level complete freeze the countdown.
            if (!_gm.IsGameOver() && !_gm.IsLevelComplete() && !_gm.IsPaused())
            {
                timeRemaining -= Time.deltaTime;
                _alarmedTime.text = "" + FormatTimeRemaining();
            }

            if (timeRemaining < 0 && !_gm.IsGameOver() && !_gm.IsLevelComplete())
            {
                
                _gm.GameOver();
            }
        }
    }

    string FormatTimeRemaining()
    {
        string str = "";
        // Examples: 125.7 gives "02:05", 45.3 gives "00:45", 7.9 gives "00:07" and any negative
        // value "00:00"; seconds are truncated.
        if (timeRemaining > 60)
        { 
            int min = (int)(timeRemaining/60);
            if (min < 10)
            {
                str += "0";
            }
            str +=  "" + min;

            str += ":";
            int sec = (int)(timeRemaining - (min * 60));
            if (sec < 10)
            {
                str += "0";
            }
            str += sec;
        }
        else if (timeRemaining < 0)
        {
            str = "00:00";
        }
        else 
        {
            str = "00:";
            if (timeRemaining < 10) str += "0";
            str += (int)timeRemaining;
        }

        return str;
    }

    IEnumerator WaitScoreImpact()
    {
        // Keeps the block for five seconds, so repeated detections in that span charge the score
        // only once.
        blockScoreImpact = true;

        yield return new WaitForSeconds(5);

        blockScoreImpact = false;
    }

    IEnumerator ToggleAlarmInfo()
    {
        // After 1.5 s the title alternates with alarmedInfo every 1.5 s for 15 steps, starting
        // with the info, and is then restored, about 24 s in all. alarmedInfo is read at each
        // step, so a later detection's message shows.
        string txt = _alarmedTitle.text;

        yield return new WaitForSeconds(1.5f);

        bool infoOn = true;
        for (int i = 0; i < 15; i++)
        {
            _alarmedTitle.text = (infoOn) ? alarmedInfo : txt;
            infoOn = !infoOn;
            yield return new WaitForSeconds(1.5f);
        }
        _alarmedTitle.text = txt;
    }

    void PlayAudioAlarm()
    {
    }

    void PlayAudioStealth()
    {
        _as.Stop();
        if (audioAmbientStealth)
        {
            _as.clip = audioAmbientStealth;
            _as.loop = true;
            _as.Play();
        }
    }

    void PlayAudioAlarmed()
    {
        StartCoroutine(_PlayAudioAlarmed());
    }

    IEnumerator _PlayAudioAlarmed()
    {
        // The ambient stops, then the siren plays at full volume with the lights alarmed. After 2
        // s the alarmed ambient loops, and after 2 more s the siren fades by 0.02 every 0.1 s,
        // about 5 s from full, then stops.
        _as.Stop();
        yield return new WaitForEndOfFrame();

        audioAlarm.Play();
        audioAlarm.volume = 1.0f;

        SetLightsToAlarmed();

        yield return new WaitForSeconds(2);

        if (audioAmbientAlarmed)
        {
            _as.clip = audioAmbientAlarmed;
            _as.loop = true;
            _as.Play();
        }

        yield return new WaitForSeconds(2);
            
        while (audioAlarm.volume > 0)
        {
            audioAlarm.volume -= 0.02f;
            yield return new WaitForSeconds(0.1f);
        }

        audioAlarm.Stop();

    }


    void SetLightsToAlarmed()
    {
        // Each light not flagged blockAlarmEffect needs an attached Light; it turns red and gets a
        // deeper, faster wobble restarted through OnAlarmed.
        LightHandler[] lhs = _rm.GetAllLights();
        foreach (LightHandler l in lhs)
        {
            if (!l.blockAlarmEffect)
            {
                l.attachedLight.color = Color.red;
                l.intensityWobble = 0.5f;
                l.intensityWobbleSpeed = 5f;
                l.OnAlarmed();
            }
        }
    }

    void StartAlarm()
    {
        if (!blockScoreImpact)
        {
            blockScoreImpact = true;
            GameProgressBridge progress = FindObjectOfType<GameProgressBridge>();
            progress.StealthScoreHit(true);

            StartCoroutine(WaitScoreImpact()); // wait for score impact...
        }

        if (!_alarmOn)
        {
            if(onAlarmed != null) // turn on behaviours
            {
                onAlarmed.EnableBehavior();
            }

            timeRemaining = secondsToCloseDown;
            _alarmOn = true;
            _rootAlarmedUI.SetActive(true);

            PlayAudioAlarmed();

            StartCoroutine(ToggleAlarmInfo());
        }
    }

    public void OnSecurityCameraDetection(GameObject lh)
    {
        // Leaves alarmedInfo unchanged, so the camera message shows only while no other detection
        // has replaced it.
        StartAlarm();
    }

    public void OnSecurityLazerDetection(GameObject lazers)
    {
        alarmedInfo = "DETECTED BY LASERS";
        StartAlarm();
    }

    public void OnGuardDetection(GameObject guard)
    {
        CharacterControl cc = guard.GetComponent<CharacterControl>();
        // Only a living guard raises the alarm.
        if (cc.IsAlive())
        {
            alarmedInfo = "DETECTED BY GUARD";
            StartAlarm();
        }
    }

    public void OnGuardBodyDetection(GameObject guard)
    {
        CharacterControl cc = guard.GetComponent<CharacterControl>();
        if (cc.IsAlive())
        {
            alarmedInfo = "BODY FOUND";
            StartAlarm();
        }
    }

    public void OnGuardSuspision(GameObject guard)
    {
        CharacterControl cc = guard.GetComponent<CharacterControl>();
        if (cc.IsAlive())
        {
            // Suspicion charges the score with false and raises no alarm.
            GameProgressBridge progress = FindObjectOfType<GameProgressBridge>();
            progress.StealthScoreHit(false);
        }
    }


    public void OnContinueAlarm(float remaing)
    {
        // Skips the siren, behaviour tree and title flashing; setting _alarmOn makes later
        // StartAlarm calls skip first-alarm setup.
        alarmedInfo = string.Empty;
        SetLightsToAlarmed();

        timeRemaining = remaing;
        _alarmOn = true;
        _rootAlarmedUI.SetActive(true);

        _as.Stop();
        if (audioAmbientAlarmed)
        {
            _as.clip = audioAmbientAlarmed;
            _as.loop = true;
            _as.Play();
        }
    }
}
