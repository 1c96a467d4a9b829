using UnityEngine;

/// <summary>
/// Holds no logic.
/// </summary>
public class TestOnOff : MonoBehaviour 
{
    public GameObject[] activateObjects;

    private int ind;
    private bool isOn;

    // Use this for initialization
    void Start()
    {

    }

	// Update is called once per frame
	void Update () 
    {
	}
}
