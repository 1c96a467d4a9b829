/*
 * Switches scenes: LoadLevel shows the loading overlay, can fade the first AudioSource found to
 * silence, and then loads the named scene.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class UiLoading : MonoBehaviour {

	public GameObject rootLoadingUI;

	// Use this for initialization
	void Start () {
		ShowLoadingUI (false);
	}
	
	public void ShowLoadingUI(bool showUI){

		rootLoadingUI.SetActive (showUI);
	}

	public void LoadLevel(string levelName, bool fadeOutAudio=false){

		StartCoroutine (_LoadLevel (levelName, fadeOutAudio));
	}

    private IEnumerator _LoadLevel(string levelName, bool fadeOutAudio = false)
    {

        ShowLoadingUI(true);

        if (fadeOutAudio)
        {
            AudioSource audioS = FindObjectOfType<AudioSource>();
            if (audioS != null)
            {
                while (audioS.volume > 0f)
                {
                    // Volume falls by 0.5 per second of scaled time, so a source at full volume
                    // fades out in about two seconds.
                    audioS.volume -= 0.5f * Time.deltaTime;

                    if (audioS.volume <= 0f)
                    {
                        audioS.volume = 0f;
                        break;
                    }
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        // Waiting one more frame lets the overlay render before the blocking scene load.
        yield return new WaitForEndOfFrame();
        Application.LoadLevel(levelName);


    }

}
