using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.FenmeLin;

/// <summary>
/// The demo level, built in code from the game's own classes as a scene holds them. The builders
/// make scene content: call them from a scene builder (Engine.RegisterScene, then LoadScene), so
/// that Awake runs once the whole scene is there, as in Unity.
/// </summary>
public static class Level {
	/// <summary>The player: PlayerHandler, InitScenePersistence, an EMP gun and a stun gun (Build).</summary>
	public static CharacterControl player;
	/// <summary>The guard patrolling between pointA and pointB, with take-down, shoot and drag interactions (Build).</summary>
	public static CharacterControl guard;
	/// <summary>Scene-wide level state (Managers).</summary>
	public static GameManager gameManager;
	/// <summary>HUD panels: level complete, game over, paused, skip, message (Managers).</summary>
	public static UiManager ui;
	/// <summary>Camera switches and fades; the main camera looks down on the room (Managers).</summary>
	public static CameraManager cameras;
	/// <summary>Taps and double taps into interaction menus (Managers).</summary>
	public static InputManager input;
	/// <summary>The interaction menu; its button slots are interactionsUI.interactionsUI (Managers).</summary>
	public static InteractionsUIHandler interactionsUI;
	/// <summary>Alarm and its countdown (Managers).</summary>
	public static SecuritySystemManager security;
	/// <summary>Mission bridge: stealth score, level complete to "levelcomplete" (Managers).</summary>
	public static GameProgressBridge bridge;
	/// <summary>The room's lamp, a prop that a shot puts out (Build).</summary>
	public static LightHandler lamp;
	/// <summary>The guard's patrol: it starts at A, walks to B and back, looking around at each end.</summary>
	public static readonly Vector3 pointA = new Vector3(2, 0, 3), pointB = new Vector3(-3, 0, 3);

	static Transform canvas;

	static GameObject Make(string name, Transform parent = null, Vector3 at = default(Vector3), bool active = true) {
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		go.transform.localPosition = at;
		go.SetActive(active);
		return go;
	}

	static T Add<T>(string name, Transform parent = null) where T : Component {
		return Make(name, parent).AddComponent<T>();
	}

	/// <summary>The level's scene-wide objects: managers, cameras, the UI the game finds by name.</summary>
	public static void Managers() {
		Transform root = Make("UI").transform;
		canvas = Make("Canvas", root).transform;
		Add<EventSystem>("EventSystem", root);

		ui = Add<UiManager>("UiManager");
		ui.levelCompleteUI = Make("LevelCompleteUI", canvas, default(Vector3), false);
		ui.gameOverUI = Make("GameOverUI", canvas, default(Vector3), false);
		ui.pausedUI = Make("PausedUI", canvas, default(Vector3), false);
		ui.skipUI = Make("SkipUI", canvas, default(Vector3), false);
		ui.messageUI = Make("MessageUI", canvas, default(Vector3), false);
		ui.messageText = Add<Text>("Text", ui.messageUI.transform);
		ui.messageIcon = Add<Image>("Icon", ui.messageUI.transform);

		Camera main = Add<Camera>("Main Camera");
		main.tag = "MainCamera";
		main.transform.position = new Vector3(0, 10, -5);
		main.transform.LookAt(new Vector3(0, 0, 3));
		cameras = Add<CameraManager>("CameraManager");
		cameras.transitionCamera = Add<Camera>("TransitionCamera");
		cameras.fadeImage = Add<Image>("Fade", canvas);

		gameManager = Add<GameManager>("GameManager");
		gameManager.mainMenu = "menu";

		// RenderPath beside InputManager shows the marker where the player walks to.
		input = Add<InputManager>("InputManager");
		input.layerRaycast = Physics.DefaultRaycastLayers;
		input.doubleTapTime = 0.3f;
		input.gameObject.AddComponent<RenderPath>().path = Make("PathMarker");

		interactionsUI = Add<InteractionsUIHandler>("InteractionUI", canvas);
		interactionsUI.interactionsUI = new GameObject[4];
		for (int i = 0; i < 4; i++) {
			InteractionButtonUI b = Add<InteractionButtonUI>("Button" + i, interactionsUI.transform);
			b.label = Add<Text>("Label", b.transform);
			interactionsUI.interactionsUI[i] = b.gameObject;
		}
		interactionsUI.stopInteractionUI = Add<StopDragButton>("StopDragButton", canvas);

		Transform alarmed = Make("AlarmedUI", canvas).transform;
		Add<Text>("AlarmedUI_Title", alarmed).text = "ALARM";
		Add<Text>("AlarmedUI_Time", alarmed);
		GameObject ssm = Make("SecuritySystem");
		ssm.AddComponent<AudioSource>();
		security = ssm.AddComponent<SecuritySystemManager>();
		security.audioAlarm = Add<AudioSource>("Siren", ssm.transform);

		bridge = Add<GameProgressBridge>("GameProgressBridge");
		Add<RoomManager>("RoomManager");
		Add<UiLoading>("UiLoading").rootLoadingUI = Make("LoadingUI", canvas, default(Vector3), false);
	}

	// A bone named as Animator.GetBoneTransform finds it; with a radius, a ragdoll body part.
	static Transform Bone(string name, Transform parent, float x, float y, float z, float radius) {
		GameObject b = Make(name, parent, new Vector3(x, y, z));
		if (radius > 0) {
			b.AddComponent<Rigidbody>();
			b.AddComponent<SphereCollider>().radius = radius;
		}
		return b.transform;
	}

	static void Interaction<T>(GameObject go, string label, int priority) where T : ObjectInteraction {
		T oi = go.AddComponent<T>();
		oi.label = label;
		oi.priority = priority;
		oi.interactionId = label.ToLower();
	}

	/// <summary>A humanoid character (player or guard) standing at position.</summary>
	public static CharacterControl Character(string name, bool player, Vector3 position) {
		GameObject go = Make(name, null, position);
		Transform hips = Bone("Hips", go.transform, 0, 1, 0, 0.15f);
		Transform chest = Bone("Spine1", Bone("Spine", hips, 0, 0.15f, 0, 0), 0, 0.25f, 0, 0.15f);
		Bone("Head", Bone("Neck", chest, 0, 0.2f, 0, 0), 0, 0.1f, 0, 0.12f);
		foreach (string side in new[] { "Left", "Right" }) {
			float x = side == "Left" ? -1 : 1;
			Transform arm = Bone(side + "UpperArm", chest, 0.2f * x, 0.15f, 0, 0.06f);
			Bone(side + "Hand", Bone(side + "LowerArm", arm, 0.25f * x, 0, 0, 0.05f), 0.25f * x, 0, 0, 0);
			Transform leg = Bone(side + "UpperLeg", hips, 0.1f * x, 0, 0, 0.08f);
			Transform foot = Bone(side + "Foot", Bone(side + "LowerLeg", leg, 0, -0.45f, 0, 0.06f), 0, -0.45f, 0, 0);
			Bone(side + "Toes", foot, 0, -0.05f, 0.15f, 0);
		}

		// The parameters and states CharacterControl drives; "take-down", "custom" and "die" are
		// the clips it overrides.
		var controller = new AnimatorController(name);
		foreach (string p in new[] { "moving", "crouch", "weapon", "pistol", "rifle", "aim", "shoot", "reload", "ExitCustom", "GetUpFromBack", "GetUpFromBelly" })
			controller.AddParameter(p, AnimatorControllerParameterType.Bool);
		controller.AddState("Idle");
		controller.AddState("TakeDown", new AnimationClip("take-down", 1));
		controller.AddState("Custom", new AnimationClip("custom", 1));
		controller.AddState("Die", new AnimationClip("die", 1.5f));
		go.AddComponent<Animator>().runtimeAnimatorController = controller;
		go.AddComponent<NavMeshAgent>();
		// The body is a trigger: characters pass each other, and their contact is a trigger enter.
		CapsuleCollider body = go.AddComponent<CapsuleCollider>();
		body.isTrigger = true;
		body.center = new Vector3(0, 0.95f, 0);
		body.radius = 0.3f;
		body.height = 1.9f;
		go.AddComponent<Rigidbody>().isKinematic = true;

		CharacterControl cc = go.AddComponent<CharacterControl>();
		cc.typeTag = player ? CharacterControl.CharacterTypeTag.Player : CharacterControl.CharacterTypeTag.NPC;
		cc.health = 100;
		cc.defaultItems = new List<CharacterItem>();
		if (player) {
			PlayerHandler ph = go.AddComponent<PlayerHandler>();
			ph.animKungFu = new[] { new AnimationClip("kung-fu", 1.2f) };
			ph.animKillDelay = new[] { 0.6f };
			ph.takeDownAudio = AudioClip.Create("take-down", 22050, 1, 44100, false);
			go.AddComponent<InitScenePersistence>();
		} else {
			// Where a kung-fu take-down lines the player up: behind the guard.
			Make("takeDownFar", go.transform, new Vector3(0, 0, -0.8f));
			Interaction<TakeDownInteraction>(go, "TAKE DOWN", 1);
			Interaction<UseWeaponInteraction>(go, "SHOOT", 2);
			Interaction<DragInteraction>(go, "DRAG", 3);
		}
		return cc;
	}

	/// <summary>A gun in the owner's starting inventory, holstered at the hips, drawn to the right hand.</summary>
	public static CharacterItem Gun(CharacterControl owner, string id, string group, int ammo) {
		Animator a = owner.GetComponent<Animator>();
		CharacterItem item = Add<CharacterItem>(id, owner.transform);
		item.id = id;
		item.group = group;
		item.type = CharacterItem.CharacterItemType.Weapon;
		item.weaponAnim = CharacterItem.WeaponAnim.PistolIK;
		item.holsterSpeed = 4;
		item.holsterLocation = Make("holster-" + id, a.GetBoneTransform(HumanBodyBones.Hips), new Vector3(0.2f, 0, 0)).transform;
		item.drawnLocation = Make("drawn-" + id, a.GetBoneTransform(HumanBodyBones.RightHand)).transform;
		GunWeapon gun = Add<GunWeapon>(id + "-gun", item.holsterLocation);
		gun.MaxBulletAmmo = ammo;
		gun.reloadTime = 0.5f;
		item.weaponObject = gun;
		owner.defaultItems.Add(item);
		return item;
	}

	/// <summary>A lamp lighting radius metres around it; a shot puts it out (PropControl).</summary>
	public static LightHandler Light(Vector3 position, float radius) {
		GameObject go = Make("Lamp", null, position);
		go.AddComponent<SphereCollider>().radius = 0.3f;
		go.AddComponent<PropControl>();
		LightHandler lh = go.AddComponent<LightHandler>();
		lh.attachedLight = go.AddComponent<UnityEngine.Light>();
		lh.lightDetection = go.AddComponent<LightDetectionManager>();
		lh.lightDetection.lightRadius = radius;
		return lh;
	}

	/// <summary>
	/// The demo level: a player with the static loadout of InitScenePersistence (without mission
	/// data its test loadout: 2 EMP, 2 stun, kung-fu), one patrolling guard, a lamp, the HUD
	/// stealth meter, and mission 1 of campaign 1 in progress.
	/// </summary>
	public static void Build() {
		// Played directly, as from the editor: no mission data from the menu (InitScenePersistence
		// then loads its test loadout) and a fresh stealth score; the mission is marked in
		// progress by GameProgress, as on a restart.
		MissionInfo.gadget_emp = -1;
		InitScenePersistence.stealthScore = 100;
		GameProgress.RestartMission();
		Managers();

		player = Character("Player", true, Vector3.zero);
		InitScenePersistence loadout = player.GetComponent<InitScenePersistence>();
		loadout.empWeapon = Gun(player, "emp", "emp", 1);
		loadout.stunWeapon = Gun(player, "stun", "gun", 1);

		guard = Character("Guard", false, pointA);
		var look = new AnimationClip("look-around", 1.5f);
		guard.gameObject.AddComponent<BehaviorTree>().tasks.AddRange(new Task[] {
			new MoveTo { moveToVector3 = pointB }, new PlayCustomAnimation { animationClip = look },
			new MoveTo { moveToVector3 = pointA }, new PlayCustomAnimation { animationClip = look }
		});

		lamp = Light(new Vector3(-5, 2.5f, 0), 6);

		UiPlayerStats stats = Add<UiPlayerStats>("PlayerStats", canvas);
		stats.stealthBar = Add<Image>("StealthBar", stats.transform);
		stats.txtStealth = Add<Text>("Stealth", stats.transform);
		stats.txtVisible = Add<Text>("Visible", stats.transform);
		stats.colorVisible = Color.green;
		stats.colorVisibleHigh = Color.red;
	}

	/// <summary>A tap on target: pointer down, then up, at its screen point, a frame each.</summary>
	public static void Tap(GameObject target) {
		CharacterControl cc = target.GetComponent<CharacterControl>();
		Vector3 p = Camera.main.WorldToScreenPoint(cc ? cc.GetPositionHead() : target.transform.position);
		Engine.Mouse(0, true, p);
		Engine.Frame();
		Engine.Mouse(0, false, p);
		Engine.Frame();
	}

	/// <summary>
	/// Presses menu button slot once it shows in full, as the UI calls it; false when the slot
	/// is not shown.
	/// </summary>
	public static bool PressButton(int slot) {
		GameObject b = interactionsUI.interactionsUI[slot];
		if (!Engine.RunUntil(() => b.activeInHierarchy && b.transform.localScale.x >= 1, 60)) return false;
		b.GetComponent<InteractionButtonUI>().DoInteraction();
		return true;
	}
}
