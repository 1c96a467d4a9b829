/*
 * Applies a sight modifier to a character once in OnStart, to the secondary sight when
 * setToSecondarySight is set. OnUpdate returns Success when a CharacterControl was found and
 * Failure otherwise.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskDescription("Set the sight modifier of the Character")]
    [TaskCategory("FenmeLin.Character")]
	public class SetSightModifier : Action
	{
		public SharedGameObject character;
		public SharedFloat sightModifier = 1f;
	    public SharedBool setToSecondarySight = false;
		private CharacterControl cc;

		public override void OnStart()
		{
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			if (cc != null)
			{
			    cc.SetSightModifier(sightModifier.Value, setToSecondarySight.Value);
			}
			else Debug.LogError("FenmeLin.SetSightModifier error: character not found!");
		}

		public override TaskStatus OnUpdate()
		{
			return cc != null ? TaskStatus.Success : TaskStatus.Failure;
		}

		public override void OnReset()
		{
			character = null;
			// These assignments replace the shared variables through implicit conversion, whereas
			// some other tasks write into .Value.
			sightModifier = 1f;
		    setToSecondarySight = false;
		}
	}
}
