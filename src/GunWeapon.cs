using UnityEngine;

/// <summary>
/// A gun: each shot casts a ray from the weapon towards the target and the first thing it meets,
/// other than the shooter, is sent OnWeaponHit(damage). That is the character root for a
/// character (CharacterControl takes the damage) or the PropControl of a prop.
/// </summary>
public class GunWeapon : WeaponBase {
	/*! @brief The ammo for the level; InitScenePersistence sets it from the loadout */
	public int MaxBulletAmmo = 1;
	/*! @brief Length of the hit ray */
	public float RaycastMaxLength = 20f;
	public int damage = 100;

	private int _shots;

	public override int GetRemainingAmmo() {
		return Mathf.Max(0, MaxBulletAmmo - _shots);
	}

	public override void Fire(GameObject target, Vector3 hitPos) {
		if (GetRemainingAmmo() <= 0) return;
		_shots++;

		// A character is aimed at its head, anything else at its position.
		Vector3 aim = hitPos;
		if (aim == Vector3.zero && target != null) {
			CharacterControl cc = CharacterUtil.GetCharacterRoot(target);
			aim = cc ? cc.GetPositionHead() : target.transform.position;
		}
		Vector3 from = transform.position;
		CharacterControl shooter = CharacterUtil.GetCharacterRoot(gameObject);
		Transform self = shooter ? shooter.transform : transform;

		// The nearest hit within reach, passing through the shooter's own parts and through triggers
		// other than characters' (zones).
		GameObject hitObject = null;
		float nearest = RaycastMaxLength;
		foreach (RaycastHit hit in Physics.RaycastAll(new Ray(from, aim - from), RaycastMaxLength)) {
			if (hit.distance <= nearest && (!hit.collider.isTrigger || CharacterUtil.GetCharacterRoot(hit.collider.gameObject)) && !hit.transform.IsChildOf(self)) {
				nearest = hit.distance;
				hitObject = hit.collider.gameObject;
			}
		}
		if (hitObject == null) return;

		hitObject = CharacterUtil.GetNormalizedObject(hitObject);
		PropControl prop = hitObject.GetComponentInParent<PropControl>();
		if (prop) hitObject = prop.gameObject;
		hitObject.SendMessage("OnWeaponHit", damage, SendMessageOptions.DontRequireReceiver);
	}
}
