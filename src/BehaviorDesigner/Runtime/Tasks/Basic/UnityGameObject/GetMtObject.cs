/*
 * Action that gathers every object carrying the given multi-tag and stores the first one passing
 * the optional active-in-hierarchy filter. It fails when the tag matches nothing or every match is
 * inactive while mustBeActive is set.
 */
using System.Collections.ObjectModel;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject
{
	[TaskCategory("FenmeLin.MultiTag")]
	[TaskDescription("Returns first found GameObject with MultiTag")]
	public class GetMtObject : Action
	{
        public SharedString multiTag;
		public SharedBool mustBeActive = true;

		[RequiredField]
		[Tooltip("GameObject with MultiTag")]
		public SharedGameObject storeValue;

		// got the objct
		public override TaskStatus OnUpdate()
		{

			ReadOnlyCollection<GameObject> objects = global::FenmeLin.MultiTag.Tags.FindGameObjectsWithTag(multiTag.Value);

			foreach (GameObject go in objects)
			{
				// With mustBeActive false the first tagged object wins outright, so the result
				// follows the order of the collection the tag lookup returns.
				if (!mustBeActive.Value || go.activeInHierarchy)
				{
					storeValue.Value = go;
					return TaskStatus.Success;
				}
			}

			return TaskStatus.Failure;
		}
		// Reset to the default values
		public override void OnReset()
		{
           	multiTag     = string.Empty;
			mustBeActive = true;
			storeValue = null;
		}
	}
}
