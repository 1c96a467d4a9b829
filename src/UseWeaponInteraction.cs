/*
 * Weapon action that turns the source toward the target, selects a weapon, aims, fires and lowers
 * its aim, waiting a frame at a time between steps. OnStop sets abort, which the wait loops before
 * firing poll so StopInteraction can end the sequence early. The check needs a weapon choice from
 * GetWeaponToUse and, when onlyWhenAlive is set, a living target that has CharacterControl.
 */
using UnityEngine;
using System.Collections;

public class UseWeaponInteraction : ObjectInteraction {
	bool abort=false;

	[Header("Use Weapon")]
	public bool onlyWhenAlive=true;

	protected override IEnumerator OnInteract(GameObject source, Vector3 hitPos)
	{
		abort = false;
		CharacterControl tg = GetTarget().GetComponent<CharacterControl>();
		CharacterControl cc = source.GetComponent<CharacterControl>();
		if(cc!=null)
		{
			// The target's CharacterControl position is used when present, otherwise its transform
			// position.
			Vector3 targetPos = GetTarget().transform.position;
			if(tg!=null)
			{
				targetPos = tg.GetPosition();
			}
			if(!cc.IsAimingWeaponAt(GetTarget()))
			{
				cc.TurnTo(targetPos);
				while(cc.IsTurning(true) && !abort)
				{
					yield return new WaitForEndOfFrame();
				}
			}

			CharacterItem item = cc.GetCurrentWeaponItem();
			string selectThisWeaponID = GetWeaponToUse(cc);

			if(!string.IsNullOrEmpty(selectThisWeaponID) && !abort && !cc.IsWeaponSelected(selectThisWeaponID))
			{
				cc.SelectWeapon(selectThisWeaponID);
				while(!cc.IsWeaponSelected(false) && !abort)
				{
					yield return new WaitForEndOfFrame();
				}
			}
			// Read again because the selection above may have changed the current weapon.
			item = cc.GetCurrentWeaponItem();
			if(item && !abort)
			{
				if(!cc.IsAimingWeaponAt(GetTarget()))
				{
					Debug.Log("NOT AIMING AT TARGET!");
					// A pending aim is waited out, any other aim is stopped, then the source aims
					// at this target and waits until it is aiming.
					if(cc.IsAimingWeaponPending())
					{
						while(cc.IsAimingWeapon(false) && !abort)
						{
							yield return new WaitForEndOfFrame();
						}
					}
					if(cc.IsAimingWeapon(true))
					{
						cc.StopAimWeapon();
						while(cc.IsAimingWeapon(false) && !abort)
						{
							yield return new WaitForEndOfFrame();
						}
					}
					if(!abort)
					{
						cc.AimWeapon(GetTarget());
						while(!cc.IsAimingWeapon(false) && !abort)
						{
							yield return new WaitForEndOfFrame();
						}
					}
				}

				if(!abort)
				{
					cc.UseWeapon();
					// Abort during use stops the weapon, then still falls through to lowering the
					// aim.
					while(cc.IsUsingWeapon(true))
					{
						if(abort)
						{
							cc.StopUsingWeapon();
							break;
						}
						yield return new WaitForEndOfFrame();
					}

					// stop aiming after weapon use
					cc.StopAimWeapon();
					// This wait does not check abort, so once firing starts the aim is always
					// lowered before OnInteract ends.
					while(cc.IsAimingWeapon(false))
					{
						yield return new WaitForEndOfFrame();
					}
				}
			}
		}

		yield return null;
	}

	/// <summary>
	/// Returns the held weapon's id; with nothing held, the first weapon ready for use, else the
	/// first weapon, else null; e.g. two weapons, none held and none ready, gives the one at index
	/// 0.
	/// </summary>
	private string GetWeaponToUse(CharacterControl cc)
	{
		string selectThisWeaponID=null;
		CharacterItem item = cc.GetCurrentWeaponItem();
		if(item==null)
		{
			// first weapon that is ready for use
			foreach(CharacterItem w in cc.GetWeaponItems())
			{
				if(w.IsReadyForUse())
				{
					selectThisWeaponID = w.id;
					break;
				}
			}
			// ... or first weapon anyway
			if(selectThisWeaponID==null && cc.GetWeaponCount()>0)
			{
				selectThisWeaponID = cc.GetWeaponItemAt(0).id;
			}
		}
		else
		{
			selectThisWeaponID = item.id;
		}
		return selectThisWeaponID;
	}

	protected override void OnStop ()
	{
		// Polled by the wait loops in OnInteract.
		abort = true;
	}

	protected override bool OnCheck(GameObject source, Vector3 hitPos)
	{
		if(base.OnCheck(source, hitPos))
		{
			CharacterControl cc = source.GetComponent<CharacterControl>();
			// Runs before the source check, so a dead or non-character target fails even with a
			// usable weapon.
			if(onlyWhenAlive)
			{
				CharacterControl target = GetTarget().GetComponent<CharacterControl>();
				if(target==null || !target.IsAlive())
				{
					return false;
				}
			}
			if(cc!=null)
			{
				string w = GetWeaponToUse(cc);
				return !string.IsNullOrEmpty(w);
			}
		}
		return false;
	}
}
