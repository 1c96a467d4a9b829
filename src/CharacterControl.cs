using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using RootMotion.FinalIK;
using DG.Tweening;

/*! @brief Base class for player or NPC characters.
 *  
 * This class is designed for 3D humanoid characters.
 * The animation capabilities are customizeable, and animations can be swapped out at runtime
 * for any custom animation, which makes this class great for props too, as long as they are animated.
 *
 * This class has interactions with several other classes. Notable sister classes are:
 * WeaponBase, CharacterSounds <BR>
 * Item inventory uses CharacterItem class for inventory items
 *
 * @see WeaponBase, CharacterSounds, CharacterItem
 */
public class CharacterControl : MonoBehaviour {
	public enum CharacterTypeTag { Player, NPC }
	public enum CharacterStance { Normal, Crouch }
	public enum CanSeeTarget { Head, Custom }

    /*! @brief Set when players are created, for convenience when doing am collection
     * of only the player or NPC characters
     */
	[HeavyDutyInspector.ChangeCheckCallback("OnChangeTag")]
	public CharacterTypeTag typeTag;

	/*! @brief Health of the character, the character dies when a weapon hit drops it to 0 or below */
    [Header("Stats")]
	public int health;

	public int armor;

	public string customString;
	public int customInt;
	public float customFloat;

	// IK and other components
	private FullBodyBipedIK _ik;
	private LookAtIK _ikLook;
	private GameObject _helper;
	private CharacterStance _stance = CharacterStance.Normal;
	private Animator animator;

	/*! @brief The starting inventory */
    [Header("Inventory & Weapons")]
    public List<CharacterItem> defaultItems;

	// Object transforms
	private Transform head;
	private Transform leftFoot;
	private Transform rightFoot;
	private Transform leftHand;
	private Transform rightHand;

	public float takeDownVictimDieDelay = 0f;
	[HideInInspector]
	public Transform takeDownVictimMarker = null;

	/*! @brief Special override controller for custom animations */
	AnimatorOverrideController overrideController;
	private bool playingCustomAnim = false;
	private bool playingDyingAnim = false;

	/*! @brief Flag to determine if this character can be selected to give orders to */
	public bool blockOrders = false;

	private bool initialized;

	private Animator _a;
	private NavMeshAgent _n;
	private GameManager _gm;
	private CharacterSounds _csnd;

	private Transform[] bones;

	// FIELD VIEW & SIGHT
    /*! @brief Character component to be used for raycasting when determining if this character can be seen */
    [Header("Visibility")]
    public CanSeeTarget canSeeRaycastTarget;
	/*! @brief Custom target (if not using head) */
	[HeavyDutyInspector.HideConditional("canSeeRaycastTarget", (int)CanSeeTarget.Custom)]
	public Transform raycastTarget;
    public string visibilityTag;
    public bool secondaryVisibilty = false;
	[HeavyDutyInspector.HideConditional("secondaryVisibilty", true)]
	public CanSeeTarget canSeeRaycastTarget2;
	/*! @brief Custom target (if not using head) */
	[HeavyDutyInspector.HideConditional("canSeeRaycastTarget2", (int)CanSeeTarget.Custom)]
	public Transform raycastTarget2;
	[HeavyDutyInspector.HideConditional("secondaryVisibilty", true)]
	public string visibilityTag2;

	public string seeVisibityTag; // Use this to allow certain objects to be seen, such as see-through props
	public bool secondarySight = false;
	[HeavyDutyInspector.HideConditional("secondarySight", true)]
	public string seeVisibityTag2;

	// OTHER
    [Header("Optimization")]
    [SerializeField]
	private bool collidersEnabled;
    [SerializeField]
	private bool disableIK = false;
	private float navMeshBaseOffset;

	[Header("Behaviors")]
	/*! @brief Behavior for when this character initializes */
	public BehaviorTree onInitialized;

	/*! @brief Special behavior to handle character deaths, useful with characters provided that do not have animation */
    public BehaviorTree onDie;

	/*! @brief Special behavior to handle character entering the ragdoll state, useful with characters provided that have complex ragdoll setup such as ragdoll capsule sack */
    public BehaviorTree onRagdoll;

	/*! @brief Special behavior to handle character selection by the user */
    public BehaviorTree onSelectUI;

	/*! @brief Special behavior to handle character deselection by the user */
    public BehaviorTree onDeselectUI;

	/*! @brief Special behavior to handle character dragging run for this character when being dragged */
	public BehaviorTree onDrag;

	/*! @brief Special behavior to handle finishing drag run for this character when being dragged */
	public BehaviorTree onDragEnd;

	/*! @brief Special behavior to handle drag run for the drag target of this character */
	public BehaviorTree onDragTarget;

	/*! @brief Special behavior to handle drag end run for the drag target of this character */
	public BehaviorTree onDragTargetEnd;

	[HeavyDutyInspector.Button("Create Behavior", "editorCreateBehavior")]
	[HeavyDutyInspector.Comment("CharacterControl Behaviors support specific runtime variables. Use button below to easily create Behaviors with the supported variables pre-configured.")]
	public bool dummyButton;

	private Transform posWhenDead;

	/** Raised when an item is added to or removed from the inventory */
	public event Action OnChangeItemCount;

	/** Determine if the complex (child) colliders are enabled */
	public bool complexCollidersEnabled {
		get {
			return collidersEnabled;
		}
	}

	/** Determine if IK is enabled for this character */
	public bool ikEnabled {
		get {
			return !disableIK;
		}
	}

	#region MUTEX
	// MUTEX:
	//  m = move;    t = turn;    u = use
	//  a = aim;     s = sel;     d = drag
	//  td= take down
	// Motions that are MUTEXs: td, m, t, u, d
	// Motions that override commands: td, m, t
	private bool _isFiring = false;

	private float _distanceAimFromSholder = 0.0f;
	/// <summary>
	/// Count of running IK or animation sequences that must not overlap. Every increment has a
	/// matching decrement in the same coroutine, and new orders wait in _WaitMutex until it reaches
	/// 0.
	/// </summary>
	private int MUTEX = 0;

	/*! @brief See IsUsingWeapon() */
	private bool _isUsingWeapon = false;
	/*! @brief See IsUsingWeaponPending() */
	private bool _isUsingWeaponPending = false;

	/*! @brief See IsAimingWeapon() */
	public bool _isAiming = false;
	/*! @brief See IsAimingWeaponPending() */
	public bool _isAimingPening = false;
	
	private Transform aimTarget = null;
	public bool _aiming = false;
	public bool _EndAim = false;
	private bool _LateUpdateWeaponPos = false;

	private CharacterControl _aimAtCharacter;
	private GameObject _aimAtObject;

	/*! @brief See IsWeaponSelectedPending() */
	public bool _isSelectWeaponPending = false;

	/*! @brief See GetSelectedWeapon() */
	public CharacterItem _selWeapon;
	/*! @brief Placeholder for the _selWeapon while the character is mid-raising or pulling out "selected" weapon */
	public CharacterItem _selWeaponPending;

	/*! @brief Flag to know if character is mid-holstering */
	private bool _isHolstering = false;

	private bool _isTD = false;
	private bool _isTDPending = false;

	/*! @brief Placeholder to hold the take down target. See IsTakingDown() */
	private CharacterControl takeDownTarget;

	/*! @brief See IsTurning() */
	private bool _isTurn = false;
	/*! @brief See IsTurnPending() */
	private bool _isTurnPending = false;

	private bool isMovingAssumption = false;
	/*! @brief See IsMovingPending() */
	private bool _isMovingPending = false;

	private CharacterStance _setStance;
	/*! @brief See IsStanceChanging() */
	private bool _isStanceChanging = false;
	/*! @brief See IsStanceChangingPending() */
	private bool _isStanceChangingPending = false;

	/*! @brief See IsDragging() */
	private bool _isDragging = false;
	/*! @brief See IsDragPending() */
	private bool _isDragPending = false;
	private bool _keepDragging = false;
	/*! @brief Placeholder to hold target while dragging */
	private CharacterControl _drag_target;
	/*! @brief Placeholder for the ragdoll rigid body for the target that is selected to drag */
	private Rigidbody _rbDrag;
	#endregion

	#region IK HANDLES
	// IK HANDLES
	private ikHandle _ikLeftHand;
	private ikHandle _ikRightHand;
	private ikHandle _ikLeftFoot;
	private ikHandle _ikRightFoot;
	private ikHandle _ikHead;

	private ikHandle _ikSysLeftHand;
	private ikHandle _ikSysRightHand;
	private ikHandle _ikSysLeftFoot;
	private ikHandle _ikSysRightFoot;
	private ikHandle _ikSysHead;

	private bool _isMovingNoNav = false;
	#endregion

	#region MOVE ALONG THE WAY
	[Header("Movement and Turning")]
	public float turnToSpeed = 1.0f;
	#endregion

	#region TAKE DOWN
	[Header("Take Downs")]
	/*! @brief Toggle use of take down attacks */
	public bool takeDownAttack = true;
	/*! @brief Distance at which the character can attack and use take Down Attack  */
	public float takeDownAttackDist = 5f;

	/*! @brief Toggle whether this character can be taken down */
	public bool takeDownVictim = true;
	#endregion

#region RAGDOLL BLENDING
	enum RagdollState {
		animated,      // Mecanim is fully in control
		ragdolled,     // Mecanim turned off; physics controls the ragdoll
		blendToAnim    // Mecanim in control, but LateUpdate() is used to partially blend in the last ragdolled pose
	}
	RagdollState state = RagdollState.animated;
	Vector3 ragdolledHipPosition, ragdolledHeadPosition, ragdolledFeetPosition;
	private Animator anim;
	Component[] colliderCache = null;
	
	float ragdollToMecanimBlendTime = 0.5f;   // duration in seconds
	float mecanimToGetUpTransitionTime = 0.05f;
	float ragdollingEndTime = -100;   // Time when ragdolling ended
	
	public class BodyPart {
		public Transform transform;
		public Vector3 storedPosition;
		public Quaternion storedRotation;
	}
	List<BodyPart> bodyParts = new List<BodyPart>();
#endregion

	#region SETUP AND MAIN DELEGATE METHODS
	/// <summary>
	/// Inventory setup runs in Start, after Awake on every object, so items exist when they are
	/// added and holstered.
	/// </summary>
	IEnumerator Start () {
		// Check items to initialize
		foreach (CharacterItem ci in defaultItems) {
			AddItem(ci);

			if (ci.IsWeapon()) {
				// Weapons are placed in their holster
				weaponControlStartInit(ci);
			}
		}

		_helper = new GameObject();
		_helper.name = "_helper";
		_helper.transform.parent = transform;

		// Waiting one frame lets other components finish Start before the initialize behavior
		// runs.
		yield return new WaitForEndOfFrame();

		StartBehavior(onInitialized);
		initialized = true;
		yield break;
	}

	void Awake() {
		animator = GetComponent<Animator>();
		Animator anim = animator;

		_ik = gameObject.GetComponent<FullBodyBipedIK>();
		_ikLook = gameObject.GetComponent<LookAtIK>();
		// An IK component added here is given biped references from the humanoid bones. A
		// component already present is used as configured.
		if (_ik == null) {
			_ik = gameObject.AddComponent<FullBodyBipedIK>();
			_ik.fixTransforms = false;
			// Set IK References
			RootMotion.BipedReferences refer = new RootMotion.BipedReferences();
			refer.head = anim.GetBoneTransform(HumanBodyBones.Head);
			refer.leftCalf = anim.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
			refer.leftFoot = anim.GetBoneTransform(HumanBodyBones.LeftFoot);
			refer.leftForearm = anim.GetBoneTransform(HumanBodyBones.LeftLowerArm);
			refer.leftHand = anim.GetBoneTransform(HumanBodyBones.LeftHand);
			refer.leftThigh = anim.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
			refer.leftUpperArm = anim.GetBoneTransform(HumanBodyBones.LeftUpperArm);
			refer.pelvis = anim.GetBoneTransform(HumanBodyBones.Hips);
			refer.rightCalf = anim.GetBoneTransform(HumanBodyBones.RightLowerLeg);
			refer.rightFoot = anim.GetBoneTransform(HumanBodyBones.RightFoot);
			refer.rightForearm = anim.GetBoneTransform(HumanBodyBones.RightLowerArm);
			refer.rightHand = anim.GetBoneTransform(HumanBodyBones.RightHand);
			refer.rightThigh = anim.GetBoneTransform(HumanBodyBones.RightUpperLeg);
			refer.rightUpperArm = anim.GetBoneTransform(HumanBodyBones.RightUpperArm);
			refer.spine = FindSpineChain(anim.GetBoneTransform(HumanBodyBones.Spine));
			refer.root = transform;
			_ik.SetReferences(refer, null);
			// Each forearm is its own bend goal at full weight, so arms bend as animated.
			_ik.solver.leftArmChain.bendConstraint.bendGoal = refer.leftForearm;
			_ik.solver.leftArmChain.bendConstraint.weight = 1f;
			_ik.solver.rightArmChain.bendConstraint.bendGoal = refer.rightForearm;
			_ik.solver.rightArmChain.bendConstraint.weight = 1f;
		}
		// The hips are stored for GetPosition after death.
		posWhenDead = anim.GetBoneTransform(HumanBodyBones.Hips);

		if (_ikLook == null) {
			_ikLook = gameObject.AddComponent<LookAtIK>();
			_ikLook.solver.bodyWeight = 0.2f;
			_ikLook.solver.headWeight = 1.0f;
			
			// Head
			IKSolverLookAt.LookAtBone head = new IKSolverLookAt.LookAtBone(anim.GetBoneTransform(HumanBodyBones.Head));
			// spine
			IKSolverLookAt.LookAtBone[] spine = new IKSolverLookAt.LookAtBone[_ik.references.spine.Length];
			for (int i = 0; i < _ik.references.spine.Length; i++) {
				spine[i] = new IKSolverLookAt.LookAtBone(_ik.references.spine[i]);
			}
			_ikLook.solver.spine = spine;
			_ikLook.solver.head = head;
			_ikLook.solver.IKPositionWeight = 0f;
		}

		_n = null; // navigation
		EnableNavigation(navigation);

		_a = GetComponent<Animator>();
		_a.applyRootMotion = false;
		// The existing controller is wrapped in an override controller so clips can be swapped at
		// runtime by state slot name.
		overrideController = new AnimatorOverrideController();
		overrideController.runtimeAnimatorController = _a.runtimeAnimatorController;
		_a.runtimeAnimatorController = overrideController;
		
		// Starts fully animated: bones are kinematic and the child colliders follow the serialized
		// flag.
		setKinematic(true);
		setChildColliders(collidersEnabled);

		// Every child transform is recorded, including the root, for the ragdoll blend.
		Component[] transcollection = GetComponentsInChildren(typeof(Transform));
		foreach (Component trans in transcollection) {
			BodyPart bp = new BodyPart();
			bp.transform = trans as Transform;
			bodyParts.Add(bp);
		}
		
		this.anim = GetComponent<Animator>();

		_csnd = GetComponent<CharacterSounds>();

		head = anim.GetBoneTransform(HumanBodyBones.Head);
		leftFoot = anim.GetBoneTransform(HumanBodyBones.LeftFoot);
		leftHand = anim.GetBoneTransform(HumanBodyBones.LeftHand);
		rightFoot = anim.GetBoneTransform(HumanBodyBones.RightFoot);
		rightHand = anim.GetBoneTransform(HumanBodyBones.RightHand);

		// With the Head option, the sight ray target always follows the head bone, whatever is set
		// in the inspector.
		if (canSeeRaycastTarget == CanSeeTarget.Head) raycastTarget = head;

		if (head == null) {
            Debug.LogWarning("No Character head set!");
		}
		if (leftFoot == null) {
            Debug.LogWarning("No Character left foot set!");
		}
		if (rightFoot == null) {
            Debug.LogWarning("No Character right foot set!");
		}
		if (leftHand == null) {
            Debug.LogWarning("No Character left hand set!");
		}
		if (rightHand == null) {
            Debug.LogWarning("No Character right hand set!");
		}
		// Add tag
		if (typeTag == CharacterTypeTag.Player) AddTagRecursively(transform, "Player");
		else AddTagRecursively(transform, "NPC");

		if (disableIK) {
			_ik.enabled = false;
			_ikLook.enabled = false;
		}

		_gm = FindObjectOfType<GameManager>();

		FireCreateEvent();
	}

	/** Find all FK bones from similar logic as IK */
	Transform[] FindSpineChain(Transform spineRoot) {
		if (spineRoot == null) {
			return null;
		}

		List<Transform> spine = new List<Transform>();
		spine.Add(spineRoot);

		Transform current = spineRoot;
		// Follows the first child whose name contains "spine" or "neck", in lower case, until none
		// is left.
		while (true) {
			Transform child = FindSpineChild(current);
			if (child == null) {
				break;
			}
			spine.Add(child);
			current = child;
		}

		Transform[] spineArray = new Transform[spine.Count];
		for (int i = 0; i < spineArray.Length; i++) {
			spineArray[i] = spine[i];
		}

		return spineArray;
	}
	public bool IsInitialized() { return initialized; }

	Transform FindSpineChild(Transform parent) {
		for (int i = 0; i < parent.childCount; i++) {
			string name = parent.GetChild(i).gameObject.name.ToLower();
			if (name.Contains("spine") || name.Contains("neck")) {
				return parent.GetChild(i);
			}
		}
		return null;
	}
	
	protected void AddTagRecursively(Transform trans, string tag) {
		trans.gameObject.tag = tag;

		if (trans.childCount > 0) {
			foreach (Transform t in trans) {
				AddTagRecursively(t, tag);
			}
		}
	}

	/** Update external components */
	void Update () {
		// External component updates
		if (anim.enabled && anim.isInitialized) {
			// Only the moving flag is driven from code each frame, and not while ragdolled.
			_a.SetBool("moving", IsMoving(false));
		}
	}
	#endregion
	
	#region GENERAL CHARACTER METHODS
	/** Convenience method for determining if this character is a player */
	public bool IsPlayer() {
		return CompareTag("Player");
	}

	/** Convenience method for determining if this character is an NPC */
	public bool IsNPC() {
		return CompareTag("NPC");
	}
	
	/** Get the position of this character, accounts for death */
	public Vector3 GetPosition() {
		// A dead body is located by its pelvis, because the root stays where the character fell.
		if (IsAlive()) return transform.position;

		// Return pos of pelvis (seems to be what moves when dying
		return posWhenDead.transform.position;
	}
	
	/** Called to run behaviors when character is selected.. Not recommended for any uses outside of CharacterControl class */
	void _OnSelectUI() {
		StartBehavior(onSelectUI);
	}
	
	/** Called to run behaviors when character is deselected.. Not recommended for any uses outside of CharacterControl class */
	void _OnDeselectUI() {
		StartBehavior(onDeselectUI);
	}
	#endregion
	
	#region INVENTORY
	private Dictionary<string, CharacterItem> indexItems = new Dictionary<string, CharacterItem>();
	private List<CharacterItem> allItems = new List<CharacterItem>();
	private List<CharacterItem> weaponItems = new List<CharacterItem>();
	private List<CharacterItem> genericItems = new List<CharacterItem>();
	private List<CharacterItem> ammoItems = new List<CharacterItem>();

	/** Get the current count of weapon type inventory items on this character */
	public int GetWeaponCount() {
		return weaponItems.Count;
	}

	/** Get the weapon at the specified index  in weapon inventory items */
	public CharacterItem GetWeaponItemAt(int ndx) {
		return weaponItems[ndx];
	}

	/** Get the weapon inventory items list */
	public List<CharacterItem> GetWeaponItems() {
		return weaponItems;
	}

	/** Get a filtered weapon inventory items list by filter group */
	public List<CharacterItem> GetWeaponItems(string filterGroup) {
		return FilterItems(weaponItems, filterGroup);
	}

	/** Get generic type inventory items list */
	public List<CharacterItem> GetGenericItems() {
		return genericItems;
	}
	
	/** Get a filtered generic inventory items list by filter group */
	public List<CharacterItem> GetGenericItems(string filterGroup) {
		return FilterItems(genericItems, filterGroup);
	}
	
	/** Get ammo type inventory items list */
	public List<CharacterItem> GetAmmoItems() {
		return ammoItems;
	}
	
	/** Get a filtered ammo inventory items list by filter group */
	public List<CharacterItem> GetAmmoItems(string filterGroup) {
		return FilterItems(ammoItems, filterGroup);
	}

	/** Get a specific ammo type using ammo type id */
	public CharacterItem GetAmmoItemWithAmmoType(string ammoType) {
		if (string.IsNullOrEmpty(ammoType)) return null;
		foreach (CharacterItem ci in ammoItems) {
			if (ci.ammoType == ammoType) return ci;
		}
		return null;
	}

	/** Get a complete inventory */
	public List<CharacterItem> GetItems() {
		return allItems;
	}
	
	/** Get a filtered inventory items list by filter group */
	public List<CharacterItem> GetItems(string filterGroup) {
		return FilterItems(allItems, filterGroup);
	}
	
	/** Add an item to this character inventory */
	public void AddItem(CharacterItem item) {
		if (item == null) return;

		// Items need a non-empty id because they are indexed by it. Duplicate ids are ignored
		// silently.
		if (string.IsNullOrEmpty(item.id)) {
			Debug.LogError("CharacterItem must have an id");
			return;
		}

		if (HasItem(item.id)) {
			return;
		}

		indexItems.Add(item.id, item);
		allItems.Add(item);

		switch (item.type) {
		case CharacterItem.CharacterItemType.Generic: genericItems.Add(item); break;
		case CharacterItem.CharacterItemType.AmmoPack: ammoItems.Add(item); break;
		case CharacterItem.CharacterItemType.Weapon: weaponItems.Add(item); break;
		}

		// Listeners are told before the item learns its new owner.
		if (OnChangeItemCount != null) OnChangeItemCount();

		item.gameObject.SendMessage("_OnChangeOwner", gameObject);
	}

	/** Delete an item from this character inventory */
	public void DeleteItem(string id) {
		if (HasItem(id)) {
			CharacterItem item = GetItem(id);
			switch (item.type) {
			default: break;
			case CharacterItem.CharacterItemType.Generic: genericItems.Remove(item); break;
			case CharacterItem.CharacterItemType.AmmoPack: ammoItems.Remove(item); break;
			case CharacterItem.CharacterItemType.Weapon:
				// A removed weapon that is selected is holstered first.
				if (_selWeapon == item) HolsterWeapon(true);
				weaponItems.Remove(item);
				break;
			}

			indexItems.Remove(id);
			allItems.Remove(item);

			if (OnChangeItemCount != null) OnChangeItemCount();
			
			item.gameObject.SendMessage("_OnChangeOwnerClear");
		}
	}

	/** Check to see if this character should have an item in its inventory. See HasGenericItem, HasWeaponItem, HasAmmoItem for specific type. See IsWeaponSelected for currently selected weapon */
	public bool HasItem(string id) {
		if (string.IsNullOrEmpty(id)) return false;
		return indexItems.ContainsKey(id);
	}

	/** Check to see if this character should have an item in its inventory and is Generic type. See HasItem, HasWeaponItem, HasAmmoItem for other specific types. See IsWeaponSelected for currently selected weapon */
	public bool HasGenericItem(string id) {
		if (HasItem(id)) {
			return GetItem(id).type == CharacterItem.CharacterItemType.Generic;
		}
		return false;
	}

	/** Check to see if this characetr should have an item in its inventory and is Weapon type. See HasItem, HasGenericItem, HasAmmoItem for other specific types. See IsWeaponSelected for currently selected weapon */
	public bool HasWeaponItem(string id) {
		if (HasItem(id)) {
			return GetItem(id).type == CharacterItem.CharacterItemType.Weapon;
		}
		return false;
	}

	/** Check to see if this character should have an item in its inventory and is AmmoPack type. See HasItem, HasGenericItem, HasWeaponItem for other specific types. */
	public bool HasAmmoItem(string id) {
		if (HasItem(id)) {
			return GetItem(id).type == CharacterItem.CharacterItemType.AmmoPack;
		}
		return false;
	}

	/** Get the specified inventory item by id */
	public CharacterItem GetItem(string id) {
		// Throws KeyNotFoundException for an unknown id, so callers check HasItem first.
		return indexItems[id];
	}
	
	#endregion
	
	#region GENERAL INVENTORY HELPER METHODS
	protected List<CharacterItem> FilterItems(List<CharacterItem> source, string filterGroup) {
		// With no filter the stored list itself is returned, so changes to it change the
		// inventory.
		if (string.IsNullOrEmpty(filterGroup)) return source;

		List<CharacterItem> result = new List<CharacterItem>();
		foreach (CharacterItem ci in source) {
			if (ci.group == filterGroup) result.Add(ci);
		}

		return result;
	}
	#endregion

	#region WEAPON METHODS
	/** Get the currently selected weapon, if any */
	public CharacterItem GetCurrentWeaponItem() {
		return _selWeapon;
	}
	#endregion
	
	#region NAVIGATION
	/** Enable or disable navigation for this character */
	public void EnableNavigation(bool enableNav) {
		if (enableNav) {
			_n = gameObject.GetComponent<NavMeshAgent>();
			if (_n == null) {
				_n = gameObject.AddComponent<NavMeshAgent>();
				// A new agent gets a small radius and fast turning. An agent already present keeps
				// its own settings.
				_n.radius = 0.1f;
				_n.angularSpeed = 260;
                _n.baseOffset = navMeshBaseOffset;
			}
			_n.enabled = true;
		} else {
			if (_n) _n.enabled = false;
		}
	}

    /** Set this characters navigation (NavMeshAgent) avoidance radius. Pass 0 to completely disable avoidance behavior */
    public float navigationAvoidanceRadius
    {
        set
        {
            // Without an agent, setting is ignored and reading returns 0.
            if (_n == null) return;
            _n.radius = value;
        }
		get
		{
			if (_n == null) return 0;
			return _n.radius;
		}
    }
	#endregion

	#region COMBAT
    /** Get the current effective health of this character.  */
	public float GetEffectiveHealth() {
		return health;
	}

    /** Get the current effective armor of this character.  */
	public float GetEffectiveArmor() {
		return armor;
	}

    /** Apply damage to this character, accounting for damage reduction due to armor.  */
	public void ApplyDamage(int damage) {
		// Zero and negative damage are ignored, so hits can never heal.
		if (damage <= 0) return; // ignore, no damage

		float ap = GetEffectiveArmor();
		float cp = damage;

		// Armor above 1 divides the damage, and the result is truncated toward zero. For example,
		// 50 damage against 4 armor gives 12.5, so 12 is subtracted. Armor of 1 or less lets the
		// full damage through.
		if (ap > 1.0f) {
			cp /= ap;
		}

		health -= (int)cp;
	}
	
	/** Event for when weapons hit for this character, should not be used outside of CharacterControl class! */
	void OnWeaponHit(int damage) {
		// Hits on a dead character are ignored, so Die runs only once from weapon hits.
		if (damage > 0 && IsAlive()) {
			ApplyDamage(damage);
			if (health <= 0) Die();
		}
	}
	#endregion
	
#region AIM WEAPON DETAILS
	/** Event for when weapons are fired, should not be used outside of CharacterControl class! */
	IEnumerator _FireWeaponAnimIK() {
		// A second fire event during a running kick is dropped rather than queued.
		if (_isFiring == false) {
			_isFiring = true;
			MUTEX += 1;
			ikHandle h = _GetSysIkHandle(ikHandle.BodyPart.RightHand);

			if (h.HasControl()) {
				// Hold off the aim alignment while kicking back
				Transform tempTarget = aimTarget;
				aimTarget = null;
				float recoilH = _selWeapon.kickBackHorizontal;
				float recoilV = _selWeapon.kickBackVertial;

				if (recoilH > 0 || recoilV > 0) {
					float duration = 0.1f;
					WeaponBase weapon = _selWeapon.weaponObject;
					Vector3 origAngles = weapon.transform.eulerAngles;
					Vector3 kickAngles = weapon.transform.eulerAngles;
					Vector3 origPos = weapon.transform.position;
					Vector3 kickPos = weapon.transform.position;

					// Kick per unit of recoil: 0.2 back on world z and 0.1 up for horizontal and
					// vertical recoil, plus 45 degrees of pitch per unit of vertical recoil. The
					// whole kick and return take 0.1 + 0.11 seconds.
					kickPos.z = kickPos.z + (-0.2f * recoilH);
					kickPos.y = kickPos.y + (0.1f * recoilV);

					kickAngles.x = kickAngles.x - (45f * recoilV);

					weapon.transform.DOMove(kickPos, duration);
					weapon.transform.DORotate(kickAngles, duration);
					yield return new WaitForSeconds(duration);
					weapon.transform.DOMove(origPos, duration);
					weapon.transform.DORotate(origAngles, duration);
					yield return new WaitForSeconds(duration + 0.01f);
				}

				aimTarget = tempTarget;
			}

			_isFiring = false;
			MUTEX -= 1;
		}
	}

	/** Event for when weapons reloading, should not be used outside of CharacterControl class! */
	IEnumerator _ReloadWeaponAnimIK() {
		// The left hand is taken even when the weapon has no ammo location (then released at once),
		// and MUTEX is held for the whole reload.
		MUTEX += 1;
		ikHandle h = _SysTakeIkHandle(ikHandle.BodyPart.LeftHand);

		if (h.HasControl()) {
			Transform ammoTransform = _selWeapon.ammoLocation;
			if (ammoTransform != null && _selWeapon.weaponObject.GetReloadTime() > 0) {
				// Reload is split into three equal phases: hand to the magazine, back to the
				// weapon, then IK release. A 1.5 s reload gives 0.5 s per phase.
				float reloadTime = _selWeapon.weaponObject.GetReloadTime() / 3;
				h.transform.DOMove(ammoTransform.position, reloadTime);
				yield return new WaitForSeconds(reloadTime);
				h.transform.DOMove(_selWeapon.weaponObject.transform.position, reloadTime);
				yield return new WaitForSeconds(reloadTime);
				h.Release(reloadTime);
				yield return new WaitForSeconds(reloadTime);
			}
			else h.Release(0f);
		}
		MUTEX -= 1;
		yield break;
	}
	#endregion
	
	#region SPECIAL BONES
	public Transform GetHeadTransform() {
		return animator.GetBoneTransform(HumanBodyBones.Head);
	}
	#endregion

    #region MUTEX & MANAGE ORDERS
	IEnumerator Test () {
		yield return new WaitForEndOfFrame();

		WeaponBase wb = _selWeapon.weaponObject;
		wb.transform.parent = null;
		ikHandle l = _SysTakeIkHandle(ikHandle.BodyPart.LeftHand);
		ikHandle r = _SysTakeIkHandle(ikHandle.BodyPart.RightHand);
	}

	/// <summary>
	/// Always yields at least one end of frame, so a sequence started in the same frame can raise
	/// MUTEX before this check runs. It then waits until every holder has released.
	/// </summary>
	IEnumerator _WaitMutex() {
		yield return new WaitForEndOfFrame();
		while (MUTEX > 0) {
			Debug.Log("S: Waiting for MUTEX [" + MUTEX + "]");
			yield return new WaitForEndOfFrame();
		}
	}
    #endregion
	
	#region USE WEAPON
	/**
	 * Use the weapon that is currently selected for use, by clicking with the weapon (or the configured way).<BR>
	 * Some items have custom controls running alongside with specified behaviors on those items.
	 * 
	 * @see IsUsingWeapon(),IsUsingWeaponPending(),StopUsingWeapon(),CanUseWeapon()
	 */
	public void UseWeapon() {
		if (CanUseWeapon()) {
			_isUsingWeaponPending = true;
			StartCoroutine(_UseWeapon_START());
		}
	}
	
	/** Can use the weapon directly */
	public bool CanUseWeapon() {
		// Weapons are used only while fully aimed, not while the aim is still pending.
		return (IsReadyForOrder() && IsAimingWeapon(false) && _selWeapon.IsReadyForUse());
	}

	/**
	 * 
	 * @param orPending Also true while the use order is pending
	 */
	public bool IsUsingWeapon(bool orPending = false) {
		if (orPending && _isUsingWeaponPending) return true;
		return _isUsingWeapon;
	}

	public bool IsUsingWeaponPending() {
		return _isUsingWeaponPending;
	}

	/** Stop using. Can use CanUseWeapon to determine when this would be true */
	public void StopUsingWeapon() {
		StartCoroutine(_UseWeapon_END());
	}

	/// <summary>
	/// A take down is ended first because using a weapon overrides it. The use then waits until no
	/// other sequence holds MUTEX.
	/// </summary>
	IEnumerator _UseWeapon_START() {
		if (IsTakingDown(true)) yield return StartCoroutine(_TakeDown_END());

		yield return StartCoroutine(_WaitMutex());
		
		StartCoroutine(_UseWeapon_EXECUTE());

		yield return new WaitForEndOfFrame();
	}

	IEnumerator _UseWeapon_END() {
		_isUsingWeaponPending = false;
		_isUsingWeapon = false;
		yield return new WaitForEndOfFrame();
	}

	IEnumerator _UseWeapon_EXECUTE() {
		// The pending flag is checked again because StopUsingWeapon may have cleared it while this
		// waited for MUTEX.
		if (IsAimingWeapon(false) && _isUsingWeaponPending) {
			_isUsingWeapon = true;
			_isUsingWeaponPending = false;

			MUTEX += 1; // MUTEX: Start of mutex _UseWeapon_EXECUTE

			GameObject useOn = _aimAtObject;
			// An aimed-at character takes precedence over an aimed-at object as the use target.
			if (_aimAtCharacter)
				useOn = _aimAtCharacter.gameObject;

			_selWeapon.UseItem(useOn, Vector3.zero);

			// Stopping is requested each frame until the item reports it is no longer in use, so
			// MUTEX stays held until the item finishes.
			while (_selWeapon.IsInUse()) {
				if (_isUsingWeapon == false) {
					_selWeapon.StopUse();
				}
				yield return new WaitForEndOfFrame();
			}

			MUTEX -= 1; // MUTEX: End of mutex _UseWeapon_EXECUTE
		}

		_isUsingWeapon = false;
		_isUsingWeaponPending = false;
	}
	#endregion
	
	#region AIM WEAPON
	private Vector3 aimOffset = default(Vector3);

	/**
	 * Aim the currently selected weapon.<BR>
	 * This sets the character in an aim mode, characters will aim their weapons
	 * automatically until StopAimWeapon is called to revert to regular actions and idle mode.<BR>
	 * 
	 * @see IsAimingWeapon(),IsAimingWeaponPending(),IsAimingWeaponAt(),StopAimWeapon(),CanAimWeapon()
	 */
	public void AimWeapon(GameObject aimAt = null) {
		// A GameObject carrying a CharacterControl is redirected to the character overload so the
		// head is used as the aim point.
		if (aimAt) {
			CharacterControl cc = aimAt.GetComponent<CharacterControl>();
			if (cc) {
				AimWeapon(cc); // handoff!
				return;
			}
		}

		if (CanAimWeapon(aimAt)) {
			_isAimingPening = true;
			_isAiming = false;

			_aimAtCharacter = null;
			_aimAtObject = aimAt;

			StartCoroutine(_AimWeapon_START());
		}
	}

	/** Determine if this character can aim the currently selected weapon */
	public bool CanAimWeapon(GameObject aimAt) {
		return (IsReadyForOrder() && IsWeaponSelected(false) && !IsAimingWeapon(false));
	}

	/** Determine if this character is aiming at the specified object (null for aiming at nothing specific) */
	public bool IsAimingWeaponAt(GameObject target) {
		if (target == null) {
			// Check to see if aiming at nothing specific
			return (IsAimingWeapon(false) && _aimAtObject == null);
		}

		CharacterControl cc = target.GetComponent<CharacterControl>();
		if (cc) {
			return IsAimingWeaponAt(cc);
		}

		// Consider it a prop or target, else skip it
		if (IsAimingWeapon(false)) {
			return (_aimAtObject == target);
		}

		return false;
	}

	/**
	 * Aim the currently selected weapon at another character.<BR>
	 * This sets the character in an aim mode, characters will aim their weapons
	 * automatically until StopAimWeapon is called to revert to regular actions and idle mode.<BR>
	 * 
	 * @see IsAimingWeapon(),IsAimingWeaponPending(),IsAimingWeaponAt(),StopAimWeapon(),CanAimWeapon()
	 */
	public void AimWeapon(CharacterControl aimAt) {
		if (IsAimingWeapon(false)) return;

		if (CanAimWeapon(aimAt)) {
			_isAimingPening = true;
			_isAiming = false;

			_aimAtCharacter = aimAt;
			_aimAtObject = null;

			StartCoroutine(_AimWeapon_START());
		}
	}

	/** Determine if this character can aim the currently selected weapon at another character */
	public bool CanAimWeapon(CharacterControl aimAt) {
		return (IsReadyForOrder() && IsWeaponSelected(false) && !IsAimingWeapon(false));
	}

	/**
	 * @param orPending Also true while the aim order is pending.
	 */
	public bool IsAimingWeapon(bool orPending = false) {
		if (orPending && _isAimingPening) return true;
		return _isAiming;
	}

	public bool IsAimingWeaponPending() {
		return _isAimingPening;
	}

	/** Determine if this character is aiming at the specified character */
	public bool IsAimingWeaponAt(CharacterControl target) {
		if (IsAimingWeapon(false)) {
			return _aimAtCharacter == target;
		}
		return false;
	}

	/** Stop aiming with the currently selected weapon, this also reverts to regular actions */
	public void StopAimWeapon() {
		StartCoroutine(_AimWeapon_END());
	}
	
	/** Called when the aim animation has started, to finish aiming; not for use outside of CharacterControl! */
	void _BeginAimIK() {
		if (!IsAimingWeapon(false)) {
			StartCoroutine(_AimWeapon_EXECUTE());
		}
	}
	
	IEnumerator _AimWeapon_START() {
		_EndAim = false;
		if (IsDragging(true)) {
			yield return StartCoroutine(_Drag_END());
		}

		// Aiming at something specific overrides movement, take down and turning. Plain aiming
		// with no target lets them continue.
		if (_aimAtCharacter != null || _aimAtObject != null) {
			if (IsMoving(true)) yield return StartCoroutine(_MoveTo_END());
			if (IsTakingDown(true)) yield return StartCoroutine(_TakeDown_END());
			if (IsTurning(true)) yield return StartCoroutine(_TurnTo_END());
		}

		yield return StartCoroutine(_WaitMutex());

		// play the aim animation
		animator.SetBool("aim", true);
		
		yield return new WaitForEndOfFrame();
		_BeginAimIK();
	}

	IEnumerator _AimWeapon_END() {
		if (IsAimingWeapon(true)) {
			// Signals the aim loop in _AimWeapon_EXECUTE to exit, then waits until it has cleared
			// both aim flags.
			_EndAim = true;
			aimTarget = null;
			while (IsAimingWeapon(true)) {
				yield return new WaitForEndOfFrame();
			}
		}

		yield return new WaitForEndOfFrame();
	}

	IEnumerator _AimWeapon_EXECUTE() {
		// AIM and FIRE are driven by IK: the hands are taken over by system IK handles and the
		// weapon is kept aligned to the target until the aim is ended.
		MUTEX += 1; // MUTEX: Start of mutex _AimWeapon_EXECUTE

		// Targets within 35 degrees of the forward direction are aimed at without turning the
		// body.
		float minAngle = 35;
		bool doubleHanded = _selWeapon.isAimDoubleHanded;

		_aiming = true;
		aimTarget = null;

		// Yield until IK is prepared
		yield return new WaitForEndOfFrame();

		ikHandle head = null;
		if (_aimAtCharacter) {
			aimTarget = _aimAtCharacter.GetHeadTransform();
			aimOffset = Vector3.zero;
			if (_selWeapon.defaultCharacterAim != WeaponBase.characterAim.WaistShot) {
				// Aim drops 0.3 below the head unless the weapon uses a waist shot.
				aimOffset.y -= 0.3f;
			}
		}
		else if (_aimAtObject) {
			aimTarget = _aimAtObject.transform;
		}

		WeaponBase wb = _selWeapon.weaponObject;

		ikHandle r = null, l = null;
		float tm = 0.3f;
		if (aimTarget) {
			// Turn towards the target when it is outside of the aim angle
			Vector3 pos = aimTarget.transform.position - transform.position;
			pos.y = 0;
			float turnAngle = Vector3.Angle(pos, transform.forward);

			if (turnAngle > minAngle) {
				Vector3 turnTo = new Vector3(aimTarget.transform.position.x, transform.position.y, aimTarget.transform.position.z);
				// Turn time scales with the angle: 90 degrees takes 0.25 s and 180 degrees takes
				// 0.5 s.
				transform.DOLookAt(turnTo, turnAngle / 360);
				yield return new WaitForSeconds(turnAngle / 360);
			}

			// RESET THE HOLD
			head = _SysTakeIkHandle(ikHandle.BodyPart.HeadLookAt);
			head.transform.position = aimTarget.position;
			head.SetWeights(0f, 0f);
			StartCoroutine(_EaseInHead(head));

			// Distance between the shoulder and the weapon on the ground plane
			Vector3 posLine1 = animator.GetBoneTransform(HumanBodyBones.RightUpperArm).position;
			posLine1.y = 0;

			Vector3 posLine2 = wb.transform.position;
			posLine2.y = 0;

			_distanceAimFromSholder = Vector3.Distance(posLine1, posLine2);

			r = weaponControl_IK(ikHandle.BodyPart.RightHand);

			if (doubleHanded) {
				l = _SysTakeIkHandle(ikHandle.BodyPart.LeftHand);
				// The left hand is parented to the weapon so it follows the weapon for two-handed
				// aiming.
				l.transform.parent = _selWeapon.weaponObject.transform;
			}
			
            // Link r to w
			weaponControl_LinkHandToWeapon(r, _selWeapon);

			AlignmentGun(_selWeapon, aimTarget);
			wb.transform.DOMove(_helper.transform.position, tm);
			wb.transform.DORotate(_helper.transform.eulerAngles, tm);
			yield return new WaitForSeconds(tm);
		}

		// The character counts as aiming only after the weapon is in place, and MUTEX is released
		// so other orders can run during the hold.
		_isAiming = true;
		_isAimingPening = false;

		MUTEX -= 1; // MUTEX: End of mutex _AimWeapon_EXECUTE

		Vector3 _lastPos = Vector3.zero;
		if (aimTarget != null)
			_lastPos = aimTarget.position;
		
		while (!_EndAim) {
			if (aimTarget) {
				head.transform.position = aimTarget.position;

				Vector3 pos = aimTarget.transform.position - transform.position;
				pos.y = 0;
				float turnAngle = Vector3.Angle(pos, transform.forward);

				if (turnAngle > minAngle) {
					Vector3 turnTo = new Vector3(aimTarget.transform.position.x, transform.position.y, aimTarget.transform.position.z);
					transform.DOLookAt(turnTo, 0.2f);
					yield return new WaitForSeconds(0.2f);
				}

				// The weapon is realigned only when the target has moved more than 0.03 since the
				// last alignment, which avoids a tween every frame.
				if (aimTarget && Vector3.Distance(_lastPos, aimTarget.position) > 0.03f) {
					AlignmentGun(_selWeapon, aimTarget);
					wb.transform.DOMove(_helper.transform.position, 0.1f);
					wb.transform.DORotate(_helper.transform.eulerAngles, 0.1f);
					yield return new WaitForSeconds(0.1f);

					if (aimTarget != null)
						_lastPos = aimTarget.position;
				}
			}

			yield return new WaitForEndOfFrame();
		}

		// Waits for any fire or reload kick to finish before giving up the hands.
		yield return StartCoroutine(_WaitMutex());

		MUTEX += 1; // MUTEX: Start of mutex _AimWeapon_EXEC_END

		// The weapon is reparented to its drawn location before the hand IK fades out over half of
		// tm, which is 0.15 s.
		if (r != null) {
			weaponControl_IKRelease(r, _selWeapon, true);
			r.Release(tm / 2);
		}
		if (head != null) head.Release(tm / 2);
		if (doubleHanded && l != null) {
			l.transform.parent = null;
			l.Release(tm / 2);
		}

		yield return new WaitForSeconds(tm / 2);

		MUTEX -= 1; // MUTEX: End of mutex _AimWeapon_EXEC_END

		animator.SetBool("aim", false);
		// The flags clear only after the aim animation flag is off, so IsAimingWeapon(true) stays
		// true until the pose is back.
		yield return new WaitForFixedUpdate(); // wait for stand back up

		_aiming = false;
		_EndAim = false;
		_isAiming = false;
		_isAimingPening = false;

		yield return new WaitForEndOfFrame();
	}

	/** Using the sholder as the hold point, place the helper transform between the shoulder and the target, pointing at the target */
    private void AlignmentGun(CharacterItem wi, Transform tg) {
		Transform wb = wi.weaponObject.transform;
		if (tg == null) {
			_helper.transform.position = wb.position;
			_helper.transform.rotation = wb.rotation;
		}
		else {
			Transform sholder = animator.GetBoneTransform(HumanBodyBones.RightUpperArm);
			Vector3 pos = Vector3.zero;
			_helper.transform.parent = null;
			_helper.transform.position = sholder.position;
			pos = _helper.transform.position;
			pos.y = wb.position.y;
			_helper.transform.position = pos;
			pos = tg.transform.position + aimOffset;
			pos.y = wb.position.y;
			_helper.transform.LookAt(pos);
			// The helper moves along its own forward axis, so the weapon ends up on the
			// shoulder-to-target line.
			_helper.transform.Translate(0f, 0f, _distanceAimFromSholder);
			pos = _helper.transform.position;
			pos.y = wb.position.y;
			_helper.transform.position = pos;
			_helper.transform.LookAt(tg.transform.position + aimOffset);
			_helper.transform.parent = transform;
		}
	}
    private void VertAlignmentGun(CharacterItem wi, Transform tg) {
		Transform wb = wi.weaponObject.transform;
		if (tg == null) {
			_helper.transform.position = wb.position;
			_helper.transform.rotation = wb.rotation;
		}
		else {
			_helper.transform.position = wb.transform.position;
			_helper.transform.LookAt(tg.transform.position + aimOffset);
		}
	}
	#endregion
	
	#region WEAPON CONTROLS (IK)
	/**
	 * Called during Start for the default weapons, places the weapon in its holster.<BR>
	 */
	private void weaponControlStartInit(CharacterItem w) {
		w.weaponObject.transform.parent = w.holsterLocation;
		w.weaponObject.transform.localPosition = Vector3.zero;
		w.weaponObject.transform.localEulerAngles = Vector3.zero;
	}

	/** Transition a character hand to use with weapon IK */
	private ikHandle weaponControl_IK(ikHandle.BodyPart part) {
		// The weapon stops following the hand in late update while IK holds the hand.
		_LateUpdateWeaponPos = false;
		return _SysTakeIkHandle(part);
	}

	/** Link a weapon to a character IkHandle (usually right hand) */
	private void weaponControl_LinkHandToWeapon(ikHandle h, CharacterItem w) {
		WeaponBase wo = w.weaponObject;
		h.transform.parent = wo.transform;
		// The weapon is attached to the owner's root so it moves with the character and not with
		// the animated hand bone.
		wo.transform.parent = w.GetOwner().transform;
	}

	/** Release control of an IK hand */
	private void weaponControl_IKRelease(ikHandle h, CharacterItem w, bool weaponInHand = true) {
		// With the weapon in hand it goes to the drawn location. Otherwise it returns to the
		// holster. In both cases the hand is unparented first.
		if (weaponInHand) {
			_LateUpdateWeaponPos = false;
			h.transform.parent = null;
			w.weaponObject.transform.parent = w.drawnLocation;
			w.weaponObject.transform.localPosition = Vector3.zero;
			w.weaponObject.transform.localEulerAngles = Vector3.zero;
		}
		else {
			h.transform.parent = null;
			w.weaponObject.transform.parent = w.holsterLocation;
			w.weaponObject.transform.localPosition = Vector3.zero;
			w.weaponObject.transform.localEulerAngles = Vector3.zero;
		}
	}

	private IEnumerator _EaseInHead(ikHandle head) {
		float weight = 0f;
		// Head weight rises by 0.2 every 0.05 s, reaching full in about 0.25 s. Ending the aim
		// stops the ease at the current weight.
		while (!_EndAim && weight < 1f) {
			weight += 0.2f;
			head.SetWeights(weight, 0);
			yield return new WaitForSeconds(0.05f);
		}

		if (weight > 1f) head.SetWeights(1, 0);
	}
	#endregion
	
	#region SELECT WEAPON
	/**
	 * Select a weapon.<BR>
	 * Weapons are primarily selected, aimed and fired through IK, with simple animator layers assisting the IKs.<BR>
	 * 
	 * @see IsWeaponSelected(),IsWeaponSelectedPending(),CanSelectWeapon(),HolsterWeapon(),GetSelectedWeapon()
	 */
	public void SelectWeapon(int index) {
		if (CanSelectWeapon(index)) {
			_isSelectWeaponPending = true;
			_isHolstering = false;
			_selWeaponPending = GetWeaponItemAt(index);
			StartCoroutine(_SelectWeapon_START());
		}
	}

	/** Select a weapon by weapon id.<BR> */
	public void SelectWeapon(string id) {
		if (CanSelectWeapon(id)) {
			_isSelectWeaponPending = true;
			_isHolstering = false;
			_selWeaponPending = GetItem(id);
			StartCoroutine(_SelectWeapon_START());
		}
	}

	/** Determine if this character can select the weapon at specified index.<BR> */
	public bool CanSelectWeapon(int index) {
		// Selecting is refused while any weapon is selected or being selected, so a weapon must be
		// holstered before another is drawn.
		if (!IsReadyForOrder() || IsWeaponSelected(true)) return false;
		if (index < 0 || index >= weaponItems.Count) return false;
		return true;
	}

	/** Determine if this character can select the weapon at specified weapon id.<BR> */
	public bool CanSelectWeapon(string id) {
		if (!IsReadyForOrder() || IsWeaponSelected(true)) return false;
		return HasWeaponItem(id);
	}

	public bool IsWeaponSelectedPending() {
		return _isSelectWeaponPending;
	}

	/** Determine if this character has a weapon selected (or is mid-selecting one when orPending).<BR> */
	public bool IsWeaponSelected(bool orPending = false) {
		if (orPending && _isSelectWeaponPending) return true;
		return GetSelectedWeapon() != null;
	}

	/** Determine if this character has the specified weapon id already selected.<BR> */
	public bool IsWeaponSelected(string id) {
		if (IsWeaponSelected(false)) {
			return _selWeapon.id == id;
		}
		return false;
	}

	/** Determine if this character has the specified weapon index already selected.<BR> */
	public bool IsWeaponSelected(int index) {
		if (IsWeaponSelected(false)) {
			if (index >= 0 && index < weaponItems.Count) {
				return _selWeapon.id == weaponItems[index].id;
			}
		}
		return false;
	}

	/** Stop holding/selecting the active weapon.<BR> */
	public void HolsterWeapon(bool removeWithoutAnimation = false) {
		// The removeWithoutAnimation argument has no effect, and holstering always animates.
		StopSelectWeapon();
	}

	/** Stop holding the active weapon with animations and IK */
	public void StopSelectWeapon() {
		if (!_isHolstering) {
			StartCoroutine(_SelectWeapon_END());
		}
	}

	public CharacterItem GetSelectedWeapon() {
		// Returns null while a selection is pending, so nothing aims or uses a half-drawn weapon.
		if (IsWeaponSelectedPending()) return null;
		return _selWeapon;
	}

	IEnumerator _SelectWeapon_START() {
		if (IsDragging(true)) {
			yield return StartCoroutine(_Drag_END());
		}

		yield return StartCoroutine(_WaitMutex());

		StartCoroutine(_SelectWeapon_EXECUTE());

		yield return new WaitForEndOfFrame();
	}

	IEnumerator _SelectWeapon_END() {
		// Holstering while already holstering does nothing. An aim is ended before the hands are
		// taken over.
		if (_selWeapon && !_isHolstering) {
			_isHolstering = true;

			yield return StartCoroutine(_WaitMutex());

			if (IsAimingWeapon(true)) {
				StopAimWeapon();
				while (IsAimingWeapon(true)) {
					yield return new WaitForEndOfFrame();
				}
			}

			MUTEX += 1; // MUTEX: _SelectWeapon_END Start of mutex

			// Fire and reload handlers are removed first so a holstered weapon no longer drives
			// hand IK.
			_selWeapon.OnWeaponFire -= onWeaponFire;
			_selWeapon.OnWeaponReload -= onWeaponReload;
			
			Transform holster = _selWeapon.holsterLocation;
			if (holster != null && _selWeapon.holsterSpeed > 0) {
				// IKHand to holsterLocation and remove weaponObject
				ikHandle h = weaponControl_IK(ikHandle.BodyPart.RightHand);
				h.transform.parent = transform;

				float timeSinceStarted = 0f;
				while (true) {
					timeSinceStarted += Time.deltaTime;
					// The lerp factor grows with elapsed time, so the hand speeds up as it nears
					// the holster. The loop ends within 0.03 units.
					h.transform.position = Vector3.Lerp(h.transform.position, holster.position, _selWeapon.holsterSpeed * timeSinceStarted);
					if (Vector3.Distance(h.transform.position, holster.position) <= 0.03f) break; // FLOATING POINT COMPARISON
					yield return new WaitForEndOfFrame();
				}

				_selWeapon.gameObject.SendMessage("_OnWeaponHolster");
				// The IK fades out over the same time the reach took.
				h.Release(timeSinceStarted);
				yield return new WaitForSeconds(timeSinceStarted);

				weaponControl_IKRelease(h, _selWeapon, false);

				while (h.HasControl()) {
					yield return new WaitForEndOfFrame();
				}
			}
			else {
				_selWeapon.gameObject.SendMessage("_OnWeaponHolster");
			}

			// All weapon animator flags are cleared together, so no weapon layer stays active
			// after holstering.
			animator.SetBool("weapon", false);
			animator.SetBool("pistol", false);
			animator.SetBool("rifle", false);
			animator.SetBool("aim", false);
			animator.SetBool("shoot", false);
			animator.SetBool("reload", false);

			_selWeapon = null;
			_isSelectWeaponPending = false;
			MUTEX -= 1; // MUTEX: _SelectWeapon_END End of mutex
		}

		_isHolstering = false;
		yield return new WaitForEndOfFrame();
	}

	IEnumerator _SelectWeapon_EXECUTE() {
		MUTEX += 1; // MUTEX: _SelectWeapon_EXEC Start of mutex
		
		CharacterItem w = _selWeaponPending;
		// _selWeapon is set before the draw finishes, but GetSelectedWeapon still returns null
		// until the pending flag clears below.
		_selWeapon = _selWeaponPending;
		
		Transform holster = w.holsterLocation;
		if (holster != null && w.holsterSpeed > 0) {
			// Holster to hand, holsterLocation to weaponObject
			ikHandle h = weaponControl_IK(ikHandle.BodyPart.RightHand);
			h.transform.parent = transform;
			float timeSinceStarted = 0f;
			while (true) {
				timeSinceStarted += Time.deltaTime;
				h.transform.position = Vector3.Lerp(h.transform.position, holster.position, w.holsterSpeed * timeSinceStarted);
				if (Vector3.Distance(h.transform.position, holster.position) <= 0.03f) break; // FLOATING POINT COMPARISON
				yield return new WaitForEndOfFrame();
			}

			w.gameObject.SendMessage("_OnWeaponDraw");
			h.Release(timeSinceStarted);
			yield return new WaitForSeconds(timeSinceStarted);
			weaponControl_IKRelease(h, w);

			while (h.HasControl()) {
				yield return new WaitForEndOfFrame();
			}
		}
		else {
			w.gameObject.SendMessage("_OnWeaponDraw");
		}
		// Handlers are attached only after the draw, so firing during the draw has no IK effect.
		_selWeapon.OnWeaponFire += onWeaponFire;
		_selWeapon.OnWeaponReload += onWeaponReload;

		// Weapons with no weapon animation leave the animator flags untouched.
		if (w.weaponAnim != CharacterItem.WeaponAnim.None) {
			animator.SetBool("weapon", true);
			animator.SetBool("pistol", w.weaponAnim == CharacterItem.WeaponAnim.PistolIK);
			animator.SetBool("rifle", w.weaponAnim == CharacterItem.WeaponAnim.RifleIK);
			animator.SetBool("aim", false);
			animator.SetBool("shoot", false);
			animator.SetBool("reload", false);
		}

		MUTEX -= 1; // MUTEX: _SelectWeapon_EXEC End of mutex
		_isSelectWeaponPending = false;

		yield return new WaitForEndOfFrame();
	}

	void onWeaponFire() {
		StartCoroutine(_FireWeaponAnimIK());
	}

	void onWeaponReload(float reloadTime) {
		StartCoroutine(_ReloadWeaponAnimIK());
	}
	#endregion
	
	#region TAKE DOWN
	/**
	 * Take down another character <BR>
	 * 
	 * @see IsTakingDown(),IsTakeDownPending(),CanTakeDown(),StopTakeDown()
	 */
	public void TakeDown(CharacterControl target) {
		if (CanTakeDown(target)) {
			takeDownTarget = target;
			_isTDPending = true;
			StartCoroutine(_TakeDown_START());
		}
	}

	/** Determine if currently performing a take down attack */
	public bool IsTakingDown(bool orPending = false) {
		if (orPending && _isTDPending) return true;
		return _isTD;
	}

	public bool IsTakeDownPending() {
		return _isTDPending;
	}

	/** Stop (fail) the current take down attack */
	public void StopTakeDown() {
		StartCoroutine(_TakeDown_END());
	}

	/** Determine if can perform a take down attack on the target.<BR>
	  @see CharacterControl.takeDownAttack, CharacterControl.takeDownAttackDist, CharacterControl.takeDownVictim <BR>
	 */
	public bool CanTakeDown(CharacterControl target) {
		bool canTD = false;
		// A take down needs this character ready with attacks enabled, and a living target that
		// allows take downs within takeDownAttackDist.
		if (IsReadyForOrder() && takeDownAttack && target != null && target.IsAlive() && target.takeDownVictim) {
			float dist = Vector3.Distance(target.transform.position, transform.position);
			if (dist <= takeDownAttackDist) {
				canTD = true;
			}
		}
		return canTD;
	}

	public CharacterControl GetTakeDownTarget() {
		return takeDownTarget;
	}

	/**
	 * The start of a take down attack, called by public method
	 */
	IEnumerator _TakeDown_START() {
		if (IsDragging(true)) {
			yield return StartCoroutine(_Drag_END());
		}

		yield return StartCoroutine(_WaitMutex());

		_isTD = true;
		_isTDPending = false;

		// Started by name so _TakeDown_END can stop it with StopCoroutine by the same name.
		StartCoroutine("_TakeDown_EXECUTE");

		yield return new WaitForEndOfFrame();
	}

	/**
	 * The end of a take down attack, called by public method
	 */
	IEnumerator _TakeDown_END() {
		// Stops the running approach and clears the nav path, so a cancelled take down leaves the
		// character standing still.
		StopCoroutine("_TakeDown_EXECUTE");
		if (_n != null) _n.ResetPath();
		_isTD = false;
		_isTDPending = false;
		takeDownTarget = null;
		yield return new WaitForEndOfFrame();
	}

	/**
	 * The execution of a take down attack, MUST be in a stopable Coroutine, called by public method
	 */
	IEnumerator _TakeDown_EXECUTE() {
		Transform t = takeDownTarget.transform;

		if (takeDownVictimMarker != null)
		{
			t = takeDownVictimMarker;
		}
			
		bool liningUp = true;

		Vector3 lineUpPos = transform.position;

		while (liningUp) {
			if (takeDownVictimMarker != null)
			{
				t = takeDownVictimMarker;
			}
			else
			{
				t = takeDownTarget.transform;

			}

			// Follow the target when it moves
			if (lineUpPos != t.position) {
				MoveTo(t.position);
				lineUpPos = t.position;
			}

			// Range, life and readiness are checked each frame. If any fails, the take down ends
			// without a kill.
			if (!CanTakeDown(takeDownTarget)) break; // Abort mission

			bool readyToKill = false;

			// Move there
			if (takeDownVictimMarker != null)
			{
				// With a marker, the kill waits until the move has stopped within 0.2 of the
				// marker. Without one, it waits for trigger contact with the target.
				if (!IsMoving(true) && Vector3.Distance(lineUpPos, transform.position) <= 0.2f)
					readyToKill = true;
			}
			else if (IsColliding(takeDownTarget)) 
			{
				readyToKill = true;
			}

			if (readyToKill) {
				_n.ResetPath();
				transform.LookAt(takeDownTarget.transform.position);
				takeDownTarget.CancelOrders();
				_a.Play("TakeDown");

				// With a die delay, the victim is made unseeable on both visibility channels until
				// it dies.
				if (takeDownVictimDieDelay > 0)
				{
					takeDownTarget.SetVisibilityModifier(0);
					takeDownTarget.SetVisibilityModifier(0, true);

					yield return new WaitForSeconds(takeDownVictimDieDelay);
				}

				takeDownTarget.Die();
				break;
			}
			else if (IsMoving(true) == false) {
				// Somethings wrong, can't reach target, operation failed
				Debug.Log("take down failed... can't reach target");
				break;
			}
			yield return new WaitForEndOfFrame();
		}

		_isTD = false;
		takeDownTarget = null;

		// The marker is cleared after each attempt, so it must be set again for the next take
		// down.
		takeDownVictimMarker = null;

		yield break;
	}
    #endregion
	
	#region TURN
	private Vector3 currentTurnDestination = Vector3.zero;

	/** 
	 * Turn this character to face the object<BR>
	 * Object can be position (Vector3) or an occupied object (GameObject).<BR>
	 * Example: public void TurnTo(GameObject).<BR>
	 * Example: public void TurnTo(Vector3.Random(X,Y,Z)).<BR>
	 * 
	 * @see IsTurning(),IsTurnPending(),CanTurn(),StopTurnTo()
	 */
    public void TurnTo(GameObject obj) {
		Vector3 pos = Vector3.zero;
		CharacterControl cc = CharacterUtil.GetCharacterRoot(obj);

        if (cc != null) {
			pos = cc.GetPosition();
		}
		else {
			pos = obj.transform.position;
		}

		if (CanTurn(pos)) {
			_isTurnPending = true;
			currentTurnDestination = pos;
			StartCoroutine(_TurnTo_START());
		}
	}

    /** 
	 * Turn this character to face the object<BR>
	 * Object can be position (Vector3) or an occupied object (GameObject).<BR>
	 * Example: public void TurnTo(GameObject).<BR>
	 * Example: public void TurnTo(Vector3.Random(X,Y,Z)).<BR>
	 * 
	 * @see IsTurning(),IsTurnPending(),CanTurn(),StopTurnTo()
	 */
    public void TurnTo(Vector3 position) {
		if (CanTurn(position)) {
			_isTurnPending = true;
			currentTurnDestination = position;
			StartCoroutine(_TurnTo_START());
		}
	}

    /** 
	 * Stop turning to an object, see IsTurning() and CanTurn()
	 */
    public void StopTurnTo() {
        if (IsTurning(false)) {
			StartCoroutine(_TurnTo_END());
		}
	}

    /** 
	 * Determine if this character can turn to the position in space
	 */
    public bool CanTurn(Vector3 position) {
		return IsReadyForOrder();
	}

	/**
	 * @param orPending Also true while the turn order is pending.
	 */
	public bool IsTurning(bool orPending) {
		if (orPending && _isTurnPending) return true;
		return _isTurn;
	}

	public bool IsTurnPending() {
		return _isTurnPending;
	}

	IEnumerator _TurnTo_START() {
		if (IsAimingWeapon(true)) {
			if (_aimAtCharacter != null || _aimAtObject != null) {
				// Have override!
				if (IsUsingWeapon(true)) {
					yield return StartCoroutine(_UseWeapon_END());
				}

				if (IsAimingWeapon(true)) {
					yield return StartCoroutine(_AimWeapon_END());
				}
			}
		}

		if (IsMoving(true)) {
			yield return StartCoroutine(_MoveTo_END());
		}

		yield return StartCoroutine(_WaitMutex());

		StartCoroutine(_TurnTo_EXECUTE());
	}

	IEnumerator _TurnTo_EXECUTE() {
		if (_isTurnPending) {
			_isTurnPending = false;
			_isTurn = true;

			Vector3 pos = transform.position;
			pos.y = 0;
			currentTurnDestination.y = 0;
			// Destination and position are both flattened to the ground, so only heading changes.
			// A destination on the character's own spot does nothing.
			if (currentTurnDestination != pos) {
				if (turnToSpeed > 0) {
					Quaternion rotation = Quaternion.LookRotation(currentTurnDestination - pos);
					// we want to turn at the same speed on all of them
					transform.rotation = Quaternion.RotateTowards(transform.rotation, rotation, Time.deltaTime * (300 * turnToSpeed));

					Quaternion lastRot = rotation;
					// The loop ends when the rotation stops changing, which means the target
					// heading was reached, or when StopTurnTo clears _isTurn.
					while (!object.Equals(transform.rotation, lastRot) && _isTurn) {
						lastRot = transform.rotation;
						transform.rotation = Quaternion.RotateTowards(transform.rotation, rotation, Time.deltaTime * (300 * turnToSpeed));

						yield return new WaitForEndOfFrame();
					}
				}
				if (_isTurn) {
					// With turnToSpeed 0 or less the character snaps straight to the heading.
					transform.LookAt(new Vector3(currentTurnDestination.x, transform.position.y, currentTurnDestination.z));
				}
			}
			
			_isTurn = false;

			yield return new WaitForEndOfFrame();
		}
	}

	IEnumerator _TurnTo_END() {
		_isTurn = false;
		_isTurnPending = false;
		yield return new WaitForEndOfFrame();
	}
    #endregion
    
	#region NAVIGATE LOCATION
	private Vector3 prevDestination = Vector3.zero;
	private Vector3 currentDestination = Vector3.zero;

	/** 
	 * Move this character to a position on the terrain<BR>
	 * Example: public void MoveTo(Vector3.Random(X,Y,Z)).<BR>
	 * 
	 * @see IsMoving(),IsMovingPending(),CanMove(),StopMoveTo()
	 */
	public void MoveTo(Vector3 position) {
		if (CanMove(position)) {
			_isMovingPending = true;
			currentDestination = position;
			StartCoroutine(_MoveTo_START());
		}
	}

    /** 
	 * Stop moving to the destination, see IsMoving() and CanMove()
	 */
	public void StopMoveTo() {
        if (IsMoving(false)) {
			StartCoroutine(_MoveTo_END());
		}
	}

    /** 
	 * Determine if this character can move, it must be ready for orders and have an active NavMeshAgent
	 */
	public bool CanMove(Vector3 position) {
		return IsReadyForOrder() && _n!=null && _n.isActiveAndEnabled;
	}

	/**
	 * @param orPending Also true while the move order is pending.
	 */
	public bool IsMoving(bool orPending) {
		// Without an agent the character never counts as moving, not even with a pending order.
		if (_n == null) return false; // cloaked or uninitialized
		if (orPending && _isMovingPending) return true;

		// The assumption covers the frames where the agent has no path yet after setting a destination
		return isMovingAssumption || _n.hasPath || _n.pathPending;
	}

	public bool IsMovingPending() {
		if (_n == null) return false; // cloaked or uninitialized
		return _isMovingPending;
	}

	IEnumerator _MoveTo_START() {
		if (IsAimingWeapon(true)) {
			if (_aimAtCharacter != null || _aimAtObject != null) {
				// Have override!
				if (IsUsingWeapon(true)) {
					yield return StartCoroutine(_UseWeapon_END());
				}

				if (IsAimingWeapon(true)) {
					yield return StartCoroutine(_AimWeapon_END());
				}
			}
		}

		if (IsTurning(true)) {
			yield return StartCoroutine(_TurnTo_END());
		}

		yield return StartCoroutine(_WaitMutex());

		StartCoroutine(_MoveTo_EXECUTE());
	}

	IEnumerator _MoveTo_EXECUTE() {
		if (_isMovingPending) {
			_n.SetDestination(currentDestination);
			isMovingAssumption = true;
			_isMovingPending = false;
			float tm = 0.5f;
			// The assumption lasts at most 0.5 s and may end earlier once the agent reports its
			// path state.
			while (tm > 0f && _n != null && !_n.hasPath && _n.pathPending) {
					// if assumption expires, remove it, else if not done pending, keep checking...
					yield return new WaitForEndOfFrame();
					tm -= Time.deltaTime;
			}

			isMovingAssumption = false;
		}
	}

	IEnumerator _MoveTo_END() {
		if (_n) {
			_isMovingPending = false;
			// The agent is stopped before its path is reset so the walk animation ends in sync.
			_n.Stop();	// stops the walk anim in sync
			_n.ResetPath();
			_n.Resume();
			currentDestination = transform.position;
		}
		yield return new WaitForEndOfFrame();
	}
    #endregion

	#region STANCE
    /** Set the stance of character.<BR>
	 * Stances are poses that use specialzed animations, or an attention state of the character.<BR>
	 *
	 * @see IsStanceChanging(),IsStanceChangingPending(),CanSetStance()
	 */
    public void SetStance(CharacterStance stance) {
		if (CanSetStance(stance)) {
			_isStanceChangingPending = true;
			_isStanceChanging = false;
			_setStance = stance;

			StartCoroutine(_SetStance_EXECUTE());
		}
    }

    /** Determine if can set the character stance to specified value */
    public bool CanSetStance(CharacterStance stance) {
		if (!IsReadyForOrder() || animator.isActiveAndEnabled==false) return false;
		return true;
	}

	private IEnumerator _SetStance_EXECUTE() {
		// Asking for the current stance does nothing, and the pending flag stays set in that case.
		if (_setStance != _stance) {
			if (IsAimingWeapon(true))
			{
				yield return StartCoroutine(_AimWeapon_END());
			}

			yield return StartCoroutine(_WaitMutex());

			_isStanceChanging = true;
			_isStanceChangingPending = false;
			// Stance changes are animator-only. IsCrouched reads this same flag back.
			animator.SetBool("crouch", _setStance == CharacterStance.Crouch);

			_stance = _setStance;
			_isStanceChanging = false;
		}
	}

	/**
	 * @param orPending Also true while the stance change is pending.
	 */
	public bool IsStanceChanging(bool orPending) {
		if (orPending && _isStanceChangingPending) return true;
		return _isStanceChanging;
	}

    /** Determine if a stance change is pending */
    public bool IsStanceChangingPending() {
		return _isStanceChangingPending;
	}

    /** Determine if the character is crouched */
    public bool IsCrouched() {
		// A dead character or a disabled animator is never reported as crouched.
		if (!IsAlive() || !animator.isActiveAndEnabled) return false;
		return animator.GetBool("crouch");
	}
	#endregion

#region DRAGGING
	public void Drag(CharacterControl target) {
		if (CanDrag(target)) {
			_isDragPending = true;
			_drag_target = target;
			StartCoroutine(_Drag_START());
		}
	}
    public bool CanDrag(CharacterControl target) {
		if (target == null) return false;		
		// Only dead characters can be dragged.
		return !target.IsAlive() && IsReadyForOrder();
	}

	public bool IsDragging(bool orPending = false) {
		if (orPending && _isDragPending) return true;
		return _isDragging;
	}

	public bool IsDragPending() {
		return _isDragPending;		
	}

    public void StopDrag() {
		StartCoroutine(_Drag_END());
	}

	IEnumerator _Drag_START() {
		if (IsTakingDown(true))
		{
			yield return StartCoroutine(_TakeDown_END());
		}

		if (IsWeaponSelected(false))
		{
			yield return StartCoroutine(_SelectWeapon_END());
		}

		if (IsTurning(true))
		{
			yield return StartCoroutine(_TurnTo_END());
		}

		// A drag still running is ended before a new one starts, so only one grip exists at a
		// time.
		if (_keepDragging)
		{
			yield return StartCoroutine(_Drag_END());
		}

		yield return StartCoroutine(_WaitMutex());

		_keepDragging = true;
		StartCoroutine(_Drag_EXECUTE());

		yield return new WaitForEndOfFrame();
	}

	IEnumerator _Drag_END() {
		_isDragPending = false;
		_keepDragging = false;
		while (IsDragging(false)) {
			yield return new WaitForEndOfFrame();
		}
	}

	IEnumerator _Drag_EXECUTE() {
		// The target is captured locally because _drag_target can be replaced by a new Drag call
		// while this runs.
		CharacterControl tgt = _drag_target; // Local holder, the drag target may change while this runs

		bool restoreColliders = collidersEnabled;
		// The dragger's child colliders are switched off for the drag so they do not collide with
		// the body, and restored at the end.
		if (restoreColliders) setChildColliders(false);
		Rigidbody connectedBody;
		Transform dragLimb = GetDragLimb(tgt, out connectedBody);

		MoveTo(dragLimb.position);
		
		// Wait to grab
		while (IsMoving(true) && _keepDragging) {
			yield return new WaitForEndOfFrame();
		}

		// Kneel down and grab
		bool wasCrouched;
		float orgNavSpeed;
		// The grab happens only if the walk ended within 2 units of the limb. Otherwise the limb
		// is released right away.
		if (_keepDragging && Vector3.Distance(dragLimb.position, transform.position) < 2) {
			// Transistion to grab, this is like holster, but for no weapon and right hand
			wasCrouched = IsCrouched();

			if (!wasCrouched)
			{
				SetStance(CharacterStance.Crouch);
				while (!IsCrouched())
				{
					yield return new WaitForEndOfFrame();
				}
			}
			// Slow down while pulling the body
			animator.speed = 0.5f;
			orgNavSpeed = _n.speed;
			_n.speed = orgNavSpeed / 2;

			// Only the hand position is taken by IK. The hand keeps its animated rotation.
			ikHandle h = _SysTakeIkHandle(ikHandle.BodyPart.RightHand, false);
			h.transform.DOMove(dragLimb.position, 0.5f);
			yield return new WaitForSeconds(0.5f);

			// We've grabbed and crouch down..
			_isDragging = true;
			_isDragPending = false;

			// DraggingLimb is the grip
			DragRigidbodyHelper hlp = dragLimb.gameObject.GetComponent<DragRigidbodyHelper>();
			if (hlp == null) {
				hlp = dragLimb.gameObject.AddComponent<DragRigidbodyHelper>();
			}
			// The grip joint attaches the body to the dragger's hand bone, so the hand IK can fade
			// out afterwards.
			hlp.Attach(h.GetBodyPartTransform(), connectedBody);

			h.Release(0.8f);
			yield return new WaitForSeconds(0.8f);

			StartBehavior(onDrag);
			tgt.StartBehavior(tgt.onDragTarget);

			// The drag is held until StopDrag or another order clears _keepDragging.
			while (_keepDragging) {
				yield return new WaitForFixedUpdate();
			}

			hlp.Release();
			if (!wasCrouched) {
				SetStance(CharacterStance.Normal);
				while (IsCrouched()) {
					yield return new WaitForEndOfFrame();
				}
			}
			animator.speed = 1;
			if (_n != null) _n.speed = orgNavSpeed;
		}

		ReleaseDragLimb(dragLimb, connectedBody);
		if (restoreColliders) setChildColliders(true);

		_keepDragging = false;
		_isDragging = false;
		_isDragPending = false;
		_rbDrag = null;

		StartBehavior(onDragEnd);
		tgt.StartBehavior(tgt.onDragTargetEnd);
	}
    
	private void ReleaseDragLimb(Transform limb, Rigidbody connectedBody) {
		connectedBody.detectCollisions = true;
	}
	
	private Transform GetDragLimb(CharacterControl cc, out Rigidbody connectedBody) {
		Transform dragLimb = cc.leftHand;
		// The left forearm rigidbody is used as the joint body. Its collisions stay off until
		// ReleaseDragLimb turns them on again.
		connectedBody = cc.animator.GetBoneTransform(HumanBodyBones.LeftLowerArm).GetComponent<Rigidbody>();
		connectedBody.detectCollisions = false;
		return dragLimb;
	}
#endregion
	
#region IK

	void TestIK() {
		StartCoroutine(TestIKSimple());
	}

	IEnumerator TestIKSimple() {
		ikHandle h = _SysTakeIkHandle(ikHandle.BodyPart.LeftHand);

		while (h.transform.position.y > 0.38f) {
			Vector3 p = h.transform.position;
			p.y -= 0.06f;
			h.transform.position = p;
			yield return new WaitForSeconds(0.05f);
		}

		h.Release(0.6f);
	}

	/**
	 * Enables or disables the full body IK of this character.
	 */
	public void EnableIK(bool enabled)
	{
		_ik.enabled = enabled;
	}
	
	public ikHandle GetIkHandle(ikHandle.BodyPart part) {
		return _GetOrCreateHandle(part, false);
	}

	/**
	 * <BR>
	 * @return The system IK handle for the body part.
	 */
	ikHandle _GetSysIkHandle(ikHandle.BodyPart part) {
		return _GetOrCreateHandle(part, true);
	}
	
	ikHandle _SysTakeIkHandle(ikHandle.BodyPart part, bool includeRotation = true) {
		ikHandle h = _GetOrCreateHandle(part, true);
		// A handle not yet in control is claimed through a message. One already in control just
		// gets full position weight, with rotation weight 1 or 0.
		if (!h.HasControl()) {
			h.gameObject.SendMessage("_SysTakeControl", includeRotation ? 1.0f : 0.0f);
		}
		else {
			h.SetWeights(1, includeRotation ? 1f : 0f);
		}
		return h;
	}

	private ikHandle _GetOrCreateHandle(ikHandle.BodyPart part, bool isSys) {
		ikHandle h = null;
		switch (part) {
		case ikHandle.BodyPart.HeadLookAt:
			if (isSys) {
				if (_ikSysHead) h = _ikSysHead;
				else { _ikSysHead = _CreateIkHandle(part, isSys); h = _ikSysHead; }
			}
			else {
				if (_ikHead) h = _ikHead;
				else { _ikHead = _CreateIkHandle(part, isSys); h = _ikHead; }
			}
			break;
		case ikHandle.BodyPart.LeftHand:
			if (isSys) {
				if (_ikSysLeftHand) h = _ikSysLeftHand;
				else { _ikSysLeftHand = _CreateIkHandle(part, isSys); h = _ikSysLeftHand; }
			}
			else {
				if (_ikLeftHand) h = _ikLeftHand;
				else { _ikLeftHand = _CreateIkHandle(part, isSys); h = _ikLeftHand; }
			}
			break;
		case ikHandle.BodyPart.RightHand:
			if (isSys) {
				if (_ikSysRightHand) h = _ikSysRightHand;
				else { _ikSysRightHand = _CreateIkHandle(part, isSys); h = _ikSysRightHand; }
			}
			else {
				if (_ikRightHand) h = _ikRightHand;
				else { _ikRightHand = _CreateIkHandle(part, isSys); h = _ikRightHand; }
			}
			break;
		// Feet have no handles here, so these cases return null.
		case ikHandle.BodyPart.LeftFoot:
			break;
		case ikHandle.BodyPart.RightFoot:
			break;
		}

		return h;
	}

	private ikHandle _CreateIkHandle(ikHandle.BodyPart part, bool isSys) {
		string prefix = string.Empty;

		switch (part) {
		case ikHandle.BodyPart.HeadLookAt: prefix = "ik-h-"; break;
		case ikHandle.BodyPart.LeftHand: prefix = "ik-lh-"; break;
		case ikHandle.BodyPart.RightHand: prefix = "ik-rh-"; break;
		case ikHandle.BodyPart.LeftFoot: prefix = "ik-lf-"; break;
		case ikHandle.BodyPart.RightFoot: prefix = "ik-rf-"; break;
		}

		// System handles get a leading underscore so they are told apart from user handles on the
		// same body part.
		if (isSys) prefix = "_" + prefix;

		GameObject go = new GameObject(prefix + gameObject.name);
		ikHandle ret = go.AddComponent<ikHandle>();
		ret.bodyPart = part;
		if (isSys) {
			// Sys IKs link directly to event methods, and are considered locked
			go.SendMessage("_SetSystem");
		}
		// Link character
		go.SendMessage("_LinkCharacter", gameObject);

		return ret;
	}
    #endregion
	
#region DIE
	private bool alive = true;

	void OnDestroy() {
		FireDestroyEvent();
	}

	void FireCreateEvent() {
		if (_gm != null) {
			_gm.SendMessage("OnCharacterCreate", this);
		}
	}

	void BeforeDieHandling() {
		if (IsWeaponSelected(false)) {
			CharacterItem weaponDown = GetCurrentWeaponItem();
			StartCoroutine(HandleActiveWeaponForDying(weaponDown));
		}

		// Cease activitives
		CancelOrders(true);
	}

	IEnumerator HandleActiveWeaponForDying(CharacterItem ci) {
		Debug.Log("Handle weapon for dying");
		if (IsAimingWeapon(false)) {
			if (IsUsingWeapon(false)) {
				StartCoroutine(_UseWeapon_END());
				yield return new WaitForEndOfFrame();
			}
			StartCoroutine(_AimWeapon_END());
			yield return new WaitForEndOfFrame();
		}
	}

	void AfterDieHandling() {		
	}

	void FireDieEvent() {
		AfterDieHandling();
		if (_gm != null) {
			_gm.SendMessage("OnCharacterDie", this);
		}
		
		StartBehavior(onDie);
	}

	void FireDestroyEvent() {
		if (_gm != null) {
			_gm.SendMessage("OnCharacterDestroy", this);
		}
	}
#endregion

	#region COMPLEX MOVEMENT
	/**
	 * @param easeInOut Ease the movement in and out instead of moving linearly.
	 */
	public void MoveNoNavigation(Transform transTo, float duration, bool easeInOut = false) {
		StartCoroutine(_MoveNoNavigation(transTo.position, transTo.eulerAngles, duration, easeInOut));
	}

	/**
	 * @param easeInOut Ease the movement in and out instead of moving linearly.
	 */
	public void MoveNoNavigation(Vector3 destination, float duration, bool easeInOut = false) {
		StartCoroutine(_MoveNoNavigation(destination, transform.eulerAngles, duration, easeInOut));
	}

	/**
	 * @param easeInOut Ease the movement in and out instead of moving linearly.
	 */
	public void MoveNoNavigation(Vector3 destination, Vector3 rotation, float duration, bool easeInOut = false) {
		StartCoroutine(_MoveNoNavigation(destination, rotation, duration, easeInOut));
	}

	IEnumerator _MoveNoNavigation(Vector3 destination, Vector3 rotation, float duration, bool easeInOut) {
		_isMovingNoNav = true;

		// Pause navigation, we don't want it to be controlling us
		bool turnNav = _n != null && _n.enabled;
		if (turnNav) {
			EnableNavigation(false);
		}

		// Position and rotation use the same easing and duration and end together.
		DG.Tweening.TweenParams p = new DG.Tweening.TweenParams().SetEase(easeInOut ? Ease.InOutSine : Ease.Linear);
		transform.DOMove(destination, duration).SetAs(p);
		transform.DORotate(rotation, duration).SetAs(p);

		yield return new WaitForSeconds(duration);

		if (turnNav) {
			EnableNavigation(turnNav);
		}

		_isMovingNoNav = false;
	}

	public bool IsMovingNoNavigation() {
		return _isMovingNoNav;
	}
	#endregion

	#region CUSTOM ANIMATIONS
	private class AnimParam {
		public AnimatorControllerParameterType type;
		public string paramName;
		
		private object data;
		
		public AnimParam(Animator anim, string paramName, AnimatorControllerParameterType type) {
			this.type = type;
			this.paramName = paramName;
			
			switch (type) {
			case AnimatorControllerParameterType.Int:
				data = anim.GetInteger(paramName);
				break;
			case AnimatorControllerParameterType.Float:
				data = anim.GetFloat(paramName);
				break;
			case AnimatorControllerParameterType.Bool:
				data = anim.GetBool(paramName);
				break;
			}
		}
		
		public object getData() {
			return data;
		}
	}
	
	private void _OverrideAnimation(string anim, AnimationClip clip) {
		AnimatorStateInfo[] layerInfo = new AnimatorStateInfo[_a.layerCount];
		for (int i = 0; i < _a.layerCount; i++) {
			layerInfo[i] = _a.GetCurrentAnimatorStateInfo(i);
		}
		
		List<AnimParam> paramValues = new List<AnimParam>();
		for (int i = 0; i < _a.parameters.Length; i++) {
			AnimatorControllerParameter param = _a.parameters[i];
			AnimParam ap = new AnimParam(_a, param.name, param.type);
			paramValues.Add(ap);
		}
		
		// Assigning an override clip resets the animator state. Layer states and parameters are
		// saved before this and restored after.
		overrideController[anim] = clip;
		
		// The animator is updated once so the new clip is bound, then replayed at each layer's
		// saved time and updated again before the parameters are restored.
		_a.Update(0);
		for (int i = 0; i < _a.layerCount; i++) {
			_a.Play(layerInfo[i].fullPathHash, i, layerInfo[i].normalizedTime);
		}
		_a.Update(0);
		
		foreach (AnimParam ap in paramValues) {
			switch (ap.type) {
			case AnimatorControllerParameterType.Int:
				_a.SetInteger(ap.paramName, (int)ap.getData());
				break;
			case AnimatorControllerParameterType.Float:
				_a.SetFloat(ap.paramName, (float)ap.getData());
				break;
			case AnimatorControllerParameterType.Bool:
				_a.SetBool(ap.paramName, (bool)ap.getData());
				break;
			}
		}
	}
	
	public void OverrideAnimation(string anim, AnimationClip clip) {
		_OverrideAnimation(anim, clip);
	}

	/**
	 * @param clip The clip to play.
	 * @param crossFade Cross fade time into the clip.
	 * @param duration Play time, the clip length when negative.
	 */
	public void PlayCustomAnimation(AnimationClip clip, float crossFade = 0.0f, float duration = -1.0f) {
		bool wasCrouched = IsCrouched();

		playingCustomAnim = true;
		// The clip replaces the one in the "custom" slot, and the crouch flag is put back after
		// the crossfade so the stance survives.
		overrideController["custom"] = clip;
		StartCoroutine(_PlayCustomAnim(crossFade, duration, wasCrouched));
	}

	/**
	 * @param clip The clip to play until StopCustomAnimation is called.
	 * @param crossFade Cross fade time into the clip.
	 */
	public void PlayCustomAnimationLooped(AnimationClip clip, float crossFade = 0.0f) {
		bool wasCrouched = IsCrouched();

		playingCustomAnim = true;
		overrideController["custom"] = clip;
		StartCoroutine(_PlayCustomAnimLooped(crossFade, wasCrouched));
	}

	/**
	 * @param speed Animator playback speed.
	 */
	public void SetAnimationSpeed(float speed)
	{
		_a.speed = speed;
	}

	public float GetAnimationSpeed() {
		return _a.speed;
	}
	
	private IEnumerator _PlayCustomAnim(float crossFade, float duration, bool wasCrouched) {
		yield return new WaitForEndOfFrame();
		while (!_a.isInitialized) yield return new WaitForEndOfFrame();

		_a.SetBool("ExitCustom", false);
		_a.CrossFade("Custom", crossFade);
		yield return new WaitForEndOfFrame();

		_a.SetBool("crouch", wasCrouched);

		AnimatorStateInfo info = _a.GetCurrentAnimatorStateInfo(0);
		float length = info.length;
		// A negative duration plays the clip for the length of the state reported one frame after
		// the crossfade.
		if (duration < 0) duration = length;
		
		yield return new WaitForSeconds(duration);

		_a.SetBool("ExitCustom", true);
		playingCustomAnim = false;
	}

	private IEnumerator _PlayCustomAnimLooped(float crossFade, bool wasCrouched) {

		yield return new WaitForEndOfFrame();
		while (!_a.isInitialized) yield return new WaitForEndOfFrame();

		_a.SetBool("ExitCustom", false);
		_a.CrossFade("Custom", crossFade);
		yield return new WaitForEndOfFrame();

		_a.SetBool("crouch", wasCrouched);
	}
	
	public void StopCustomAnimation() {
		_a.SetBool("ExitCustom", true);
		playingCustomAnim = false;
	}
	
	public bool IsPlayingCustomAnimation() {
		return playingCustomAnim;
	}

	public bool IsPlayingDyingAnimation()
	{
		return playingDyingAnim;
	}
	
	public void Die() {
		BeforeDieHandling();
		alive = false;
		// Without a die animation the body ragdolls at once.
		ragdolled = true;

		PlayDieSound();
		FireDieEvent();
	}

	public void DieWithAnimation() {
		DieWithAnimation(null, 0.0f, -1.0f);
	}
	
	public void DieWithAnimation(float crossFade) {
		DieWithAnimation(null, crossFade, -1.0f);
	}
	
	/**
	 * @param clip Die clip to use, the default die animation when null.
	 * @param crossFade Cross fade time into the die animation.
	 * @param duration Time until ragdolling, the animation length when negative.
	 */
	public void DieWithAnimation(AnimationClip clip, float crossFade, float duration) {
		playingDyingAnim = true;
		if (clip != null)
		{
			overrideController["die"] = clip;
		}

		BeforeDieHandling();
		alive = false;
		PlayDieSound();
		FireDieEvent();
		StartCoroutine(_PlayDieAnim(crossFade, duration));
	}

	private void PlayDieSound() {
		// A sounds component may be added after Awake (the take-down adds one to its victim).
		if (_csnd == null) _csnd = GetComponent<CharacterSounds>();
		if (_csnd != null)
			_csnd.PlayDieSound();
	}
	
	private IEnumerator _PlayDieAnim(float crossFade, float duration) {
		yield return new WaitForEndOfFrame();
		_a.CrossFade("Die", crossFade);
		yield return new WaitForEndOfFrame();

		AnimatorStateInfo info = _a.GetCurrentAnimatorStateInfo(0);
		// Ragdolling starts 0.06 s before the clip ends, so the last frame is not held. An
		// explicit duration of 0 or more replaces this.
		float length = info.length-0.06f;
		if (duration >= 0)
			length = duration;
		
		yield return new WaitForSeconds(length);

		ragdolled = true;
		playingDyingAnim = false;
	}
	#endregion
#region SIGHT
	public float visibilityModifier = 1f;
	[HeavyDutyInspector.HideConditional("secondaryVisibilty", true)]
	public float visibilityModifier2 = 1f;

	[Header("Sight")]
	public bool rayCastForLineOfSight = true;
	public float fieldOfViewAngle = 110f;
	public float viewDistance = 100f;
	[HeavyDutyInspector.HideConditional("secondarySight", true)]
	public bool rayCastForLineOfSight2 = true;
	[HeavyDutyInspector.HideConditional("secondarySight", true)]
	public float fieldOfViewAngle2 = 110f;
	[HeavyDutyInspector.HideConditional("secondarySight", true)]
	public float viewDistance2 = 100f;

	private float _sightModifier = 1f;
	private float _sightModifier2 = 1f;

	public CharacterControl CanSee(bool checkAlivePlayers = true, bool checkDeadPlayers = true, bool checkAliveNpc = true, bool checkDeadNpc = true) {
		CharacterControl result = null;

		if (checkAlivePlayers) {
			// Faster, skip the rest
			result = CanSee(_gm.GetAlivePlayers());
			if (result != null) return result;
		}

		if (checkDeadPlayers) {
			result = CanSee(_gm.GetDeadPlayers());
			if (result != null) return result;
		}

		if (checkAliveNpc) {
			result = CanSee(_gm.GetAliveNPCs());
			if (result != null) return result;
		}

		if (checkDeadNpc) {
			result = CanSee(_gm.GetDeadNPCs());
			if (result != null) return result;
		}

		return result;
	}

	public void SetVisibilityModifier(float p_visibilityModifier, bool setToSecondary = false) {
		if (setToSecondary) visibilityModifier2 = p_visibilityModifier;
		else visibilityModifier = p_visibilityModifier;
	}

	public void SetSightModifier(float sightModifier, bool setToSecondary = false) {
		if (setToSecondary) _sightModifier2 = sightModifier;
		else _sightModifier = sightModifier;
	}

	/** Reference the primary lists (they update, use as a temporary reference, don't store as a list variable) to determine if any character is visible to this character */
	public CharacterControl CanSee(CharacterControl[] others) {
		// Returns the first visible character in list order, skipping this one.
		foreach (CharacterControl so in others) {
			// Make sure these are not the same object
			if (so != this) {
				if (CanSee(so)) {
									return so;
								}
			}						
		}
		return null;
	}

	/** Determine if the other character can be seen by this character */
	public bool CanSee(CharacterControl other) {
		float p_distance = viewDistance * _sightModifier;
		float p_angle = fieldOfViewAngle;
		string p_vTag = seeVisibityTag;
		bool p_raycastOn = rayCastForLineOfSight;

		bool canSee = _CanSeeImplementation(other, p_distance, p_angle, p_vTag, p_raycastOn);

		// The secondary sight is tried only when the primary one failed. Each has its own
		// distance, angle, tag and raycast setting.
		if (!canSee && secondarySight) {
			p_distance = viewDistance2 * _sightModifier2;
			p_angle = fieldOfViewAngle2;
			p_vTag = seeVisibityTag2;
			p_raycastOn = rayCastForLineOfSight2;

			canSee = _CanSeeImplementation(other, p_distance, p_angle, p_vTag, p_raycastOn);
		}

		return canSee;
	}

	private float _GetVisibilityForTag(CharacterControl other, string vTag) {
		// The primary visibility tag wins. The secondary is used only when enabled, and an
		// unmatched tag gives 0, which means unseen.
		if (other.visibilityTag == vTag) return other.visibilityModifier;
		else if (other.secondaryVisibilty && other.visibilityTag2 == vTag) return other.visibilityModifier2;
		return 0;
	}
	
	private bool _CanSeeImplementation(CharacterControl other, float p_distance, float p_angle, string p_vTag, bool p_raycastOn) {

		if (!IsAlive()) return false;
		if (p_distance <= 0) return false; // Invisiblity
		// The other character must have a matching visibility tag to be seen at all
		float visibilityModifier = _GetVisibilityForTag(other, p_vTag);
		if (visibilityModifier <= 0) return false; // Invisibility
		bool canSee = false;

		// Range is scaled by both modifiers. A 100 view distance with sight modifier 0.8 and
		// visibility 0.5 gives 40.
		p_distance *= visibilityModifier; // Camoflauage

		float distToOther = Vector3.Distance(other.GetPositionHead(), GetPositionHead());

		if (distToOther <= p_distance) {
			// Rays start at the head, or one unit above the root when there is no head.
			Vector3 origin = transform.position + transform.up;
			if (head) {
				origin = GetPositionHead();
			}
			Vector3 direction = ((other.raycastTarget).transform.position - origin);
			float angle = Vector3.Angle(direction, transform.forward);

			// The field of view is split evenly, so 110 degrees allows 55 degrees to each side of
			// forward.
			if (angle < p_angle*0.5f) {
				if (p_raycastOn) {
					RaycastHit hit;
					
					// The first collider hit must belong to the other character itself. Anything
					// in between blocks sight, and the hit is traced up to its CharacterControl.
					if (Physics.Raycast(origin, direction.normalized, out hit, p_distance)) {
						CharacterControl cc = GetOuterCharacterControl(hit.collider.gameObject);
						if (cc && cc.gameObject == other.gameObject) {
							canSee = true;
						}
					}
				}
				else {
					canSee = true;
				}
			}
		}

		return canSee;
	}
	
	void OnDrawGizmos() {
	}
#endregion

	#region HEAD RELATIVE POSITION
	/** Get the position of the head, or of this character when it has no head */
    public Vector3 GetPositionHead() {
		if (head) {
			return head.transform.position;
		}
		return transform.position;
	}
#endregion
	
#region LOCAL METHODS
	private CharacterControl GetOuterCharacterControl(GameObject go) {
		CharacterControl cc = null;
		
		Transform temp = go.transform;
		// Walks up the parents so a hit on any limb collider finds the owning character.
		while (temp != null) {
			cc = temp.GetComponent<CharacterControl>();
			if (cc != null) {
				break;
			}
			
			temp = temp.parent;
		}
		
		return cc;
	}
#endregion

#region ORDER MANAGER
	/** Determine if this character is alive */
	public bool IsAlive() {
		return alive;
	}

	/** Determine if this character is ready to accept any orders <BR>
	 * 
	 *  @see IsAlive(),IsIdle(),IsBlockingOrders(), HasActiveOrders(), IsMoving, IsUsingWeapon, IsAimingWeapon, IsTakingDown, IsTurning, IsDragging, IsStanceChanging, IsCrouched
	 */
	public bool IsReadyForOrder() {
		return IsAlive() && !IsBlockingOrders();
	}

	/** 
	 * Determine if this character has nothing active to do (moving, turning, using weapon, taking down are all "actives")
	 * 
	 * @see IsReadyForOrder(),IsBlockingOrders(),IsMoving,IsUsingWeapon,IsAimingWeapon,IsTakingDown,IsTurning,IsDragging,IsStanceChanging,IsCrouched
	 */
	public bool IsIdle() {
		return !HasActiveOrders(true);
	}

	/** Stops orders from being accepted, used to lock characters from any further orders <BR>
	 *  Example: BlockOrders(true); <BR>
	 * 
	 *  @see CancelOrders(),IsIdle(),IsReadyForOrder
	 */
	public void BlockOrders(bool block, bool cancelCurrent = false) {
		if (cancelCurrent) CancelOrders();
		blockOrders = block;
	}

	/** Check to see if this character will accept orders, some characters shouldn't, they are scripted using behaviors */
	public bool IsBlockingOrders() {
		return blockOrders;
	}

	/** Determine if this character has any orders active */
	public bool HasActiveOrders(bool orPending, bool includeWeaponSelect = false, bool includeAim = false, bool includeDrag = false) {
		// A dead character never reports active orders.
		if (!IsAlive()) return false;

		if (IsMoving(orPending)) return true;
		if (IsTakingDown(orPending)) return true;
		if (IsTurning(orPending)) return true;
		if (IsUsingWeapon(orPending)) return true;
		// Weapon select, aim and drag count only when asked for, because they are held states and
		// not one-off orders.
		if (includeWeaponSelect && IsWeaponSelected(orPending)) return true;
		if (includeAim && IsAimingWeapon(orPending)) return true;
		if (includeDrag && IsDragging(orPending)) return true;

		return false;
	}

	/** Stops orders in progress, such as cancels the active move order or stops taking down another character */
	public void CancelOrders(bool includeWeaponSelect, bool includeAim, bool includeDrag) {
		// These four orders are always cancelled. The flags choose which held states are also
		// ended.
		if (IsTakingDown(true)) StopTakeDown();
		if (IsMoving(true)) StopMoveTo();
		if (IsTurning(true)) StopTurnTo();
		if (IsUsingWeapon(true)) StopUsingWeapon();

		if (includeDrag && IsDragging(true)) StopDrag();
		if (includeAim && IsAimingWeapon(true)) StopAimWeapon();
		if (includeWeaponSelect && IsWeaponSelected(true)) StopSelectWeapon();
	}

	/**
	 * Stops orders in progress; with includeContinues also stops dragging, aiming and the selected weapon.
	 */
	public void CancelOrders(bool includeContinues = false) {
		if (IsTakingDown(true)) StopTakeDown();
		if (IsMoving(true)) StopMoveTo();
		if (IsTurning(true)) StopTurnTo();
		if (IsUsingWeapon(true)) StopUsingWeapon();

		if (includeContinues) {
			if (IsDragging(true)) StopDrag();
			if (IsAimingWeapon(true)) StopAimWeapon();
			if (IsWeaponSelected(false)) StopSelectWeapon();
		}
		else if (IsDragPending()) StopDrag();
	}
#endregion

#region COLLIDING
	private List<CharacterControl> characterCollions = new List<CharacterControl>();
	
	/** Issue: Variable does not remove the target character when it has been destroyed */
	public bool IsColliding(CharacterControl colWith) {
		foreach (CharacterControl cc in characterCollions) {
			if (cc == colWith) return true;
		}
		return false;
	}
	
	void OnTriggerEnter(Collider other) {
		CharacterControl cc = other.gameObject.GetComponent<CharacterControl>();
		if (cc != null) {
			// Entries are added on every trigger enter and removed once per exit, so a character
			// with several trigger colliders can be listed more than once.
			characterCollions.Add(cc);
		}
		else {
			// Non-character objects are told about the character. DontRequireReceiver avoids
			// errors when they have no handler.
			other.gameObject.SendMessage("OnCharacterEnter", gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	void OnTriggerExit(Collider other) {
		CharacterControl cc = other.gameObject.GetComponent<CharacterControl>();
		if (cc != null) {
			characterCollions.Remove(cc);
		}
		else {
			other.gameObject.SendMessage("OnCharacterExit", gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
#endregion

#region RAGDOLL BLENDING
	/** Make the character body ragdoll, so it falls to ground as naturally as the method is set up. */
	public void StartRagdoll() {
		ragdolled = true;
    }

    [SerializeField]
    private bool navigation = true;
    
    /// <summary>
    /// Reading this is true both while ragdolled and while blending back, because only the animated
    /// state counts as not ragdolled.
    /// </summary>
    public bool ragdolled {
		get {
			return state != RagdollState.animated;
		}
		
		set {
			// Each transition runs only from the matching state, so setting the same value twice
			// does nothing.
			if (value == true) {
				if (state == RagdollState.animated) {
					// Transition to ragdoll
					EnableNavigation(false);
                    _ik.enabled = false;
                    _ikLook.enabled = false;
					// Order matters here. Bones become dynamic and the animator stops before the
					// child colliders switch on, so physics takes over the pose the animator left.
					setKinematic(false);
					anim.enabled = false;
					setChildColliders(true);
					// The main capsule is turned off while ragdolled so it does not collide with
					// the character's own limbs.
					GetComponent<Collider>().enabled = false;

					state = RagdollState.ragdolled;

					if (onRagdoll) {
						StartBehavior(onRagdoll);
					}
				}
			}
			else {
				if (state == RagdollState.ragdolled) {
					// Transition to mecanim
					setKinematic(true);
					setChildColliders(collidersEnabled);

					ragdollingEndTime = Time.time;
					anim.enabled = true;
					state = RagdollState.blendToAnim;

					// Save the ragdoll pose for the interpolation to use in LateUpdate.
					foreach (BodyPart bp in bodyParts) {
						bp.storedRotation = bp.transform.rotation;
						bp.storedPosition = bp.transform.position;
					}
					
					// Store the ragdolled position for blending
					ragdolledFeetPosition = 0.5f * (anim.GetBoneTransform(HumanBodyBones.LeftToes).position + anim.GetBoneTransform(HumanBodyBones.RightToes).position);
					ragdolledHeadPosition = anim.GetBoneTransform(HumanBodyBones.Head).position;
					ragdolledHipPosition = anim.GetBoneTransform(HumanBodyBones.Hips).position;
					
					// Initiate get up sequence
					if (anim.GetBoneTransform(HumanBodyBones.Hips).forward.y > 0) {
						anim.SetBool("GetUpFromBack", true);
					} else {
						anim.SetBool("GetUpFromBelly", true);
					}

                    _ik.enabled = true;
                    _ikLook.enabled = true;
                    // Restores navigation only if the serialized navigation flag allows it.
                    EnableNavigation(navigation);
				}
			}
		}
	}
	
	void setChildColliders(bool newValue) {
		// Use main collider for nav agent colliders!
		Collider mainCol = GetComponent<Collider>();

		// Falls back to searching children whenever the cache is empty, which is always the case
		// while colliderCache stays null.
		Component[] colliderCollection = colliderCache; // Assume Start did its job
		if (colliderCollection == null) colliderCollection = GetComponentsInChildren(typeof(Collider));
			
		foreach (Component col in colliderCollection) {
			// Colliders on props carried by the character keep their own state.
			if (!PropUtil.IsProp(col.gameObject)) {
				(col as Collider).enabled = newValue;
			}
		}

		if (mainCol) {
			mainCol.enabled = true;
		}

		// The flag records the last requested value, so complexCollidersEnabled reflects it even
		// though the main collider stays on.
		collidersEnabled = newValue;
	}
	
	void setKinematic(bool newValue) {
		// Props are skipped so items held in a hand keep their own physics setting.
		Component[] rigidbodyCollection = GetComponentsInChildren(typeof(Rigidbody));
		foreach (Component rg in rigidbodyCollection) {
			if (!PropUtil.IsProp(rg.gameObject)) {
				(rg as Rigidbody).isKinematic = newValue;
			}
		}
		// Must always be kinematic to keep body from falling over things
		GetComponent<Rigidbody>().isKinematic = true;
		GetComponent<Collider>().enabled = true;
	}
	
	void LateUpdate() {
		// GetUp flags are cleared every frame after they are set, so they act as one-frame
		// triggers for the animator.
		if (anim.enabled && anim.isInitialized) {
			anim.SetBool("GetUpFromBelly", false);
			anim.SetBool("GetUpFromBack", false);
		}

		if (state == RagdollState.blendToAnim) {
			// During the first mecanimToGetUpTransitionTime seconds the root is moved under the
			// ragdolled hips each frame, so the get-up animation starts where the body lies and
			// not where the root was left.
			if (Time.time <= ragdollingEndTime + mecanimToGetUpTransitionTime) {
				// If we are waiting for Mecanim to kick in, all we do is adjust the hip position on the ground
				// and match it with the ragdoll's hip
				Vector3 animatedToRagdolled = ragdolledHipPosition - anim.GetBoneTransform(HumanBodyBones.Hips).position;
				Vector3 newRootPosition = transform.position + animatedToRagdolled;

				// Place the character on the highest ground below it that is not part of the character
				RaycastHit[] hits = Physics.RaycastAll(new Ray(newRootPosition, Vector3.down));
				newRootPosition.y = 0;
				foreach (RaycastHit hit in hits) {
					if (!hit.transform.IsChildOf(transform)) {
						newRootPosition.y = Mathf.Max(newRootPosition.y, hit.point.y);
					}
				}
				transform.position = newRootPosition;

				// Rotate the character so the animated body faces the same way as the ragdolled body
				Vector3 ragdolledDirection = ragdolledHeadPosition - ragdolledFeetPosition;
				ragdolledDirection.y = 0;
				
				Vector3 meanFeetPosition = 0.5f * (anim.GetBoneTransform(HumanBodyBones.LeftFoot).position + anim.GetBoneTransform(HumanBodyBones.RightFoot).position);
				Vector3 animatedDirection = anim.GetBoneTransform(HumanBodyBones.Head).position - meanFeetPosition;
				animatedDirection.y = 0;

				// Turns the root by the horizontal angle between the animated feet-to-head line
				// and the ragdolled one, so the get-up clip faces the way the body fell.
				transform.rotation *= Quaternion.FromToRotation(animatedDirection.normalized, ragdolledDirection.normalized);
			}
		
			// Compute the ragdoll blend amount in the range 0...1
			float ragdollBlendAmount = 1.0f - (Time.time - ragdollingEndTime - mecanimToGetUpTransitionTime) / ragdollToMecanimBlendTime;
			ragdollBlendAmount = Mathf.Clamp01(ragdollBlendAmount);
			
			// Blend the rotations of all body parts, and the position of the hips only
			foreach (BodyPart bp in bodyParts) {
				// The root is skipped because it was already placed and rotated above. Only the
				// hips take the stored position, while every other bone takes only rotation, so
				// limb lengths stay as animated.
				if (bp.transform != transform) {
					if (bp.transform == anim.GetBoneTransform(HumanBodyBones.Hips)) {
						bp.transform.position = Vector3.Lerp(bp.transform.position, bp.storedPosition, ragdollBlendAmount);
					}
					bp.transform.rotation = Quaternion.Slerp(bp.transform.rotation, bp.storedRotation, ragdollBlendAmount);
				}
			}
			
			// if ragdoll blend amount has decreased to zero, move to animated state
			if (ragdollBlendAmount == 0) {
				state = RagdollState.animated;
				return;
			}
		}
	}
#endregion

	#region HELPER_METHODS
	protected void StartBehavior(BehaviorTree bt) {
		if (bt == null) return;

		// Every behavior receives this character through the "m.character" variable before it is
		// enabled. Null trees are skipped.
		BTUtil.SetGameObject(bt, "m.character", gameObject);
		bt.EnableBehavior();
	}
	#endregion
}
