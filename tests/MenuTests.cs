/*
 * Builds the menu scenes in code and checks the main menu, the quit confirmation, the loading
 * screen and the mission briefing. Menus.Ui adds a component and, by reflection, gives its empty
 * UI fields fresh objects, so each scene builder sets only what a test reads. Common adds the
 * pieces every menu scene shares and returns the music source that the fade checks read. Tests
 * seed progress through GameProgress, StorageUtil or Economy before calling Scene, and then assert
 * on texts, active roots and the loaded scene name.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>What the menu scenes share, built as their inspectors would fill them.</summary>
static class Menus {
	/// <summary>A new T whose unset objects, transforms, texts, images and tabs are new objects named like the fields.</summary>
	internal static T Ui<T>(string name) where T : Component {
		return (T)Fill(new GameObject(name).AddComponent<T>());
	}

	static Component Fill(Component c) {
		// GetFields with no flags returns public fields, static ones included, so the IsStatic
		// test is needed. Value-type fields box to non-null and are skipped, as are fields already
		// set.
		foreach (FieldInfo f in c.GetType().GetFields()) {
			Type t = f.FieldType;
			if (f.IsStatic || f.GetValue(c) != null) continue;
			// New objects are named after their field. Transform types, RectTransform included,
			// come from the object's own transform. Graphic and UiTabButton components are filled
			// in turn, so a tab's own fields are filled too. Fields of other types, arrays among
			// them, stay null.
			if (t == typeof(GameObject)) f.SetValue(c, new GameObject(f.Name));
			else if (typeof(Transform).IsAssignableFrom(t)) f.SetValue(c, new GameObject(f.Name, t).transform);
			else if (typeof(Graphic).IsAssignableFrom(t) || typeof(UiTabButton).IsAssignableFrom(t)) f.SetValue(c, Fill(new GameObject(f.Name).AddComponent(t)));
		}
		return c;
	}

	/// <summary>Loading screen, shop overlay, economy and the music every menu scene holds.</summary>
	internal static AudioSource Common() {
		Ui<UiLoading>("loading");
		Ui<UiShop>("shop");
		new GameObject("economy").AddComponent<Economy>();
		// Returned so that tests can read the music volume that quitting and the demo start fade
		// out.
		return new GameObject("music").AddComponent<AudioSource>();
	}

	/// <summary>Campaigns under "CampaignMissionInfo", one per count, with that many missions each.</summary>
	internal static CampaignInfo[] Campaigns(params int[] counts) {
		Transform root = new GameObject("CampaignMissionInfo").transform;
		// The index overload of Select supplies campaign index c. For example, Campaigns(4, 2)
		// gives c0 "Op 0" with m0 to m3 and c1 "Op 1" with m0 and m1. Child order defines the
		// mission indices.
		return counts.Select((n, c) => {
			var ci = new GameObject("c" + c).AddComponent<CampaignInfo>();
			ci.transform.SetParent(root, false);
			ci.title = "Op " + c;
			for (int m = 0; m < n; m++) {
				var mi = new GameObject("m" + m).AddComponent<MissionInfo>();
				mi.transform.SetParent(ci.transform, false);
				mi.title = "M" + m;
				mi.description = "D" + m;
				mi.xMap = m + 1;
				// Mission m gets xMap m + 1 and EMP m + 5, so mission 1 has map x 2 and gadget_emp
				// 6, as the briefing test expects.
				mi.emp = m + 5;
			}
			return ci;
		}).ToArray();
	}
}

public class MenuTests : GameTest {
	AudioSource music;
	UiMainMenu menu;
	UiQuitConfirmManager quit;
	UiMissionsManager brief;

	/// <summary>
	/// Name of the loaded scene, used to see where a menu action led.
	/// </summary>
	static string Level { get { return Application.loadedLevelName; } }

	void Main() {
		music = Menus.Common();
		quit = Menus.Ui<UiQuitConfirmManager>("quit");
		menu = Menus.Ui<UiMainMenu>("menu");
		// An array field, which Fill leaves null, so the builder supplies one life image.
		menu.imgLives = new[] { Menus.Ui<Image>("life") };
	}

	void Briefing() {
		music = Menus.Common();
		Menus.Campaigns(4, 2);
		brief = Menus.Ui<UiMissionsManager>("briefing");
		// Hidden at build time. A test that sets missions.show-campaigns expects the briefing to
		// show it.
		brief.rootCampaignSelector.SetActive(false);
	}

	[Fact]
	public void MainMenuContinuesSavedProgressAndItsButtonsWork() {
		// With mission index 2 unlocked and started from the briefing, the main menu offers
		// CONTINUE and shows MISSION 3/4, counting from one.
		GameProgress.Unlock(0, 2);
		Scene("missions", Briefing);
		brief.StartMission();
		Engine.Frame();
		Scene("main", Main);
		Assert.Equal(new[] { "Op 0", "MISSION 3/4", "CONTINUE" }, new[] { menu.txtCampaign.text, menu.txtMissions.text, menu.txtStart.text });
		Engine.KeyUp(KeyCode.Escape);
		Engine.Frame();
		Assert.True(quit.rootUI.activeSelf);
		Engine.KeyUp(KeyCode.Escape);
		Engine.Frame();
		Assert.False(quit.rootUI.activeSelf);
		menu.OpenFacebook();
		menu.OpenTwitter();
		menu.OpenYoutube();
		menu.OpenPeldaVio();
		// The four link buttons open four distinct URLs, and each one logs a game.open analytics
		// event.
		Assert.Equal(4, Application.openedUrls.Distinct().Count());
		Assert.Equal(4, log.Count(l => l.StartsWith("Log: Analytics: game.open")));
		menu.OpenShop();
		Engine.Frame();
		Assert.Equal("shop", Level);
		Scene("main", Main);
		menu.StartCampaign();
		Engine.Frame();
		Assert.Equal("missions", Level);
		Assert.Equal(1, PlayerPrefs.GetInt("shop-mode"));
		AssertNoErrors();
	}

	[Fact]
	public void MainMenuStartsFreshOffersANewCampaignJumpsToAPendingResultAndQuitsAfterTheFade() {
		Scene("main", Main);
		Assert.Equal("START", menu.txtStart.text);
		Assert.False(menu.txtCampaign.gameObject.activeSelf);
		StorageUtil.SetValue("gp.max-campaign-title", "Op 0");
		// With a stored campaign title and the new-campaign flag, the menu offers a new campaign
		// with an empty mission line.
		StorageUtil.SetValueInt("gp.new-campaign", 1);
		Scene("main", Main);
		Assert.Equal(new[] { "START NEW CAMPAIGN...", "", "START" }, new[] { menu.txtCampaign.text, menu.txtMissions.text, menu.txtStart.text });
		quit.ShowQuitConfirm();
		quit.OnQuit();
		Assert.True(quit.rootUIBye.activeSelf);
		Assert.False(quit.rootUI.activeSelf);
		// The farewell screen holds for more than 30 frames before quitting, and by then the music
		// volume is 0.
		Engine.Run(30);
		Assert.False(Application.quit);
		Assert.True(Engine.RunUntil(() => Application.quit, 40));
		Assert.Equal(0f, music.volume);
		// A completed mission leaves a pending result, so building the main menu loads
		// levelcomplete instead.
		GameProgress.CompleteMission(50);
		Scene("main", Main);
		Assert.Equal("levelcomplete", Level);
	}

	[Fact]
	public void LoadingScreenLoadsAtOnceOrOnceTheMusicHasFaded() {
		Scene("main", Main);
		var loading = UnityEngine.Object.FindObjectOfType<UiLoading>();
		Assert.False(loading.rootLoadingUI.activeSelf);
		loading.LoadLevel("shop");
		// LoadLevel shows the loading root at once and loads on the next frame, leaving the music
		// volume at 1.
		Assert.True(loading.rootLoadingUI.activeSelf);
		Engine.Frame();
		Assert.Equal("shop", Level);
		Assert.Equal(1f, music.volume);
		Scene("main", Main);
		menu.StartDemo();
		// The demo start fades the music first. After 30 frames the volume is near half and the
		// scene is still main, and the load happens once the volume reaches 0.
		Engine.Run(30);
		Assert.Equal("main", Level);
		Assert.InRange(music.volume, 0.4f, 0.6f);
		Assert.True(Engine.RunUntil(() => Level == "testScene", 40));
		Assert.Equal(0f, music.volume);
		AssertNoErrors();
	}

	[Fact]
	public void BriefingShowsTheCurrentMissionPagesPastLocksAndStartsIt() {
		GameProgress.Unlock(0, 1);
		GameProgress.SetMissionScore(0, 0, 80);
		Scene("missions", Briefing);
		// Opened on unlocked mission 1. The description starts empty and the map target hidden,
		// and both appear after 30 frames.
		Assert.Equal(new[] { "M1", "CAMPAIGN: OP 0", "2/4", "" }, new[] { brief.txtMissionTitle.text, brief.txtCampaignTitle.text, brief.txtMissionCounter.text, brief.txtMissionDescription.text });
		Assert.False(brief.rootMapTarget.gameObject.activeSelf);
		Engine.Run(30);
		Assert.Equal("D1", brief.txtMissionDescription.text);
		Assert.Equal("NEW MISSION", brief.txtScore.text);
		Assert.True(brief.txtMC1.gameObject.activeSelf);
		Assert.True(brief.rootMapTarget.gameObject.activeSelf);
		Assert.Equal(new Vector3(2, 0, 368), brief.rootWorldMap.position);
		brief.NextMission();
		// Mission 2 is locked, so the locked message shows and M1 stays selected. The message
		// hides again within 50 frames.
		Assert.True(brief.rootLockedMessage.activeSelf);
		Assert.Equal("M1", brief.selectedMission.title);
		Engine.Run(50);
		Assert.False(brief.rootLockedMessage.activeSelf);
		brief.PrevMission();
		// From M1, a second PrevMission still leaves M0 selected.
		brief.PrevMission();
		Engine.Run(30);
		Assert.Equal("M0", brief.txtMissionTitle.text);
		Assert.Equal("STEALTH % 80", brief.txtScore.text);
		brief.NextMission();
		Engine.Run(30);
		Assert.Equal("D1", brief.txtMissionDescription.text);
		brief.StartMission();
		Engine.Frame();
		// Campaign 0, mission 1 loads scene 1_2 and applies that mission's EMP count of 6.
		Assert.Equal("1_2", Level);
		Assert.Equal(6, MissionInfo.gadget_emp);
		AssertNoErrors();
	}

	[Fact]
	public void BriefingOpensOnTheUnlockedCampaignAndWithoutLivesOpensTheLivesShop() {
		GameProgress.Unlock(1, 1);
		StorageUtil.SetValueInt("missions.show-campaigns", 1);
		Scene("missions", Briefing);
		Assert.Equal("CAMPAIGN: OP 1", brief.txtCampaignTitle.text);
		Assert.Equal("M1", brief.txtMissionTitle.text);
		Assert.True(brief.rootCampaignSelector.activeSelf);
		Engine.KeyUp(KeyCode.Escape);
		Engine.Frame();
		Assert.False(brief.rootCampaignSelector.activeSelf);
		// Without lives, starting a mission opens the shop on its lives tab and stays on the
		// briefing.
		Economy.TakeLives(3);
		brief.StartMission();
		Engine.Run(3);
		var shop = UnityEngine.Object.FindObjectOfType<UiShop>();
		Assert.True(shop.IsShopOpen());
		Assert.True(shop.tabLives.content.activeSelf);
		Assert.Equal("missions", Level);
		// Escape closes the shop and stays on the briefing.
		Engine.KeyUp(KeyCode.Escape);
		Engine.Run(2);
		Assert.False(shop.IsShopOpen());
		Assert.Equal("missions", Level);
		Scene("missions", Briefing);
		// After a rebuild the selector stays hidden, and Escape leaves the briefing for the main
		// menu.
		Assert.False(brief.rootCampaignSelector.activeSelf);
		Engine.KeyUp(KeyCode.Escape);
		Engine.Run(2);
		Assert.Equal("main", Level);
		AssertNoErrors();
	}
}
