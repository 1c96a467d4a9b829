/*
 * Controls the shop scene, with navigation buttons and a helper that closes every blade and tab in
 * the scene.
 */
using UnityEngine;

public class UiShopManager : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Escape goes to the main menu only while the shop overlay is closed.
		if (Input.GetKeyUp (KeyCode.Escape) && !FindObjectOfType<UiShop>().IsShopOpen()) {
			GotoMainMenu();
		}
	}

	public void TestCleanData(){
		PlayerPrefs.DeleteAll ();
	}
	
	public void HideAllBlades(){


		UiBlade[] blades = FindObjectsOfType<UiBlade> ();

		// Every UiBlade gets CloseInstant, and then every UiTabButton gets OnCloseTab.
		foreach (UiBlade uib in blades) {
			uib.CloseInstant ();
		}

		UiTabButton[] tabs = FindObjectsOfType<UiTabButton> ();
		
		foreach (UiTabButton tab in tabs) {
			tab.OnCloseTab();
		}
	}
	
	public void GotoMainMenu(){
		FindObjectOfType<UiLoading> ().LoadLevel ("main");
	}
	
	public void GotoMissions(){
		FindObjectOfType<UiLoading> ().LoadLevel ("missions");
	}

}
