/*
 * Quit confirmation dialog: OnQuit swaps it for a farewell panel, fades the first AudioSource
 * found to silence at 0.5 volume per second and then quits. With no AudioSource it waits one
 * second before quitting.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UiQuitConfirmManager : MonoBehaviour {

	public GameObject rootUI;

	public GameObject rootUIBye;
	
	// Use this for initialization
	void Start () {
		rootUI.SetActive (false);
		rootUIBye.SetActive (false);
	}

	public bool IsUiActive(){
		return rootUI.activeSelf;
	}

	public void ShowQuitConfirm(){
		rootUI.SetActive (true);
	}

	public void OnQuit(){
		// The time scale is reset because the fade uses Time.deltaTime and the fallback uses
		// WaitForSeconds, and both stall at zero.
		Time.timeScale=1f;
		StartCoroutine (CloseApp ());
	}

	IEnumerator CloseApp(){
		rootUIBye.SetActive (true);
		rootUI.SetActive (false);
				
				AudioSource audioS = FindObjectOfType<AudioSource>();
				if (audioS != null) {
						while (audioS.volume > 0f) {
				Time.timeScale = 1f;
							audioS.volume -= 0.5f * Time.deltaTime;
				
							if (audioS.volume <= 0f) {
									audioS.volume = 0f;
									break;
							}
							yield return new WaitForEndOfFrame ();
					}

						Application.Quit ();
		} else {
			Time.timeScale=1f;
			yield return new WaitForSeconds(1f);
			Application.Quit ();
		}
	}

	public void OnContinue(){
		rootUI.SetActive (false);
	}
	
}
