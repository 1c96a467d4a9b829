/*
 * Every frame, snaps this object's world position and rotation to those of copyThis.
 */
using UnityEngine;

public class CopyTransform : MonoBehaviour {
    public Transform copyThis;

    private void Update() {
        transform.position = copyThis.position;
        transform.rotation = copyThis.rotation;
    }
}
