using UnityEngine;

/// <summary>
/// Shop overlay; other screens check IsShopOpen in Update and the shop closes on Escape in
/// LateUpdate, so Escape closes the shop first instead of also leaving the scene.
/// </summary>
public class UiShop : MonoBehaviour {
	public enum ShopUiTab{
		Default,Cash,Diamonds,Lives,SpecialOffers
	}

	public bool showOnStart = false;

	public GameObject uiRoot;

	public UiShopTabButton tabSpecial;
	
	public UiShopTabButton tabLives;

	public UiShopTabButton tabCash;

	public UiShopTabButton tabDiamonds;

	// Use this for initialization
	void Start () {
	if (showOnStart) {
			OpenShopUi();
				}else{
						uiRoot.SetActive(false);
				}
	}
	
	// LateUpdate is called once per frame, after every Update
	void LateUpdate () {
		if (Input.GetKeyUp (KeyCode.Escape) && uiRoot.activeSelf) {
						CloseShop ();
				}
	}

	public bool IsShopOpen(){
		return uiRoot.activeSelf;
	}

	public void OpenShopUi(ShopUiTab tab){
		Debug.Log ("SHOW SHOP!");

		// Default opens the special offers tab.
		if (tab == ShopUiTab.SpecialOffers || tab == ShopUiTab.Default) {
						tabSpecial.ActivateTab (true);
				}

		if (tab == ShopUiTab.Cash) {
						tabCash.ActivateTab (true);
				}

		if (tab == ShopUiTab.Lives) {
						tabLives.ActivateTab (true);
				}
	
		if (tab == ShopUiTab.Diamonds) {
						tabDiamonds.ActivateTab (true);
				}
				
		uiRoot.SetActive (true);
	}

	public void OpenShopUi(){
			OpenShopUi (ShopUiTab.Default);
	}

	public void CloseShop(){
		// All tabs are deactivated on close, so the next open activates only the requested tab.
		tabCash.ActivateTab (false);
		tabDiamonds.ActivateTab (false);
		tabSpecial.ActivateTab (false);
		tabLives.ActivateTab (false);

		uiRoot.SetActive (false);
	}
}
