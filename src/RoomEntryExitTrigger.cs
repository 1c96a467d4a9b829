/*
 * Turns player overlaps with doorway triggers into room calls. A static counter shared by all
 * triggers separates two cases. A first overlap peeks into adjacentRoom, and a second overlapping
 * trigger enters thisRoom. On exit, leaving the last trigger ends the peek, while leaving one
 * trigger for another exits thisRoom.
 */
using UnityEngine;

public class RoomEntryExitTrigger : MonoBehaviour 
{
    public Room thisRoom;
    public Room adjacentRoom;

    /// <summary>
    /// Per-trigger guard, so this trigger counts the player at most once.
    /// </summary>
    private bool playerInZone;
    private RoomManager _rm;
    private static int inTriggerCount = 0;

    void Start()
    {
        // Every trigger's Start resets the shared count, so each scene begins from zero.
        inTriggerCount = 0;
        _rm = FindObjectOfType<RoomManager>();
    }

	// Update is called once per frame
	void Update () 
    {
	}

    void OnTriggerEnter(Collider other)
    {
        if (!playerInZone && other.gameObject.CompareTag("Player"))
        {
            CharacterControl cc = other.gameObject.GetComponent<CharacterControl>();
            if (cc)
            {
                // Example: entering trigger A gives count 1 and a peek, stepping into overlapping
                // B gives 2 and B's OnEnter, and leaving A drops to 1 and calls A's OnExit.
                inTriggerCount++;
                playerInZone = true;
                if (inTriggerCount <= 1)
                {
                    adjacentRoom.OnPeek(); // peeking in
                }
                else
                {
                    // player re-entered current room from the adjacent room
                    thisRoom.OnEnter();
                }
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (playerInZone && other.gameObject.CompareTag("Player"))
        {
            CharacterControl cc = other.gameObject.GetComponent<CharacterControl>();
            if (cc)
            {
                inTriggerCount--;
                playerInZone = false;
                if (inTriggerCount <= 0)
                {
                    adjacentRoom.OnPeekExit(); // left current room by another way
                }
                else 
                {
                    // player moved into the adjacent room
                    thisRoom.OnExit();
                }
                
            }
        }
    }
}
