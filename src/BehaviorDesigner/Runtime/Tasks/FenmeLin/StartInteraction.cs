/*
 * Starts an ObjectInteraction on a target GameObject for a source object at a given position, and
 * can wait while the interaction is busy. OnStart finds the component, either the first one or the
 * one with a matching interactionId, and calls Interact once. While waitForCompletion is set,
 * OnUpdate polls IsBusy. _oi and _waitComplete carry the state from OnStart to OnUpdate.
 */
namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
    using UnityEngine;
	
	[TaskCategory("FenmeLin")]
    [TaskDescription("Starts an Interaction")]
    public class StartInteraction : Action
	{
        public SharedGameObject source;
        public SharedVector3 position;
        public SharedGameObject interaction;
        public SharedString interactionId = null;
        public SharedBool waitForCompletion = true;

        private ObjectInteraction _oi = null;
        private GameObject _source = null;
        private bool _waitComplete = false;
	
		public  override void	OnStart()
		{
            // A null source means the task's own GameObject is the one that interacts.
            _source = GetDefaultGameObject(source.Value);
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
                    foreach (ObjectInteraction o in objList)
                    {
                        // The first match wins; with no match, _oi stays null and the error below
                        // is logged.
                        if (o.interactionId == interactionId.Value)
                        {
                            _oi = o;
                            break;
                        }
                    }
                }
            }

            // Starts true, so with waitForCompletion off, or with no interaction found, the first
            // update returns Success.
            _waitComplete = true;

            if (_oi != null)
            {
                if (waitForCompletion.Value) _waitComplete = false;
                _oi.Interact(_source, position.Value);
            }
            else Debug.LogError("FenmeLin.Interaction error: Interaction not found!");	
		}

        public override TaskStatus OnUpdate()
        {
            if (waitForCompletion.Value && _oi != null)
            {
                // Done on the first tick IsBusy returns false.
                _waitComplete = !_oi.IsBusy();
            }
            return _waitComplete ? TaskStatus.Success : TaskStatus.Running;
        }

        public override void OnReset()
        {
            source = null;
            position = null;
            interaction = null;
            interactionId = null;
            waitForCompletion = true;
        }
	}
}
