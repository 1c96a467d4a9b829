/*
 * Checks level-wide state through the game manager, the progress bridge, the carried loadout and
 * the camera manager. Each test builds its scene with Build, Mission or an inline builder passed
 * to Scene, drives frames with Engine.Run or RunUntil, then reads tallies, PlayerPrefs keys,
 * Time.timeScale and UI roots. The game manager is read through gm every time, because
 * RestartLevel and scene loads replace it. Counts packs the manager's four tallies so one
 * assertion checks them together.
 */
using UnityEngine;
using Xunit;

/// <summary>Jobs 12, 13, 14, 26: level state, mission bridge, loadout carried into a level, camera.</summary>
public class LevelStateTests : GameTest {
	/// <summary>
	/// Reassigned by every Build, so each test that uses it sees the crate of its own scene.
	/// </summary>
	static Rigidbody crate;
	/// <summary>
	/// A property, not a cached field: RestartLevel swaps in a new GameManager, which
	/// GameManagerRunsTheLevel detects by comparing against the old one, and a cached reference
	/// would keep the old instance.
	/// </summary>
	static GameManager gm { get { return Level.gameManager; } }

	// The demo level and a loose crate near the player.
	static void Build() {
		Level.Build();
		crate = Make<Rigidbody>("Crate");
		crate.gameObject.AddComponent<BoxCollider>();
		// Three units behind the origin; the blast in the explosion test goes off one unit in
		// front of it, so the crate is expected to move toward negative z.
		crate.transform.position = new Vector3(0, 0.5f, -3);
	}

	// A mission level: managers and a player carrying EMP and stun guns, no test loadout.
	static void Mission() {
		Level.Managers();
		Level.player = Level.Character("Player", true, Vector3.zero);
		var carry = Level.player.GetComponent<InitScenePersistence>();
		// The ammo of these guns is overridden by the mission loadout: with gadget_emp 2 and
		// gadget_stun 0 the player ends up with 2 EMP rounds and no stun item.
		carry.empWeapon = Level.Gun(Level.player, "emp", "emp", 1);
		carry.stunWeapon = Level.Gun(Level.player, "stun", "gun", 1);
	}

	static int[] Counts() {
		// Order: alive players, alive NPCs, dead players, dead NPCs. The demo level starts at {1,
		// 1, 0, 0}.
		return new[] { gm.GetAlivePlayersCount(), gm.GetAliveNPCsCount(), gm.GetDeadPlayersCount(), gm.GetDeadNPCsCount() };
	}

	/// <summary>
	/// Treats the interaction menu as shown when its first button slot is active.
	/// </summary>
	static bool MenuShown() { return Level.interactionsUI.interactionsUI[0].activeSelf; }

	[Fact]
	public void GameManagerRunsTheLevel() {
		Scene("level", Build);
		Engine.Run(10);
		Assert.Same(Level.player, gm.GetCurrentPlayer());
		Assert.Equal(new[] { 1, 1, 0, 0 }, Counts());

		// While paused, input is blocked, so a tap on the guard opens no menu. After ResumeGame
		// the same tap does.
		gm.PauseGame();
		Assert.True(Level.ui.pausedUI.activeSelf && gm.IsAllGameInputBlocked());
		Level.Tap(Level.guard.gameObject);
		Assert.False(MenuShown());
		gm.ResumeGame();
		Assert.False(Level.ui.pausedUI.activeSelf || gm.IsPaused());
		Level.Tap(Level.guard.gameObject);
		Assert.True(MenuShown());

		int overs = 0;
		gm.OnGameOver += () => overs++;
		gm.GameOver();
		Assert.True(gm.IsGameOver() && Level.ui.gameOverUI.activeSelf && gm.IsAllGameInputBlocked());
		// Game over stops time. The reload below must set timeScale back to 1.
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(1, overs);

		GameManager old = gm;
		gm.RestartLevel();
		// The reload finishes within 10 frames and yields a new GameManager whose tallies start
		// over.
		Assert.True(Engine.RunUntil(() => gm != old, 10));
		Assert.Equal("level", Application.loadedLevelName);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(new[] { 1, 1, 0, 0 }, Counts());
		gm.ExitToMenu();
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "menu", 10));
		AssertNoErrors();
	}

	[Fact]
	public void LevelEndsCountOnceUnderTheLevelName() {
		// For this scene name the counters are expected under the keys 3.failed and 3.completed.
		Scene("3[ld]", Build);
		int overs = 0, wins = 0;
		gm.OnGameOver += () => overs++;
		gm.OnLevelComplete += () => wins++;
		gm.GameOver();
		// A second GameOver while already over raises no event and leaves the failed counter at 1.
		gm.GameOver();
		Assert.Equal(1, overs);
		Assert.Equal(1, PlayerPrefs.GetInt("3.failed"));
		// CancelGameOver clears the over state, its UI and the input block, so the next GameOver
		// counts again and the counter reaches 2.
		gm.CancelGameOver();
		Assert.False(gm.IsGameOver() || Level.ui.gameOverUI.activeSelf || gm.IsAllGameInputBlocked());
		gm.GameOver();
		Assert.Equal(2, PlayerPrefs.GetInt("3.failed"));
		gm.CancelGameOver();

		gm.BlockAllGameInput(true);
		// Blocking input does not pause the game. LevelComplete is once-only in the same way as
		// GameOver: one event, one count.
		Assert.True(gm.IsAllGameInputBlocked() && !gm.IsPaused());
		gm.BlockAllGameInput(false);
		gm.LevelComplete();
		gm.LevelComplete();
		Assert.Equal(1, wins);
		Assert.Equal(1, PlayerPrefs.GetInt("3.completed"));
		Assert.True(Level.ui.levelCompleteUI.activeSelf);
	}

	[Fact]
	public void ExplosionDamageFallsOffWithDistanceAndPushes() {
		Scene("level", Build);
		CharacterControl guard = Level.guard, player = Level.player;
		gm.PauseGame();
		Vector3 at = guard.transform.position;
		// The player is near but not tagged NPC; the guard is beyond half the radius: far damage.
		gm.Explosion(50, 6, at + new Vector3(0, 0, -4), new[] { "NPC" }, 30, 100);
		// A blast of 50 with radius 6, going off 4 units from the guard, takes 30 health (100 to
		// 70). The player is not tagged NPC and keeps 100.
		Assert.Equal(70, guard.health);
		Assert.Equal(100, player.health);
		// At 2.9 units, inside half of the radius 6, the blast kills the guard from 70 health. The
		// tallies move to one dead NPC.
		gm.Explosion(50, 6, at + new Vector3(0, 0, -2.9f), new[] { "NPC" }, 30, 100);
		Assert.False(guard.IsAlive());
		Assert.Equal(new[] { 1, 0, 0, 1 }, Counts());
		// Resumed, the blast pushes the dead guard's limbs away; a blast beside the crate pushes it.
		Vector3 hips = guard.GetPosition();
		gm.ResumeGame();
		// No tag list is given. The blast is about 2 units from the player at the origin, outside
		// radius 1.5, so the player keeps full health.
		gm.Explosion(100, 1.5f, crate.transform.position + Vector3.forward);
		Engine.Run(8);
		Assert.True(guard.GetPosition().z > hips.z + 0.1f);
		Assert.True(crate.velocity.z < -1);
		Assert.Equal(100, player.health);
		AssertNoErrors();
	}

	[Fact]
	public void BridgeScoresAndCompletesTheMission() {
		Scene("level", Build);
		GameProgressBridge bridge = Level.bridge;
		bridge.StealthScoreHit(true);
		bridge.StealthScoreHit();
		// A heavy hit and then a plain hit leave 49. LevelComplete writes that score to
		// gp.result-stealth with a pending flag and loads the results scene.
		Assert.Equal(49, bridge.stealthScore);
		gm.LevelComplete();
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "levelcomplete", 10));
		Assert.Equal(1, PlayerPrefs.GetInt("gp.result-pending"));
		Assert.Equal(49, PlayerPrefs.GetInt("gp.result-stealth"));
		Assert.False(GameProgress.IsLocked(0, 1));
		// Completion clears the mission in progress and restores normal time.
		Assert.False(GameProgress.HasMissionInProgress(out int c, out int m));
		Assert.Equal(1f, Time.timeScale);
		AssertNoErrors();
	}

	[Fact]
	public void StealthScoreFloorsAtOneAndFailRestartTheMission() {
		Scene("level", Build);
		GameProgressBridge bridge = Level.bridge;
		bridge.stealthScore = 3;
		// From 3, one heavy hit already lands on the floor of 1. Further hits of either kind keep
		// the score there.
		bridge.StealthScoreHit(true);
		Assert.Equal(1, bridge.stealthScore);
		bridge.StealthScoreHit(true);
		Assert.Equal(1, bridge.stealthScore);
		bridge.StealthScoreHit();
		Assert.Equal(1, bridge.stealthScore);

		gm.GameOver();
		// A fail clears the mission in progress and leaves no pending result. RestartLevel puts
		// one back in progress, here with indices summing to 0.
		Assert.False(GameProgress.HasMissionInProgress(out int c, out int m));
		Assert.Equal(0, PlayerPrefs.GetInt("gp.result-pending"));
		gm.RestartLevel();
		Assert.True(GameProgress.HasMissionInProgress(out c, out m));
		Assert.Equal(0, c + m);
	}

	[Fact]
	public void LoadoutAlarmAndScoreCarryIntoTheNextLevel() {
		MissionInfo.gadget_emp = 2;
		MissionInfo.gadget_stun = 0;
		// Marks 1_1 as the mission's root level. The manager reports it as restartLevelName, and
		// loading it again resets the carried alarm and score.
		StorageUtil.SetValue("gp.root-level", "1_1");
		Engine.RegisterScene("1_2", Mission);
		Scene("1_1", Mission);
		Engine.Run(2);
		CharacterControl player = Level.player;
		var emp = (GunWeapon)player.GetItem("emp").weaponObject;
		Assert.Equal(2, emp.GetRemainingAmmo());
		Assert.Equal(30f, emp.RaycastMaxLength, 3);
		Assert.False(player.HasItem("stun"));
		Assert.Equal("1_1", gm.restartLevelName);

		// Raises an alarm. After 30 frames the remaining time is persisted and must survive the
		// load of 1_2, losing at most 0.2 to the frames run since.
		Level.security.OnSecurityCameraDetection(null);
		Engine.Run(30);
		player.GetComponent<InitScenePersistence>().PersistLevelData();
		float left = Level.security.timeRemaining;
		Engine.LoadScene("1_2");
		Engine.Run(3);
		Assert.InRange(Level.security.timeRemaining, left - 0.2f, left);
		Assert.True(GameObject.Find("AlarmedUI").activeSelf);
		Assert.Equal(50, Level.bridge.stealthScore);
		Assert.Equal(2, Level.player.GetItem("emp").GetWeaponRemainingAmmo());
		Assert.False(Level.player.HasItem("stun"));

		// Back on the root level the mission's loadout starts over.
		Engine.LoadScene("1_1");
		Engine.Run(3);
		Assert.Equal(0f, Level.security.timeRemaining);
		Assert.Equal(100, Level.bridge.stealthScore);
		AssertNoErrors();
	}

	[Fact]
	public void CameraSwitchesAndFadesWhilePaused() {
		Camera cam = null;
		Scene("level", () => {
			Level.Managers();
			cam = Make<Camera>("Cam2");
			cam.enabled = false;
			cam.transform.position = new Vector3(6, 3, 0);
		});
		Camera main = Camera.main;
		CameraManager cm = Level.cameras;
		Camera tc = cm.GetTransitionCamera();
		// Paused first, so the camera switch and the fades below must still advance while the game
		// is paused.
		gm.PauseGame();
		cm.SwitchToCam(cam, 1);
		Engine.Run(15);
		Assert.True(tc.enabled && !main.enabled && !cam.enabled);
		// Partway through the one-second switch only the transition camera is on, between x 1 and
		// x 5 on its way toward cam at x 6.
		Assert.InRange(tc.transform.position.x, 1, 5);
		Engine.Run(20);
		Assert.True(cam.enabled && !tc.enabled);
		// A duration of 0 switches back at once.
		cm.SwitchToPrevCam(0, true);
		Assert.True(main.enabled && !cam.enabled);
		cm.SwitchToPrevCam(1, true);
		Engine.Run(5);
		// Cancelling a switch in progress leaves only the main camera on, and cam is still off 40
		// frames later.
		cm.CancelSwitch();
		Assert.True(main.enabled && !cam.enabled && !tc.enabled);
		Engine.Run(40);
		Assert.False(cam.enabled);
		cm.SwitchToPrevCam(0, false);
		Assert.True(main.enabled);

		cm.FadeTo(Color.black, 0.5f);
		Engine.Run(5);
		// A 0.5 fade is partly opaque after 5 frames and exactly black by 20. FadeFrom then brings
		// alpha back to 0.
		Assert.True(cm.IsFading() && cm.fadeImage.color.a > 0 && cm.fadeImage.color.a < 1);
		Engine.Run(15);
		Assert.False(cm.IsFading());
		Assert.Equal(Color.black, cm.fadeImage.color);
		cm.FadeFrom(Color.black, 0.5f);
		Engine.Run(20);
		Assert.Equal(0f, cm.fadeImage.color.a);
	}
}
