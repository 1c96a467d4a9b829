using System;
using UnityEngine;

/// <summary>
/// An inventory item of a character, usually a weapon. CharacterControl adds it to the inventory
/// (sending _OnChangeOwner), draws and holsters it (_OnWeaponDraw, _OnWeaponHolster) and uses it
/// when aimed; the weapon itself is the WeaponBase in weaponObject.
/// </summary>
public class CharacterItem : MonoBehaviour {
	public enum CharacterItemType { Generic, AmmoPack, Weapon }
	public enum WeaponAnim { None, PistolIK, RifleIK }

	/*! @brief Inventory key, must be unique on its owner */
	public string id;
	public CharacterItemType type;
	public string ammoType;
	/*! @brief Filter group, e.g. "gun" or "emp" */
	public string group;

	[Header("Weapon")]
	public WeaponBase weaponObject;
	public Transform holsterLocation;
	public Transform drawnLocation;
	public Transform ammoLocation;
	/*! @brief Speed of the hand reaching the holster; 0 draws and holsters without IK */
	public float holsterSpeed;
	public float kickBackHorizontal;
	public float kickBackVertial;
	public bool isAimDoubleHanded;
	public WeaponBase.characterAim defaultCharacterAim;
	public WeaponAnim weaponAnim;
	/*! @brief Distance the weapon reaches, 0 or less for no limit */
	public float weaponRange;

	/** Raised on each shot, after the hit */
	public event Action OnWeaponFire;
	/** Raised when the weapon starts reloading, with the reload time */
	public event Action<float> OnWeaponReload;

	private GameObject _owner;
	private bool _drawn;
	private bool _inUse;
	private float _readyTime;

	public bool IsWeapon() {
		return type == CharacterItemType.Weapon && weaponObject != null;
	}

	public GameObject GetOwner() {
		return _owner;
	}

	/** A weapon out of its owner's inventory has no ammo left for that character */
	public int GetWeaponRemainingAmmo() {
		return IsWeapon() && _owner != null ? weaponObject.GetRemainingAmmo() : 0;
	}

	/** A weapon with ammo left that is not busy with a shot or a reload; it need not be drawn */
	public bool IsReadyForUse() {
		return IsWeapon() && GetWeaponRemainingAmmo() > 0 && Time.time >= _readyTime;
	}

	/// <summary>
	/// Fires one shot at the target (hitPos when not zero, else the target). With ammo left the
	/// weapon then reloads for its reload time, and the use lasts until the reload ends.
	/// </summary>
	public void UseItem(GameObject target, Vector3 hitPos) {
		if (!_drawn || !IsReadyForUse()) return;
		weaponObject.Fire(target, hitPos);
		_inUse = true;
		_readyTime = Time.time;
		if (OnWeaponFire != null) OnWeaponFire();

		float reload = weaponObject.GetReloadTime();
		if (reload > 0 && GetWeaponRemainingAmmo() > 0) {
			_readyTime += reload;
			if (OnWeaponReload != null) OnWeaponReload(reload);
		}
	}

	public bool IsInUse() {
		return _inUse && Time.time < _readyTime;
	}

	/** Ends the use; a running reload still has to finish before the next shot */
	public void StopUse() {
		_inUse = false;
	}

	void _OnChangeOwner(GameObject owner) {
		_owner = owner;
	}

	void _OnChangeOwnerClear() {
		_owner = null;
		_drawn = false;
	}

	void _OnWeaponDraw() {
		_drawn = true;
	}

	void _OnWeaponHolster() {
		_drawn = false;
		_inUse = false;
	}
}
