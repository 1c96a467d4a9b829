/*
 * Runs the mission briefing screen. Refresh picks a default mission when none is selected, and
 * UpdateUI resets the panel and restarts two coroutines. AppearLevelInfo reveals titles, score,
 * objective, support portraits and description in 0.1-second steps, and ZoomToMapLocation moves
 * the world map to the mission. PrevMission and NextMission step through the campaign's child
 * missions, with NextMission refusing locked ones, and StartMission passes both selections to
 * GameProgress.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;

public class UiMissionsManager : MonoBehaviour {

	public GameObject rootCampaignSelector;

	public GameObject rootLockedMessage;

	public Transform rootWorldMap;

	public Transform rootMapTarget;


	public Text txtMissionTitle;

	public Text txtCampaignTitle;

	public Text txtMissionCounter;

	public Text txtMissionDescription;

	public Text txtScore;

	public Text txtPrimaryObj;

	public Image imgMC1;
	public Text txtMC1;

	public Image imgMC2;
	public Text txtMC2;

	public GameObject rootOutOfContent;
	
	/// <summary>
	/// Public, so it can be set in advance; when it is empty, InitDefaultMission chooses one.
	/// </summary>
	public CampaignInfo selectedCampaign;
	
	public MissionInfo selectedMission;
	
	// Use this for initialization
	void Start () {
		rootLockedMessage.SetActive (false);
		// One-shot flag: it is cleared as soon as it is read, so the selector opens only on this
		// entry.
		if (StorageUtil.GetValueInt ("missions.show-campaigns", 0) == 1) {
						StorageUtil.SetValueInt ("missions.show-campaigns", 0);
						OpenCampaignSelector ();
				}
		Refresh ();
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyUp (KeyCode.Escape)) {
			// Escape closes the campaign selector first; only when the selector is closed and no
			// shop is open does it go back to the main scene.
			if(rootCampaignSelector.activeSelf){
				CloseCampaignSelector();
			}else if(!FindObjectOfType<UiShop>().IsShopOpen()){
				BackToLoadout();
			}
		}
	}
	
	private void UpdateUI(){

		// Optional parts are hidden first, and the coroutines below turn them back on.
		rootOutOfContent.SetActive(false);
		
		txtPrimaryObj.gameObject.SetActive (false);
		
		imgMC1.gameObject.SetActive(false);
		txtMC1.gameObject.SetActive(false);

		
		imgMC2.gameObject.SetActive(false);
		txtMC2.gameObject.SetActive(false);

		if (selectedMission) {


			if(selectedMission.outOfContent){
				rootOutOfContent.SetActive(true);
			}

			rootMapTarget.gameObject.SetActive(false);

			// Started by name, so each refresh stops the previous mission's reveal before starting anew.
			StopCoroutine ("AppearLevelInfo");
			StopCoroutine ("ZoomToMapLocation");
			StartCoroutine ("AppearLevelInfo");
			
			StartCoroutine("ZoomToMapLocation");
		}
	}

	private IEnumerator AppearLevelInfo() {
		txtMissionTitle.text = string.Empty;
		txtCampaignTitle.text = "CAMPAIGN: " + selectedCampaign.title.ToUpper();
		// The counter starts at one: mission index 0 of 4 shows 1/4.
		txtMissionCounter.text = (selectedMission.GetMissionIndex () + 1) + "/" + selectedCampaign.GetMissionCount ();
		txtMissionDescription.text = string.Empty;

		txtPrimaryObj.text = string.Empty;

		int score = GameProgress.GetMissionScore (selectedCampaign.GetCampaignIndex (), selectedMission.GetMissionIndex ());

		// A score of zero means no saved score, so the mission is labelled as new.
		if (score > 0) {
				txtScore.text = "STEALTH % " + score;
				txtScore.gameObject.SetActive (true);
		} else {
						txtScore.text = "NEW MISSION";
		}
		
		txtMissionTitle.text = selectedMission.title;
				
		yield return new WaitForSeconds (0.1f);
	
		txtPrimaryObj.text = string.IsNullOrEmpty (selectedMission.primaryObjective) ? string.Empty : selectedMission.primaryObjective;
			
		ActivateObj (txtPrimaryObj, 0);
		
		// A fixed greeting is used when the mission has no first support text.
		if (!string.IsNullOrEmpty (selectedMission.supportText1)) {
						txtMC1.text = selectedMission.supportText1;
				} else {
						txtMC1.text = "INVY: I'll be supporting you from our HQ. Good luck!";
				}

		yield return new WaitForSeconds (0.1f);

		imgMC1.gameObject.SetActive(true);
		yield return new WaitForSeconds (0.1f);
		txtMC1.gameObject.SetActive(true);
		
		// The second portrait appears only when the mission sets a sprite for it.
		if (selectedMission.missionSupport2) {

			imgMC2.sprite = selectedMission.missionSupport2;
			if (!string.IsNullOrEmpty (selectedMission.supportText2)) {
				txtMC2.text = selectedMission.supportText2;
			} else {
				txtMC2.text = string.Empty;
			}

			yield return new WaitForSeconds (0.1f);

			imgMC2.gameObject.SetActive (true);
			yield return new WaitForSeconds(0.1f);
			txtMC2.gameObject.SetActive (true);
				} else {
						imgMC2.gameObject.SetActive (false);
						txtMC2.gameObject.SetActive (false);
				}

		yield return new WaitForSeconds (0.1f);

		txtMissionDescription.text = selectedMission.description;
	}
	
	
	private void ActivateObj(Text obj, int objNr){
		// Shows the text only when it has content, so a mission with no primary objective keeps it
		// hidden.
		if (!string.IsNullOrEmpty (obj.text)) {
			obj.gameObject.SetActive(true);
		}
	}
	
	private bool IsObjCompleted(int c, int m, int o){
		return GameProgress.IsObjectiveCompleted (c, m, o);
	}
	
	private IEnumerator ZoomToMapLocation() {
		// The map is placed at once, with zoomMap used as the z coordinate, and the marker appears
		// 0.4 seconds later.
		Vector3 moveTo = new Vector3(selectedMission.xMap, selectedMission.yMap, selectedMission.zoomMap);

		rootWorldMap.position = moveTo;
		
		yield return new WaitForSeconds (0.4f);


		rootMapTarget.gameObject.SetActive (true);
	}

	private IEnumerator ShowLocked() {

		rootLockedMessage.SetActive (true);

		yield return new WaitForSeconds (1.5f);

	
		rootLockedMessage.SetActive (false);
	}
	
	public void Refresh(){
		if (selectedMission == null) {
						InitDefaultMission ();
				}
		UpdateUI ();
	}
	
	private void InitDefaultMission(){
		if (selectedCampaign == null) {
			int campProg = GameProgress.GetCampaignUnlocked();

			GameObject camp =  GameObject.Find("CampaignMissionInfo");
		
			// Campaigns are children of the object named CampaignMissionInfo, so
			// GetCampaignUnlocked also serves as a child index: 1 selects the second child.
			selectedCampaign = camp.transform.GetChild(campProg).GetComponent<CampaignInfo>();
		}

		// A campaign in progress resumes at its current mission; otherwise its first mission is
		// chosen.
		if (selectedCampaign.IsInProgress ()) {
						selectedMission = selectedCampaign.transform.GetChild (selectedCampaign.GetCurrentMission ()).GetComponent<MissionInfo> ();
				} else {
						selectedMission = selectedCampaign.transform.GetChild (0).GetComponent<MissionInfo> ();
				}


	}
	
	public void CloseCampaignSelector(){
		rootCampaignSelector.SetActive(false);
	}

	public void OpenCampaignSelector(){
		rootCampaignSelector.SetActive(true);
	}
	
	public void PrevMission(){
		if (selectedMission) {
			int missionIndex = selectedMission.GetMissionIndex();
			
			missionIndex -= 1;
			
			// Stops at the first mission, and earlier missions are not checked for locks.
			if (missionIndex >= 0) {
				selectedMission = selectedCampaign.transform.GetChild(missionIndex).GetComponent<MissionInfo>();
				Refresh();
			}
			
		}
	}
	
	public void NextMission(){
		if (selectedMission) {
			int missionIndex = selectedMission.GetMissionIndex();
			
			missionIndex += 1;
			
			// Past the last mission nothing happens; a locked mission only shows the notice and
			// keeps the current selection.
			if (missionIndex < selectedCampaign.GetMissionCount()) {
				if(GameProgress.IsLocked(selectedCampaign.GetCampaignIndex(), missionIndex)){
					StartCoroutine(ShowLocked());
				}else{
					selectedMission = selectedCampaign.transform.GetChild(missionIndex).GetComponent<MissionInfo>();
					Refresh();
				}
			}
			
		}
	}

	public void BackToLoadout(){
		FindObjectOfType<UiLoading> ().LoadLevel ("main");
	}
	
	public void StartMission(){
		// Both a mission and a campaign must be selected.
		if (selectedMission && selectedCampaign) {
			GameProgress.StartNewMission (selectedCampaign, selectedMission);
		}
	}
}
