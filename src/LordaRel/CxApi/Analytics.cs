using System.Collections.Generic;
using UnityEngine;

namespace LordaRel.CxApi {
	/// <summary>
	/// The game's analytics client. The analytics service is outside the game: each event is
	/// handed to the log, with its parameters.
	/// </summary>
	public static class Analytics {

		public static void TrackEvent(string eventName) {
			TrackEvent(eventName, null);
		}

		public static void TrackEvent(string eventName, Dictionary<string, object> parameters) {
			string line = "Analytics: " + eventName;
			if (parameters != null) {
				foreach (KeyValuePair<string, object> p in parameters) line += " " + p.Key + "=" + p.Value;
			}
			Debug.Log(line);
		}
	}
}
