using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace FenmeLin.MultiTag {
	/// <summary>
	/// Any number of string tags per GameObject, beside Unity's single tag. A tag is known by its
	/// name (the TagFriendly of an Internal.Tag definition). Inactive objects keep and are found
	/// by their tags; destroyed objects drop out.
	/// </summary>
	public static class Tags {
		private static readonly Dictionary<string, List<GameObject>> tagged = new Dictionary<string, List<GameObject>>();

		public static bool HasTag(GameObject go, string tag) {
			List<GameObject> list;
			return go != null && tagged.TryGetValue(tag, out list) && list.Contains(go);
		}

		public static void AddTag(GameObject go, string tag) {
			if (HasTag(go, tag)) return;
			List<GameObject> list;
			if (!tagged.TryGetValue(tag, out list)) tagged[tag] = list = new List<GameObject>();
			list.Add(go);
		}

		/** Removing a tag the object does not have does nothing */
		public static void RemoveTag(GameObject go, string tag) {
			List<GameObject> list;
			if (tagged.TryGetValue(tag, out list)) list.Remove(go);
		}

		/** The objects with the tag, in the order they got it; empty when none */
		public static ReadOnlyCollection<GameObject> FindGameObjectsWithTag(string tag) {
			List<GameObject> list;
			if (!tagged.TryGetValue(tag, out list)) return new List<GameObject>().AsReadOnly();
			list.RemoveAll(go => go == null);
			return list.AsReadOnly();
		}

		/** The objects with the tag within dist of the point */
		public static List<GameObject> FindGameObjectsWithTagAroundPoint(string tag, Vector3 point, float dist) {
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in FindGameObjectsWithTag(tag)) {
				if (Vector3.Distance(go.transform.position, point) <= dist) found.Add(go);
			}
			return found;
		}
	}
}
