using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.FenmeLin
{
	/// <summary>
	/// Conditional testing whether a specific weapon, or any weapon when weaponID is empty, is
	/// selected.
	/// </summary>
	[TaskCategory("FenmeLin.Character")]
	[TaskDescription("Checks if Character has a weapon selected. Leave weaponID blank to check if any weapon is selected (drawn).")]
	public class IsWeaponSelected : Conditional
	{
		public SharedGameObject source;               // The GameObject that the task operates on. If null the task GameObject is used.
		public SharedString     weaponID;
		private CharacterControl _source;

        // Get initial references
		public override void OnStart()
		{
            _source = GetDefaultGameObject(source.Value).GetComponent<CharacterControl>();
		}

        // Called when the task is updated
		public override TaskStatus OnUpdate()
		{
            if (_source == null) return TaskStatus.Failure;

			// Null or empty weaponID checks for any drawn weapon via IsWeaponSelected(false).
			if (string.IsNullOrEmpty(weaponID.Value)) return ((_source.IsWeaponSelected(false))? TaskStatus.Success : TaskStatus.Failure);
			return ((_source.IsWeaponSelected(weaponID.Value))? TaskStatus.Success : TaskStatus.Failure);
		}

		public override void OnReset()
		{
			source   = null;
			weaponID = string.Empty;
		}
	}
}
