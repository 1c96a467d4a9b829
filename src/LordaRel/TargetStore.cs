namespace LordaRel {
	/// <summary>
	/// The store a build is made for (BuildProfile.target).
	/// </summary>
	public enum TargetStore { AppStore }
}
