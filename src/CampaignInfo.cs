using System;
using UnityEngine;

/// <summary>
/// One campaign under "CampaignMissionInfo"; its children are its MissionInfo entries in order.
/// </summary>
public class CampaignInfo : MonoBehaviour {
	public String title;

	/// <summary>
	/// Like MissionInfo.GetMissionIndex, the order in the hierarchy is the index.
	/// </summary>
	public int GetCampaignIndex() {
		return this.transform.GetSiblingIndex();
	}

	public int GetMissionCount() {
		return this.transform.childCount;
	}

	/// <summary>
	/// The furthest unlocked campaign is the one being played.
	/// </summary>
	public Boolean IsInProgress() {
		return GetCampaignIndex() == GameProgress.GetCampaignUnlocked();
	}

	/// <summary>
	/// The furthest unlocked mission of the campaign in progress (the one to play next).
	/// </summary>
	public int GetCurrentMission() {
		return Math.Min(GameProgress.GetMissionUnlocked(), GetMissionCount() - 1);
	}
}
