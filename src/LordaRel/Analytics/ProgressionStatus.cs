namespace LordaRel.Analytics {
	/// <summary>
	/// The step of a game progress event: a mission started, completed or failed.
	/// </summary>
	public enum ProgressionStatus { Start, Complete, Fail }
}
