/// <summary>
/// A tab of the shop overlay (special offers, lives, cash, diamonds).
/// </summary>
public class UiShopTabButton : UiTabButton {

	public void ActivateTab(bool active) {
		content.SetActive(active);
	}
}
