/*
 * Behavior-tree action that adds a tag to a GameObject through the Tags helper. It succeeds only
 * if HasTag reports the tag afterwards.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using FenmeLin.MultiTag;
namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskCategory("FenmeLin.MultiTag")]
	[TaskDescription("Add a multi-tag to GameObject")]
  public class AddMultiTag : Action 
  {
  	public SharedGameObject source;
  	public SharedString multiTag;
    private GameObject _source;

  	public override TaskStatus OnUpdate()
  	{
  			// The GameObject is resolved on every tick, so a changed shared value is used. Success
  			// rests on the HasTag check, not on the AddTag call itself.
  			_source = GetDefaultGameObject(source.Value);
  			if(_source != null) {
  				Tags.AddTag(_source, multiTag.Value);
  				if(Tags.HasTag(_source, multiTag.Value)) {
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
