/*
 * Action that collects every multi-tagged object whose distance from a source lies inside an
 * optional band and stores one chosen at random. The source position comes from
 * CharacterControl.GetPosition when present. Distances are compared squared, and a limit of zero
 * switches that side of the band off.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject
{
	[TaskCategory("FenmeLin.MultiTag")]
	[TaskDescription("Returns random MultiTag GameObject within specified range")]
	public class GetRandomNearbyMtObject : Action
	{
		public SharedGameObject source;
        public SharedString multiTag;
		public SharedFloat minDistance;
		public SharedFloat maxDistance;
		public SharedBool mustBeActive = true;

		[RequiredField]
		[Tooltip("Random nearby GameObject with MultiTag")]
		public SharedGameObject storeValue;

		// got the objct
		public override TaskStatus OnUpdate()
		{

			GameObject sourceObj  = GetDefaultGameObject(source.Value);
			Vector3 sourcePos     = sourceObj.transform.position;
			CharacterControl cc   = sourceObj.GetComponent<CharacterControl>();
			if (cc)
					sourcePos = cc.GetPosition();
			// Squared bounds match sqrMagnitude: min 2 and max 5 accept squared distances from 4
			// to 25 inclusive.
			float maxDistanceSqr  = (maxDistance.Value == 0)? Mathf.Infinity : maxDistance.Value * maxDistance.Value;
			float minDistanceSqr  = (minDistance.Value == 0)? Mathf.Infinity : minDistance.Value * minDistance.Value;

			ReadOnlyCollection<GameObject> objects = global::FenmeLin.MultiTag.Tags.FindGameObjectsWithTag(multiTag.Value);
			List<GameObject> nearObjs = new List<GameObject>();
			// Unlike the nearest-object search, this pass keeps every object in the band rather
			// than a single best one.
			foreach(GameObject go in objects)
			{
				if (!mustBeActive.Value || go.activeInHierarchy)
				{
					float distance = (go.transform.position - sourcePos).sqrMagnitude;
					if (distance <= maxDistanceSqr)
					{
						// The minDistance == 0 check is what disables the lower bound; the
						// infinite minDistanceSqr alone would reject everything.
						if (minDistance.Value == 0 || distance >= minDistanceSqr)
						{
							nearObjs.Add(go);
						}
					}
				}
			}

			if (nearObjs.Count > 0)
			{
				// The integer range excludes its upper bound, giving each collected object an
				// equal chance.
				int index   = Random.Range(0, nearObjs.Count);
				storeValue.Value = nearObjs[index];
				return TaskStatus.Success;
			}

			return TaskStatus.Failure;
		}
		// Reset to the default values
		public override void OnReset()
		{
			source = null;
          	multiTag = string.Empty;
			mustBeActive = true;
			minDistance = 0;
			maxDistance = 0;
			storeValue = null;
		}
	}
}
