/*
 * Action that stores a uniformly random object carrying the given multi-tag, optionally choosing
 * only among objects active in the hierarchy. It fails when no object qualifies.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject
{
	[TaskCategory("FenmeLin.MultiTag")]
	[TaskDescription("Returns random GameObject with MultiTag")]
	public class GetRandomMtObject : Action
	{
        public SharedString multiTag;
		public SharedBool mustBeActive = true;

		[RequiredField]
		[Tooltip("Random GameObject with MultiTag")]
		public SharedGameObject storeValue;

		// got the objct
		public override TaskStatus OnUpdate()
		{

			GameObject rndObj = null;
			ReadOnlyCollection<GameObject> objects = global::FenmeLin.MultiTag.Tags.FindGameObjectsWithTag(multiTag.Value);
			if (objects.Count > 0)
			{
				// Filtering works on a separate list because the lookup returns a read-only
				// collection.
				List<GameObject> liveOnes = new List<GameObject>(objects);
				if (mustBeActive.Value)
				{
					for (int i = 0; i < liveOnes.Count; i++)
					{
						if (!liveOnes[i].activeInHierarchy)
						{
							liveOnes.RemoveAt(i);
							// Stepping back re-checks slot i, which now holds the element that
							// followed the removed one; otherwise adjacent inactive objects would
							// be skipped.
							i--;
						}
					}
				}
				if (liveOnes.Count > 0)
				{
					// The integer overload excludes its upper bound, so index falls in 0..Count-1.
					int index   = Random.Range(0, liveOnes.Count);
					rndObj      = liveOnes[index];
				}
			    
			}

			if (rndObj != null)
			{
				storeValue.Value = rndObj;
				return TaskStatus.Success;
			}

			return TaskStatus.Failure;
		}
		// Reset to the default values
		public override void OnReset()
		{
           	multiTag = string.Empty;
			mustBeActive = true;
			storeValue = null;
		}
	}
}
