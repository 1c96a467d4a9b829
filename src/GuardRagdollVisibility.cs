/*
 * Decides whether the guard on this object stands in a lit light and sets its two visibility
 * modifiers to match. RecalculateRagdollVisibility walks every light from
 * LightHandler.GetAllLights and skips those that aren't on. A light counts once the guard is
 * within its detection radius, and lights marked raycastLight also need an unblocked ray. _guard
 * is set in Start, so the method needs Start to have run.
 */
using UnityEngine;
using FenmeLin.SceneManagement;
using System.Collections.Generic;
using FenmeLin.MultiTag;
using FenmeLin.Util;
using FenmeLin.Util.MeshCombiner;

public class GuardRagdollVisibility : MonoBehaviour {
    private CharacterControl _guard;

    // Use this for initialization
    private void Start () {
        _guard = GetComponent<CharacterControl>();
    }

    public void RecalculateRagdollVisibility() {
        Debug.Log("RECALCULATE VISIBILITY OF GUARD!");
        List<LightHandler> lights = LightHandler.GetAllLights();
        
        // look through all lights, checking if they affect this guard
        bool inLight = false;
        foreach (var l in lights) {
            if (!l.IsOn(true)) {
                continue;    
            }
            float distance = Vector3.Distance(_guard.GetPosition(), l.lightDetection.transform.position);
            if (distance <= l.lightDetection.lightRadius) {
                if (l.lightDetection.raycastLight) {
                    // The ray starts one unit above the guard's position and aims at the light's
                    // transform. The blue debug ray stays visible for five seconds.
                    var start = _guard.GetPosition() + Vector3.up;
                    var end = l.transform.position;
                    var dir = end - start;
                    Debug.DrawRay(start, dir, Color.blue, 5f);
                    RaycastHit hit;
                    LayerMask raycastMaskLight = new LayerMask();
                    // The new LayerMask is 0, so the mask is every bit except 256, and the ray
                    // ignores colliders on layer 8 only.
                    raycastMaskLight = ~( (int)raycastMaskLight | 256 );
                    if (Physics.Raycast(start, dir.normalized, out hit, Mathf.Infinity, raycastMaskLight)) {
                        // The light counts only if the first collider hit carries this same
                        // LightHandler, so any other blocker makes the loop move on.
                        if (hit.collider.gameObject.GetComponent<LightHandler> () == l) {
                            Debug.Log("In light (raycasted)");
                            inLight = true;
                            break;
                        }
                    }
                } else {
                    Debug.Log("In light (distance)");
                    inLight = true;
                    break;
                }
            }
        }
        
        // if not in any lights, give bonus and disable the debuff
        if (inLight) {
            // The first qualifying light decides because of the break. In light, the false-flagged
            // modifier gets 0.5 and the true-flagged one 0, and out of light the values swap.
            _guard.SetVisibilityModifier(0.5f, false);
            _guard.SetVisibilityModifier(0f, true);
        } else {
            _guard.SetVisibilityModifier(0f, false);
            _guard.SetVisibilityModifier(0.5f, true);
        }
    }
}
