/*
 * Drives the Economy through PlayerPrefs: each Menu call writes the requested saves, then loads
 * the main scene with a new Economy, so a second Menu in a test shows what survived a reload.
 * Timers are saved as UTC deadline strings relative to now, letting a test put a deadline in the
 * past or future.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 7 (economy) and 11 (version label, analytics).</summary>
public class EconomyTests : GameTest {
	// Saved values first (as a previous run left them), then the menu scene with the economy.
	static void Menu(int lives = -1, double timerMinutes = double.NaN, double deliveryMinutes = double.NaN) {
		// The defaults -1 and NaN mean keep whatever is saved; minutes are added to now, so -30
		// stores a deadline that passed half an hour ago.
		if (lives >= 0) PlayerPrefs.SetInt("eco.lives", lives);
		if (!double.IsNaN(timerMinutes)) PlayerPrefs.SetString("eco.lives-timer", DateTime.UtcNow.AddMinutes(timerMinutes).ToString());
		if (!double.IsNaN(deliveryMinutes)) PlayerPrefs.SetString("eco.delivery-timer", DateTime.UtcNow.AddMinutes(deliveryMinutes).ToString());
		Scene("main", () => Make<Economy>("Economy"));
	}

	[Fact]
	public void EconomyStartsWithDefaultsKeepsChangesAndResumesThem() {
		Menu();
		Assert.Equal(new[] { 50000, 10, 3, 20, 0 }, new[] { Economy.GetCash(), Economy.GetDiamonds(), Economy.GetLives(), Economy.GetXp(), Economy.GetXpLevel() });
		Assert.Equal("", PlayerPrefs.GetString("eco.lives-timer"));
		// The countdown is read within the first few seconds of a full day, so it begins 23:59:5.
		Assert.StartsWith("23:59:5", Economy.GetDeliveryRamainingString());
		Economy.SpendCash(1000);
		Economy.AddDiamonds(5);
		// Taking one life saves a one-hour regen deadline, hence the 00:59:5 reading.
		Economy.TakeLives();
		Assert.NotEqual("", PlayerPrefs.GetString("eco.lives-timer"));
		Assert.StartsWith("00:59:5", Economy.GetLiveRegenRamainingString());
		Engine.Run(3);
		Menu();
		Assert.Equal(new[] { 49000, 15, 2 }, new[] { Economy.GetCash(), Economy.GetDiamonds(), Economy.GetLives() });
		Assert.StartsWith("00:59:5", Economy.GetLiveRegenRamainingString());
		AssertNoErrors();
	}

	[Fact]
	public void LivesRegenerateFromTheSavedDeadlineAndStopAtMax() {
		// Closed 30 minutes past the deadline: one life back, the next due 30 minutes from now.
		Menu(1, -30);
		Engine.Run(5);
		Assert.Equal(2, Economy.GetLives());
		Assert.Single(log, "Log: ON LIVE REGEN");
		Assert.StartsWith("00:29:", Economy.GetLiveRegenRamainingString());
		// Losing a life keeps the running countdown.
		Economy.TakeLives();
		Assert.StartsWith("00:29:", Economy.GetLiveRegenRamainingString());
		// Two deadlines passed: two lives back, then the timer stops at the max.
		Menu(1, -61);
		Engine.Run(5);
		// Deadlines 61 and 1 minute ago give two lives, 1 to 3; at the max of 3 the saved timer is
		// cleared and the countdown reads zero.
		Assert.Equal(3, Economy.GetLives());
		Assert.Equal("", PlayerPrefs.GetString("eco.lives-timer"));
		Assert.Equal("00:00:00", Economy.GetLiveRegenRamainingString());
	}

	[Fact]
	public void SpendingStopsAtZeroAndChecksHoldAtTheBoundary() {
		Menu(2);
		// Checks are inclusive: the full balance can be spent, one unit more cannot.
		Assert.True(Economy.CanSpendCash(50000));
		Assert.False(Economy.CanSpendCash(50001));
		Assert.True(Economy.CanSpendDiamonds(10));
		Assert.False(Economy.CanSpendDiamonds(11));
		Assert.True(Economy.CanTakeLives(2));
		Assert.False(Economy.CanTakeLives(3));
		// Each overspend clamps at zero instead of being refused, and the zeros are saved, as
		// checked below.
		Economy.SpendCash(60000);
		Economy.SpendDiamonds(11);
		Economy.TakeLives(5);
		Assert.Equal(new[] { 0, 0, 0 }, new[] { Economy.GetCash(), Economy.GetDiamonds(), Economy.GetLives() });
		Assert.True(Economy.CanSpendCash(0));
		Assert.False(Economy.CanTakeLives());
		Economy.AddLives(5);
		Assert.Equal(3, Economy.GetLives());
		Assert.Equal(new[] { 0, 0, 3 }, new[] { PlayerPrefs.GetInt("eco.cash"), PlayerPrefs.GetInt("eco.diamonds"), PlayerPrefs.GetInt("eco.lives") });
	}

	[Fact]
	public void XpCarriesOverIntoTheNextLevel() {
		Menu();
		// From the default 20 xp, 79 more make 99, which reads as 0.99; 16 more make 115, level 1
		// with 15 carried over, so the asserts fit a first level of 100 xp.
		Economy.AddXp(79);
		Assert.Equal(0, Economy.GetXpLevel());
		Assert.Equal(0.99f, Economy.GetXpPercentage(), 3);
		Economy.AddXp(16);
		Assert.Equal(new[] { 1, 15 }, new[] { Economy.GetXpLevel(), Economy.GetXp() });
		Menu();
		Assert.Equal(new[] { 1, 15 }, new[] { Economy.GetXpLevel(), Economy.GetXp() });
	}

	[Fact]
	public void DeliveryComesOnceWhenDueAndRestartsOnClaim() {
		Menu(deliveryMinutes: -1);
		// A deadline one minute past yields one ready delivery, logged once.
		Engine.Run(5);
		Assert.True(Economy.HasDeliveryReady());
		Assert.Equal(1, Economy.GetDeliveryCount());
		Assert.Single(log, "Log: ON DELIVERY");
		Economy.ClaimDelivery();
		Engine.Run(5);
		Assert.False(Economy.HasDeliveryReady());
		Assert.StartsWith("23:59:5", Economy.GetDeliveryRamainingString());
		// A delivery not yet due waits for its saved deadline.
		Menu(deliveryMinutes: 90);
		Engine.Run(3);
		Assert.StartsWith("01:29:", Economy.GetDeliveryRamainingString());
		Assert.Equal(1, Economy.GetDeliveryCount());
	}

	[Fact]
	public void VersionLabelAndAnalyticsEventsReachTheScreenAndLog() {
		Text label = null;
		Scene("main", () => {
			label = Make<Text>("Version");
			label.gameObject.AddComponent<ShowVersion>();
		});
		Assert.Equal("VERSION: 1.0.0", label.text);
		LordaRel.CxApi.Analytics.TrackEvent("game.openShop");
		LordaRel.CxApi.Analytics.TrackEvent("shop.buy", new System.Collections.Generic.Dictionary<string, object> { { "item", "emp" }, { "price", 5 } });
		LordaRel.Analytics.CxApi.Analytics.TrackGameProgress(LordaRel.Analytics.ProgressionStatus.Fail, "campaign 0", "mission 2", 40);
		// Events are expected as the name then key=value pairs; the progress call maps to
		// progress.fail with its two progression names and score.
		Assert.Contains("Log: Analytics: game.openShop", log);
		Assert.Contains("Log: Analytics: shop.buy item=emp price=5", log);
		Assert.Contains("Log: Analytics: progress.fail progression1=campaign 0 progression2=mission 2 score=40", log);
	}
}
