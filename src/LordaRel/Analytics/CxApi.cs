using System.Collections.Generic;

namespace LordaRel.Analytics {
	/// <summary>
	/// Game progress events, reached as CxApi.Analytics from files that use LordaRel.Analytics.
	/// They go through the game's analytics client (LordaRel.CxApi.Analytics) as "progress.*"
	/// events.
	/// </summary>
	public static class CxApi {
		public static class Analytics {

			public static void TrackGameProgress(ProgressionStatus status, string progression1, string progression2, int score) {
				global::LordaRel.CxApi.Analytics.TrackEvent("progress." + status.ToString().ToLower(), new Dictionary<string, object>() {
					{ "progression1", progression1 },
					{ "progression2", progression2 },
					{ "score", score }
				});
			}
		}
	}
}
