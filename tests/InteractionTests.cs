using System;
using System.Linq;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using RootMotion.FinalIK;
using Xunit;

/// <summary>
/// Jobs 15-19: the interaction menu, take-downs, dragging, walking and shooting, played as the
/// player taps: a player with the test loadout (2 EMP, 2 stun, kung-fu), a guard, a lamp that
/// can be shot, a floor and a door to walk to.
/// </summary>
public class InteractionTests : GameTest {
	CharacterControl player, guard;
	LightHandler lamp;
	MoveToInteraction walk, door;

	void Build() {
		MissionInfo.gadget_emp = -1;
		Level.Managers();
		player = Level.Character("Player", true, Vector3.zero);
		var loadout = player.GetComponent<InitScenePersistence>();
		loadout.empWeapon = Level.Gun(player, "emp", "emp", 1);
		loadout.stunWeapon = Level.Gun(player, "stun", "gun", 1);
		guard = Level.Character("Guard", false, new Vector3(2, 0, 3));
		guard.gameObject.AddComponent<CheckInteractionAvailability>();
		guard.onSelectUI = Tree(guard.gameObject);
		guard.onDeselectUI = Tree(guard.gameObject);
		lamp = Level.Light(new Vector3(-5, 2.5f, 0), 6);
		var shootLamp = lamp.gameObject.AddComponent<UseWeaponInteraction>();
		shootLamp.label = "SHOOT";
		shootLamp.onlyWhenAlive = false;
		lamp.gameObject.AddComponent<CheckInteractionAvailability>();
		walk = Walk("Floor", new Vector3(0, -0.51f, 0), new Vector3(30, 1, 30));
		door = Walk("Door", new Vector3(-2, 1, -3), Vector3.one);
		door.moveToMarker = new GameObject("DoorMark").transform;
		door.moveToMarker.position = new Vector3(-2, 0, -1.5f);
		door.turnToTarget = true;
	}

	static BehaviorTree Tree(GameObject go) {
		var t = go.AddComponent<BehaviorTree>();
		t.StartWhenEnabled = false;
		return t;
	}

	static MoveToInteraction Walk(string name, Vector3 at, Vector3 size) {
		var go = new GameObject(name);
		go.transform.position = at;
		go.AddComponent<BoxCollider>().size = size;
		var m = go.AddComponent<MoveToInteraction>();
		m.label = "WALK";
		return m;
	}

	static string[] Labels() {
		return Level.interactionsUI.interactionsUI.Where(b => b.activeSelf).Select(b => b.GetComponent<InteractionButtonUI>().label.text).ToArray();
	}

	static void Press(string label) {
		Assert.True(Level.PressButton(Array.IndexOf(Labels(), label)), label);
	}

	// A tap, after the double-tap time of any earlier one.
	static void Tap(Component c) {
		Engine.Run(10);
		Level.Tap(c.gameObject);
	}

	static void TapAt(Vector3 world) {
		Engine.Run(10);
		Vector3 p = Camera.main.WorldToScreenPoint(world);
		Engine.Mouse(0, true, p);
		Engine.Frame();
		Engine.Mouse(0, false, p);
		Engine.Frame();
	}

	static void Done(ObjectInteraction oi) {
		Assert.True(Engine.RunUntil(() => !oi.IsBusy(), 600));
	}

	// Job 15: a tap opens the menu (and selects), CANCEL closes it (and deselects), a double tap
	// runs the default interaction.
	[Fact]
	public void TapOpensMenuAndDoubleTapRunsDefault() {
		Scene("level", Build);
		Tap(guard);
		Assert.Equal(new[] { "TAKE DOWN", "SHOOT", "CANCEL" }, Labels());
		Assert.NotEqual(TaskStatus.Inactive, guard.onSelectUI.ExecutionStatus);
		Assert.Equal(TaskStatus.Inactive, guard.onDeselectUI.ExecutionStatus);
		Press("CANCEL");
		Assert.Empty(Labels());
		Assert.NotEqual(TaskStatus.Inactive, guard.onDeselectUI.ExecutionStatus);
		Assert.False(player.IsTakingDown(true));

		// A tap just after a right click is a plain tap: it opens the menu.
		Engine.Run(10);
		Engine.Mouse(1, true, Vector3.zero);
		Engine.Frame();
		Level.Tap(guard.gameObject);
		Assert.Equal(new[] { "TAKE DOWN", "SHOOT", "CANCEL" }, Labels());

		Tap(guard);
		Level.Tap(guard.gameObject);
		Assert.True(player.IsTakingDown(true));
		Assert.True(Engine.RunUntil(() => !guard.IsAlive(), 300));
		AssertNoErrors();
	}

	// The menu follows priority; a default that forbids default activation is not run; taps over
	// the UI and drags open nothing; UiManager selects and clears as a tap would.
	[Fact]
	public void MenuOrderDefaultAndTapsThatOpenNothing() {
		Scene("level", Build);
		var shoot = guard.GetComponent<UseWeaponInteraction>();
		shoot.priority = 0;
		shoot.allowDefaultActivation = false;
		Level.ui.SelectObject(guard.gameObject);
		Assert.Equal(new[] { "SHOOT", "TAKE DOWN", "CANCEL" }, Labels());
		Level.ui.SelectObject(null);
		Assert.Empty(Labels());
		Assert.NotEqual(TaskStatus.Inactive, guard.onDeselectUI.ExecutionStatus);

		Tap(guard);
		Level.Tap(guard.gameObject);
		Engine.Run(30);
		Assert.False(player.IsTakingDown(true) || player.IsWeaponSelected(true) || shoot.IsBusy());
		Level.ui.SelectObject(null);

		Engine.PointerOverUI(true);
		Tap(guard);
		Engine.PointerOverUI(false);
		Assert.Empty(Labels());
		Vector3 p = Camera.main.WorldToScreenPoint(guard.GetPositionHead());
		Engine.Mouse(0, true, p - Vector3.right * 60);
		Engine.Frame();
		Input.mousePosition = p;
		Engine.Frame();
		Engine.Mouse(0, false, p);
		Engine.Frame();
		Assert.Empty(Labels());
		AssertNoErrors();
	}

	// Job 16: TAKE DOWN with kung-fu: the player lines up behind the guard, plays its kung-fu
	// take-down, the guard dies after the kill delay; the interaction lasts until it is over.
	[Fact]
	public void TakeDownWithKungFu() {
		Scene("level", Build);
		var td = guard.GetComponent<TakeDownInteraction>();
		Tap(guard);
		Press("TAKE DOWN");
		Assert.True(Engine.RunUntil(() => player.IsTakingDown(false), 60));
		Engine.RunUntil(() => !guard.IsAlive() || !td.IsBusy(), 300);
		Assert.False(guard.IsAlive());
		Assert.True(guard.ragdolled);
		Assert.Equal(1, Level.gameManager.GetDeadNPCsCount());
		AnimatorStateInfo state = player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
		Assert.True(state.IsName("TakeDown"));
		Assert.Equal(1.2f, state.length);
		Assert.True(Vector3.Distance(player.transform.position, guard.transform.Find("takeDownFar").position) <= 0.2f);
		Assert.Equal(0, guard.visibilityModifier);
		Assert.NotNull(guard.GetComponent<CharacterSounds>().audioDie);
		Done(td);
		AssertNoErrors();
	}

	// Without kung-fu: not offered beyond reach; a busy take-down offers CANCEL, which stops it;
	// then the player walks into the guard and kills it on contact, at once.
	[Fact]
	public void TakeDownWithoutKungFuByContactAndCancel() {
		Scene("level", Build);
		InitScenePersistence.kungFu = 0;
		var td = guard.GetComponent<TakeDownInteraction>();
		player.takeDownAttackDist = 3;
		Tap(guard);
		Assert.Equal(new[] { "SHOOT", "CANCEL" }, Labels());
		Press("CANCEL");

		player.takeDownAttackDist = 5;
		player.GetComponent<NavMeshAgent>().speed = 1;
		Tap(guard);
		Press("TAKE DOWN");
		Assert.True(Engine.RunUntil(() => player.IsMoving(false), 30));
		Tap(guard);
		Assert.Equal(new[] { "CANCEL", "SHOOT", "CANCEL" }, Labels());
		Assert.True(Level.PressButton(0));
		Done(td);
		Engine.Run(3);
		Assert.False(player.IsTakingDown(true) || player.IsMoving(true));
		Assert.True(guard.IsAlive());

		player.GetComponent<NavMeshAgent>().speed = 3.5f;
		Tap(guard);
		Press("TAKE DOWN");
		Assert.True(Engine.RunUntil(() => !guard.IsAlive(), 300));
		Assert.True(player.IsColliding(guard));
		Assert.Equal(1, guard.visibilityModifier);
		Assert.Null(guard.GetComponent<CharacterSounds>());
		AssertNoErrors();
	}

	// Job 17: DRAG on a dead guard: the player walks to it, crouches and grabs it, the body
	// follows the player, the stop-drag button shows and lets go.
	[Fact]
	public void DragBodyAndStopDragging() {
		Scene("level", Build);
		var drag = guard.GetComponent<DragInteraction>();
		StopDragButton stop = Level.interactionsUI.stopInteractionUI;
		Tap(guard);
		Assert.DoesNotContain("DRAG", Labels());
		guard.Die();
		Tap(guard);
		Assert.Equal(new[] { "DRAG", "CANCEL" }, Labels());
		Press("DRAG");
		Assert.True(Engine.RunUntil(() => player.IsDragging(false), 300));
		Assert.True(player.IsCrouched());
		Engine.Frame();
		Assert.True(stop.gameObject.activeSelf);
		Vector3 body = guard.transform.position;
		player.MoveTo(player.transform.position + new Vector3(-3, 0, -1));
		Assert.True(Engine.RunUntil(() => !player.IsMoving(true), 300));
		Assert.True(Vector3.Distance(guard.transform.position, body) > 2);
		Assert.True(drag.IsBusy());

		stop.OnClick();
		Done(drag);
		Engine.Run(3);
		Assert.False(player.IsDragging(true) || player.IsCrouched() || stop.gameObject.activeSelf);
		AssertNoErrors();
	}

	// Job 18: walk to a tapped point; a walk to the door's marker stopped by CANCEL halts the
	// player; walking there again arrives and turns to face the door.
	[Fact]
	public void WalkStopAndWalkAgain() {
		Scene("level", Build);
		Vector3 point = new Vector3(4, 0, 2), mark = door.moveToMarker.position;
		TapAt(point);
		Assert.Equal(new[] { "WALK", "CANCEL" }, Labels());
		Press("WALK");
		Done(walk);
		Assert.True(Vector3.Distance(player.transform.position, point) < 0.1f);

		Tap(door);
		Press("WALK");
		Engine.Run(5);
		Assert.True(door.IsBusy());
		Tap(door);
		Assert.Equal(new[] { "CANCEL", "CANCEL" }, Labels());
		Assert.True(Level.PressButton(0));
		Done(door);
		Engine.Run(3);
		Vector3 stopped = player.transform.position;
		Engine.Run(30);
		Assert.False(player.IsMoving(true));
		Assert.Equal(stopped, player.transform.position);
		Assert.True(Vector3.Distance(stopped, mark) > 1);

		Tap(door);
		Press("WALK");
		Done(door);
		Assert.True(Vector3.Distance(player.transform.position, mark) < 0.1f);
		Assert.True(Vector3.Angle(player.transform.forward, -Vector3.forward) < 5);
		AssertNoErrors();
	}

	// Job 19: SHOOT asks for a gun while the EMP gun is drawn, and pressed greyed out it only
	// shows that message; with the stun gun drawn it turns, aims and fires: the guard dies, and the
	// reload (the gun has no magazine to reach for) gives the left hand back; with the EMP gun the
	// lamp goes out. Each shot spends one round.
	[Fact]
	public void ShootGuardAndLamp() {
		Scene("level", Build);
		var shoot = guard.GetComponent<UseWeaponInteraction>();
		Draw("emp");
		Tap(guard);
		Assert.Equal(ObjectInteraction.AvailabilityState.AvailableDisabled, shoot.GetAvailability());
		Press("SHOOT");
		Engine.Run(60);
		Assert.Equal(100, guard.health);
		Assert.Equal(2, player.GetItem("emp").GetWeaponRemainingAmmo());
		Assert.True(Level.ui.IsShowingMessage());
		Assert.Equal("need to select weapon", Level.ui.messageText.text);
		Draw("stun");
		Tap(guard);
		Assert.Equal(ObjectInteraction.AvailabilityState.Available, shoot.GetAvailability());
		Press("SHOOT");
		Done(shoot);
		Assert.False(guard.IsAlive());
		Assert.False(player.IsAimingWeapon(true));
		Assert.Equal(0, player.GetComponent<FullBodyBipedIK>().solver.leftHandEffector.positionWeight);
		Assert.Equal(1, player.GetItem("stun").GetWeaponRemainingAmmo());

		Draw("emp");
		Tap(lamp);
		Assert.Equal(new[] { "SHOOT", "CANCEL" }, Labels());
		Press("SHOOT");
		Done(lamp.GetComponent<UseWeaponInteraction>());
		Assert.False(lamp.IsOn(true));
		Assert.Equal(1, player.GetItem("emp").GetWeaponRemainingAmmo());
		AssertNoErrors();
	}

	void Draw(string id) {
		player.HolsterWeapon();
		Assert.True(Engine.RunUntil(() => !player.IsWeaponSelected(true), 100));
		player.SelectWeapon(id);
		Assert.True(Engine.RunUntil(() => player.IsWeaponSelected(false), 100));
	}

	// Availability messages: a weapon of the wrong group for a guard or a light, out of range,
	// out of ammo (and then no shot). A busy SHOOT (slowed by a long turn) offers CANCEL, which
	// stops it before the shot; the next ones fire, armour keeps the guard alive through the ammo.
	[Fact]
	public void ShootAvailabilityCancelAndAmmo() {
		Scene("level", Build);
		var shoot = guard.GetComponent<UseWeaponInteraction>();
		var shootLamp = lamp.GetComponent<UseWeaponInteraction>();
		Draw("emp");
		Check(guard, shoot, "need to select weapon");
		Check(lamp, shootLamp, "");
		Draw("stun");
		Check(lamp, shootLamp, "need to select emp");
		CharacterItem stun = player.GetItem("stun");
		stun.weaponRange = 2;
		Check(guard, shoot, "out of range");
		stun.weaponRange = 10;

		guard.armor = 4;
		player.turnToSpeed = 0.2f;
		player.transform.rotation = Quaternion.Euler(0, 180, 0);
		Check(guard, shoot, "");
		Press("SHOOT");
		Level.Tap(guard.gameObject);
		Assert.Equal(new[] { "TAKE DOWN", "CANCEL", "CANCEL" }, Labels());
		Assert.True(Level.PressButton(1));
		Done(shoot);
		Assert.Equal(2, stun.GetWeaponRemainingAmmo());
		player.turnToSpeed = 1;
		for (int i = 0; i < 2; i++) {
			Check(guard, shoot, "");
			Press("SHOOT");
			Done(shoot);
		}
		Assert.Equal(50, guard.health);
		Check(guard, shoot, "out of ammo");
		Press("SHOOT");
		Done(shoot);
		Assert.Equal(50, guard.health);
		AssertNoErrors();
	}

	static void Check(Component target, ObjectInteraction oi, string message) {
		Tap(target);
		Assert.Equal(message, oi.shortMessage);
		Assert.Equal(message == "" ? ObjectInteraction.AvailabilityState.Available : ObjectInteraction.AvailabilityState.AvailableDisabled, oi.GetAvailability());
	}
}
