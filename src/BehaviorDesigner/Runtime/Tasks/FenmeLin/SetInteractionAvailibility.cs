/*
 * Sets the availability state of an ObjectInteraction component on a given GameObject and finishes
 * at once. OnStart finds the component, either the first one or the one whose interactionId
 * matches. It then maps the two bools to one of three availability states. OnUpdate always returns
 * Success.
 */
namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
    using UnityEngine;
	
	[TaskCategory("FenmeLin")]
    [TaskDescription("Sets the availibility of an Interaction")]
    public class SetInteractionAvailibility : Action
	{
        public SharedGameObject interaction;
        public SharedString interactionId = null;
        public SharedBool isAvailable = true;
        public SharedBool isInteractable = true;

        private ObjectInteraction _oi = null;
	
		public  override void	OnStart()
		{
            // Cleared at each start so that a component found in an earlier run is not reused.
            _oi = null;
            if (interaction.Value != null)
            {
                // A null or empty id takes whichever ObjectInteraction GetComponent returns first.
                if (string.IsNullOrEmpty(interactionId.Value))
                {
                    _oi = interaction.Value.GetComponent<ObjectInteraction>();
                }
                else
                {
                    ObjectInteraction[] objList = interaction.Value.GetComponents<ObjectInteraction>();
                    // The first component with a matching id wins and later duplicates are
                    // ignored; with no match, _oi stays null and the error below is logged.
                    foreach (ObjectInteraction o in objList)
                    {
                        if (o.interactionId == interactionId.Value)
                        {
                            _oi = o;
                            break;
                        }
                    }
                }
            }

            if (_oi != null)
            {
                // isInteractable matters only while isAvailable is true. true/true gives
                // Available, true/false gives AvailableDisabled, and isAvailable false gives
                // Unavailable whatever isInteractable is.
                if (isAvailable.Value)
                {
                    if (isInteractable.Value)
                    {
                        _oi.SetAvailibility(ObjectInteraction.AvailabilityState.Available);
                    }
                    else
                    {
                        _oi.SetAvailibility(ObjectInteraction.AvailabilityState.AvailableDisabled);
                    }
                }
                else
                {
                    _oi.SetAvailibility(ObjectInteraction.AvailabilityState.Unavailable);
                }

            }
            else Debug.LogError("FenmeLin.Interaction error: Interaction not found!");	
		}

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            interaction = null;
            interactionId = null;
            isAvailable = true;
            isInteractable = true;
        }
	}
}
