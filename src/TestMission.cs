/*
 * Test hooks that end the running mission either as completed, with a random stealth score from 0
 * to 100, or as failed. Either way, the result scene loads 0.2 seconds later.
 */
using UnityEngine;
using System.Collections;

public class TestMission : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void OnComplete() {
        int campaign, mission;
        if (GameProgress.HasMissionInProgress(out campaign, out mission)) {
            GameProgress.CompleteMission((int)Random.Range(0f, 100f));
        } else {
            Debug.LogError("NO RUNNING MISSION!");
        }

        // The scene loads even when no mission was running.
        LoadLevel("levelcomplete");
    }

    void LoadLevel(string levelName) {
        StartCoroutine(_LoadLevel(levelName));
    }
    IEnumerator _LoadLevel(string name) {
        yield return new WaitForSeconds(0.2f);
        Application.LoadLevel(name);
    }
    

    public void OnFail() {
        int campaign, mission;
        if (GameProgress.HasMissionInProgress(out campaign, out mission)) {
            GameProgress.FailMission();
        } else {
            Debug.LogError("NO RUNNING MISSION!");
        }

        LoadLevel("gameover");
    }
}
