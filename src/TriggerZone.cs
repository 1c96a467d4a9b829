using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps count of what is inside this trigger. Characters report themselves with the
/// OnCharacterEnter/OnCharacterExit messages; props (PropUtil.IsProp) are seen by the trigger.
/// An object with several colliders inside counts once; destroyed objects drop out.
/// </summary>
public class TriggerZone : MonoBehaviour {
	private List<GameObject> _characters = new List<GameObject>();
	private List<GameObject> _props = new List<GameObject>();

	public int CharactersInZoneCount() {
		return Count(_characters);
	}

	public int PropsInZoneCount() {
		return Count(_props);
	}

	public bool IsCharacterInZone(CharacterControl cc) {
		return cc != null && _characters.Contains(cc.gameObject);
	}

	void OnCharacterEnter(GameObject character) {
		_characters.Add(character);
	}

	void OnCharacterExit(GameObject character) {
		_characters.Remove(character);
	}

	void OnTriggerEnter(Collider other) {
		if (PropUtil.IsProp(other.gameObject)) _props.Add(other.gameObject);
	}

	void OnTriggerExit(Collider other) {
		_props.Remove(other.gameObject);
	}

	static int Count(List<GameObject> list) {
		list.RemoveAll(go => go == null);
		return list.Distinct().Count();
	}
}
