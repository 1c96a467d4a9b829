/*
 * Exercises the game's behaviour-tree tasks in Unity test scenes: it builds each task, runs it in
 * a tree on a game object and asserts both its status and its effect on characters, UI, cameras,
 * multi tags and levels. Stage sets up one shared scene and fills the fields the tests read. The
 * Run overloads add or re-enable a tree and step the engine until it ends. Check and Ok assert
 * many single-task runs in a row. Tests run tasks one after another on the same scene, so each
 * step's assertions depend on the state left by the steps before it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.FenmeLin;
using BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject;
using Xunit;

/// <summary>
/// Jobs 27 to 30: the game's behaviour tasks, in trees composed in code as a level designer
/// composes them, run by the objects they are put on, checked on the game's objects.
/// </summary>
public class TaskTests : GameTest {
	/// <summary>
	/// Set by Stage inside the scene callback, so they are null until Stage has run.
	/// </summary>
	CharacterControl player, guard;
	TriggerZone zone;
	GameObject crate;

	// The player at the origin facing +z; a guard 3 m ahead, its back to the player; a zone
	// around the player; a crate 2 m behind it; a lamp lighting them.
	void Stage(System.Action more = null) {
		Scene("level", () => {
			GameProgress.RestartMission();
			Level.Managers();
			player = RoomGoggleTests.Player(Vector3.zero);
			guard = Level.guard = Level.Character("Guard", false, new Vector3(0, 0, 3));
			Level.Gun(guard, "pistol", "gun", 3);
			Level.lamp = Level.Light(new Vector3(0, 3, 1), 8);
			// The box spans x and z from -1 to 1 and y from 0 to 2: the player at the origin is
			// inside, the guard at z = 3 is not.
			BoxCollider box = Make<BoxCollider>("Zone");
			box.isTrigger = true;
			box.size = new Vector3(2, 2, 2);
			box.transform.position = new Vector3(0, 1, 0);
			box.gameObject.layer = 2; // Ignore Raycast: no sight line stops at it
			zone = box.gameObject.AddComponent<TriggerZone>();
			crate = new GameObject("Crate");
			crate.transform.position = new Vector3(0, 0, -2);
			// Runs after the standard objects exist, so callers can change the guard or crate or
			// add trees before the test starts.
			more?.Invoke();
		});
	}

	// Runs tasks as one new tree on go, with the tree variables vars, until it ends.
	static TaskStatus Run(GameObject go, Task task, params SharedVariable[] vars) {
		// Each call adds another BehaviorTree to go; trees from earlier runs stay on the object.
		BehaviorTree bt = go.AddComponent<BehaviorTree>();
		bt.tasks.Add(task);
		bt.variables.AddRange(vars);
		return Run(bt);
	}

	// Runs the tree, or runs it again with its tasks as they are now, until it ends.
	static TaskStatus Run(BehaviorTree bt) {
		bt.EnableBehavior();
		// If the tree hasn't ended by the bound given to RunUntil, the status returned is whatever
		// it is then, so a stuck task reads as neither Success nor Failure.
		Engine.RunUntil(() => bt.ExecutionStatus == TaskStatus.Success || bt.ExecutionStatus == TaskStatus.Failure, 300);
		return bt.ExecutionStatus;
	}

	/// <summary>
	/// Each case makes a fresh tree on its object; anything but Success counts as not succeeding,
	/// and the message names the task type and object so a failing case can be found.
	/// </summary>
	static void Check(params (GameObject on, Task task, bool success)[] cases) {
		foreach (var c in cases)
			Assert.True(c.success == (Run(c.on, c.task) == TaskStatus.Success), c.task.GetType().Name + " on " + c.on.name);
	}

	[Fact]
	public void CharacterQueryTasksSucceedOnlyWhenTheirQueryHolds() {
		Stage();
		GameObject p = player.gameObject, g = guard.gameObject;
		Engine.Run(2);
		// Distances here come from Stage: the guard is 3 m ahead and the crate 2 m behind, so a
		// range of exactly 3 or 2 succeeds and 2.9 or 1.9 fails. The guard faces away and can't
		// see the player. With no take-down running, GetTakeDownTarget fails.
		Check(
			(p, new CanSee { target = g }, true),
			(g, new CanSee { target = p }, false),
			(g, new CanSee(), false),
			(g, new CanSeeMultiple(), false),
			(p, new CanSeeMultiple(), false),
			(p, new IsAlive(), true),
			(p, new IsIdle(), true),
			(g, new IsNPC(), true),
			(p, new IsNPC(), false),
			(p, new IsPlayer(), true),
			(g, new IsPlayer(), false),
			(p, new IsMoving(), false),
			(p, new IsWeaponSelected(), false),
			(p, new IsCollidingWith { target = g }, false),
			(p, new IsInZone { zone = zone.gameObject }, true),
			(g, new IsInZone { zone = zone.gameObject }, false),
			(p, new IsWithinRange { target = g, distance = 3 }, true),
			(p, new IsWithinRange { target = g, distance = 2.9f }, false),
			(p, new IsWithinRange { target = crate, distance = 2 }, true),
			(p, new IsWithinRange { target = crate, distance = 1.9f }, false),
			(p, new IsWithinRange { distance = 3 }, false),
			(p, new GetTakeDownTarget { storeValue = new SharedGameObject() }, false));

		var seen = new SharedGameObject { Name = "seen" };
		var count = new SharedInt { Name = "count" };
		var current = new SharedGameObject { Name = "current" };
		var at = new SharedVector3 { Name = "at" };
		// With default settings CanSeeMultiple fails on both characters, but counting only living
		// NPCs it succeeds for the player and stores the guard.
		Assert.Equal(TaskStatus.Success, Run(p, new CanSeeMultiple { storeSeen = seen, checkAlivePlayers = false, checkAliveNPCs = true }, seen));
		Assert.Same(g, seen.Value);
		// With default settings the count is 2, the player and the guard.
		Assert.Equal(TaskStatus.Success, Run(p, new GetCharacterCount { storeCount = count }, count));
		Assert.Equal(2, count.Value);
		Assert.Equal(TaskStatus.Success, Run(g, new GetCurrentPlayer { storeValue = current }, current));
		Assert.Same(p, current.Value);

		player.SelectWeapon("stun");
		player.MoveTo(new Vector3(0, 0, 2.6f));
		Engine.Run(2);
		Check(
			(p, new IsMoving(), true),
			(p, new IsIdle(), false));
		Assert.True(Engine.RunUntil(() => !player.IsMoving(true), 100));
		// Run again with its target unset, the check forgets the earlier target.
		var touch = new IsCollidingWith { source = p, target = g };
		// Not started when enabled; each Run(touching) re-enables the same tree, so the second run
		// sees the changed shared variable.
		BehaviorTree touching = Tree("Touch", false, touch);
		Assert.Equal(TaskStatus.Success, Run(touching));
		// touch.target is the shared variable built from g by the initializer, so clearing its
		// Value changes the task in place.
		touch.target.Value = null;
		Assert.Equal(TaskStatus.Failure, Run(touching));
		// At z = 2.6 the player is outside the zone, whose far edge is z = 1, and touches the
		// guard at z = 3.
		Check(
			(p, new IsWeaponSelected(), true),
			(p, new IsWeaponSelected { weaponID = "stun" }, true),
			(p, new IsWeaponSelected { weaponID = "emp" }, false),
			(p, new IsCollidingWith { target = g }, true),
			(p, new IsInZone { zone = zone.gameObject }, false));
		player.MoveTo(Vector3.zero);
		Assert.True(Engine.RunUntil(() => !player.IsMoving(true), 100));
		// Back at the origin the contact ends and the zone contains the player again.
		Check((p, new IsCollidingWith { target = g }, false), (p, new IsInZone { zone = zone.gameObject }, true));

		// A take-down: its target while it runs, then a dead guard, counted and found at its hips.
		player.HolsterWeapon();
		Engine.Run(20);
		// The take-down starts only after the holstering steps, and the target query below runs
		// while it is still going.
		player.TakeDown(guard);
		var target = new SharedGameObject { Name = "target" };
		Assert.Equal(TaskStatus.Success, Run(p, new GetTakeDownTarget { storeValue = target }, target));
		Assert.Same(g, target.Value);
		Assert.True(Engine.RunUntil(() => !guard.IsAlive(), 300));
		Check((g, new IsAlive(), false));
		// With living NPCs and players both left out, only the dead guard is counted.
		Assert.Equal(TaskStatus.Success, Run(p, new GetCharacterCount { storeCount = count, inclAliveNPCs = false, inclAlivePlayers = false }, count));
		Assert.Equal(1, count.Value);
		Assert.Equal(TaskStatus.Success, Run(p, new GetCharacterPosition { targetGameObject = g, storeValue = at }, at));
		// The stored position is the guard's hips bone, not its transform, since the body has
		// moved away from its root.
		Assert.Equal(guard.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Hips).position, at.Value);
		AssertNoErrors();
	}

	/// <summary>
	/// Runs the tasks one at a time, each in its own new tree, in the order given; every one must
	/// succeed.
	/// </summary>
	static void Ok(GameObject go, params Task[] tasks) {
		foreach (Task t in tasks) Assert.True(Run(go, t) == TaskStatus.Success, t.GetType().Name);
	}

	[Fact]
	public void CharacterOrderTasksDriveTheCharacter() {
		Stage();
		GameObject p = player.gameObject, g = guard.gameObject;
		Animator anim = guard.GetComponent<Animator>();
		Transform spot = new GameObject("Spot").transform;
		spot.position = new Vector3(3, 0, 5);
		spot.rotation = Quaternion.Euler(0, 90, 0);
		Engine.Frame();

		// Turned to the player and armed, the guard aims at it and stands down again.
		guard.transform.rotation = Quaternion.Euler(0, 180, 0);
		// Stage gave the guard only a pistol, so selecting a rifle fails.
		Assert.Equal(TaskStatus.Failure, Run(g, new SelectWeapon { weaponID = "rifle" }));
		Ok(g, new SelectWeapon { weaponID = "pistol" });
		Assert.True(guard.IsWeaponSelected("pistol"));
		Ok(g, new AimWeapon { target = p });
		Assert.True(guard.IsAimingWeaponAt(player));
		// A re-aim at the crate stopped while the old aim winds down; run again at the player
		// while the guard aims at it, it succeeds.
		var reaim = new AimWeapon { character = g, target = crate };
		BehaviorTree aiming = Tree("Aim", false, reaim);
		aiming.EnableBehavior();
		Engine.Run(2);
		aiming.DisableBehavior();
		Assert.True(Engine.RunUntil(() => !guard.IsAimingWeapon(true), 100));
		guard.AimWeapon(player);
		Assert.True(Engine.RunUntil(() => guard.IsAimingWeaponAt(player), 100));
		// Retargets the existing task to the player the guard already aims at, so rerunning the
		// same tree succeeds.
		reaim.target.Value = p;
		Assert.Equal(TaskStatus.Success, Run(aiming));
		Ok(g, new StopAimWeapon());
		Assert.False(guard.IsAimingWeapon(true));
		Ok(g, new HolsterWeapon());
		Assert.False(guard.IsWeaponSelected(true));

		// Sight and visibility modifiers; 0 makes blind or unseen.
		Assert.True(guard.CanSee(player) && player.CanSee(guard));
		// The secondary flag sets visibilityModifier2, so the player can still see the guard until
		// the main modifier is set to 0 below.
		Ok(g, new SetSightModifier { sightModifier = 0 }, new SetVisibilityModifier { visibilityModifier = 0.5f, setToSecondaryVisibility = true });
		Assert.False(guard.CanSee(player));
		Assert.Equal(0.5f, guard.visibilityModifier2);
		Ok(g, new SetVisibilityModifier { visibilityModifier = 0 });
		Assert.False(player.CanSee(guard));

		Ok(g, new SetStance { stanceToCrouch = true });
		Assert.True(guard.IsCrouched());
		Ok(g, new SetStance());
		Assert.False(guard.IsCrouched());

		// MoveTo waits by default, so the guard stands exactly at the target once the task
		// succeeds.
		Ok(g, new MoveTo { moveToVector3 = new Vector3(2, 0, 3) });
		Assert.Equal(new Vector3(2, 0, 3), guard.transform.position);
		Ok(p, new MoveTo { moveToVector3 = new Vector3(-1, 0, 1) });
		Ok(g, new MoveTo { moveTo = p });
		Assert.True(Vector3.Distance(guard.transform.position, player.transform.position) < 0.01f);
		// The spot at (3, 0, 5) with a yaw of 90 is reached in 0.5 s; the NavMeshAgent is enabled
		// again afterwards.
		Ok(g, new MoveNoNavigation { destination = spot.gameObject, duration = 0.5f });
		Assert.True(Vector3.Distance(spot.position, guard.transform.position) < 0.01f);
		Assert.Equal(90, guard.transform.eulerAngles.y, 1);
		Assert.True(guard.GetComponent<NavMeshAgent>().enabled);

		// Orders cancelled, blocked, and navigation off: the guard stays put.
		Vector3 stop = guard.transform.position;
		// With waitForCompletion false, MoveTo succeeds at once, and CancelOrders then stops the
		// move before the guard goes anywhere.
		Ok(g, new MoveTo { moveToVector3 = Vector3.zero, waitForCompletion = false }, new CancelOrders());
		Assert.False(guard.IsMoving(true));
		// Blocked orders or disabled navigation still let MoveTo succeed, but the guard stays at
		// stop, checked after navigation is restored.
		Ok(g, new BlockOrders(), new MoveTo { moveToVector3 = Vector3.zero });
		Assert.True(guard.IsBlockingOrders());
		Ok(g, new BlockOrders { block = false }, new EnableNavigation { enableNavigation = false }, new MoveTo { moveToVector3 = Vector3.zero });
		Assert.False(guard.GetComponent<NavMeshAgent>().enabled);
		Ok(g, new EnableNavigation());
		Assert.Equal(stop, guard.transform.position);
		Assert.True(guard.GetComponent<NavMeshAgent>().enabled);

		// Animations: a clip overridden, a custom one played through, a looped one, the speed.
		var salute = new AnimationClip("salute", 0.5f);
		var idle = new AnimationClip("idle2", 2);
		Ok(g, new OverrideAnimation { animationName = "take-down", animationClip = salute }, new SetAnimationSpeed { speed = 2 });
		// The override goes into the animator's override controller under the clip name given.
		Assert.Same(salute, ((AnimatorOverrideController)anim.runtimeAnimatorController)["take-down"]);
		Assert.Equal(2, anim.speed);
		Ok(g, new SetAnimationSpeed());
		float start = Time.time;
		// Plays the 0.5 s clip through, so the run takes at least that long and the custom
		// animation has ended when it returns.
		Ok(g, new PlayCustomAnimation { animationClip = salute });
		Assert.False(guard.IsPlayingCustomAnimation());
		Assert.InRange(Time.time - start, 0.5f, 0.8f);
		// The looped task returns while the clip keeps playing; after 90 steps the animator is in
		// the Custom state and that state's length is the clip's 2 s.
		Ok(g, new PlayCustomAnimationLooped { animationClip = idle });
		Engine.Run(90);
		Assert.True(guard.IsPlayingCustomAnimation() && anim.GetCurrentAnimatorStateInfo(0).IsName("Custom"));
		Assert.Equal(2, anim.GetCurrentAnimatorStateInfo(0).length);

		// Dying with a clip: ragdolled when the clip ends.
		start = Time.time;
		// A 1 s clip makes the run take about 1 s, and the guard is ragdolled when it ends.
		Ok(g, new Die { animationClip = new AnimationClip("fall", 1) });
		Assert.InRange(Time.time - start, 0.9f, 1.1f);
		Assert.False(guard.IsAlive() || guard.IsPlayingDyingAnimation());
		Assert.True(guard.ragdolled);
		AssertNoErrors();
	}

	[Fact]
	public void MultiTagTasksTagAndFindTheNearestBetweenOrRandomWithinRange() {
		GameObject[] box = new GameObject[4];
		GameObject src = null, far = null;
		Scene("level", () => {
			src = new GameObject("Guard");
			far = new GameObject("Exit");
			far.transform.position = new Vector3(10, 0, 0);
			// Tagged at 1, 3 and 6 m from the source; an inactive one at 0.5 m.
			float[] x = { 1, 3, 6, 0.5f };
			for (int i = 0; i < 4; i++) {
				box[i] = new GameObject("Box" + i);
				box[i].transform.position = new Vector3(x[i], 0, 0);
			}
			box[3].SetActive(false);
		});
		GameObject a = box[0], b = box[1], c = box[2], off = box[3];
		var found = new SharedGameObject { Name = "found" };
		// Returns null on failure instead of found.Value, so a failed run can't show the value a
		// previous run stored.
		System.Func<Task, GameObject> Find = t => Run(src, t, found) == TaskStatus.Success ? found.Value : null;
		Ok(src, new AddMultiTag { source = off, multiTag = "mt.box" });
		// With no source, the tag goes on the object the tree runs on, here a.
		Ok(a, new AddMultiTag { multiTag = "mt.box" });
		// The order matters: HasMultiTag must succeed between adding and removing mt.gone on c.
		// Removing a tag a never had still succeeds.
		Ok(src, new AddMultiTag { source = b, multiTag = "mt.box" }, new AddMultiTag { source = c, multiTag = "mt.box" },
			new AddMultiTag { source = c, multiTag = "mt.gone" },
			new HasMultiTag { source = c, multiTag = "mt.gone" }, new RemoveMultiTag { source = c, multiTag = "mt.gone" },
			new RemoveMultiTag { source = a, multiTag = "mt.gone" });
		// With no source, HasMultiTag checks src, which has no tags; no objects remain with
		// mt.gone.
		Check((src, new HasMultiTag { source = c, multiTag = "mt.gone" }, false), (src, new HasMultiTag { multiTag = "mt.box" }, false),
			(src, new GetMtObject { multiTag = "mt.gone", storeValue = found }, false));

		// off was tagged before a, yet a is returned.
		Assert.Same(a, Find(new GetMtObject { multiTag = "mt.box", storeValue = found }));
		Assert.Same(a, Find(new GetNearestMtObject { multiTag = "mt.box", storeValue = found }));
		// Allowing inactive objects makes off, 0.5 m away, nearer than a at 1 m.
		Assert.Same(off, Find(new GetNearestMtObject { multiTag = "mt.box", mustBeActive = false, storeValue = found }));
		// minDistance 2 excludes a and off, leaving b at 3 m as nearest; with 3.5 to 5 m no box
		// qualifies, since c is at 6 m.
		Assert.Same(b, Find(new GetNearestMtObject { multiTag = "mt.box", minDistance = 2, storeValue = found }));
		Assert.Null(Find(new GetNearestMtObject { multiTag = "mt.box", minDistance = 3.5f, maxDistance = 5, storeValue = found }));
		// Nearest to the middle (5 m), or to the point a quarter of the way from the source (2.5 m).
		Assert.Same(c, Find(new GetNearestBetweenMtObjects { secondObject = far, multiTag = "mt.box", storeValue = found }));
		// From 2.5 m, b is 0.5 m away and a 1.5 m, so b wins.
		Assert.Same(b, Find(new GetNearestBetweenMtObjects { secondObject = far, multiTag = "mt.box", weightSource = 0.75f, storeValue = found }));
		// No box lies within 0.5 m of the 5 m point.
		Assert.Null(Find(new GetNearestBetweenMtObjects { secondObject = far, multiTag = "mt.box", maxDistance = 0.5f, storeValue = found }));
		AssertNoErrors();
		// The earlier calls logged no errors; without a second object the task fails and logs one.
		Assert.Null(Find(new GetNearestBetweenMtObjects { multiTag = "mt.box", storeValue = found }));
		Assert.Contains(log, l => l.StartsWith("Error: FenmeLin: GetNearestMultiTagBetweenObjects"));

		// Random picks reach every candidate, and only those.
		var any = new HashSet<GameObject>();
		var near = new HashSet<GameObject>();
		var ring = new HashSet<GameObject>();
		// 30 draws per set; each set must pick up every one of its candidates at least once.
		for (int i = 0; i < 30; i++) {
			any.Add(Find(new GetRandomMtObject { multiTag = "mt.box", storeValue = found }));
			near.Add(Find(new GetRandomNearbyMtObject { multiTag = "mt.box", maxDistance = 4, storeValue = found }));
			ring.Add(Find(new GetRandomNearbyMtObject { multiTag = "mt.box", minDistance = 2, maxDistance = 7, storeValue = found }));
		}
		Assert.Equal(new[] { a, b, c }, any.OrderBy(o => o.name));
		// Within 4 m only a and b; between 2 and 7 m only b and c; the inactive off never appears.
		Assert.Equal(new[] { a, b }, near.OrderBy(o => o.name));
		Assert.Equal(new[] { b, c }, ring.OrderBy(o => o.name));
		Assert.Null(Find(new GetRandomMtObject { multiTag = "mt.none", storeValue = found }));
		// With no maximum given, a minimum of 7 m still leaves no box.
		Assert.Null(Find(new GetRandomNearbyMtObject { multiTag = "mt.box", minDistance = 7, storeValue = found }));
	}

	/// <summary>
	/// Makes a tree on its own new object; start sets StartWhenEnabled, so only trees with start
	/// set begin by themselves.
	/// </summary>
	static BehaviorTree Tree(string name, bool start, params Task[] tasks) {
		BehaviorTree bt = Make<BehaviorTree>(name);
		bt.StartWhenEnabled = start;
		bt.tasks.AddRange(tasks);
		return bt;
	}

	string[] Menu() {
		GameObject[] slots = Level.interactionsUI.interactionsUI;
		// Waits until the first slot is active and fully scaled; if that never happens the wait
		// ends after its bound and the active slots, possibly none, are read anyway.
		Engine.RunUntil(() => slots[0].activeSelf && slots[0].transform.localScale.x >= 1, 60);
		return slots.Where(s => s.activeSelf).Select(s => s.GetComponent<InteractionButtonUI>().label.text).ToArray();
	}

	[Fact]
	public void LevelFlowUiAndEffectTasks() {
		BehaviorTree cutscene = null, ending = null;
		Transform exit = null;
		GameObject door = null;
		Renderer look = null;
		var skin = new Material(Shader.Find("Standard"));
		Stage(() => {
			// The shoot option is withdrawn by its availability check tree.
			guard.GetComponent<UseWeaponInteraction>().onCheckAvailibility = Tree("ShootCheck", false,
				new SetInteractionAvailibility { interaction = guard.gameObject, interactionId = "shoot", isAvailable = false });
			// Starting this interaction moves its user to the exit marker, checked after
			// StartInteraction below.
			MoveToInteraction walk = Make<MoveToInteraction>("Door");
			door = walk.gameObject;
			walk.moveToMarker = exit = new GameObject("Exit").transform;
			exit.position = new Vector3(-2, 0, 1);
			// Starts by itself and holds the message for 60 s, so "Intro" is still showing when
			// the skip is tested.
			cutscene = Tree("Cutscene", true, new ShowMessageUI { message = "Intro", displayTime = 60, waitForCompletion = true });
			ending = Tree("Ending", false, new ShowMessageUI { message = "Go!" });
			look = crate.AddComponent<Renderer>();
			look.sharedMaterial = skin;
		});
		UiManager ui = Level.ui;
		GameObject p = player.gameObject, g = guard.gameObject, s = new GameObject("Script");
		// Its selection bound to a tree variable: run again, it selects the variable's new value.
		var selection = new SharedGameObject { Name = "selection", Value = g };
		// The task's variable carries only the name "selection"; its value comes from the tree's
		// variable of that name, first the guard and later the crate.
		BehaviorTree select = Tree("Select", false, new SelectObjectUI { selectObject = new SharedGameObject { Name = "selection" } });
		select.variables.Add(selection);
		Assert.Equal(TaskStatus.Success, Run(select));
		// The ShootCheck tree set in Stage withdraws the shoot option, so only take-down and
		// cancel are offered.
		Assert.Equal(new[] { "TAKE DOWN", "CANCEL" }, Menu());
		Ok(s, new ClearSelectedObjectUI());
		Assert.Empty(Menu());
		selection.Value = crate;
		Assert.Equal(TaskStatus.Success, Run(select));
		// Selecting the crate brings up no menu.
		Assert.Empty(Menu());
		// Leaving isAvailable set but clearing isInteractable shows the shoot option disabled
		// rather than removing it.
		Ok(s, new SetInteractionAvailibility { interaction = g, interactionId = "shoot", isInteractable = false });
		Assert.Equal(ObjectInteraction.AvailabilityState.AvailableDisabled, guard.GetComponent<UseWeaponInteraction>().GetAvailability());
		// With no interactionId given, the guard's take-down becomes unavailable.
		Ok(s, new SetInteractionAvailibility { interaction = g, isAvailable = false });
		Assert.Equal(ObjectInteraction.AvailabilityState.Unavailable, guard.GetComponent<TakeDownInteraction>().GetAvailability());

		// A skippable cutscene: Skip stops its tree and starts the ending's.
		Assert.Equal("Intro", ui.messageText.text);
		// The skip UI names the trees by their game objects: the cutscene's tree is disabled on
		// skip and the ending's enabled.
		Ok(s, new ShowSkipUI { disableBehaviorOnSkip = cutscene.gameObject, enableBehaviorOnSkip = ending.gameObject });
		Assert.True(ui.skipUI.activeSelf);
		ui.Skip();
		Engine.Frame();
		// One frame after the skip the cutscene tree is inactive and the ending's message has
		// replaced the intro.
		Assert.Equal(TaskStatus.Inactive, cutscene.ExecutionStatus);
		Assert.Equal("Go!", ui.messageText.text);
		Ok(s, new ShowSkipUI { show = false });
		Assert.False(ui.skipUI.activeSelf);

		var icon = new Sprite();
		float t0 = Time.time;
		// Waiting for completion makes the run last about the 0.5 s display time, after which no
		// message shows but the icon stays set.
		Ok(s, new ShowMessageUI { message = "Find the exit", icon = icon, displayTime = 0.5f, waitForCompletion = true });
		Assert.InRange(Time.time - t0, 0.5f, 0.6f);
		Assert.False(ui.IsShowingMessage());
		Assert.Same(icon, ui.messageIcon.sprite);

		Ok(s, new StartInteraction { source = p, interaction = door });
		// The player ends exactly on the exit marker at (-2, 0, 1).
		Assert.Equal(exit.position, player.transform.position);

		t0 = Time.time;
		// The fade takes about its 0.5 s and leaves the fade image fully red; fading back from red
		// leaves its alpha at 0.
		Ok(s, new FadeToColor { color = Color.red, transitionTime = 0.5f });
		Assert.InRange(Time.time - t0, 0.5f, 0.6f);
		Assert.Equal(Color.red, Level.cameras.fadeImage.color);
		Ok(s, new FadeFromColor { color = Color.red, transitionTime = 0.5f });
		Assert.Equal(0, Level.cameras.fadeImage.color.a);

		Camera main = Camera.main, other = Make<Camera>("Overview");
		other.enabled = false;
		// Starts a transition to the other camera that CancelSwitchCamera undoes: the main camera
		// is enabled, and both the other and the transition camera are disabled.
		Level.cameras.SwitchToCam(other, 1);
		Ok(s, new CancelSwitchCamera());
		Assert.True(main.enabled);
		Assert.False(other.enabled || Level.cameras.GetTransitionCamera().enabled);

		// The effect changes the shader and colour on the crate's material, and ClearEffect puts
		// back the same material object, skin.
		Ok(s, new SilhouetteDiffuseEffect { targetObject = crate, mainColor = Color.blue });
		Assert.Equal("Outlined/Silhouetted Diffuse", look.sharedMaterial.shader.name);
		Assert.Equal(Color.blue, look.sharedMaterial.color);
		Ok(s, new ClearEffect { targetObject = crate });
		Assert.Same(skin, look.sharedMaterial);

		Ok(s, new BlockAllGameInput());
		Assert.True(Level.gameManager.IsAllGameInputBlocked());
		// Unblocking input and showing the game-over UI run as two trees in a row.
		Ok(s, new BlockAllGameInput { block = false }, new ShowGameOverUI());
		Assert.False(Level.gameManager.IsAllGameInputBlocked());
		Assert.True(ui.gameOverUI.activeSelf);
		Ok(s, new ShowGameOverUI { show = false });
		Assert.False(ui.gameOverUI.activeSelf);
		// Setting game over also shows its UI and sets the time scale to 0.
		Ok(s, new SetGameOver());
		Assert.True(Level.gameManager.IsGameOver() && ui.gameOverUI.activeSelf);
		Assert.Equal(0, Time.timeScale);

		// An empty name reloads the level; completed, it goes to the results; then a named level.
		Ok(s, new LoadLevel());
		// An empty level name reloads the level, so the new game manager no longer reports game
		// over.
		Assert.False(Level.gameManager.IsGameOver());
		// A new object hosts the tree because the reload replaced the scene s was in; level
		// completion shows its UI and then loads the results scene within 5 steps.
		Ok(new GameObject("Script"), new SetLevelComplete());
		Assert.True(Level.gameManager.IsLevelComplete() && Level.ui.levelCompleteUI.activeSelf);
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "levelcomplete", 5));
		// Loading a named level takes effect after one more frame.
		Ok(new GameObject("Script"), new LoadLevel { levelName = "menu" });
		Engine.Frame();
		Assert.Equal("menu", Application.loadedLevelName);
		AssertNoErrors();
	}
}
