/*
 * Holds interaction settings as an asset that ObjectInteraction components can share. It covers
 * the menu text and icon, a source constraint, behavior trees for the availability check and the
 * before, during and after phases, and the priority and activation flags.
 */
using UnityEngine;
using HeavyDutyInspector;

public class InteractionSettings : ScriptableObject {

	public string interactionId;

	[Header("UI")]
	[Comment("Important: the interactionId of the ObjectInteraction will only be applied from the shared settings if the value on the ObjectInteraction is left empty. When the interactionId is set on the ObjectInteraction the interactionId of the shared setting is overriden!", CommentType.None, 0)]
	public string label;
	public Sprite icon;
	public string shortMessage;

	[Header("Constraints")]
	public string allowedSource;

	[Header("Behaviors")]
	public BehaviorDesigner.Runtime.ExternalBehaviorTree onCheckAvailibility;
	public BehaviorDesigner.Runtime.ExternalBehaviorTree onBefore;
	public BehaviorDesigner.Runtime.ExternalBehaviorTree onDuring;
	public BehaviorDesigner.Runtime.ExternalBehaviorTree onAfter;

	public int priority = 5;
	
	public bool allowedInUI = true;
	public bool allowDefaultActivation = true;
	public bool waitForDuringComplete = true;
}
