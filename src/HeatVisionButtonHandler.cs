/*
 * Toggles heat vision through GoggleManager on each button click and shows its current state on
 * the button every frame. The button object destroys itself once InitScenePersistence.thermo is
 * zero or less.
 */
using UnityEngine;
using FenmeLin.UI;

public class HeatVisionButtonHandler : MonoBehaviour {
    private UiCustomButton _button;
    private GoggleManager _goggles;
    
    // Use this for initialization
    private void Start () {
        _goggles = FindObjectOfType<GoggleManager>();
        _button = GetComponent<UiCustomButton>();
        _button.OnClick += onClickButtonHandler;
    }

    void onClickButtonHandler () {
        _goggles.EnableHeatVision(!_goggles.IsHeatVisionEnabled());
    }

    private void Update() {
        _button.SetToggle(_goggles.IsHeatVisionEnabled());

        if (InitScenePersistence.thermo <= 0) {
            Destroy(gameObject);
        }
    }
}
