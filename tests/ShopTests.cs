/*
 * Tests the shop scene's overlay and tabs, the outfit blade and attribute bar for a focused item,
 * the loadout's gadget and pistol slots with their counters, and the menu music player. Shop
 * builds the scene in one Scene call and keeps its pieces in instance fields; xUnit makes a new
 * instance for each test, so these start empty every time, and the item data is rebuilt on each
 * Shop call. PlayerPrefs keys starting with vg. mark goods as owned and are set before the scene
 * loads. Tabs, Units and Focus turn UI state into values the asserts compare.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 8 (shop overlay and screen), 9 (loadout and outfit screens), 10 (menu music).</summary>
public class ShopTests : GameTest {
	UiShop shop;
	UiShopManager manager;
	UiShopTabButton[] tabs; // special, lives, cash, diamonds
	GameObject loadingUI, blade;
	Economy eco;
	LoadoutManager loadout;
	UiOutfitBlade outfit;
	UiAttributeBar bar;
	Text name, price, upgrades, notBought, gadgets, pistols;
	Image icon;

	// Owned pistol (fitted scope), unowned pistol priced in cash, unowned suit priced in diamonds.
	readonly VirtualGoodData scope = new VirtualGoodData { name = "scope", power = 2 };
	/// <summary>
	/// Not marked as owned, so owned counts 1 of its 2 upgrades.
	/// </summary>
	readonly VirtualGoodData grip = new VirtualGoodData { name = "grip", accuracy = 1 };
	VirtualGoodData pistol, owned, suit;

	/// <summary>
	/// Labels made here get no position; only their text and active state are read.
	/// </summary>
	static Text Label(string n, Transform parent) { return Make<Text>(n, parent); }

	// The shop screen: its manager, the loading screen, the overlay with its four tabs, a loadout
	// with its outfit blade (closed), a power bar and two slot counters; the manager built first or
	// last, so its Update runs before or after the overlay's.
	void Shop(bool showOnStart = false, bool managerLast = false) {
		// Unowned, priced 2000 in cash, power 3, with two upgrades.
		pistol = new VirtualGoodData { name = "pistol", itemName = "Silent pistol", description = "Quiet.", priceC1 = 2000, power = 3, upgrades = new[] { scope, grip } };
		owned = new VirtualGoodData { name = "owned", itemName = "Owned", power = 3, priceC1 = 900, upgrades = new[] { scope, grip } };
		suit = new VirtualGoodData { name = "suit", itemName = "Suit", priceC2 = 150, armor = 2 };
		// Marks owned and its scope as bought before the scene loads.
		PlayerPrefs.SetInt("vg.owned", 1);
		PlayerPrefs.SetInt("vg.scope", 1);
		// Destinations for Escape and GotoMissions.
		Engine.RegisterScene("main", () => { });
		Engine.RegisterScene("missions", () => { });
		Scene("shop", () => {
			if (!managerLast) manager = Make<UiShopManager>("ShopManager");
			eco = Make<Economy>("Economy");
			eco.spriteCash = new Sprite(); eco.spriteDiamonds = new Sprite();
			eco.colorCash = Color.green; eco.colorDiamonds = Color.blue;
			loadout = Make<LoadoutManager>("Loadout");
			var loading = Make<UiLoading>("Loading");
			loading.rootLoadingUI = loadingUI = new GameObject("LoadingUI");
			shop = Make<UiShop>("Shop");
			shop.showOnStart = showOnStart;
			shop.uiRoot = new GameObject("ShopUI");
			// The tabs are made under the overlay root with their content hidden, in the order the
			// tabs field lists.
			tabs = new[] { "Special", "Lives", "Cash", "Diamonds" }.Select(n => {
				var tab = Make<UiShopTabButton>(n, shop.uiRoot.transform);
				tab.content = new GameObject(n + "Content");
				tab.content.SetActive(false);
				return tab;
			}).ToArray();
			shop.tabSpecial = tabs[0]; shop.tabLives = tabs[1]; shop.tabCash = tabs[2]; shop.tabDiamonds = tabs[3];
			outfit = Make<UiOutfitBlade>("OutfitBlade");
			Transform b = (blade = outfit.gameObject).transform;
			outfit.txtGadgetName = name = Label("Name", b);
			outfit.txtDescription = Label("Description", b);
			outfit.imgCash = icon = Make<Image>("Icon", b);
			outfit.txtPrice = price = Label("Price", b);
			// The upgrades label sits inside its own button object, and the tests read that
			// parent's active state.
			outfit.txtUpgradesButton = upgrades = Label("Text", new GameObject("UpgradesButton").transform);
			upgrades.transform.parent.SetParent(b, false);
			outfit.txtUpgradesNotPurchased = notBought = Label("NotBought", b);
			// The blade starts closed; Focus opens it.
			blade.SetActive(false);
			bar = Make<UiAttributeBar>("Bar");
			bar.txtLabel = Label("BarLabel", bar.transform);
			// Six units; Units counts how many are on.
			bar.attribsUI = Enumerable.Range(0, 6).Select(i => new GameObject("Unit" + i)).ToArray();
			gadgets = Label("Gadgets", null);
			gadgets.gameObject.AddComponent<UiLoadoutCounter>().type = VirtualGoodData.VirtualGoodType.Gadget;
			pistols = Label("Pistols", null);
			pistols.gameObject.AddComponent<UiLoadoutCounter>().type = VirtualGoodData.VirtualGoodType.PrimaryPistol;
			// Each counter shows its text on its own Text.
			foreach (var c in Object.FindObjectsOfType<UiLoadoutCounter>()) c.txtLabel = c.GetComponent<Text>();
			if (managerLast) manager = Make<UiShopManager>("ShopManager");
		});
	}

	bool[] Tabs() { return tabs.Select(t => t.content.activeSelf).ToArray(); }
	int Units() { return bar.attribsUI.Count(u => u.activeSelf); }
	// Focuses item; the first focus opens the blade, which then stays open.
	void Focus(VirtualGoodData item) {
		loadout.SetItemFocus(item);
		blade.SetActive(true);
		Engine.Run(2);
	}

	[Fact]
	public void EscapeClosesTheShopOverlayThenLeavesTheShopScreen() {
		// Whichever of the manager and the overlay updates first.
		foreach (bool managerLast in new[] { false, true }) {
			Shop(managerLast: managerLast);
			Assert.False(shop.IsShopOpen());
			shop.OpenShopUi(UiShop.ShopUiTab.Lives);
			Assert.True(shop.IsShopOpen());
			Assert.Equal(new[] { false, true, false, false }, Tabs());
			// The first Escape only closes the overlay; the scene and the loading screen stay.
			Engine.KeyUp(KeyCode.Escape);
			Engine.Run(3);
			Assert.False(shop.IsShopOpen());
			Assert.Equal("shop", Application.loadedLevelName);
			Assert.False(loadingUI.activeSelf);
			// The second shows the loading screen on the same frame, then main loads within 10
			// frames.
			Engine.KeyUp(KeyCode.Escape);
			Engine.Frame();
			Assert.True(loadingUI.activeSelf);
			Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "main", 10));
		}
		AssertNoErrors();
	}

	[Fact]
	public void ShopTabsOpenOneAtATimeAndBladesCloseAll() {
		// Opening on start shows the first tab, Special.
		Shop(showOnStart: true);
		Assert.True(shop.IsShopOpen());
		Assert.Equal(new[] { true, false, false, false }, Tabs());
		shop.CloseShop();
		Assert.Equal(new[] { false, false, false, false }, Tabs());
		shop.OpenShopUi(UiShop.ShopUiTab.Cash);
		Assert.Equal(new[] { false, false, true, false }, Tabs());
		shop.CloseShop();
		shop.OpenShopUi(UiShop.ShopUiTab.Diamonds);
		Assert.Equal(new[] { false, false, false, true }, Tabs());
		blade.SetActive(true);
		// Closing all blades also closes every shop tab.
		manager.HideAllBlades();
		Assert.False(blade.activeSelf);
		Assert.Equal(new[] { false, false, false, false }, Tabs());
		manager.GotoMissions();
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "missions", 10));
		AssertNoErrors();
	}

	[Fact]
	public void OutfitBladeShowsTheFocusedItemAndSlotsAreCounted() {
		Shop();
		Focus(pistol);
		// Names are upper-cased, the price is the bare number, and an unowned item shows how many
		// upgrades exist.
		Assert.Equal(new[] { "SILENT PISTOL", "2000", "AVAILABLE UPGRADES: 2" }, new[] { name.text, price.text, notBought.text });
		Assert.True(icon.gameObject.activeSelf);
		Assert.Same(eco.spriteCash, icon.sprite);
		Assert.Equal("POWER", bar.txtLabel.text);
		// The bar rises to the pistol's power of 3 within 30 frames and then holds.
		Assert.True(Engine.RunUntil(() => Units() == 3, 30));
		Engine.Run(10);
		Assert.Equal(3, Units());
		Focus(owned);
		Assert.Equal(new[] { "OWNED", "UPGRADES 1/2" }, new[] { name.text, upgrades.text });
		Focus(suit);
		Assert.Equal(new[] { "SUIT", "150" }, new[] { name.text, price.text });
		// Slots are counted as used over capacity: two gadget slots, one pistol slot.
		Assert.Equal(new[] { "0/2", "0/1" }, new[] { gadgets.text, pistols.text });
		loadout.EquipPistol(pistol);
		loadout.EquipGadget(suit);
		Engine.Frame();
		Assert.Equal(new[] { "1/2", "1/1" }, new[] { gadgets.text, pistols.text });
		AssertNoErrors();
	}

	[Fact]
	public void OutfitBladeAndBarShowOwnedUpgradesAndTheOtherPrice() {
		Shop();
		Focus(owned);
		Assert.Equal("UPGRADES 1/2", upgrades.text);
		Assert.True(upgrades.transform.parent.gameObject.activeSelf);
		// An owned item hides its price, currency icon and not-bought label.
		Assert.False(price.gameObject.activeSelf || icon.gameObject.activeSelf || notBought.gameObject.activeSelf);
		// Owned: base power 3 plus the fitted scope's 2.
		Assert.True(Engine.RunUntil(() => Units() == 5, 30));
		Focus(suit);
		Assert.Equal(new[] { "SUIT", "150" }, new[] { name.text, price.text });
		Assert.Same(eco.spriteDiamonds, icon.sprite);
		Assert.Equal(Color.blue, icon.color);
		// The suit has no power, so no units are on.
		Assert.Equal(0, Units());
		// Marking the suit as owned hides the upgrades button by the next frame.
		PlayerPrefs.SetInt("vg.suit", 1);
		Engine.Frame();
		Assert.False(upgrades.transform.parent.gameObject.activeSelf);
		// The item on the bar wins over the focus; a new item clears the bar first.
		bar.vgOverride = pistol;
		Assert.True(Engine.RunUntil(() => Units() == 3, 30));
		AssertNoErrors();
	}

	[Fact]
	public void GadgetSlotsHoldTwoAndEvictTheOldest() {
		Shop();
		loadout.EquipGadget(pistol);
		// Equipping the same item twice fills one slot; then suit joins pistol, and owned evicts
		// the oldest, pistol, leaving suit and owned.
		loadout.EquipGadget(pistol);
		loadout.EquipGadget(suit);
		loadout.EquipGadget(owned);
		Assert.Equal(new[] { suit, owned }, loadout.GetGadgets());
		Assert.False(loadout.HasGadget(pistol));
		// Dropping suit leaves one gadget; the pistol put on and taken off leaves its slot empty.
		loadout.UnequipGadget(suit);
		loadout.EquipPistol(pistol);
		loadout.UnequipPistol();
		Engine.Frame();
		Assert.Equal(new[] { "1/2", "0/1" }, new[] { gadgets.text, pistols.text });
	}

	// The menu music: a player that starts 0.7 s after its scene starts.
	static MenuMusicManager Music() {
		var music = Make<MenuMusicManager>("Music");
		var source = music.gameObject.AddComponent<AudioSource>();
		// 44100 × 60 samples at 44100 Hz is a 60 s mono clip, looped.
		source.clip = AudioClip.Create("theme", 44100 * 60, 1, 44100, false);
		source.loop = true;
		return music;
	}

	[Fact]
	public void OneMenuMusicSurvivesSceneLoadsUntilFadedOut() {
		MenuMusicManager first = null;
		Engine.RegisterScene("shop", () => Music());
		Scene("main", () => first = Music());
		AudioSource source = first.GetComponent<AudioSource>();
		Assert.False(source.isPlaying);
		// Within 30 frames, one second, so the 0.7 s start delay is passed.
		Assert.True(Engine.RunUntil(() => source.isPlaying, 30));
		// The shop scene makes its own player; only the first may survive.
		Application.LoadLevel("shop");
		Engine.Run(2);
		Assert.Same(first, Object.FindObjectsOfType<MenuMusicManager>().Single());
		Assert.True(source.isPlaying);
		// Fading: after one second the volume is about half, and the player is destroyed within 40
		// more frames.
		first.DestoyMusic();
		Engine.Run(30);
		Assert.InRange(source.volume, 0.4f, 0.6f);
		Assert.True(Engine.RunUntil(() => !first, 40));
		// Gone for good: the next scene's player is the new survivor.
		Application.LoadLevel("shop");
		Engine.Run(30);
		Assert.True(Object.FindObjectOfType<MenuMusicManager>().GetComponent<AudioSource>().isPlaying);
		AssertNoErrors();
	}

	[Fact]
	public void MusicStoppedAtOnceIsGoneAfterTheFrame() {
		MenuMusicManager music = null;
		Scene("main", () => music = Music());
		music.DestoyMusic(false);
		Engine.Frame();
		// A destroyed Unity object converts to false, so this checks the player is gone after one
		// frame.
		Assert.False(music);
	}
}
