/*
 * Main menu: Start fills the continue or start labels from stored progress and may go straight to
 * pending results. Update handles Escape for the quit dialog and hides the lives display every
 * frame. The public methods are button handlers that load scenes or open outside pages.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UiMainMenu : MonoBehaviour {

	public Image demoImage;

	public Text txtCampaign;
	
	public Text txtMissions;

	public Text txtStart;

	public Text txtRegenLiveTime;

	public Image[] imgLives;

	// Use this for initialization
	void Start () {

		Time.timeScale = 1f;
		// Fades to half alpha over one second and back, looping forever.
		demoImage.DOFade (0.5f, 1f).SetLoops (-1, LoopType.Yoyo);

		if (!string.IsNullOrEmpty (StorageUtil.GetValue ("gp.max-campaign-title", string.Empty))) {
						txtCampaign.text = StorageUtil.GetValue ("gp.max-campaign-title", string.Empty);
						// The stored mission index counts from zero: index 2 of 5 missions shows
						// MISSION 3/5.
						txtMissions.text = "MISSION " + (StorageUtil.GetValueInt ("gp.max-mission", 0) + 1) + "/" + StorageUtil.GetValueInt ("gp.max-missioncount", 0);
						txtStart.text = "CONTINUE";
		} else {
			txtCampaign.gameObject.SetActive(false);
			txtMissions.gameObject.SetActive(false);
			txtStart.text = "START";
		}
		
		// Unshown results come first; the level-complete scene clears this flag itself.
		if (StorageUtil.GetValueInt ("gp.result-pending", 0) == 1) {
			FindObjectOfType<UiLoading> ().LoadLevel ("levelcomplete");
				} else if (StorageUtil.GetValueInt ("gp.new-campaign", 0) == 1) {
						txtCampaign.text = "START NEW CAMPAIGN...";
						txtMissions.text = string.Empty;
						txtStart.text = "START";
				}



	

	}

	void Update(){
		// Escape toggles the quit dialog, closing it when it is open and opening it when it is
		// closed.
		if (Input.GetKeyUp (KeyCode.Escape)) {
			UiQuitConfirmManager uiQU = FindObjectOfType<UiQuitConfirmManager>();
			if(uiQU.IsUiActive()){
				uiQU.OnContinue();
			}else{
				uiQU.ShowQuitConfirm();
			}
		}
	

		UpdateUI ();
	}

	private void UpdateUI(){
		// Runs every frame, so the lives icons and the regeneration timer stay hidden.
		foreach (Image im in imgLives) {
						im.gameObject.SetActive (false);
		}

		txtRegenLiveTime.gameObject.SetActive (false);
	}

    public void StartDemo()
    {
        FindObjectOfType<UiLoading>().LoadLevel("testScene", true);
    }

	public void OpenShop(){
		// This value is stored for the next scene: 0 here, and 1 when entering through
		// StartCampaign.
		PlayerPrefs.SetInt ("shop-mode", 0);
		FindObjectOfType<UiLoading> ().LoadLevel ("shop");
	}
	
	public void GetMoreGames(){
	
	}

	public void StartCampaign(){
		PlayerPrefs.SetInt ("shop-mode", 1);
		FindObjectOfType<UiLoading> ().LoadLevel ("missions");
	}
	
	public void StartQuickGame(){
	
	}
	
	public void OpenLeaderboards(){
	
	}



	public void TestResetSaved(){
		PlayerPrefs.DeleteAll ();
	}

	public void OpenPeldaVio(){
				// Each link button logs an analytics event before opening its page.
				LordaRel.CxApi.Analytics.TrackEvent ("game.openWebsite");
				Application.OpenURL ("http://www.studio.example");
		}
	
		public void OpenFacebook(){
				LordaRel.CxApi.Analytics.TrackEvent ("game.openFacebook");
				Application.OpenURL ("https://www.facebook.com/ExampleStudioGames/");
		}
	
		public void OpenYoutube(){
				LordaRel.CxApi.Analytics.TrackEvent ("game.openYoutbue");
				Application.OpenURL ("https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID");
		}

		public void OpenTwitter(){
				LordaRel.CxApi.Analytics.TrackEvent ("game.openTwitter");
				Application.OpenURL ("https://twitter.com/ExampleStudio");
		}
}
