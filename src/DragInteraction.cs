/*
 * Lets a source character drag a target character. The check passes only when both carry a
 * CharacterControl and the source's CanDrag allows it. Interacting starts the drag and waits for
 * it to end, and stopping ends the drag on the source.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DragInteraction : ObjectInteraction {

	protected override IEnumerator OnInteract(GameObject source, Vector3 hitPos) {
        CharacterControl cc = source.GetComponent<CharacterControl>();
		if(cc != null) {
            cc.Drag(GetTarget().GetComponent<CharacterControl>());
            // The interaction keeps running while the source reports dragging, checking again at
            // the end of each frame.
            while (cc.IsDragging(true))
				yield return new WaitForEndOfFrame();
		}
		yield return null;
	}

	protected override void OnStop() {
		var cc = GetSource().GetComponent<CharacterControl>();
		if(cc != null) {
			cc.StopDrag();
		}
	}

	protected override bool OnCheck(UnityEngine.GameObject source, Vector3 hitPos) {
		if(base.OnCheck(source, hitPos)) {
			var cc = source.GetComponent<CharacterControl>();
			var tcc = GetTarget().GetComponent<CharacterControl>();
			if(tcc && cc)
			return cc.CanDrag(tcc);
		}
		return false;
	}
}
