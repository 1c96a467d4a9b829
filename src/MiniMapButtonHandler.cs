/*
 * Toggles the minimap through MiniMapManager when the custom button is clicked. Every frame it
 * mirrors the map's state onto the button's toggle, and it removes the button once
 * InitScenePersistence.map is zero or less.
 */
using UnityEngine;
using FenmeLin.UI;

public class MiniMapButtonHandler : MonoBehaviour 
{
    FenmeLin.UI.UiCustomButton _button;
    MiniMapManager _map;

	// Use this for initialization
	void Start () 
    {
        _map = FindObjectOfType<MiniMapManager>();
        _button = GetComponent<FenmeLin.UI.UiCustomButton>();
        _button.OnClick += onClickButtonHandler;
	}

    void onClickButtonHandler()
    {
        _map.ShowMap(!_map.IsShowing());
    }
	
	// Update is called once per frame
	void Update () 
    {
        _button.SetToggle(_map.IsShowing());

        if (InitScenePersistence.map <= 0) Destroy(gameObject);
	}

}
