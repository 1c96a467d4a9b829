using UnityEngine;

public class RotateObject : MonoBehaviour 
{
    public GameObject target;
    public Vector3 rotation;
    public float speed;

	// Use this for initialization
	void Start () 
    {
        if (target == null)
        {
            target = this.gameObject;
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
        // Rotation is Euler degrees per second scaled by speed.
        target.transform.Rotate(rotation * speed * Time.deltaTime);
	}
}
