/*
 * Action that picks a point on the line between two objects and stores the multi-tagged object
 * nearest to that point, optionally limited to a distance band around it. Both endpoints use
 * CharacterControl.GetPosition when that component exists, otherwise the transform position. The
 * search compares squared distances, and a limit of zero means no limit on that side.
 */
using System.Collections.ObjectModel;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject
{
	[TaskCategory("FenmeLin.MultiTag")]
	[TaskDescription("Returns nearest GameObject with MultiTag between two objects")]
	public class GetNearestBetweenMtObjects : Action
	{
		public SharedGameObject source;
		public SharedGameObject secondObject;
        public SharedString multiTag;
		public SharedFloat minDistance;
		public SharedFloat maxDistance;
		public SharedFloat weightSource = 0.5f;
		public SharedBool mustBeActive  = true;

		[RequiredField]
		[Tooltip("Nearest GameObject with MultiTag")]
		public SharedGameObject storeValue;

		// got the objct
		public override TaskStatus OnUpdate()
		{
			GameObject sourceObj = GetDefaultGameObject(source.Value);
			GameObject secondObj = secondObject.Value;

			// Unity's object truthiness also treats destroyed objects as missing, so either
			// endpoint being null or destroyed goes to the error branch.
			if (sourceObj && secondObj)
			{
				Vector3 midPos, sourcePos = sourceObj.transform.position, secondPos = secondObj.transform.position;
				CharacterControl cc      = sourceObj.GetComponent<CharacterControl>();
				if (cc) sourcePos = cc.GetPosition();
				cc      = secondObj.GetComponent<CharacterControl>();
				if (cc) secondPos = cc.GetPosition();

				// At exactly 0.5 the plain midpoint is used; the general formula gives the same
				// point.
				if (weightSource.Value == 0.5f) midPos = (sourcePos + secondPos) * 0.5f;
				else
				{
					// The weight is measured from secondPos toward sourcePos: source (10,0,0),
					// second (0,0,0), weight 0.25 gives dir (1,0,0), distance 10, midPos
					// (2.5,0,0). Weight 0 gives secondPos, 1 gives sourcePos, and values outside
					// 0..1 land beyond an endpoint.
					Vector3 dir   = (sourcePos - secondPos).normalized;
					float distance = Vector3.Distance(sourcePos, secondPos);
					midPos = secondPos + dir * (distance * weightSource.Value);
				}

				// Shows the line from the second object to the chosen point for five seconds in
				// the Scene view.
				Debug.DrawLine(secondPos, midPos, Color.cyan, 5.0f);

				GameObject nearestObj = null;
				// curMin starts as the squared upper bound (maxDistance 4 gives 16) and then
				// shrinks to the best distance found so far.
				float curMin          = (maxDistance.Value == 0)? Mathf.Infinity : maxDistance.Value * maxDistance.Value;
				// E.g. minDistance 3 gives a squared minimum of 9; objects
				// closer than that are skipped.
				float minDistanceSqr  = (minDistance.Value == 0)? Mathf.Infinity : minDistance.Value * minDistance.Value;
				ReadOnlyCollection<GameObject> objects = global::FenmeLin.MultiTag.Tags.FindGameObjectsWithTag(multiTag.Value);

				foreach (GameObject go in objects)
				{
					if (!mustBeActive.Value || go.activeInHierarchy)
					{
						float distance = (go.transform.position - midPos).sqrMagnitude;
						// The comparison is <=, so among objects at equal distance the later one
						// in the collection replaces the earlier.
						if (distance <= curMin)
						{
							// The minDistance == 0 test bypasses the lower bound; without it the
							// infinite minDistanceSqr would reject every object.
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
			else
			{
				Debug.LogError("FenmeLin: GetNearestMultiTagBetweenObjects missing required parameters");
				return TaskStatus.Failure;
			}
		}
		// Reset to the default values
		public override void OnReset()
		{
			source        = null;
			secondObject  = null;
          	multiTag      = string.Empty; 
			mustBeActive  = true;
			minDistance   = 0;
			maxDistance   = 0;
			weightSource  = 0.5f;
			storeValue    = null;
		}
	}
}
