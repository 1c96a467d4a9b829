/*
 * Detail blade for the loadout item in focus: every frame it reads the focused item from
 * LoadoutManager again and redraws the name and description, plus either an upgrades button or the
 * price.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class UiOutfitBlade : UiBlade {

	private LoadoutManager _loadout;
	private VirtualGoodData _selected;


	private Economy _eco;

	
	public Text txtGadgetName;
	
	public Text txtDescription;
	
	public Image imgCash;
	
	public Text txtPrice;
	
	public Text txtUpgradesButton;

	public Text txtUpgradesNotPurchased;

	/// <summary>
	/// The managers are found once and kept across enable cycles, while the focused item is read
	/// again on each enable.
	/// </summary>
	void OnEnable () {
		
		if (!_loadout) {
			_loadout = FindObjectOfType<LoadoutManager> ();
		}
		if (!_eco) {
			_eco = FindObjectOfType<Economy> ();		
		}

		_selected = _loadout.GetItemFocus ();

		UpdateUI ();
	}
	
	void OnDisable () {
		
	}

	protected override void OnRefresh ()
	{
		base.OnRefresh ();

		_selected = _loadout.GetItemFocus ();
	}

	// Update is called once per frame
	void Update () {
		// Redraws every frame, so a change of focus shows without any event.
		OnRefresh ();
		UpdateUI ();
	}



	private int GetUpgradesFitted(){
		int up = 0;

		// Counts upgrades owned at least once: owning 2 of 3 gives UPGRADES 2/3.
		foreach (VirtualGoodData v in _selected.upgrades) {
						if (v.GetQuantity() > 0) {
									up++;
						}
				}

		return up;
	}

	private void UpdateUI(){
		if (_selected) {
			txtGadgetName.text = _selected.itemName.ToUpper();
			txtDescription.text = _selected.description;


			// An owned item hides its price and shows the upgrades button only when the item has
			// upgrades.
			if (_selected.GetQuantity () > 0) {

				if(_selected.upgrades.Length == 0){
					txtUpgradesButton.transform.parent.gameObject.SetActive(false);
				}else{
					txtUpgradesButton.transform.parent.gameObject.SetActive(true);
					txtUpgradesButton.text = "UPGRADES " + GetUpgradesFitted() + "/" + _selected.upgrades.Length + string.Empty;
				}
				
				imgCash.gameObject.SetActive(false);
				txtPrice.gameObject.SetActive(false);

				txtUpgradesNotPurchased.gameObject.SetActive(false);
			} else {
				imgCash.gameObject.SetActive(true);
				txtPrice.gameObject.SetActive(true);

				txtUpgradesNotPurchased.gameObject.SetActive(true);
				txtUpgradesNotPurchased.text = "AVAILABLE UPGRADES: "+_selected.upgrades.Length;

				// The cash price is used when both prices are set; when neither is above zero, the
				// price text and icon keep what they last showed.
				if(_selected.priceC1>0){
						txtPrice.text = string.Empty + _selected.priceC1;

						imgCash.sprite = _eco.spriteCash;
						imgCash.color = _eco.colorCash;
				}else if(_selected.priceC2>0){
							imgCash.sprite = _eco.spriteDiamonds;
							imgCash.color = _eco.colorDiamonds;

							txtPrice.text = string.Empty + _selected.priceC2;
				}
			}
		}
	}
}
