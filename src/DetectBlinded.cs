/*
 * One second after Start, checks whether the guard carries the NightVision tag. If it doesn't, it
 * loops once a second while the guard is alive and tags it Blinded when no LocationLight object
 * lies within 4 units. Blinded is only added here and never removed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FenmeLin.MultiTag;

// Simple script to add a 'blinded' tag 
public class DetectBlinded : MonoBehaviour {
    private CharacterControl _guard;

    // Use this for initialization
    private void Start () {
        _guard = GetComponent<CharacterControl>();
        StartCoroutine(CheckBlinded());
    }
    
    private IEnumerator CheckBlinded() {
        yield return new WaitForSeconds (1f);

        // NightVision is read once, after the delay, so a tag added later doesn't stop the loop.
        if (!Tags.HasTag (_guard.gameObject, "NightVision")) {
            while (_guard.IsAlive()) {
                // check if target is blinded or not
                if (!Tags.HasTag (_guard.gameObject, "Blinded")) {
                    List<GameObject> locLights = Tags.FindGameObjectsWithTagAroundPoint("LocationLight", _guard.GetPosition(), 4f);
                    if (locLights.Count == 0) {
                        Tags.AddTag (_guard.gameObject, "Blinded");
                    }
                }
                yield return new WaitForSeconds (1f);
            }
        }
    }
}
