/*
 * Holds the detection radius and inner full-intensity margin that LightHandler reads. When
 * selected, it draws both as wire spheres: the outer at lightRadius and the inner at lightRadius
 * minus marginHighIntensity (5 − 0.8 = 4.2 by default).
 */
using UnityEngine;

public class LightDetectionManager : MonoBehaviour 
{
    public bool raycastLight = true;
    public float lightRadius = 5f;
    public float marginHighIntensity = 0.8f;

    //gizmos
    [HideInInspector]
    public bool gizmoInZone;
    
    [HideInInspector]
    public bool gizmoInInnerZone;

    [HideInInspector]
    public string lastCollider;
    
    private void OnDrawGizmosSelected() 
    {
        Gizmos.color = (gizmoInZone ) ? Color.red : Color.white;
        Gizmos.DrawWireSphere(transform.position, lightRadius);
        Gizmos.color = (gizmoInInnerZone ) ? Color.red : Color.yellow;
        Gizmos.DrawWireSphere(transform.position, lightRadius - marginHighIntensity);

    }
}
