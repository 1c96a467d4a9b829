using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	/// <summary>
	/// Conditional that succeeds only when the resolved object exists and carries the given tag.
	/// </summary>
	[TaskCategory("FenmeLin.MultiTag")]
	[TaskDescription("Does a GameObject have a multi-tag set")]
	public class HasMultiTag : Conditional
	{
		public SharedGameObject source;               // The GameObject that the task operates on. If null the task GameObject is used.
        public SharedString     multiTag;
		private GameObject _source;

		// Called when the task is updated
		public override TaskStatus OnUpdate()
		{
            _source = GetDefaultGameObject(source.Value);
			// A missing object fails instead of being passed to the tag lookup.
			if (_source != null && global::FenmeLin.MultiTag.Tags.HasTag(_source, multiTag.Value)) return TaskStatus.Success;

			return TaskStatus.Failure;
		}

		public override void OnReset()
		{
            source   = null;
			multiTag = string.Empty;
			_source  = null;
		}
	}
}
