/*
 * Tracks campaign and mission progress entirely in StorageUtil under "gp." keys, using zero-based
 * campaign and mission indices. StartNewMission records the chosen mission as both the last-played
 * and the in-progress mission, then loads its level. CompleteMission or FailMission later reads or
 * clears that in-progress record, using -1 as the empty marker. Unlock keeps a flag for each
 * mission as well as the highest unlocked campaign and mission.
 */
using System;
using UnityEngine;

public class GameProgress : MonoBehaviour {

    public static int GetCampaignUnlocked() {
        return StorageUtil.GetValueInt("gp.max-campaign", 0);
    }

    public static int GetMissionUnlocked() {
        return StorageUtil.GetValueInt("gp.max-mission", 0);
    }

    public static void ContinueMission() {
        
    }

    /// <summary>
    /// Only the campaign value decides the result; -1 means nothing is running, which is the state
    /// CompleteMission and FailMission leave behind.
    /// </summary>
    public static Boolean HasMissionInProgress(out int campaign, out int mission) {
        campaign = StorageUtil.GetValueInt("gp.progress-campaign", -1);
        mission = StorageUtil.GetValueInt("gp.progress-mission", -1);

        Boolean running = campaign >= 0;

        return running;
    }

    /// <summary>
    /// A mission counts as completed once a score above zero has been saved for it.
    /// </summary>
    public static Boolean IsCompleted(int campaign, int mission) {
        return GetMissionScore(campaign, mission) > 0;
    }

    /// <summary>
    /// Mission 0 of campaign 0 is always open; every other mission stays locked until Unlock writes
    /// its flag.
    /// </summary>
    public static Boolean IsLocked(int campaign, int mission) {
        if (campaign == 0 && mission == 0) return false;

        return StorageUtil.GetValueInt("gp."+campaign+"."+mission, 0) == 0;
    }

    /// <summary>
    /// Raises the highest unlocked pair only when the new pair is further along. Example: with a
    /// maximum of (1, 3), Unlock(2, 0) makes it (2, 0), and a later Unlock(1, 4) leaves it
    /// unchanged because campaign 1 is behind.
    /// </summary>
    public static void Unlock(int campaign, int mission) {
        StorageUtil.SetValueInt("gp." + campaign + "." + mission, 1);

        if (campaign > StorageUtil.GetValueInt("gp.max-campaign", 0)) {
            StorageUtil.SetValueInt("gp.max-campaign", campaign);
            StorageUtil.SetValueInt("gp.max-mission", mission);
        } else if (campaign == StorageUtil.GetValueInt("gp.max-campaign", 0) && mission > StorageUtil.GetValueInt("gp.max-mission", 0)) {
            StorageUtil.SetValueInt("gp.max-mission", mission);
        }
    }

    public static void SetObjectiveCompleted(int campaign, int mission, int objective) {
        StorageUtil.SetValueInt("gp."+campaign+"."+mission+".obj."+objective, 1);
    }

    public static Boolean IsObjectiveCompleted(int campaign, int mission, int objective) {
        return StorageUtil.GetValueInt("gp." + campaign + "." + mission + ".obj." + objective, 0) == 1;
    }

    public static void SetMissionScore(int campaign, int mission, int score) {
        StorageUtil.SetValueInt("gp."+campaign+"."+mission+".score", score);
    }

    public static int GetMissionScore(int campaign, int mission) {
        return StorageUtil.GetValueInt("gp." + campaign + "." + mission + ".score", 0);
    }

    /// <summary>
    /// Copies the last-played mission back into the in-progress keys and sets its level name, but
    /// does not load the level itself.
    /// </summary>
    public static void RestartMission() {
        // Restart same mission
        StorageUtil.SetValueInt("gp.progress-campaign", StorageUtil.GetValueInt("gp.last-campaign", 0));
        StorageUtil.SetValueInt("gp.progress-mission", StorageUtil.GetValueInt("gp.last-mission", 0));
        StorageUtil.SetValueInt("gp.progress-final", StorageUtil.GetValueInt("gp.last-final", 0));

        StorageUtil.SetValueInt("gp.last-mission-score", GetMissionScore(StorageUtil.GetValueInt("gp.last-campaign", 0), StorageUtil.GetValueInt("gp.last-mission", 0)));

        // Load last mission level
        String lvlName = (StorageUtil.GetValueInt("gp.last-campaign", 0) + 1) + "_" + (StorageUtil.GetValueInt("gp.last-mission", 0) + 1);

        StorageUtil.SetValue("gp.root-level", lvlName);
    }

    /// <summary>
    /// Copies the mission's gadget values into MissionInfo's static fields, which keep them after
    /// the scene changes.
    /// </summary>
    public static void SetStaticMissionInfo(MissionInfo mi) {
        MissionInfo.gadget_emp = mi.emp;
        MissionInfo.gadget_gogglesNight = mi.gogglesNight;
        MissionInfo.gadget_gogglesThermo = mi.gogglesThermo;
        MissionInfo.gadget_map = mi.map;
        MissionInfo.gadget_stun = mi.stun;
        MissionInfo.gadget_kungFu = mi.kungFu;
    }

    public static void StartNewMission(CampaignInfo campaignInfo, MissionInfo missionInfo) {
        // With no lives left, nothing is recorded; the shop opens on its lives tab if one is in
        // the scene.
        if (Economy.GetLives() <= 0) {
            // OPEN SHOP (NOT ENOUGH LIVES)
            UiShop shop = FindObjectOfType<UiShop>();
            if (shop) {
                shop.OpenShopUi(UiShop.ShopUiTab.Lives);
            }

            return;
        }

        // Entry defaults
        SetStaticMissionInfo(missionInfo);

        // New challenge mission
        int campaignId = campaignInfo.GetCampaignIndex();
        int missionId = missionInfo.GetMissionIndex();
        // Missions are numbered from zero, so the final one is the count minus one, e.g. index 4
        // of 5.
        Boolean isFinalMission = missionId == campaignInfo.GetMissionCount() - 1;

        StorageUtil.SetValueInt("gp.last-campaign", campaignId);
        StorageUtil.SetValueInt("gp.last-mission", missionId);
        StorageUtil.SetValue("gp.last-campaign-title", campaignInfo.title);
        StorageUtil.SetValue("gp.last-mission-title", missionInfo.title);
        StorageUtil.SetValue("gp.last-mission-obj", missionInfo.primaryObjective);
        StorageUtil.SetValueInt("gp.last-mission-xp", missionInfo.earnXP);
        StorageUtil.SetValue("gp.last-mission-supptxt", missionInfo.supportTextCompleted1);

        StorageUtil.SetValueInt("gp.last-mission-score", GetMissionScore(campaignId, missionId));

        StorageUtil.SetValueInt("gp.last-final", isFinalMission ? 1 : 0);

        StorageUtil.SetValueInt("gp.last-cash-main", 10000);
        StorageUtil.SetValueInt("gp.last-cash-sec", 5000);

        // The two indices are compared separately against the stored maxima.
        if (campaignId >= GetCampaignUnlocked() && missionId >= GetMissionUnlocked()) {
            StorageUtil.SetValue("gp.max-campaign-title", campaignInfo.title);
            StorageUtil.SetValue("gp.max-mission-title", missionInfo.title);
            StorageUtil.SetValueInt("gp.max-missioncount", campaignInfo.GetMissionCount());
        }

        StorageUtil.SetValueInt("gp.progress-campaign", campaignId); // SAVE CAMPAIGN BEING PLAYED
        StorageUtil.SetValueInt("gp.progress-mission", missionId);  // SAVE MISSION BEING PLAYED
        StorageUtil.SetValueInt("gp.progress-final", (isFinalMission ? 1 : 0)); // SAVE MISSION BEING PLAYED

        StorageUtil.SetValueInt("gp.new-campaign", 0);

        // Load new mission level
        String lvlName = string.Empty+(campaignId + 1) + "_" + (missionId + 1);

        StorageUtil.SetValue("gp.root-level", lvlName);

        // Level names are one-based, e.g. campaign 0, mission 2 loads "1_3". A UiLoading must
        // exist in the scene, or this call throws a NullReferenceException.
        FindObjectOfType<UiLoading>().LoadLevel(lvlName, false);
    }

    /// <summary>
    /// After a final mission, the next campaign's first mission is unlocked; otherwise the next
    /// mission is unlocked. Example: an in-progress (0, 4) marked final unlocks (1, 0). Missing
    /// keys read as 0, so with nothing in progress this unlocks (0, 1). No score is saved here.
    /// </summary>
    public static void CompleteMission(int stealthScore) {
        int campaign = StorageUtil.GetValueInt("gp.progress-campaign", 0);
        int mission = StorageUtil.GetValueInt("gp.progress-mission", 0);
        int final = StorageUtil.GetValueInt("gp.progress-final", 0);

        if (final == 1) {
            Unlock((campaign + 1), 0);
        } else {
            Unlock(campaign, (mission + 1));
        }

        // Leaves a result flag and the stealth score in storage; only objective 0 is marked as
        // done.
        StorageUtil.SetValueInt("gp.result-pending", 1);
        StorageUtil.SetValueInt("gp.result-stealth", stealthScore);

        // Unlock objectives...
        SetObjectiveCompleted(campaign, mission, 0);

        // Clear mission in progress
        StorageUtil.SetValueInt("gp.progress-campaign", -1);
        StorageUtil.SetValueInt("gp.progress-mission", -1);
        StorageUtil.SetValueInt("gp.progress-final", -1);
    }

    /// <summary>
    /// Only clears the in-progress record; lives, scores and unlocks stay as they are.
    /// </summary>
    public static void FailMission() {
        // Clear mission in progress
        StorageUtil.SetValueInt("gp.progress-campaign", -1);
        StorageUtil.SetValueInt("gp.progress-mission", -1);
        StorageUtil.SetValueInt("gp.progress-final", -1);
    }
}
