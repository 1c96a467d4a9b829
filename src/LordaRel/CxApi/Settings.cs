namespace LordaRel.CxApi {
	/// <summary>
	/// App settings. The game holds no version of its own, so it is this constant.
	/// </summary>
	public static class Settings {
		public const string appVersion = "1.0.0";

		public static string GetAppVersion() {
			return appVersion;
		}
	}
}
