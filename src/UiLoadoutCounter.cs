/*
 * Writes a count label every frame for one kind of loadout slot, read from the LoadoutManager
 * found in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiLoadoutCounter : MonoBehaviour {

	public Text txtLabel;

	public VirtualGoodData.VirtualGoodType type = VirtualGoodData.VirtualGoodType.Upgrade;

	private LoadoutManager _loadout;

	// Use this for initialization
	void Awake () {
		_loadout = FindObjectOfType<LoadoutManager> ();
	}
	
	// Update is called once per frame
	void Update () {
	
		// Single slots read 0/1 or 1/1, and gadgets show the current count over the maximum, e.g.
		// 2/3; other types, including the default Upgrade, leave the label unchanged.
		switch(type){
		case VirtualGoodData.VirtualGoodType.AltWeapon :
			txtLabel.text = ((_loadout.GetAltWeapon() == null ? "0": "1")+ "/1");
		break;
		case VirtualGoodData.VirtualGoodType.PrimaryPistol :
			txtLabel.text = ((_loadout.GetPistol() == null ? "0": "1")+ "/1");
		break;
		case VirtualGoodData.VirtualGoodType.Gadget :
			txtLabel.text = (_loadout.GetGadgetCount() + "/" + _loadout.GetMaxGadgetCount());
		break;
		case VirtualGoodData.VirtualGoodType.Suite :
			txtLabel.text = ((_loadout.GetSuite() == null ? "0": "1")+ "/1");
				break;
		}

	}
}
