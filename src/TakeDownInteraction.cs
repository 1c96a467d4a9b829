/*
 * Takedown action: available when the base checks pass and the source's CharacterControl says it
 * can take down the target's. OnInteract starts the takedown and waits a frame at a time until it
 * ends, and stopping forwards to StopTakeDown.
 */
using UnityEngine;
using System.Collections;

public class TakeDownInteraction : ObjectInteraction {

	protected override IEnumerator OnInteract(GameObject source, Vector3 hitPos)
	{
		CharacterControl cc = source.GetComponent<CharacterControl>();
		if(cc!=null)
		{
			cc.TakeDown(GetTarget().GetComponent<CharacterControl>());
			while(cc.IsTakingDown(true))
			{
				yield return new WaitForEndOfFrame();
			}
		}
		yield return null;
	}

	protected override void OnStop (){
		CharacterControl cc = GetSource().GetComponent<CharacterControl>();
		if(cc!=null)
		{
			cc.StopTakeDown();
		}
	}

	protected override bool OnCheck(GameObject source, Vector3 hitPos)
	{
		if(base.OnCheck(source, hitPos))
		{
			CharacterControl cc = source.GetComponent<CharacterControl>();
			if(cc!=null)
			{
				return cc.CanTakeDown(GetTarget().GetComponent<CharacterControl>());
			}
		}
		// A source without CharacterControl fails the check.
		return false;
	}
}
