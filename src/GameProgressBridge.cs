/*
 * Links GameManager's game over, level complete and restart events to GameProgress and analytics,
 * and holds the stealth score for the level. Start subscribes to the events, stops menu music if
 * it is present, and logs a start event when a mission is running. StealthScoreHit lowers the
 * score, and onLevelComplete reports and stores it.
 */
using LordaRel.Analytics;
using UnityEngine;
using LordaRel.CxApi;
using LordaRel.Util;

public class GameProgressBridge : MonoBehaviour {
    private GameManager _gm;
    public  int         stealthScore = 100;

    // Use this for initialization
    private void Start() {
        _gm = FindObjectOfType<GameManager>();
        _gm.OnGameOver      += onGameOver;
        _gm.OnLevelComplete += onLevelComplete;
        _gm.OnLevelRestart  += onLevelRestart;
        
        var bgMusic = FindObjectOfType<MenuMusicManager>();
        if (bgMusic != null) {
            bgMusic.DestoyMusic(true);
        }
        
        int cg, ms; // out
        if (GameProgress.HasMissionInProgress(out cg, out ms)) {
            CxApi.Analytics.TrackGameProgress (ProgressionStatus.Start, "campaign " + cg, "mission " + ms, 0);
        }
    }

    // Update is called once per frame
    private void Update() {
    }

    /// <summary>
    /// A big hit halves the score with integer division, and any other hit subtracts one. The
    /// result is floored at 1, so a score of 1 halved to 0 is set back to 1.
    /// </summary>
    public void StealthScoreHit(bool bigHit = false) {
        if (bigHit) {
            stealthScore = stealthScore / 2;
        } else {
            stealthScore = stealthScore - 1;
        }
        
        if (stealthScore <= 0) {
            stealthScore = 1;
        }
    }
    
    private void onLevelComplete() {
        int cg, ms; // out
        if (GameProgress.HasMissionInProgress(out cg, out ms)) {
            CxApi.Analytics.TrackGameProgress(ProgressionStatus.Complete, "campaign " + cg, "mission " + ms, stealthScore);
            GameProgress.CompleteMission(stealthScore);
        } else {
            Debug.LogError("NO RUNNING MISSION!");
        }
        
        // Resets the clock to normal speed before the next scene loads.
        Time.timeScale = 1;
		UiLoading uiLoading = FindObjectOfType<UiLoading>();
		// Uses the loading UI when the scene has one, otherwise loads the scene directly.
		if (uiLoading != null) {
			uiLoading.LoadLevel("levelcomplete", false);
		} else {
        	Application.LoadLevel("levelcomplete");
		}

    }

    private void onLevelRestart() {
        GameProgress.RestartMission();
    }
    
    /// <summary>
    /// Analytics are sent only for a running mission, but FailMission is called either way.
    /// </summary>
    private void onGameOver() {
        int cg, ms; // out
        if (GameProgress.HasMissionInProgress(out cg, out ms)) {
            CxApi.Analytics.TrackGameProgress (ProgressionStatus.Fail, "campaign " + cg, "mission " + ms, 0);
        }
        
        GameProgress.FailMission();
    }
}
