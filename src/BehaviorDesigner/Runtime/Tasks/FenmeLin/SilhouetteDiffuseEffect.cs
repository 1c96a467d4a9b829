/*
 * Puts a silhouette-diffuse shader effect on a GameObject through its ObjectShaderFX component,
 * adding the component if it is absent. OnStart sets the colors and outline width and then selects
 * the effect. OnUpdate always succeeds.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskDescription("Silhouette Diffuse effect")]
    [TaskCategory("FenmeLin.FX")]
	public class SilhouetteDiffuseEffect : Action
	{
		public SharedGameObject targetObject;
		public SharedColor mainColor = Color.white;
		public SharedColor outlineColor = Color.black;
		public SharedFloat outlineWidth = 0.006f;

		private ObjectShaderFX _objectFX;

		public override void OnStart()
		{
			GameObject obj = GetDefaultGameObject(targetObject.Value);

			_objectFX = obj.GetComponent<ObjectShaderFX>();
			// An existing component is first switched to None and only set to SilhouetteDiffuse at
			// the end, so the effect is assigned again even if it was already active.
			if (_objectFX == null)
			{
				_objectFX = obj.AddComponent<ObjectShaderFX>();
			}
			else _objectFX.effect = ObjectShaderFX.EffectHandler.None;

			_objectFX.mainColor = mainColor.Value;
			_objectFX.outlineColor = outlineColor.Value;
			_objectFX.outlineWidth = outlineWidth.Value;

			// Set last, after every parameter is in place.
			_objectFX.effect = ObjectShaderFX.EffectHandler.SilhouetteDiffuse;
		}

		public override TaskStatus OnUpdate()
		{
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			targetObject = null;
			mainColor = Color.white;
			outlineColor = Color.black;
			outlineWidth = 0.006f;
		}
	}
}
