/*
 * Tests the security system on the demo level from Level.Build: a security camera light, door and
 * timed lasers and guard reports raise an alarm whose countdown ends the game, and the lamp's
 * light sets the player's visibility and the HUD stealth meter. Build stores what it makes in
 * static fields, so each test calls Scene with Build before reading them and each new Scene call
 * replaces them. ssm and score read Level live, so they follow the current level. The player is
 * moved by setting its position and running a few frames.
 */
using System.Threading.Tasks;
using FenmeLin.MultiTag;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 21, 22: the security system, light and visibility.</summary>
public class SecurityTests : GameTest {
	static LightHandler cam;
	static DoorLazers door;
	static TimedLazer timed;
	static CharacterControl body, watcher;
	static Location spot;
	static GameObject alarmUI;
	static Text alarmTime, alarmTitle;
	/// <summary>
	/// Read through Level each time, so a rebuilt level is picked up.
	/// </summary>
	static SecuritySystemManager ssm { get { return Level.security; } }
	static int score { get { return Level.bridge.stealthScore; } }

	/// <summary>
	/// A 2 m trigger cube centred on at; the laser tests use these as their player zones.
	/// </summary>
	static TriggerZone Zone(string name, Vector3 at) {
		TriggerZone z = Make<TriggerZone>(name);
		z.transform.position = at;
		BoxCollider box = z.gameObject.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(2, 2, 2);
		return z;
	}

	// The demo level (lamp at (-5, 2.5, 0) lighting 6 m) with a security camera lighting 3 m at
	// (8, 2.5, 0), door lasers at z -6, timed lasers at z 6, a guard's body and a guard on a spot
	// lit by the lamp.
	static void Build() {
		Level.Build();
		// A three-second countdown lets the camera test reach game over quickly.
		ssm.secondsToCloseDown = 3;
		alarmUI = GameObject.Find("AlarmedUI");
		alarmTime = GameObject.Find("AlarmedUI_Time").GetComponent<Text>();
		alarmTitle = GameObject.Find("AlarmedUI_Title").GetComponent<Text>();
		cam = Level.Light(new Vector3(8, 2.5f, 0), 3);
		cam.isSecurityCam = true;
		door = Make<DoorLazers>("Door");
		door.rootLazers = new GameObject("DoorBeams");
		// One zone serves both the player check and the pass check for non-player bodies.
		door.tzPlayer = door.tzNPCLazerPass = Zone("DoorZone", new Vector3(0, 1, -6));
		timed = Make<TimedLazer>("Timed");
		timed.rootLazers = new GameObject("TimedBeams");
		timed.tzPlayer = Zone("TimedZone", new Vector3(0, 1, 6));
		body = Level.Character("Body", false, new Vector3(-3, 0, -2));
		body.gameObject.AddComponent<GuardRagdollVisibility>();
		watcher = Level.Character("Watcher", false, new Vector3(-4, 0, 2));
		watcher.gameObject.AddComponent<DetectBlinded>();
		spot = Make<Location>("Spot");
		spot.transform.position = watcher.transform.position;
		spot.withinLight = Level.lamp;
	}

	/// <summary>
	/// Teleports rather than walks; the frames let triggers and light checks see the new position.
	/// </summary>
	static void MovePlayer(float x, float z, int frames = 2) {
		Level.player.transform.position = new Vector3(x, 0, z);
		Engine.Run(frames);
	}

	[Fact]
	public void CameraLightRaisesAnAlarmThatEndsTheGame() {
		// The lamp wobbles down to its full intensity, so it stays steady; the level still loads
		// (on a worker, so that a stalled load fails the test instead of hanging the run).
		Assert.True(Task.Run(() => Scene("level", () => { Build(); Level.lamp.intensityWobble = 1; })).Wait(10000));
		Engine.Run(3);
		// The wobble down to full intensity leaves the light at 1.
		Assert.Equal(1f, Level.lamp.attachedLight.intensity);
		Assert.False(alarmUI.activeSelf);
		// x 8 puts the player at the camera light's centre, inside its 3 m radius.
		MovePlayer(8, 0);
		Assert.True(alarmUI.activeSelf);
		// Just under 3 s remain and the display truncates to whole seconds, hence 00:02.
		Assert.Equal("00:02", alarmTime.text);
		// The alarm halves the stealth score from 100 to 50.
		Assert.Equal(50, score);
		Assert.Equal(Color.red, Level.lamp.attachedLight.color);
		// Three seconds is 90 frames, within the 100 allowed.
		Assert.True(Engine.RunUntil(Level.gameManager.IsGameOver, 100));
		Engine.Run(5);
		Assert.Equal("00:00", alarmTime.text);
		Assert.True(Level.ui.gameOverUI.activeSelf);
		Assert.Equal(1, PlayerPrefs.GetInt("level.failed"));
		Assert.Equal(50, score);
		// The failed level also clears the mission in progress.
		Assert.False(GameProgress.HasMissionInProgress(out int c, out int m));
		AssertNoErrors();
	}

	[Fact]
	public void LasersAlarmOnlyWhileOnAndOccupied() {
		Scene("level", Build);
		Assert.False(timed.rootLazers.activeSelf);
		// Standing in the timed zone while its beams are off costs nothing.
		MovePlayer(0, 6, 10);
		Assert.Equal(100, score);
		// The beams come on within 30 frames and, two frames later, the score is halved.
		Assert.True(Engine.RunUntil(() => timed.rootLazers.activeSelf, 30));
		Engine.Run(2);
		Assert.Equal(50, score);
		Assert.True(Engine.RunUntil(() => alarmTitle.text == "DETECTED BY LASERS", 60));

		// A prop in the door's pass zone keeps its lasers off; taken out, they catch the player.
		Scene("level", Build);
		PropControl crate = Make<PropControl>("Crate");
		crate.gameObject.AddComponent<SphereCollider>();
		crate.gameObject.AddComponent<Rigidbody>().isKinematic = true;
		// The crate sits at the centre of the door's pass zone, where the player also stands.
		crate.transform.position = new Vector3(0, 1, -6);
		MovePlayer(0, -6, 5);
		Assert.False(door.rootLazers.activeSelf);
		Assert.False(alarmUI.activeSelf);
		// Four metres away is outside the 2 m zone.
		crate.transform.position = new Vector3(0, 1, -10);
		Engine.Run(3);
		Assert.True(door.rootLazers.activeSelf && alarmUI.activeSelf);
		AssertNoErrors();
	}

	[Fact]
	public void GuardsAlarmWhileAliveAndScoreHitsAreSpaced() {
		Scene("level", Build);
		// A long countdown so the alarm cannot end the game during the test.
		ssm.secondsToCloseDown = 120;
		// Suspicion alone costs one point and raises no alarm.
		ssm.OnGuardSuspision(Level.guard.gameObject);
		Assert.Equal(99, score);
		// Reports from a dead guard raise no alarm.
		body.Die();
		ssm.OnGuardDetection(body.gameObject);
		ssm.OnGuardBodyDetection(body.gameObject);
		Assert.False(alarmUI.activeSelf);
		// A live guard's detection raises the alarm and costs 50: 99 becomes 49.
		ssm.OnGuardDetection(Level.guard.gameObject);
		Assert.True(alarmUI.activeSelf);
		Assert.Equal(49, score);
		// Sixty frames is 2 s; a body report this soon after the last hit is not scored.
		Engine.Run(60);
		ssm.OnGuardBodyDetection(Level.guard.gameObject);
		Assert.Equal(49, score);
		Assert.InRange(ssm.timeRemaining, 117, 118.5f);
		// After 155 frames, about 5.2 s, the report scores again: 49 less 25 is 24, and 120 less
		// 5.2 leaves about 114.8 s.
		Engine.Run(95);
		ssm.OnGuardBodyDetection(Level.guard.gameObject);
		Assert.Equal(24, score);
		Assert.InRange(ssm.timeRemaining, 114, 115.5f);
		Assert.True(Engine.RunUntil(() => alarmTitle.text == "BODY FOUND", 60));
		AssertNoErrors();
	}

	[Fact]
	public void ResumedCountdownShowsMinutesFreezesWhenPausedAndEndsOnce() {
		Scene("level", Build);
		// 125.7 s less two frames is 2 minutes and 5 whole seconds, shown as 02:05; resuming
		// leaves the score at 100.
		ssm.OnContinueAlarm(125.7f);
		Engine.Run(2);
		Assert.True(alarmUI.activeSelf);
		Assert.Equal("02:05", alarmTime.text);
		Assert.Equal(100, score);
		Assert.Equal(Color.red, Level.lamp.attachedLight.color);
		Level.gameManager.PauseGame();
		// Paused for 60 frames the countdown barely moves.
		Engine.Run(60);
		Assert.InRange(ssm.timeRemaining, 125.6f, 125.7f);
		Level.gameManager.ResumeGame();
		// Each value is truncated to whole seconds, and 0.02 reaches zero and ends the game.
		foreach (var shown in new[] { (60.5f, "01:00"), (59.5f, "00:59"), (7.4f, "00:07"), (0.02f, "00:00") }) {
			ssm.OnContinueAlarm(shown.Item1);
			Engine.Frame();
			Assert.Equal(shown.Item2, alarmTime.text);
		}
		Assert.True(Level.gameManager.IsGameOver());
		Engine.Run(5);
		Assert.Equal(1, PlayerPrefs.GetInt("level.failed"));
	}

	[Fact]
	public void LightExposureDrivesVisibilityAndTheStealthMeter() {
		Scene("level", Build);
		UiPlayerStats stats = Object.FindObjectOfType<UiPlayerStats>();
		CharacterControl player = Level.player;
		// Inside the lamp's radius less its margin, in its margin, beyond it.
		foreach (var lit in new[] { (0f, 1f, 1f, Color.red), (0.5f, 0.5f, 0.665f, Color.green), (1.5f, 0f, 0.33f, Color.gray) }) {
			MovePlayer(lit.Item1, 0);
			Assert.Equal(lit.Item2, player.visibilityModifier);
			Assert.Equal(lit.Item3, stats.stealthBar.fillAmount, 3);
			Assert.Equal(lit.Item4, stats.stealthBar.color);
			// The stealth text is grey when the player is visible at all, green when not.
			Assert.Equal(lit.Item2 > 0 ? Color.grey : Color.green, stats.txtStealth.color);
		}
		// A wall between the lamp and the player.
		BoxCollider wall = Make<BoxCollider>("Wall");
		// At x -2.5 and 4 m tall, the wall lies between the lamp at x -5 and the player at x 0.
		wall.transform.position = new Vector3(-2.5f, 2, 0);
		wall.size = new Vector3(0.2f, 4, 4);
		MovePlayer(0, 0);
		Assert.Equal(0f, player.visibilityModifier);
		Assert.False(alarmUI.activeSelf);
		AssertNoErrors();
	}

	[Fact]
	public void ShotOutLightDarkensThePlayerTheSpotAndTheGuards() {
		Scene("level", Build);
		body.Die();
		// Tagging the body as dead and recalculating gives a lit corpse 0.5 on the first modifier
		// and 0 on the second.
		Tags.AddTag(body.gameObject, "DeadGuard");
		body.SendMessage("RecalculateRagdollVisibility");
		Assert.Equal(0.5f, body.visibilityModifier);
		Assert.Equal(0f, body.visibilityModifier2);
		// 45 frames, 1.5 s, tag the spot as lit while the watcher is still not blinded.
		Engine.Run(45);
		Assert.True(Tags.HasTag(spot.gameObject, "LocationLight"));
		Assert.False(Tags.HasTag(watcher.gameObject, "Blinded"));
		Assert.Equal(1f, Level.player.visibilityModifier);

		// A stun shot at the lamp puts it out in one frame.
		Level.player.GetItem("stun").weaponObject.Fire(Level.lamp.gameObject, Vector3.zero);
		Engine.Frame();
		Assert.False(Level.lamp.IsOn(true));
		Assert.Equal(0f, Level.player.visibilityModifier);
		Assert.True(Tags.HasTag(spot.gameObject, "LocationDark"));
		Assert.False(Tags.HasTag(spot.gameObject, "LocationLight"));
		// Another 1.5 s and the watcher on the darkened spot is blinded; the body's two values
		// swap.
		Engine.Run(45);
		Assert.True(Tags.HasTag(watcher.gameObject, "Blinded"));
		Assert.Equal(0f, body.visibilityModifier);
		Assert.Equal(0.5f, body.visibilityModifier2);
		AssertNoErrors();
	}
}
