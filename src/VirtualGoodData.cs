using System;
using UnityEngine;

/// <summary>
/// A shop item asset: names, prices (cash priceC1, diamonds priceC2), base stats and the upgrade
/// items that fit it. The owned quantity is saved under "vg." + the asset name.
/// </summary>
public class VirtualGoodData : ScriptableObject {
	public enum VirtualGoodType { Upgrade, AltWeapon, PrimaryPistol, Gadget, Suite }

	/// <summary>
	/// Stat points per segment of an attribute bar.
	/// </summary>
	public static float attributeUnit = 1f;

	public String itemName;
	public String description;
	public int priceC1;
	public int priceC2;
	public VirtualGoodData[] upgrades = new VirtualGoodData[0];

	public float accuracy;
	public float armor;
	public float fireRate;
	public float power;
	public float range;
	public float reloadTime;
	public float stealthSpeed;

	public int GetQuantity() {
		return StorageUtil.GetValueInt("vg." + name, 0);
	}

	public float GetEffectiveAccuracy() { return Effective(v => v.accuracy); }
	public float GetEffectiveArmor() { return Effective(v => v.armor); }
	public float GetEffectiveFireRate() { return Effective(v => v.fireRate); }
	public float GetEffectivePower() { return Effective(v => v.power); }
	public float GetEffectiveRange() { return Effective(v => v.range); }
	public float GetEffectiveReloadTime() { return Effective(v => v.reloadTime); }
	public float GetEffectiveStealthSpeed() { return Effective(v => v.stealthSpeed); }

	/// <summary>
	/// The base stat plus that stat of every fitted (owned) upgrade.
	/// </summary>
	private float Effective(Func<VirtualGoodData, float> stat) {
		float value = stat(this);
		foreach (VirtualGoodData up in upgrades) {
			if (up.GetQuantity() > 0) value += stat(up);
		}
		return value;
	}
}
