/*
 * Action that stores the multi-tagged object nearest to a source, optionally limited to a minimum
 * and maximum distance. The source position comes from CharacterControl.GetPosition when present,
 * else its transform. Distances are compared squared, and a limit of zero disables that side of
 * the band.
 */
using System.Collections.ObjectModel;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject
{
	[TaskCategory("FenmeLin.MultiTag")]
	[TaskDescription("Returns nearest GameObject with MultiTag")]
	public class GetNearestMtObject : Action
	{
		public SharedGameObject source;
        public SharedString multiTag;
		public SharedFloat minDistance;
		public SharedFloat maxDistance;
		public SharedBool mustBeActive = true;

		[RequiredField]
		[Tooltip("Nearest GameObject with MultiTag")]
		public SharedGameObject storeValue;

		// got the objct
		public override TaskStatus OnUpdate()
		{
			GameObject sourceObj        = GetDefaultGameObject(source.Value);
			Vector3 sourcePos           = sourceObj.transform.position;
			CharacterControl cc         = sourceObj.GetComponent<CharacterControl>();
			// The character's own reported position is preferred over the transform position.
			if (cc)
					sourcePos = cc.GetPosition();
			GameObject nearestObj = null;
			// maxDistance 0 means unlimited; maxDistance 10 starts the bound at 100. The bound
			// then tightens to each closer match.
			float curMin          = (maxDistance.Value == 0)? Mathf.Infinity : maxDistance.Value * maxDistance.Value;
			float minDistanceSqr  = (minDistance.Value == 0)? Mathf.Infinity : minDistance.Value * minDistance.Value;
			ReadOnlyCollection<GameObject> objects = global::FenmeLin.MultiTag.Tags.FindGameObjectsWithTag(multiTag.Value);

			foreach (GameObject go in objects)
			{
				if (!mustBeActive.Value || go.activeInHierarchy)
				{
					float distance = (go.transform.position - sourcePos).sqrMagnitude;
					// Because of <=, ties resolve to the later object in the collection.
					if (distance <= curMin)
					{
						// A squared distance below minDistanceSqr is skipped: minDistance 2
						// rejects anything closer than squared 4, even if it is the nearest.
						if (minDistance.Value == 0 || distance >= minDistanceSqr)
						{
							nearestObj = go;
							curMin     = distance;
						}
					}
				}
			}

			if (nearestObj != null)
			{
				storeValue.Value = nearestObj;
				return TaskStatus.Success;
			}
			else
				return TaskStatus.Failure;
		}
		// Reset to the default values
		public override void OnReset()
		{
			source       = null;
           	multiTag     = string.Empty;
			mustBeActive = true;
			minDistance  = 0;
			maxDistance  = 0;
			storeValue   = null;
		}
	}
}
