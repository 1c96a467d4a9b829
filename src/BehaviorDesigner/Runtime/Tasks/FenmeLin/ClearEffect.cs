/*
 * Behavior-tree action that sets the ObjectShaderFX effect of a target GameObject to None in
 * OnStart, then succeeds on its first update.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[BehaviorDesigner.Runtime.Tasks.TaskDescription("Clear any current effect")]
	[BehaviorDesigner.Runtime.Tasks.TaskCategory("FenmeLin.FX")]
public class ClearEffect : Action {

	public SharedGameObject targetObject;

	ObjectShaderFX _objectFX;


		public ClearEffect()	{}

		public override void OnStart()
    {
    	GameObject go = GetDefaultGameObject(targetObject.Value);
    	_objectFX = go.GetComponent<ObjectShaderFX>();
    	// A target without ObjectShaderFX is left untouched. The task still returns Success, since
    	// OnUpdate never checks the component.
    	if(_objectFX) {
      	_objectFX.effect = ObjectShaderFX.EffectHandler.None;
    	}
    }

		public override TaskStatus OnUpdate()
  	{
  	 	return TaskStatus.Success;
  	}

    public override void OnReset()
    {
    	targetObject = null;
    }
	}
}
