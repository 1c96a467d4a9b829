/*
 * Runs the level-up overlay. ShowLevelUpUI shows only the reward for the new XP level, hides the
 * top back button and reveals the reward and then the claim button in steps. OnClaim pays the
 * reward and restores the back button, and IsUiActive lets other screens wait for the overlay to
 * close.
 */
using UnityEngine;
using System.Collections;

public class UiLevelUp : MonoBehaviour {

	public AudioClip levelUpAudio;

	public GameObject rootUI;

	public GameObject backButtonTopBar;

	public GameObject rewardRoot;

    public GameObject claim;

	public RectTransform rootRewards;

	public int defaultCashReward = 10000;
	public int defaultDiamondReward = 50;



	private bool _wasBackActive = false;
	// Use this for initialization
	void Start () {
		rootUI.SetActive (false);
		rewardRoot.SetActive (false);
		claim.SetActive (false);
	}
	
	// Update is called once per frame
	void Update () {
		// Escape claims only after the claim button has appeared and while no shop is open.
		if(Input.GetKeyUp(KeyCode.Escape) && !FindObjectOfType<UiShop>().IsShopOpen() && rootUI.activeSelf && claim.activeSelf){
						OnClaim ();
				}

	}

	public bool IsUiActive(){
		return rootUI.activeSelf;
	}

	IEnumerator Appear(){

		FindObjectOfType<AudioSource> ().PlayOneShot (levelUpAudio);

		yield return new WaitForSeconds (0.5f);
		rewardRoot.SetActive (true);

		yield return new WaitForSeconds (0.2f);
		claim.SetActive (true);

		yield return new WaitForEndOfFrame ();
	}

	private void ActiveRewardForXP(){
		// Rewards are children indexed from zero, so level 3 shows child 2 and hides the rest; a
		// level past the last child shows none.
		int xpL = Economy.GetXpLevel () - 1;

		Debug.Log ("XPL = " + xpL);

		for (int x=0; x<rootRewards.childCount; x++) {
			Transform re = rootRewards.GetChild(x);
			re.gameObject.SetActive(xpL == x);
		}
	}

	public void ShowLevelUpUI(){
		// A repeat call while the overlay is open is ignored, so the saved back-button state is
		// not replaced by its hidden state.
		if (!rootUI.activeSelf) {
			ActiveRewardForXP();
			_wasBackActive = backButtonTopBar.activeSelf;
			backButtonTopBar.SetActive(false);
			rewardRoot.SetActive (false);
			claim.SetActive (false);
			rootUI.SetActive (true);

			StartCoroutine (Appear ());
		}
	}

	public void OnClaim(){
		rootUI.SetActive (false);
		backButtonTopBar.SetActive(_wasBackActive);
		Economy.AddCash (defaultCashReward);
		Economy.AddDiamonds (defaultDiamondReward);
		// Lives are filled to the maximum: with a maximum of 5 and 2 left, 3 are added.
		if (GameProgress.GetCampaignUnlocked () >= 1) {
			Economy.AddLives(Economy.GetMaxLives()-Economy.GetLives());
		}
	}


}
