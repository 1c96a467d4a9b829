using UnityEngine;

/// <summary>
/// Lookups from any part of a character (a limb, a held item) to the character it belongs to.
/// </summary>
public static class CharacterUtil {
	/** The CharacterControl on the object or its nearest parent, or null */
	public static CharacterControl GetCharacterRoot(GameObject go) {
		return go.GetComponentInParent<CharacterControl>();
	}

	/** The object is a character or a part of one */
	public static bool IsCharacter(GameObject go) {
		return GetCharacterRoot(go) != null;
	}

	/** The object is a part below a character root, not the root itself */
	public static bool IsCharacterChild(GameObject go) {
		CharacterControl cc = GetCharacterRoot(go);
		return cc != null && cc.gameObject != go;
	}

	/** The character root object when the object is part of a character, else the object */
	public static GameObject GetNormalizedObject(GameObject go) {
		CharacterControl cc = GetCharacterRoot(go);
		return cc != null ? cc.gameObject : go;
	}
}
