/*
 * Runs missions through GameProgress and checks unlocking, failure and restart, and the results
 * scene with its XP count-up and level-up popup. Play builds the briefing scene, starts a mission,
 * checks that the one-based scene loaded and completes it with a stealth score. A later
 * Scene("levelcomplete", Build) creates the results manager and popup, which read that pending
 * result. Wallet packs cash, diamonds and lives for one assertion.
 */
using UnityEngine;
using Xunit;

public class ProgressTests : GameTest {
	CampaignInfo[] cs;
	UiLevelCompleteManager r;
	UiLevelUp up;

	static string Level { get { return Application.loadedLevelName; } }

	// Two campaigns of two missions; on the results screen also its manager and the level-up popup.
	void Build() {
		Menus.Common();
		cs = Menus.Campaigns(2, 2);
		// Only the results scene gets the manager and popup. Other scenes hold just the shared
		// pieces and campaigns.
		if (Level != "levelcomplete") return;
		r = Menus.Ui<UiLevelCompleteManager>("results");
		up = Menus.Ui<UiLevelUp>("levelUp");
		// Shared so the popup works with the results screen's top back button, which the tests
		// expect to be active again once the popup closes.
		up.backButtonTopBar = r.backButtonTop;
		// Two reward slots. The tests expect slot 0 active at XP level 1 and slot 1 at level 2.
		for (int i = 0; i < 2; i++) new GameObject("reward" + i).transform.SetParent(up.rootRewards, false);
	}

	MissionInfo Mission(int c, int m) {
		// Mission indices follow child order under each campaign.
		return cs[c].transform.GetChild(m).GetComponent<MissionInfo>();
	}

	// Starts the mission as the briefing does, loads its level and completes it as the level's bridge does.
	void Play(int c, int m, int stealth) {
		Scene("missions", Build);
		GameProgress.StartNewMission(cs[c], Mission(c, m));
		Engine.Frame();
		// Scene names are one-based: campaign 0, mission 1 loads 1_2.
		Assert.Equal((c + 1) + "_" + (m + 1), Level);
		GameProgress.CompleteMission(stealth);
	}

	int[] Wallet() {
		return new[] { Economy.GetCash(), Economy.GetDiamonds(), Economy.GetLives() };
	}

	[Fact]
	public void CompletingAMissionUnlocksTheNextOneAndAFinalOneTheNextCampaign() {
		Assert.False(GameProgress.IsLocked(0, 0));
		Assert.True(GameProgress.IsLocked(0, 1));
		Play(0, 0, 50);
		Assert.False(GameProgress.IsLocked(0, 1));
		Assert.True(GameProgress.IsLocked(1, 0));
		Assert.True(GameProgress.IsObjectiveCompleted(0, 0, 0));
		Assert.False(GameProgress.HasMissionInProgress(out _, out _));
		// Clearing campaign 0's last mission unlocks campaign 1 at mission 0. Replaying an earlier
		// mission then leaves that position unchanged.
		Play(0, 1, 50);
		Assert.False(GameProgress.IsLocked(1, 0));
		Assert.Equal(new[] { 1, 0 }, new[] { GameProgress.GetCampaignUnlocked(), GameProgress.GetMissionUnlocked() });
		Play(0, 0, 50);
		Assert.Equal(new[] { 1, 0 }, new[] { GameProgress.GetCampaignUnlocked(), GameProgress.GetMissionUnlocked() });
		Assert.True(GameProgress.IsLocked(1, 1));
		AssertNoErrors();
	}

	[Fact]
	public void FailClearsTheMissionInProgressAndRestartRestoresIt() {
		Scene("missions", Build);
		GameProgress.StartNewMission(cs[0], Mission(0, 1));
		Assert.True(GameProgress.HasMissionInProgress(out int c, out int m));
		Assert.Equal((0, 1), (c, m));
		// Failing drops the mission in progress. RestartMission brings back campaign 0, mission 1,
		// and completing it unlocks campaign 1.
		GameProgress.FailMission();
		Assert.False(GameProgress.HasMissionInProgress(out c, out m));
		GameProgress.RestartMission();
		Assert.True(GameProgress.HasMissionInProgress(out c, out m));
		Assert.Equal((0, 1), (c, m));
		GameProgress.CompleteMission(40);
		Assert.False(GameProgress.IsLocked(1, 0));
	}

	[Fact]
	public void ResultsShowTheScoreSaveTheBestAndCountUpXpOnAFirstClear() {
		Play(0, 0, 70);
		Scene("levelcomplete", Build);
		Assert.Equal(new[] { "OP 0", "M0" }, new[] { r.txtCampaign.text, r.txtMission.text });
		// The results scene consumes the pending-result flag when it loads.
		Assert.Equal(0, PlayerPrefs.GetInt("gp.result-pending"));
		Engine.KeyUp(KeyCode.Escape);
		// Escape is ignored while the results count up.
		Engine.Frame();
		Assert.Equal("levelcomplete", Level);
		Assert.True(Engine.RunUntil(() => r.menuButton.activeSelf, 200));
		Assert.Equal(new[] { "70", "BEST STEALTH: 70" }, new[] { r.txtScoreObj.text, r.txtHighscore.text });
		Assert.Equal(70, GameProgress.GetMissionScore(0, 0));
		// A first clear at 70 stealth ends at 30 XP.
		Assert.Equal(30, Economy.GetXp());
		Assert.False(r.campaignCompletedRoot.activeSelf);
		// Escape closes a shop opened here and stays on the results.
		var shop = Object.FindObjectOfType<UiShop>();
		shop.OpenShopUi();
		Engine.KeyUp(KeyCode.Escape);
		Engine.Run(2);
		Assert.False(shop.IsShopOpen());
		Assert.Equal("levelcomplete", Level);
		r.Continue();
		Engine.Frame();
		Assert.Equal("missions", Level);
		AssertNoErrors();
	}

	[Fact]
	public void ResultsKeepOnlyABetterScoreGiveXpOnceRetryAndEndACampaign() {
		Play(0, 0, 70);
		Scene("levelcomplete", Build);
		Engine.RunUntil(() => r.menuButton.activeSelf, 200);
		Play(0, 0, 60);
		Scene("levelcomplete", Build);
		// A replay scoring 60 keeps the best score of 70, hides the XP label and adds no XP.
		Assert.False(r.txtXPLabel.gameObject.activeSelf);
		Assert.True(Engine.RunUntil(() => r.menuButton.activeSelf, 200));
		Assert.Equal("BEST STEALTH: 70", r.txtHighscore.text);
		Assert.Equal(70, GameProgress.GetMissionScore(0, 0));
		Assert.Equal(30, Economy.GetXp());
		r.RetryMission();
		Engine.Frame();
		Assert.Equal("1_1", Level);
		Play(0, 1, 90);
		Scene("levelcomplete", Build);
		// Finishing campaign 0's last mission shows the campaign-completed root in place of the
		// menu button and sets gp.new-campaign. Continue then goes to main.
		Assert.True(Engine.RunUntil(() => r.campaignCompletedRoot.activeSelf, 200));
		Assert.False(r.menuButton.activeSelf);
		Assert.Equal(1, PlayerPrefs.GetInt("gp.new-campaign"));
		r.Continue();
		Engine.Frame();
		Assert.Equal("main", Level);
		AssertNoErrors();
	}

	[Fact]
	public void CrossingALevelOpensThePopupThatHoldsTheButtonsUntilClaimed() {
		Play(0, 0, 70);
		// The clear's 30 XP plus 75 makes 105, which the count-up shows as level 1 with 5 XP.
		Economy.AddXp(75);
		Scene("levelcomplete", Build);
		Assert.True(Engine.RunUntil(() => up.IsUiActive(), 200));
		Engine.KeyUp(KeyCode.Escape);
		// Escape does not close the popup while it waits for its claim button.
		Engine.Frame();
		Assert.True(up.IsUiActive());
		Assert.True(Engine.RunUntil(() => up.claim.activeSelf, 30));
		Engine.Run(10);
		Assert.Equal(new[] { 1, 5 }, new[] { Economy.GetXpLevel(), Economy.GetXp() });
		Assert.True(up.rootRewards.GetChild(0).gameObject.activeSelf);
		Assert.False(r.menuButton.activeSelf);
		// Escape closes a shop opened over the popup and leaves the reward unclaimed.
		var shop = Object.FindObjectOfType<UiShop>();
		shop.OpenShopUi();
		Engine.KeyUp(KeyCode.Escape);
		Engine.Frame();
		Assert.False(shop.IsShopOpen());
		Assert.True(up.IsUiActive());
		Engine.KeyUp(KeyCode.Escape);
		Engine.Frame();
		Assert.False(up.IsUiActive());
		// After Escape closes the popup, the wallet holds 60000 cash, 60 diamonds and 3 lives.
		Assert.Equal(new[] { 60000, 60, 3 }, Wallet());
		Assert.True(Engine.RunUntil(() => r.menuButton.activeSelf && r.backButtonTop.activeSelf, 5));
		Assert.Equal("levelcomplete", Level);
		AssertNoErrors();
	}

	[Fact]
	public void ClaimRefillsLivesOnlyOnceACampaignIsUnlocked() {
		Play(0, 0, 70);
		// One life is taken first, and claiming the level-1 reward leaves lives at 2.
		Economy.TakeLives(1);
		Economy.AddXp(75);
		Scene("levelcomplete", Build);
		Assert.True(Engine.RunUntil(() => up.claim.activeSelf, 200));
		up.OnClaim();
		Assert.Equal(new[] { 60000, 60, 2 }, Wallet());
		Play(0, 1, 70);
		Economy.AddXp(90);
		Scene("levelcomplete", Build);
		Assert.True(Engine.RunUntil(() => up.claim.activeSelf, 200));
		Assert.True(up.rootRewards.GetChild(1).gameObject.activeSelf);
		Assert.False(up.rootRewards.GetChild(0).gameObject.activeSelf);
		up.OnClaim();
		// Claiming the level-2 reward adds 10000 cash and 50 diamonds and refills lives from 2 to
		// 3.
		Assert.Equal(new[] { 70000, 110, 3 }, Wallet());
	}
}
