/*
 * Conditional that sums the GameManager's alive and dead player and NPC counts selected by four
 * flags and writes the total into storeCount. It always returns Success, even when nothing is
 * written.
 */
using UnityEngine;
using BehaviorDesigner;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	[TaskCategory("FenmeLin.Character")]
	[TaskDescription("Get count of characters in the scene")]
	public class GetCharacterCount : Conditional
	{
		public SharedInt storeCount;
		public SharedBool inclAlivePlayers = true;
		public SharedBool inclDeadPlayers = true;
		public SharedBool inclAliveNPCs   = true;
		public SharedBool inclDeadNPCs    = true;

		public override void OnStart()
		{
		}

		public override TaskStatus OnUpdate()
		{
			// The count is written only when storeCount is bound to a shared variable; otherwise
			// the task succeeds without counting.
			if (storeCount.IsShared)
			{
				// Zeroing first keeps repeated ticks from adding onto the previous total. Example:
				// 1 alive player, 3 alive NPCs and 2 dead NPCs with dead NPCs excluded gives 4.
				storeCount.Value = 0;

				if (inclAlivePlayers.Value) storeCount.Value += GameManager.instance.GetAlivePlayersCount();
				if (inclDeadPlayers.Value)  storeCount.Value += GameManager.instance.GetDeadPlayersCount();
				if (inclAliveNPCs.Value)    storeCount.Value += GameManager.instance.GetAliveNPCsCount();
				if (inclDeadNPCs.Value)     storeCount.Value += GameManager.instance.GetDeadNPCsCount();
			}

			return TaskStatus.Success;
		}
        /// Reset the public variables
        public override void OnReset()
        {
            inclAlivePlayers = true;
            inclDeadPlayers  = true;
            inclAliveNPCs    = true;
            inclDeadNPCs     = true;
            storeCount = null;
        }
	}
}
