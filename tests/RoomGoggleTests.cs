/*
 * Tests that rooms show and hide their parts as the player crosses doorway triggers, that the two
 * goggle modes and the minimap answer their HUD buttons, that small movers rotate, copy and
 * follow, and that the test mission's fail and complete hooks update progress and load a result
 * scene. Each test builds its level inside a Scene callback, keeps what it made in captured
 * locals, then drives frames through Engine and asserts on component state. The goggle and map
 * tests set static loadout values on InitScenePersistence before building and clear them at the
 * end to check that the buttons go.
 */
using UnityEngine;
using UnityEngine.UI;
using FenmeLin.UI;
using Xunit;

/// <summary>
/// Jobs 23, 24, 25, 31 and 32: rooms shown as the player walks, goggles and the minimap from their
/// HUD buttons, the small movers, and the test level's complete/fail hooks.
/// </summary>
public class RoomGoggleTests : GameTest {
	/// <summary>
	/// Makes the component through Make and sets its local position; with no parent that is also
	/// its world position, which is how Door places its triggers.
	/// </summary>
	static T At<T>(string name, Vector3 at, Transform parent = null) where T : Component {
		T c = Make<T>(name, parent);
		c.transform.localPosition = at;
		return c;
	}

	/// <summary>The player as Level.Build makes it: its loadout (the test one) needs its two guns.</summary>
	internal static CharacterControl Player(Vector3 at) {
		// Sets the EMP gadget index to -1 before the character is made; the two weapon fields
		// below are then filled by hand on the InitScenePersistence component the character
		// carries.
		MissionInfo.gadget_emp = -1;
		// The player is also stored in Level.player, which Walk and the tests read later.
		CharacterControl p = Level.player = Level.Character("Player", true, at);
		InitScenePersistence l = p.GetComponent<InitScenePersistence>();
		l.empWeapon = Level.Gun(p, "emp", "emp", 1);
		l.stunWeapon = Level.Gun(p, "stun", "gun", 1);
		return p;
	}

	// A HUD button as a scene holds it: an Image, the custom button and its handler.
	static UiCustomButton Button<THandler>(string name) where THandler : Component {
		// The Image matters because Pressed compares its colour.
		GameObject go = Make<Image>(name).gameObject;
		UiCustomButton b = go.AddComponent<UiCustomButton>();
		go.AddComponent<THandler>();
		return b;
	}

	/// <summary>
	/// Counts as pressed only while the Image colour exactly equals pressedColor; any other tint
	/// reads as released.
	/// </summary>
	static bool Pressed(UiCustomButton b) { return b.GetComponent<Image>().color == b.pressedColor; }

	// A doorway trigger on thisRoom's side of the door at z.
	static void Door(Room thisRoom, Room adjacent, float z) {
		// A 2 by 2 by 1 trigger centred at height 1 on z, so it spans z-0.5 to z+0.5; a door's two
		// triggers at 4.5 and 5.5 cover 4 to 5 and 5 to 6.
		BoxCollider box = At<BoxCollider>("Door" + thisRoom.name, new Vector3(0, 1, z));
		box.isTrigger = true;
		box.size = new Vector3(2, 2, 1);
		RoomEntryExitTrigger t = box.gameObject.AddComponent<RoomEntryExitTrigger>();
		t.thisRoom = thisRoom;
		t.adjacentRoom = adjacent;
	}

	// Shown: its plain children on, its "_" children (shown while hidden) off.
	static bool Shown(Room r) {
		// Reads only Floor and requires _Roof to be in the opposite state, so a room with both on
		// or both off fails here instead of returning a value.
		bool on = r.transform.Find("Floor").gameObject.activeSelf;
		Assert.NotEqual(on, r.transform.Find("_Roof").gameObject.activeSelf);
		return on;
	}

	/// <summary>
	/// Fails the test unless the player has stopped within 300 frames.
	/// </summary>
	static void Walk(float z) {
		Level.player.MoveTo(new Vector3(0, 0, z));
		Assert.True(Engine.RunUntil(() => !Level.player.IsMoving(true), 300));
	}

	[Fact]
	public void RoomsShowAndHideAsThePlayerPeeksEntersAndLeaves() {
		// Locals are filled inside the Scene callback and read after it returns.
		Room a = null, b = null;
		GameObject door = null, doorHidden = null;
		Scene("level", () => {
			Level.Managers();
			Player(Vector3.zero);
			a = Make<Room>("RoomA");
			b = Make<Room>("RoomB");
			foreach (Room r in new[] { a, b }) {
				new GameObject("Floor").transform.SetParent(r.transform);
				new GameObject("_Roof").transform.SetParent(r.transform);
				// Both rooms claim to start as current; the first assertion below expects room A,
				// made first, to win.
				r.startAsCurrent = true;
			}
			a.externals = new GameObject[0];
			// B's pair follows the same rule as the room's children: DoorB on while B is shown,
			// _DoorB on while it is hidden.
			b.externals = new[] { door = new GameObject("DoorB"), doorHidden = new GameObject("_DoorB") };
			// Room A lies below z 5, room B above; each side of the door has its trigger.
			Door(a, b, 4.5f);
			Door(b, a, 5.5f);
		});
		// Only the first room starting as current is current.
		Assert.Same(a, Object.FindObjectOfType<RoomManager>().currentRoom);
		Assert.True(Shown(a));
		Assert.False(Shown(b));
		Assert.False(door.activeSelf);
		Assert.True(doorHidden.activeSelf);

		// z 4.2 stops inside room A's trigger, short of B's, which counts as peeking: both rooms
		// and B's door shown.
		Walk(4.2f);
		Assert.True(b.peeking);
		Assert.True(Shown(b) && Shown(a) && door.activeSelf && !doorHidden.activeSelf);
		// Leaving the trigger ends the peek and hides B and its door again.
		Walk(0);
		Assert.False(Shown(b) || door.activeSelf);
		Assert.True(Shown(a));

		// z 8 passes through both triggers into room B, so B becomes the room the player is in and
		// A hides.
		Walk(8);
		Assert.True(b.inRoom && Shown(b));
		Assert.False(a.inRoom || Shown(a));
		Walk(0);
		Assert.True(Shown(a));
		Assert.False(Shown(b) || door.activeSelf);
		AssertNoErrors();
	}

	[Fact]
	public void GogglesNightOrHeatVisionOneAtATimeFromTheirHudButtons() {
		UiCustomButton night = null, heat = null;
		CameraFilterPack_NightVisionFX filter = null;
		Renderer body = null;
		GameObject heatModel = null;
		// The guard's own material; later Assert.Same checks require heat vision to put back this
		// exact instance.
		var skin = new Material(Shader.Find("Standard"));
		// Captured before the scene so restored ambient light can be compared with it.
		Color ambient = RenderSettings.ambientLight;
		// Both goggles are owned before the scene loads; setting night back to 0 at the end is
		// what makes that button go.
		InitScenePersistence.night = InitScenePersistence.thermo = 1;
		Scene("level", () => {
			Level.Managers();
			// The lamp's light is expected to switch off while either goggle mode is on.
			Level.lamp = Level.Light(new Vector3(0, 2, 0), 5);
			heatModel = Level.lamp.modelHeat = new GameObject("HeatModel");
			heatModel.transform.SetParent(Level.lamp.transform);
			GameObject cam = Camera.main.gameObject;
			filter = cam.AddComponent<CameraFilterPack_NightVisionFX>();
			cam.AddComponent<NightVision>();
			Make<GoggleManager>("Goggles").gameObject.AddComponent<HeatVision>();
			body = Make<Renderer>("GuardBody");
			body.sharedMaterial = skin;
			// These settings are what heat vision is expected to apply: the silhouette shader and
			// red colour checked once heat is on.
			ObjectShaderFX fx = body.gameObject.AddComponent<ObjectShaderFX>();
			fx.mainColor = Color.red;
			fx.effect = ObjectShaderFX.EffectHandler.SilhouetteDiffuse;
			night = Button<NightVisionButtonHandler>("NightButton");
			heat = Button<HeatVisionButtonHandler>("HeatButton");
		});
		Light light = Level.lamp.attachedLight;
		GoggleManager goggles = Object.FindObjectOfType<GoggleManager>();
		Assert.False(goggles.IsNightVisionEnabled() || goggles.IsHeatVisionEnabled() || filter.enabled || heatModel.activeSelf);
		Assert.True(light.enabled);
		Assert.Same(skin, body.sharedMaterial);

		// Each click is followed by one frame before the asserts.
		night.Click();
		Engine.Frame();
		Assert.True(goggles.IsNightVisionEnabled() && filter.enabled && Pressed(night));
		// Night vision turns the ambient light green.
		Assert.Equal(Color.green, RenderSettings.ambientLight);
		Assert.False(light.enabled || Pressed(heat));

		// Heat vision turns night vision off first: ambient back, lights still off for heat.
		heat.Click();
		Engine.Frame();
		Assert.True(goggles.IsHeatVisionEnabled() && Pressed(heat) && heatModel.activeSelf);
		Assert.False(goggles.IsNightVisionEnabled() || filter.enabled || Pressed(night) || light.enabled);
		Assert.Equal(ambient, RenderSettings.ambientLight);
		Assert.Equal("Outlined/Silhouetted Diffuse", body.sharedMaterial.shader.name);
		Assert.Equal(Color.red, body.sharedMaterial.color);

		// And back: heat vision off first, its looks undone, the lights kept off for night vision.
		night.Click();
		Engine.Frame();
		Assert.True(goggles.IsNightVisionEnabled() && filter.enabled && Pressed(night));
		Assert.False(goggles.IsHeatVisionEnabled() || Pressed(heat) || heatModel.activeSelf || light.enabled);
		Assert.Same(skin, body.sharedMaterial);
		// Once heat vision is off the heat model must still sit under the lamp.
		Assert.Same(Level.lamp.transform, heatModel.transform.parent);
		// A second click on the same button turns night vision off, restoring the light and the
		// ambient colour.
		night.Click();
		Engine.Frame();
		Assert.False(goggles.IsNightVisionEnabled() || filter.enabled || Pressed(night));
		Assert.True(light.enabled);
		Assert.Equal(ambient, RenderSettings.ambientLight);

		// Without goggles in the loadout the buttons go.
		InitScenePersistence.night = 0;
		Engine.Frame();
		// Unity's overloaded == makes a destroyed object equal null, so this requires the night
		// button to be destroyed within one frame while the heat button, still owned, stays.
		Assert.True(night == null && heat != null);
		AssertNoErrors();
	}

	[Fact]
	public void MiniMapButtonZoomsToTheMapCameraAndCutsBack() {
		MiniMapManager map = null;
		UiCustomButton button = null;
		MiniMapSceneItem wall = null, marker = null, goal = null;
		// The map's default item material; copies of static scenery are expected to use it.
		var flat = new Material(Shader.Find("Unlit"));
		InitScenePersistence.map = 1;
		Scene("level", () => {
			Level.Managers();
			map = Make<MiniMapManager>("MiniMap");
			map.defaultItemMaterial = flat;
			map.mapCamera = At<Camera>("MapCamera", new Vector3(0, 30, 0));
			// The map camera draws only layer 9 (mask 1 << 9 = 512), the layer the map items go
			// to.
			map.mapCamera.cullingMask = 1 << 9;
			// Off at first: it is expected to come on only after the transition.
			map.mapCamera.enabled = false;
			wall = Make<MiniMapSceneItem>("Wall");
			// The wall keeps its Standard material, so the copy's flat material shows the swap.
			wall.gameObject.AddComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Standard"));
			marker = Make<MiniMapSceneItem>("Marker");
			goal = Make<MiniMapSceneItem>("Goal");
			// Not static scenery, so these are moved under the map root instead of copied; goal
			// also starts hidden.
			marker.staticScenery = goal.staticScenery = false;
			goal.startDisabled = true;
			button = Button<MiniMapButtonHandler>("MapButton");
		});
		Camera main = Camera.main, trans = Level.cameras.GetTransitionCamera();
		// Static scenery is copied under the hidden map root on the map layer; the rest moves there.
		Transform root = map.transform.Find("[root-items]");
		Transform copy = root.Find("Wall");
		Assert.False(root.gameObject.activeSelf);
		Assert.Equal(9, copy.gameObject.layer);
		Assert.Same(flat, copy.GetComponent<Renderer>().sharedMaterial);
		// The original wall stays where it was: no parent, layer 0.
		Assert.True(wall.transform.parent == null && wall.gameObject.layer == 0);
		Assert.Same(root, marker.transform.parent);
		Assert.False(goal.gameObject.activeSelf);

		button.Click();
		Engine.Frame();
		// On the click frame only the transition camera draws, with the map mask; the map camera
		// must come on within 30 frames, the transition camera then goes off, and two frames later
		// its mask is back to -1, every layer.
		Assert.True(map.IsShowing() && root.gameObject.activeSelf && Pressed(button) && trans.enabled);
		Assert.Equal(1 << 9, trans.cullingMask);
		Assert.False(main.enabled || map.mapCamera.enabled);
		Assert.True(Engine.RunUntil(() => map.mapCamera.enabled, 30));
		Assert.False(trans.enabled);
		Engine.Run(2);
		Assert.Equal(-1, trans.cullingMask);

		// The second click cuts straight back to the main camera in one frame.
		button.Click();
		Engine.Frame();
		Assert.True(main.enabled);
		Assert.False(map.IsShowing() || root.gameObject.activeSelf || map.mapCamera.enabled || Pressed(button));

		// Removing the map from the loadout destroys its button within a frame.
		InitScenePersistence.map = 0;
		Engine.Frame();
		Assert.True(button == null);
		AssertNoErrors();
	}

	[Fact]
	public void MoversRotateCopyAndFollow() {
		RotateObject spin = null, turn = null;
		GameObject dial = null, copy = null, marker = null, target = null;
		Scene("level", () => {
			spin = Make<RotateObject>("Fan");
			// The fan turns itself by (0, 90, 0) times speed 2, that is 180 degrees per second
			// about y.
			spin.rotation = new Vector3(0, 90, 0);
			spin.speed = 2;
			turn = Make<RotateObject>("Crank");
			// The crank has a target, so its rotation is applied to the dial and the crank itself
			// stays at 0.
			dial = turn.target = new GameObject("Dial");
			turn.rotation = new Vector3(0, 0, 30);
			turn.speed = 1;
			target = new GameObject("Guard");
			CopyTransform c = Make<CopyTransform>("Shadow");
			c.copyThis = target.transform;
			copy = c.gameObject;
			// The marker follows the guard's position and, with rotate on, spins.
			MiniMapSceneItem m = Make<MiniMapSceneItem>("Marker");
			m.linkTo = target;
			m.rotate = true;
			marker = m.gameObject;
		});
		Engine.Run(14);
		// 15 frames of 1/30 s: 180 and 30 degrees per second make 90 and 15 degrees.
		Assert.Equal(90, spin.transform.eulerAngles.y, 2);
		Assert.Equal(15, dial.transform.eulerAngles.z, 2);
		Assert.Equal(0, turn.transform.eulerAngles.z, 2);
		// 50 degrees in the same half second means the marker spins at 100 degrees per second.
		Assert.Equal(50, marker.transform.eulerAngles.y, 2);

		target.transform.position = new Vector3(3, 1, 2);
		target.transform.rotation = Quaternion.Euler(0, 45, 0);
		target.transform.localScale = Vector3.one * 2;
		// With scaled time stopped, the next 15 frames check that copying and following still
		// happen.
		Time.timeScale = 0;
		Engine.Run(15);
		Assert.Equal(target.transform.position, copy.transform.position);
		Assert.Equal(45, copy.transform.eulerAngles.y, 2);
		// Scale is not copied: it stays at one while the target is scaled by 2.
		Assert.Equal(Vector3.one, copy.transform.localScale);
		Assert.Equal(target.transform.position, marker.transform.position);
		// Paused: the marker still spins on unscaled time, the fan stops.
		Assert.Equal(100, marker.transform.eulerAngles.y, 2);
		Assert.Equal(90, spin.transform.eulerAngles.y, 2);
	}

	[Fact]
	public void TestMissionFailsOrCompletesTheMissionInProgressThenLoadsTheResult() {
		TestMission mission = null;
		// Out targets for HasMissionInProgress; their values are not checked.
		int c, m;
		// Empty result scenes so fail and complete have somewhere to load.
		Engine.RegisterScene("levelcomplete", () => { });
		Engine.RegisterScene("gameover", () => { });
		// Puts a mission in progress before the level loads.
		GameProgress.RestartMission();
		Scene("level", () => mission = Make<TestMission>("TestMission"));
		mission.OnFail();
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "gameover", 7));
		// The failed mission is no longer in progress and mission (0, 1) stays locked.
		Assert.False(GameProgress.HasMissionInProgress(out c, out m));
		Assert.True(GameProgress.IsLocked(0, 1));
		AssertNoErrors();
		// With no mission running it is an error, and the result still loads.
		Scene("level", () => mission = Make<TestMission>("TestMission"));
		mission.OnFail();
		// Exactly one Error line in the captured log, with this text.
		Assert.Equal("Error: NO RUNNING MISSION!", Assert.Single(log, l => l.StartsWith("Error")));
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "gameover", 7));

		// Completed, after 0.2 s: the next mission unlocked, a result with a 0-100 score.
		GameProgress.RestartMission();
		Scene("level", () => mission = Make<TestMission>("TestMission"));
		mission.OnComplete();
		// One frame later the level is still loaded; the result waits out the delay.
		Engine.Frame();
		Assert.Equal("level", Application.loadedLevelName);
		// Six frames of 1/30 s make the 0.2 s delay.
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "levelcomplete", 6));
		Assert.False(GameProgress.HasMissionInProgress(out c, out m));
		Assert.False(GameProgress.IsLocked(0, 1));
		// A pending result flag and a stealth score are stored for the result screen.
		Assert.Equal(1, PlayerPrefs.GetInt("gp.result-pending"));
		Assert.InRange(PlayerPrefs.GetInt("gp.result-stealth", -1), 0, 100);
		// Still only the one error from the run with no mission.
		Assert.Single(log, l => l.StartsWith("Error"));
	}
}
