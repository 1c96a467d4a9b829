using UnityEngine;

public static class PropUtil {
	/// <summary>
	/// A prop (PropControl) or an item carried by a character (CharacterItem, WeaponBase), on the
	/// object or a parent. Characters leave the colliders and rigidbodies of these alone.
	/// </summary>
	public static bool IsProp(GameObject go) {
		return go.GetComponentInParent<PropControl>() != null
			|| go.GetComponentInParent<CharacterItem>() != null
			|| go.GetComponentInParent<WeaponBase>() != null;
	}
}
