/*
 * Walks the source character to the marker, or to the tapped point when no marker is set. It can
 * then turn the character to face the target, and it stops the move once the interaction is
 * stopped.
 */
using UnityEngine;
using System.Collections;

public class MoveToInteraction : ObjectInteraction {

	[Header("MoveTo")]
	public Transform moveToMarker;
	public bool turnToTarget;

	/// <summary>
	/// OnStop sets this flag, and OnInteract polls it each frame to end its waits and call
	/// StopMoveTo.
	/// </summary>
	private bool abort;

	protected override IEnumerator OnInteract(GameObject source, Vector3 hitPos) {
		base.OnInteract (source, hitPos);
		abort = false;
        
		if (moveToMarker != null) {
			hitPos = moveToMarker.transform.position;
		}
		
		CharacterControl cc = source.GetComponent<CharacterControl>();
		if(cc) {
			cc.MoveTo(hitPos);
			while(cc.IsMoving(true) && abort == false)
				yield return new WaitForEndOfFrame();
			if(turnToTarget && abort == false) {
				cc.TurnTo(GetTarget().transform.position);
				while(cc.IsTurning(true) && abort == false)
					yield return new WaitForEndOfFrame();
			}
			if(abort) {
				cc.StopMoveTo();
			}
		}

		yield return new WaitForEndOfFrame();
	}

	protected override void OnStop() {
		abort = true;
	}
}
