/*
 * Shows the results of the mission just finished, using values the gameplay scene stored in
 * StorageUtil. Start hides every button and InitResults loads those values into fields and labels.
 * The ShowResults coroutine then reveals the stealth score, adds XP to Economy one point per frame
 * on a first clear, and saves a beaten best. It ends by showing either the campaign-completed
 * panel or, once the level-up overlay is closed, the navigation buttons. Continue, GotoMainMenu
 * and RetryMission each pass a scene name to UiLoading.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UiLevelCompleteManager : MonoBehaviour {

	/// <summary>
	/// Also gates Escape: Update returns to the main menu only while this button is active, so
	/// Escape does nothing during the reveal.
	/// </summary>
	public GameObject backButtonTop;

	public GameObject retryButton;
	public GameObject menuButton;
	public GameObject continueButton;

	public GameObject campaignCompletedRoot;
	
	public Text txtCampaign;
	
	public Text txtMission;
	
	public Text txtScoreObj;

	public Text txtXPLabel;
	public Text txtXPTotal;

	public Text txtHighscore;

	public Image imgMC1;
	public Text txtMC1;


	private string _textCampaignTitle = "The Campaign";

	private string _textMissionTitle = "Mission X";

	private string _textMainObj = "Test";

	private string _textSecObj1 = "Test obj";
		
	private string _textSecObj2 = "Test obj";
	
	private string _textSecObj3 = "Test obj";

	private int _campaign = 0;
	
	private int _mission = 0;

	private bool _secObj1 = false;
	

	private bool _secObj2 = true;


	private bool _secObj3 = false;
	
	private bool _secObjPay1 = false;
	

	private bool _secObjPay2 = true;
			
	
	private bool _secObjPay3 = false;
	
	private int _cashMain = 10000;
		
	private int _cashSec = 5000;		
	
	
	private int _scoreMain = 10000;
	
	private int _scoreSec = 5000;
	
	private int _scoreTime = 2000;
	
	private int _highscore = 0;
	
	private int _kills = 2;

	private int _scorePerKill = 500;

	private int _stealthbonus = 3000;
	
	private bool _newMission = false;

	private int earnXP = 0;
	
	private string _supportMessage = null;

	// Use this for initialization
	void Start () {
		// ShowResults waits with WaitForSeconds, which uses scaled time, so a time scale left at
		// zero would stall the reveal.
		Time.timeScale = 1f;
		backButtonTop.SetActive (false);
		retryButton.SetActive (false);

		menuButton.SetActive (false);
		continueButton.SetActive(false);
		campaignCompletedRoot.SetActive (false);
		// InitResults must run first because ShowResults reads the fields it fills, and the
		// coroutine's first part runs inside StartCoroutine.
		InitResults ();
		StartCoroutine (ShowResults ());
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyUp(KeyCode.Escape) && !FindObjectOfType<UiShop>().IsShopOpen() && backButtonTop.activeSelf){
			GotoMainMenu();
		}
	}
	
	private void InitResults(){
		// Clearing this flag stops the main menu's Start from sending the player back to this
		// scene.
		StorageUtil.SetValueInt ("gp.result-pending", 0);

		_campaign = StorageUtil.GetValueInt ("gp.last-campaign", 0);
		_mission =  StorageUtil.GetValueInt ("gp.last-mission", 0);
		
		_textCampaignTitle = StorageUtil.GetValue ("gp.last-campaign-title", string.Empty).ToUpper();
		
		_textMissionTitle =  StorageUtil.GetValue ("gp.last-mission-title", string.Empty).ToUpper();
		
		_textMainObj = StorageUtil.GetValue ("gp.last-mission-obj", string.Empty);


		earnXP = StorageUtil.GetValueInt ("gp.last-mission-xp", 0);

		_supportMessage = StorageUtil.GetValue("gp.last-mission-supptxt", string.Empty);

		_highscore = GameProgress.GetMissionScore (_campaign, _mission);
		// No saved score means a first clear, and only a first clear grants XP.
		_newMission = _highscore == 0;
		// A stealth score is at least 1, as the bridge keeps it, so a saved score marks a clear.
		_stealthbonus = Mathf.Max (1, StorageUtil.GetValueInt ("gp.result-stealth", 0));

		txtCampaign.text = _textCampaignTitle;
		txtMission.text = _textMissionTitle;
		txtScoreObj.text = string.Empty;
		txtXPTotal.text = string.Empty;
		
		txtHighscore.text = string.Empty;

		if (!_newMission) {
			txtXPTotal.gameObject.SetActive (false);
			txtXPLabel.gameObject.SetActive(false);
		}

		// The main menu reads this flag and then offers a new campaign.
		if (StorageUtil.GetValueInt ("gp.last-final", 0) == 1) {
			StorageUtil.SetValueInt ("gp.new-campaign", 1);
		}
	}
	
	/// <summary>
	/// Needs at least two children: the first is shown when the objective is done, the second when
	/// it is not.
	/// </summary>
	private void SecObjSetDoneUI(Text txtObj, bool completed){
		txtObj.transform.GetChild (0).gameObject.SetActive (completed);
		txtObj.transform.GetChild (1).gameObject.SetActive (!completed);
	}
	
	private IEnumerator ShowResults() {
		int objScore = 0;

		if (_highscore > 0) {
			txtHighscore.text = "BEST STEALTH: " + _highscore;
		}


		yield return new WaitForSeconds(0.2f);

		objScore = _stealthbonus;
		txtScoreObj.text = string.Empty + objScore;
		int totalScore = objScore;

		// Example: with a stored best of 70 and a run of 85, this shows 85, and the save below
		// stores it.
		if (totalScore > _highscore) {
			txtHighscore.text = "BEST STEALTH: " + totalScore;
		}

		if (_newMission) {
			
			yield return new WaitForSeconds (1.2f);
			
			int xpscore = earnXP;

			txtXPTotal.text = string.Empty + xpscore;
			
			// Economy gets one XP point per frame, so 300 earned XP takes 300 frames.
			for (int x=0;x<xpscore;x++) {
				Economy.AddXp(1);
				yield return new WaitForEndOfFrame();
			}
		}

		// The best score is saved only when beaten, so an equal or lower run leaves it unchanged,
		// and only after the XP count-up, so an interrupted first clear still counts as new.
		if (totalScore > _highscore) {
			GameProgress.SetMissionScore (_campaign, _mission, totalScore);
		}

		yield return new WaitForEndOfFrame ();


		// A first clear of a campaign's final mission shows only Continue and the completed panel;
		// any other result waits for the level-up overlay.
		if (StorageUtil.GetValueInt ("gp.last-final", 0) == 1 && _newMission) {
			continueButton.SetActive(true);
			campaignCompletedRoot.SetActive (true);

		}else{
			StartCoroutine(ShowOnceXpGone());
		}

	}
	
	
	
	private IEnumerator ShowOnceXpGone(){
		UiLevelUp uilu = FindObjectOfType<UiLevelUp> ();
		// Polls each frame until the level-up overlay is closed, so the back button, and with it
		// Escape, appears only after that.
		while (uilu.IsUiActive ()) {
						yield return new WaitForEndOfFrame ();
				}
		backButtonTop.SetActive (true);

		retryButton.SetActive (true);
		menuButton.SetActive (true);
		continueButton.SetActive(true);
	}
	
	public void Continue(){
		// Uses the same test as ShowResults: a first clear of a final mission goes to the main
		// menu, and any other result goes to the mission list.
		if (StorageUtil.GetValueInt ("gp.last-final", 0) == 1 && _newMission) {
			FindObjectOfType<UiLoading> ().LoadLevel ("main");
		}else{				
			FindObjectOfType<UiLoading> ().LoadLevel ("missions");
		}
	}
	
	public void GotoMainMenu(){
		FindObjectOfType<UiLoading> ().LoadLevel ("main");
	}

	public void RetryMission(){
		// GameProgress.RestartMission runs before the level named under gp.root-level is loaded.
		GameProgress.RestartMission ();
		FindObjectOfType<UiLoading> ().LoadLevel (StorageUtil.GetValue ("gp.root-level", string.Empty));
	}
	
	
}
