/*
 * Each frame it sums every cached light's contribution on each living player and clamps the sum to
 * 0–1. The sum becomes the player's visibility and its complement the second modifier. A
 * security-camera light giving the full value of 1, inside its inner radius, reports a detection
 * to SecuritySystemManager.
 */
using UnityEngine;
using FenmeLin.MultiTag;

public class RoomManager : MonoBehaviour 
{
    public Room currentRoom;

    private Room[] _rooms;
    private LightHandler[] _lights;
    private GameManager _gm;
    private SecuritySystemManager _ssm;

	// Use this for initialization
    void Awake() 
    {
        _rooms = FindObjectsOfType<Room>();
        // Lights are collected once here, so lights created later are neither checked nor
        // recoloured by the alarm.
        _lights = FindObjectsOfType<LightHandler>();
        _gm = FindObjectOfType<GameManager>();
        _ssm= FindObjectOfType<SecuritySystemManager>();
	}

    public LightHandler[] GetAllLights()
    {
        return _lights;
    }

    ///////////// ROOM //////////////////
    public void OnChangeRoom(Room room)
    {
        currentRoom = room;
    }


	// Update is called once per frame
	void Update () 
    {
        CharacterControl[] players = _gm.GetAlivePlayers();

        foreach(CharacterControl cc in players)
        {
            float lightOnPlayer = 0;

            foreach (LightHandler lh in _lights)
            {
                float intens = lh.CalcLightOnPlayer(cc);
                // Example: lights giving 0.5 and 1 sum to 1.5, stored as visibility 1 and second
                // modifier 0.
                lightOnPlayer += intens;

                if (lh.isSecurityCam && intens >= 1)
                {
                    _ssm.OnSecurityCameraDetection(lh.gameObject);
                }
            }

            UpdateLightVisibilityToCharacter(cc, lightOnPlayer);

        }
	}

    void UpdateLightVisibilityToCharacter(CharacterControl cc, float intensity)
    {
        if(intensity > 1f) intensity = 1f; // shuld not be both in and out of light for full visibility
        if(intensity < 0f) intensity = 0f;

        cc.visibilityModifier = intensity;
        cc.visibilityModifier2 = 1f - intensity;
    }
}
