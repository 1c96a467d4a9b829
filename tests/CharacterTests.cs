using UnityEngine;
using RootMotion.FinalIK;
using Xunit;

/// <summary>
/// Job 20, the character core (CharacterControl): a guard at the origin looking along +z with a
/// rifle, and the player 5 m in front of it, looking the same way, under a lamp (so visible).
/// </summary>
public class CharacterTests : GameTest {
	CharacterControl player, guard;
	CharacterItem rifle;

	void Build() {
		MissionInfo.gadget_emp = -1;
		Level.Managers();
		player = Level.Character("Player", true, new Vector3(0, 0, 5));
		var loadout = player.GetComponent<InitScenePersistence>();
		loadout.empWeapon = Level.Gun(player, "emp", "emp", 1);
		loadout.stunWeapon = Level.Gun(player, "stun", "gun", 1);
		guard = Level.Character("Guard", false, Vector3.zero);
		rifle = Level.Gun(guard, "rifle", "gun", 3);
		rifle.weaponAnim = CharacterItem.WeaponAnim.RifleIK;
		Level.Light(new Vector3(0, 2.5f, 5), 6);
	}

	static readonly string[] weaponFlags = { "weapon", "pistol", "rifle", "aim", "shoot", "reload" };

	// The starting inventory is owned and holstered; drawing puts the rifle in hand with its
	// animator flags, holstering puts it back and clears every weapon flag; items leave the
	// inventory, and one without an id never enters it.
	[Fact]
	public void InventoryDrawAndHolster() {
		Scene("level", Build);
		Animator a = guard.GetComponent<Animator>();
		Assert.Same(guard.gameObject, rifle.GetOwner());
		Assert.Equal(new[] { rifle }, guard.GetWeaponItems("gun"));
		Assert.Same(rifle.holsterLocation, rifle.weaponObject.transform.parent);

		guard.SelectWeapon("rifle");
		Assert.Null(guard.GetSelectedWeapon());
		Assert.True(Engine.RunUntil(() => guard.IsWeaponSelected("rifle"), 100));
		Assert.Same(rifle.drawnLocation, rifle.weaponObject.transform.parent);
		Assert.True(a.GetBool("weapon") && a.GetBool("rifle") && !a.GetBool("pistol"));

		guard.HolsterWeapon();
		Assert.True(Engine.RunUntil(() => !guard.IsWeaponSelected(true), 100));
		Assert.Same(rifle.holsterLocation, rifle.weaponObject.transform.parent);
		Assert.DoesNotContain(weaponFlags, a.GetBool);

		guard.DeleteItem("rifle");
		Assert.False(guard.HasItem("rifle"));
		Assert.Null(rifle.GetOwner());
		guard.AddItem(Make<CharacterItem>("NoId", guard.transform));
		Assert.Empty(guard.GetItems());
		Assert.Contains("Error: CharacterItem must have an id", log);
	}

	static void Hit(CharacterControl cc, int damage) {
		cc.gameObject.SendMessage("OnWeaponHit", damage);
	}

	// Hits: none below 1 damage, armour above 1 divides (truncated), death at 0 health, the dead
	// take no more hits, refuse orders and lie ragdolled; a living body ragdolls and gets up; a
	// dying animation plays out before the ragdoll. The guard comes with its own IK component; dead,
	// it is found at its hips.
	[Fact]
	public void DamageArmourDeathAndRagdoll() {
		Scene("level", () => {
			Build();
			guard.gameObject.AddComponent<FullBodyBipedIK>();
		});
		Hit(guard, -5);
		Assert.Equal(100, guard.health);
		guard.armor = 4;
		Hit(guard, 50);
		Assert.Equal(88, guard.health);
		guard.armor = 1;
		Hit(guard, 87);
		Assert.True(guard.IsAlive());
		Hit(guard, 1);
		Assert.False(guard.IsAlive());
		Hit(guard, 50);
		Assert.Equal(0, guard.health);
		Assert.Equal(1, Level.gameManager.GetDeadNPCsCount());
		Assert.Equal(0, Level.gameManager.GetAliveNPCsCount());
		Assert.True(guard.ragdolled);
		Assert.Equal(guard.transform.Find("Hips").position, guard.GetPosition());
		Assert.False(guard.GetComponent<Collider>().enabled || guard.GetComponent<NavMeshAgent>().enabled);
		Assert.False(guard.transform.Find("Hips").GetComponent<Rigidbody>().isKinematic);
		Assert.False(guard.CanMove(Vector3.one) || guard.CanSelectWeapon("rifle"));

		Rigidbody hips = player.transform.Find("Hips").GetComponent<Rigidbody>();
		player.StartRagdoll();
		Assert.True(player.ragdolled && !hips.isKinematic);
		player.ragdolled = false;
		Assert.True(Engine.RunUntil(() => !player.ragdolled, 60));
		Assert.True(hips.isKinematic && player.GetComponent<NavMeshAgent>().enabled && player.GetComponent<Collider>().enabled);

		player.DieWithAnimation();
		Engine.Run(3);
		Assert.False(player.IsAlive() || player.ragdolled);
		Assert.True(player.IsPlayingDyingAnimation());
		Assert.True(player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Die"));
		Assert.Equal(1, Level.gameManager.GetDeadPlayersCount());
		float t = Time.time;
		Assert.True(Engine.RunUntil(() => player.ragdolled, 100));
		Assert.InRange(Time.time - t, 1.3f, 1.5f);
		Assert.False(player.IsPlayingDyingAnimation());
		AssertNoErrors();
	}

	// Crouching; a custom animation plays for its clip's length and keeps the crouch, a looped one
	// until stopped; overriding a clip keeps the animator's state and parameters.
	[Fact]
	public void StanceAndCustomAnimations() {
		Scene("level", Build);
		Animator a = guard.GetComponent<Animator>();
		guard.SetStance(CharacterControl.CharacterStance.Crouch);
		Assert.True(Engine.RunUntil(guard.IsCrouched, 10));

		guard.PlayCustomAnimation(new AnimationClip("wave", 1));
		float t = Time.time;
		Engine.Run(3);
		Assert.True(guard.IsPlayingCustomAnimation() && guard.IsCrouched());
		Assert.True(a.GetCurrentAnimatorStateInfo(0).IsName("Custom"));
		Assert.Equal(1, a.GetCurrentAnimatorStateInfo(0).length);
		Assert.True(Engine.RunUntil(() => !guard.IsPlayingCustomAnimation(), 100));
		Assert.InRange(Time.time - t, 1, 1.2f);
		Assert.True(a.GetBool("ExitCustom"));

		guard.PlayCustomAnimationLooped(new AnimationClip("sit", 2));
		Engine.Run(90);
		Assert.True(guard.IsPlayingCustomAnimation() && !a.GetBool("ExitCustom"));
		guard.OverrideAnimation("die", new AnimationClip("fall", 3));
		Assert.True(a.GetCurrentAnimatorStateInfo(0).IsName("Custom"));
		Assert.True(guard.IsCrouched());
		guard.StopCustomAnimation();
		Assert.True(!guard.IsPlayingCustomAnimation() && a.GetBool("ExitCustom"));

		guard.SetStance(CharacterControl.CharacterStance.Normal);
		Assert.True(Engine.RunUntil(() => !guard.IsCrouched(), 10));
		guard.DieWithAnimation();
		Engine.Run(3);
		Assert.Equal(3, a.GetCurrentAnimatorStateInfo(0).length);
		AssertNoErrors();
	}

	// Sight: in front within view distance (times the sight and visibility modifiers), inside
	// half the field of view on each side, a matching visibility tag, a free ray (unless rays are
	// off), and only while alive.
	[Fact]
	public void SightRules() {
		Scene("level", Build);
		Assert.True(guard.CanSee(player));
		Assert.Same(player, guard.CanSee());
		Assert.False(player.CanSee(guard));

		guard.viewDistance = 4;
		Assert.False(guard.CanSee(player));
		guard.viewDistance = 12;
		guard.SetSightModifier(0.5f);
		Assert.True(guard.CanSee(player));
		player.SetVisibilityModifier(0.5f);
		Assert.False(guard.CanSee(player));
		player.SetVisibilityModifier(1);
		player.visibilityTag = "hidden";
		Assert.False(guard.CanSee(player));
		guard.seeVisibityTag = "hidden";
		Assert.True(guard.CanSee(player));

		guard.transform.rotation = Quaternion.Euler(0, 50, 0);
		Assert.True(guard.CanSee(player));
		guard.transform.rotation = Quaternion.Euler(0, 60, 0);
		Assert.False(guard.CanSee(player));
		guard.transform.rotation = Quaternion.identity;

		var wall = new GameObject("Wall");
		wall.transform.position = new Vector3(0, 1.5f, 2.5f);
		wall.AddComponent<BoxCollider>().size = new Vector3(2, 2, 0.2f);
		Assert.False(guard.CanSee(player));
		guard.rayCastForLineOfSight = false;
		Assert.True(guard.CanSee(player));
		guard.Die();
		Assert.False(guard.CanSee(player));
	}

	// Orders: a walk is cancelled; an aim stopped while pending ends; aiming and the drawn weapon
	// outlast a plain cancel but not a full one; blocked orders are refused; a turn faces the point
	// level, also from a raised floor, and a move without navigation keeps the heading.
	[Fact]
	public void OrdersAndCancelling() {
		Scene("level", Build);
		guard.MoveTo(new Vector3(-6, 0, 0));
		Engine.Run(5);
		Assert.False(guard.IsIdle());
		guard.CancelOrders();
		Assert.True(Engine.RunUntil(guard.IsIdle, 30));
		Vector3 at = guard.transform.position;
		Engine.Run(10);
		Assert.Equal(at, guard.transform.position);
		Assert.True(at.x > -5);

		guard.SelectWeapon("rifle");
		Assert.True(Engine.RunUntil(() => guard.IsWeaponSelected(false), 100));
		guard.AimWeapon(player);
		guard.StopAimWeapon();
		Assert.True(Engine.RunUntil(() => !guard.IsAimingWeapon(true), 100));
		guard.AimWeapon(player);
		Assert.True(Engine.RunUntil(() => guard.IsAimingWeaponAt(player), 100));
		guard.CancelOrders();
		Engine.Run(10);
		Assert.True(guard.IsAimingWeaponAt(player) && guard.IsWeaponSelected(false));
		guard.CancelOrders(true);
		Assert.True(Engine.RunUntil(() => !guard.IsAimingWeapon(true) && !guard.IsWeaponSelected(true), 100));

		Quaternion r = guard.transform.rotation;
		guard.BlockOrders(true);
		guard.TurnTo(new Vector3(5, 0, 0));
		guard.SelectWeapon("rifle");
		Engine.Run(10);
		Assert.True(guard.IsIdle() && !guard.IsWeaponSelected(true));
		Assert.Equal(r, guard.transform.rotation);
		guard.BlockOrders(false);
		guard.transform.position = Vector3.up;
		guard.TurnTo(new Vector3(5, 0, 0));
		Assert.True(Engine.RunUntil(() => !guard.IsTurning(true), 100));
		Assert.True(Vector3.Angle(guard.transform.forward, Vector3.right) < 1);
		guard.MoveNoNavigation(new Vector3(2, 1, 0), 0.2f);
		Assert.True(Engine.RunUntil(() => !guard.IsMovingNoNavigation(), 100));
		Assert.Equal(new Vector3(2, 1, 0), guard.transform.position);
		Assert.True(Vector3.Angle(guard.transform.forward, Vector3.right) < 1);
		AssertNoErrors();
	}
}
