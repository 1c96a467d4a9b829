/*
 * Behavior-tree conditional that asks the source character whether it can see any character in the
 * scene. Four flags filter the check to alive or dead players and NPCs. A hit yields Success and,
 * if storeSeen is bound to a shared variable, writes the seen character's GameObject there. No hit
 * yields Failure.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[BehaviorDesigner.Runtime.Tasks.TaskCategory("FenmeLin.Character")]
	[BehaviorDesigner.Runtime.Tasks.TaskDescription("Can a Character see another character from characters in scene")]
	public class CanSeeMultiple : Conditional {
		public SharedGameObject source;
		public SharedGameObject storeSeen;

		public SharedBool checkAlivePlayers = true;
		public SharedBool checkDeadPlayers = false;
		public SharedBool checkAliveNPCs = false;
		public SharedBool checkDeadNPCs = false;

		CharacterControl _source;

		public override void OnStart()
		{
			_source = GetDefaultGameObject(source.Value).GetComponent<CharacterControl>();
		}


		public override TaskStatus OnUpdate()
		{

			if(_source == null)
				return TaskStatus.Failure;

						CharacterControl cc = _source.CanSee(checkAlivePlayers.Value, checkDeadPlayers.Value, checkAliveNPCs.Value, checkDeadNPCs.Value);
			if(cc != null) {
				// An unbound storeSeen is skipped, so the task still works as a plain check
				// without storing anything.
				if(storeSeen.IsShared) {
					storeSeen.Value = cc.gameObject;
				}
				return TaskStatus.Success;
			}
			return TaskStatus.Failure;
		}

		public override void OnReset()
		{
			source = null;
			checkAlivePlayers = true;
			checkDeadPlayers = false;
			checkAliveNPCs = false;
			checkDeadNPCs = false;
			storeSeen = null;
		}
	}
}
