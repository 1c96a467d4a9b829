/*
 * A component for one action that a source object can perform on the GameObject carrying it, run
 * in two phases. Check decides availability over one or more frames and reports through a
 * callback, and Interact runs the before, during and after behavior trees around the overridable
 * OnInteract. Subclasses change the rules through OnCheck, OnInteract and OnStop. When
 * sharedSettings is set, Awake copies values from an InteractionSettings asset and builds new
 * BehaviorTree components for its external behaviors, replacing the inspector values. The latest
 * source and hit position are stored and passed into every tree before it is enabled.
 */
using UnityEngine;
using System;
using BehaviorDesigner.Runtime;
using System.Collections;
using FenmeLin.MultiTag.Internal;
using BehaviorDesigner.Runtime.Tasks;
using HeavyDutyInspector;

public class ObjectInteraction : MonoBehaviour {
	public enum AvailabilityState
	{
		Pending,
		Unavailable,
		Available,
		AvailableDisabled
	}

	[HideConditional("sharedSettings", false)]
	public int priority=5;
	[HideConditional("sharedSettings", false)]
	public bool allowedInUI=true;
	[HideConditional("sharedSettings", false)]
	public bool allowDefaultActivation=true;
	public string interactionId;
	[HideConditional("sharedSettings", false)]
	public string label;
	[HideConditional("sharedSettings", false)]
	public UnityEngine.Sprite icon;
	[HideConditional("sharedSettings", false)]
	public string shortMessage;

	[HideConditional("sharedSettings", false)]
	[Header("Constraints")]
	public string allowedSource;

	[HideConditional("sharedSettings", false)]
	[Header("Behaviors")]
	public BehaviorTree onCheckAvailibility;

	[HideConditional("sharedSettings", false)]
	public BehaviorTree onBefore;

	[HideConditional("sharedSettings", false)]
	public BehaviorTree onDuring;
	/// <summary>
	/// When true, the after tree waits until the during tree has stopped running.
	/// </summary>
	[HideConditional("sharedSettings", false)]
	public bool waitForDuringComplete=true;

	[HideConditional("sharedSettings", false)]
	public BehaviorTree onAfter;

	[HeavyDutyInspector.Button("Create Behavior","editorCreateBehavior",true)]
	[HeavyDutyInspector.Comment("ObjectInteraction Behaviors support specific runtime variables. Use button below to easily create Behaviors with the supported variables pre-configured.")]
	public bool dummyButton;

	[Header("Sharded settings")]
	public bool sharedSettings=false;

	[HideConditional("sharedSettings", true)]
	public InteractionSettings settings;
	[HeavyDutyInspector.Comment("ObjectInteraction can share the settings in a central file. Select sharedSettings and drag the shared file onto settings. If you don't have any shared file yet you can create one with the Create Shared File button below.")]
	[HeavyDutyInspector.Button("Create Shared File","editorSharedFile",true)]
	public bool dummyButton2;

	protected AvailabilityState _availibilityState = AvailabilityState.Available;
	private GameObject _target;
	private GameObject _source;
	private Vector3 _hitPos;
	/// <summary>
	/// Set for the whole Interact sequence; StopInteraction clears it, and each later step checks
	/// it and is skipped.
	/// </summary>
	private bool isBusy=false;

	/// <summary>
	/// Raised only when there is no onCheckAvailibility tree; a handler may call SetAvailibility,
	/// otherwise the state becomes Available.
	/// </summary>
	public event Action<ObjectInteraction> OnCheckAvailibility;


	void Awake()
	{
		_target = gameObject;

		if(sharedSettings && settings!=null)
		{
			label = settings.label;
			icon = settings.icon;
			shortMessage = settings.shortMessage;
			priority = settings.priority;
			allowedSource = settings.allowedSource;
			allowedInUI = settings.allowedInUI;
			allowDefaultActivation = settings.allowDefaultActivation;

			if(settings.onCheckAvailibility!=null)
			{
				// Each tree is a new component on this object with StartWhenEnabled off, so it
				// runs only when StartBehavior enables it.
				onCheckAvailibility = gameObject.AddComponent<BehaviorTree>();
				onCheckAvailibility.ExternalBehavior = settings.onCheckAvailibility;
				onCheckAvailibility.StartWhenEnabled = false;
			}
			else
			{
				onCheckAvailibility = null;
			}
			if(settings.onBefore!=null)
			{
				onBefore = gameObject.AddComponent<BehaviorTree>();
				onBefore.ExternalBehavior = settings.onBefore;
				onBefore.StartWhenEnabled = false;
			}
			else
			{
				onBefore = null;
			}
			if(settings.onDuring!=null)
			{
				onDuring = gameObject.AddComponent<BehaviorTree>();
				onDuring.ExternalBehavior = settings.onDuring;
				onDuring.StartWhenEnabled = false;
			}
			else
			{
				onDuring = null;
			}
			waitForDuringComplete = settings.waitForDuringComplete;
			if(settings.onAfter!=null)
			{
				onAfter = gameObject.AddComponent<BehaviorTree>();
				onAfter.ExternalBehavior = settings.onAfter;
				onAfter.StartWhenEnabled = false;
			}
			else
			{
				onAfter = null;
			}

			// An id set on the component itself takes precedence over the shared one.
			if(string.IsNullOrEmpty(interactionId))
			{
				interactionId = settings.interactionId;
			}
		}
	}

	


	public GameObject GetTarget()
	{
		return _target;
	}
	public GameObject GetSource()
	{
		return _source;
	}
	public Vector3 GetHitpos()
	{
		return _hitPos;
	}
	public string GetLabel()
	{
		return (label==null?string.Empty:label);
	}
	public AvailabilityState GetAvailability()
	{
		return _availibilityState;
	}
	public void SetAvailibility(AvailabilityState avail)
	{
		_availibilityState = avail;
	}
	public bool IsBusy()
	{
		return isBusy;
	}

	/// <summary>
	/// Source and hit position are stored before the coroutine starts so the availability tree
	/// reads them through StartBehavior.
	/// </summary>
	public void Check(GameObject source, Vector3 hitPos, Action<ObjectInteraction, AvailabilityState> onAvailability)
	{
		_availibilityState = AvailabilityState.Pending;
		_source = source;
		_hitPos = hitPos;
		StartCoroutine(_Check(source, hitPos, onAvailability));
	}

	IEnumerator _Check(GameObject source, Vector3 hitPos, Action<ObjectInteraction, AvailabilityState> onAvailability)
	{
		if(this.OnCheck (source, hitPos))
		{
			if(onCheckAvailibility!=null)
			{
				StartBehavior(onCheckAvailibility);
				while(onCheckAvailibility.ExecutionStatus == TaskStatus.Running)
				{
					yield return new WaitForEndOfFrame();
				}
				// A tree task may already have set the state through SetAvailibility; only a
				// still-Pending state is decided here, Success giving Available and any other
				// status Unavailable.
				if(_availibilityState == AvailabilityState.Pending)
				{
					if(onCheckAvailibility.ExecutionStatus == TaskStatus.Success)
					{
						_availibilityState = AvailabilityState.Available;
					}
					else
					{
						_availibilityState = AvailabilityState.Unavailable;
					}
				}
			}
			else
			{
				if(OnCheckAvailibility!=null)
				{
					OnCheckAvailibility(this);
				}
				if(_availibilityState == AvailabilityState.Pending)
				{
					_availibilityState = AvailabilityState.Available;
				}
			}
		}
		else
		{
			_availibilityState = AvailabilityState.Unavailable;
		}
		// The callback runs once the state is final, which may be several frames after Check was
		// called.
		if(onAvailability!=null)
		{
			onAvailability(this, _availibilityState);
		}
	}

	public void Interact(GameObject source, Vector3 hitPos)
	{
		StartCoroutine(InteractCoroutine(source, hitPos));
	}

	/// <summary>
	/// Order: the before tree runs to completion, the during tree starts a frame later, OnInteract
	/// is awaited, the during tree is optionally awaited, then the after tree runs and busy is
	/// cleared.
	/// </summary>
	IEnumerator InteractCoroutine(GameObject source, Vector3 hitPos)
	{
		_source = source;
		_hitPos = hitPos;

		isBusy = true;
		if(onBefore!=null)
		{
			StartBehavior(onBefore);
			while(onBefore.ExecutionStatus == TaskStatus.Running)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		// Started without waiting, so OnInteract begins while the during tree is still a frame
		// away from starting.
		StartCoroutine(StartDuringBehavior());
		if(isBusy)
			yield return StartCoroutine(OnInteract(source, hitPos));

		if(isBusy && waitForDuringComplete && onDuring!=null)
		{
			while(onDuring.ExecutionStatus == TaskStatus.Running)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		if(isBusy && onAfter!=null)
		{
			StartBehavior(onAfter);
			while(onAfter.ExecutionStatus == TaskStatus.Running)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		isBusy = false;
	}

	/// <summary>
	/// Disables the three interaction trees, clears busy so the running sequence skips its
	/// remaining steps, then calls the subclass hook; the availability tree is left alone.
	/// </summary>
	public void StopInteraction(){
		if(onBefore!=null)
		{
			onBefore.DisableBehavior();			
		}
		if(onDuring!=null)
		{
			onDuring.DisableBehavior();
		}
		if(onAfter!=null)
		{
			onAfter.DisableBehavior();
		}
		isBusy = false;
		OnStop();
	}

	protected IEnumerator StartDuringBehavior()
	{
		// wait to prevent early interruption
		yield return new WaitForEndOfFrame();
		// If StopInteraction ran during the one-frame wait, isBusy is false and the during tree
		// never starts.
		if(onDuring!=null && isBusy)
		{
			StartBehavior(onDuring);
		}
		yield return null;
	}

	protected virtual void OnStop(){
		
	}

	/// <summary>
	/// Fails for a null source or for a source whose name does not match a non-empty allowedSource.
	/// </summary>
	protected virtual bool OnCheck(GameObject source, Vector3 hitPos)
	{
		if(source==null)
		{
			return false;
		}
		if(!string.IsNullOrEmpty(allowedSource) && allowedSource!=source.name)
		{
			return false;
		}

		return true;
	}
	protected virtual IEnumerator OnInteract(GameObject source, Vector3 hitPos)
	{
		yield return new WaitForEndOfFrame();
	}

	public static ObjectInteraction[] FindInteractions(GameObject targetObject, bool sortPriority=true)
	{
		// Interactions are read from the object CharacterUtil.GetNormalizedObject returns; null is
		// returned when it gives nothing.
		GameObject normObject = CharacterUtil.GetNormalizedObject(targetObject);
		if(normObject)
		{
			ObjectInteraction[] interactions = normObject.GetComponents<ObjectInteraction>();
			if(sortPriority)
			{
				// Ascending priority; Array.Sort is not stable, so interactions with equal
				// priority can come back in any order.
				Array.Sort(interactions, delegate(ObjectInteraction a, ObjectInteraction b) {
					return a.priority.CompareTo(b.priority);
				});
			}
			return interactions;
		}
		return null;
	}

	protected void StartBehavior(BehaviorTree bt)
	{
		if(bt!=null)
		{
			// These blackboard names (m.source, m.target, m.hitpos, m.interactionid) are the
			// variables each tree reads for this interaction.
			BTUtil.SetGameObject(bt,"m.source", GetSource());
			BTUtil.SetGameObject(bt,"m.target", GetTarget());
			BTUtil.SetVector3(bt,"m.hitpos", _hitPos);
			BTUtil.SetString(bt,"m.interactionid",interactionId);
			bt.EnableBehavior();
		}
	}

}
