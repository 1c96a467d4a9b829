/*
 * Inspector data for one mission, plus static gadget values that GameProgress.SetStaticMissionInfo
 * fills from the mission being started; they stay -1 until the first mission starts.
 */
using System;
using UnityEngine;

public class MissionInfo : MonoBehaviour {
    [HeavyDutyInspector.Comment("Set ouOfContent if this is the fist level not available yet (coming soon)")]
    public Boolean outOfContent = false;
    public String title;
    public String description;
    public float xMap = 0;
    public float yMap = 0;
    public float zoomMap = 368f;
    public String primaryObjective;
    public GameObject prefabPackage;
    public String supportText1;
    public String supportTextCompleted1;
    public Sprite missionSupport2;
    public String supportText2;
    public int earnXP = 10;

    [Header("Gadgets available")]
    public int emp;
    public int stun;
    public int gogglesNight;
    public int gogglesThermo;
    public int map;
    public int kungFu;

    public static int gadget_emp = -1;
    public static int gadget_stun = -1;
    public static int gadget_gogglesNight = -1;
    public static int gadget_gogglesThermo = -1;
    public static int gadget_map = -1;
    public static int gadget_kungFu = -1;

    /// <summary>
    /// The index is the object's position among its siblings, so reordering missions in the
    /// hierarchy changes their indices, unlock keys and level names.
    /// </summary>
    public int GetMissionIndex() {
        return this.transform.GetSiblingIndex();
    }
}
