/*
 * Removes a tag from a GameObject through the global MultiTag store and succeeds only if the tag
 * is gone afterwards. Everything happens in one OnUpdate call, and a null source falls back to the
 * task's own GameObject.
 */
namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
    using UnityEngine;
    using BehaviorDesigner.Runtime.Tasks;
	
	[TaskCategory("FenmeLin.MultiTag")]
    [TaskDescription("Remove (delete) a multi-tag from a GameObject")]
    public class RemoveMultiTag : Action
	{
        public SharedGameObject source;
        public SharedString multiTag;

        private GameObject _source;
	
		public  override TaskStatus OnUpdate()
		{
            _source = GetDefaultGameObject(source.Value);
            if (_source != null)
            {
                global::FenmeLin.MultiTag.Tags.RemoveTag(_source, multiTag.Value);
                // Checking again after removal means a tag that was never present still gives
                // Success, while one that remains gives Failure.
                if (!global::FenmeLin.MultiTag.Tags.HasTag(_source, multiTag.Value))
                {
                    return TaskStatus.Success;
                }
            }

		    return TaskStatus.Failure;
		}

        public override void OnReset()
        {
            source = null;
            multiTag = string.Empty;
            _source = null;
        }
    }
}
