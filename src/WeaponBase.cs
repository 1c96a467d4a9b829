using UnityEngine;

/// <summary>
/// The weapon object a CharacterItem holds and the character's hands carry. A shot and its ammo
/// are the concrete weapon's (see GunWeapon).
/// </summary>
public class WeaponBase : MonoBehaviour {
	/*! @brief How a character holds the weapon when aiming at another character */
	public enum characterAim { ShoulderShot, WaistShot }

	/*! @brief Seconds to reload after a shot, 0 for none */
	public float reloadTime;

	public float GetReloadTime() {
		return reloadTime;
	}

	/** Ammo left for this level */
	public virtual int GetRemainingAmmo() {
		return 0;
	}

	/** Fires one shot at the target, or at hitPos when it is not zero */
	public virtual void Fire(GameObject target, Vector3 hitPos) {
	}
}
