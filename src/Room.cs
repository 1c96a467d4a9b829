/*
 * Shows or hides a room's contents from two flags, inRoom and peeking, set by the enter, exit and
 * peek calls. Children and externals whose names start with an underscore get the opposite state,
 * so they are visible only while the room is not. Start registers the room with RoomManager when
 * startAsCurrent is set and no room has claimed current yet.
 */
using UnityEngine;
using FenmeLin.MultiTag;

public class Room : MonoBehaviour 
{
    public bool startAsCurrent;
    public GameObject[] externals;

    private RoomManager _rm;
    public int visbilityCount;
    public bool peeking;
    public bool inRoom;

	// Use this for initialization
	void Start () 
    {
        _rm = FindObjectOfType<RoomManager>();

        if (_rm.currentRoom)
        {
            startAsCurrent = false;
        }

        if (startAsCurrent)
        {
            inRoom = true;
        }

        // Runs for every room, so a room the player is not in starts with its regular children
        // hidden; a child named "_Cover" stays active until the player enters or peeks.
        UpdateVisibility();

        if (startAsCurrent)
        {
            _rm.OnChangeRoom(this);
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
	}

    void UpdateVisibility()
    {
        bool roomVisible = inRoom || this.peeking;

        // enable/disable room objects
        for (int i = 0; i < this.transform.childCount; i++)
        {
            Transform t = this.transform.GetChild(i);
            if (t.gameObject.name.StartsWith("_"))
            {
                t.gameObject.SetActive(!roomVisible);
            }
            else
            {
                t.gameObject.SetActive(roomVisible);
            }
        }

        // toggle externals
        foreach(GameObject g in this.externals)
        {
            if (g.name.StartsWith("_"))
            {
                g.SetActive(!roomVisible);
            }
            else
            {
                g.SetActive(roomVisible);
            }
        }
    }

    public void OnEnter()
    {
        // visbilityCount counts enter and peek calls minus exits; visibility itself follows only
        // the two flags.
        visbilityCount++;
        inRoom = true;
        UpdateVisibility();
    }

    public void OnExit()
    {
        visbilityCount--;
        inRoom = false;
        UpdateVisibility();
    }

    public void OnPeek()
    {
        visbilityCount++;
        peeking = true;
        UpdateVisibility();
    }

    public void OnPeekExit()
    {
        visbilityCount--;
        peeking = false;
        UpdateVisibility();
    }
}
