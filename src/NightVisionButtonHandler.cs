/*
 * Toggles night vision through GoggleManager on each button click and shows its current state on
 * the button every frame. The button object destroys itself once InitScenePersistence.night is
 * zero or less.
 */
using FenmeLin.UI;
using UnityEngine;

public class NightVisionButtonHandler : MonoBehaviour {
    private UiCustomButton _button;
    private GoggleManager _goggles;
    
    // Use this for initialization
    private void Start () {
        _goggles = FindObjectOfType<GoggleManager>();
        _button  = GetComponent<UiCustomButton>();
        _button.OnClick += onClickButtonHandler;
    }

    private void onClickButtonHandler () {
        _goggles.EnableNightVision(!_goggles.IsNightVisionEnabled());
    }

    private void Update() {
        _button.SetToggle(_goggles.IsNightVisionEnabled());

        if (InitScenePersistence.night <= 0) {
            Destroy(gameObject);
        }
    }
}
