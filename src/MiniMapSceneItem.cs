using UnityEngine;

public class MiniMapSceneItem : MonoBehaviour 
{
    public GameObject linkTo;
    public bool rotate = false; 
    public bool startDisabled = false;
    public bool staticScenery = true;

	// Use this for initialization
	void Start () 
    {
	}
	
	// Update is called once per frame
	void Update () 
    {
        if (linkTo) 
        {
            // Follows linkTo's position only, not its rotation.
            transform.position = linkTo.transform.position;
        }

        if (rotate)
        {
            // Unscaled time keeps it spinning while the game is paused, at 100 degrees per second.
            transform.Rotate(0, Time.unscaledDeltaTime * 100, 0);
        }

	}
}
