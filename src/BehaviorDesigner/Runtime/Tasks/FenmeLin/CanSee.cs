/*
 * Behavior-tree conditional that asks the source character's CharacterControl whether it can see
 * the target character, and maps the answer to Success or Failure. Both components are fetched
 * once in OnStart; OnUpdate only checks them and queries.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[BehaviorDesigner.Runtime.Tasks.TaskCategory("FenmeLin.Character")]
	[BehaviorDesigner.Runtime.Tasks.TaskDescription("Can a Character see another character")]
public class CanSee : Conditional {
	public SharedGameObject source;
	public SharedGameObject target;
	
	CharacterControl _source;
	CharacterControl _target;

	  public override void OnStart()
    {
       _source = GetDefaultGameObject(source.Value).GetComponent<CharacterControl>();
       GameObject go = target.Value;
       // The field is cleared first, so a null target, or one without CharacterControl, leaves it
       // null. OnUpdate then fails instead of using a value left from an earlier run.
       _target = null;
       
       if(go != null) {
       	_target = go.GetComponent<CharacterControl>();
       }
    }


   	public override TaskStatus OnUpdate()
  	{

  		 if(_source == null)
				return TaskStatus.Failure;

			 if(_target == null)
				 return TaskStatus.Failure;

			 return _source.CanSee(_target) ? TaskStatus.Success : TaskStatus.Failure;
  	}

    public override void OnReset()
    {
    	source = null;
    	target = null;
    }
	}
}
