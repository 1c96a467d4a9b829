/*
 * Shows one attribute of an item as a row of segment objects that light up one by one. Each frame,
 * Update takes vgOverride or, if that is empty, the loadout's focused item; switching items clears
 * the row and marks a fast refill. GetTargetValue picks the attribute and sets the label, and
 * AnimateBar activates segments until the shown amount reaches that target. The _inAnimation flag
 * keeps more than one AnimateBar from running at a time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UiAttributeBar : MonoBehaviour {
    public enum AttributeType { Automatic, Armor, StealthSpeed, Power, Accuracy, Range, FireRate, ReloadTime }

    public AttributeType type = AttributeType.Automatic;
    public Text txtLabel;

    public GameObject[] attribsUI;
    /// <summary>
    /// _activeUnit is how much of the bar is lit; _targetUnit is the value GetTargetValue last
    /// returned.
    /// </summary>
    private float _activeUnit;
    private float _targetUnit;
    public VirtualGoodData vgOverride;

    private LoadoutManager _loadout;
    private VirtualGoodData _selected;
    private bool _inAnimation = false;
    /// <summary>
    /// True after an item switch, so the refill runs five segments per frame instead of one every
    /// 0.02 seconds.
    /// </summary>
    private bool _isSwitchAnim = false;

	// Use this for initialization
	void Awake () {
        // Update relies on this when vgOverride is empty, so a LoadoutManager must exist in the
        // scene.
        _loadout = FindObjectOfType<LoadoutManager>();
        Clear();
	}

    public void Clear() {
        foreach (var attrib in attribsUI) {
            attrib.SetActive(false);
        }
        _activeUnit = 0;
    }
	
	// Update is called once per frame
	void Update () {
        VirtualGoodData virtualGood = vgOverride == null ? _loadout.GetItemFocus() : vgOverride;

        if (virtualGood != _selected) {
            Clear();
            _isSwitchAnim = true;
        }

        _selected = virtualGood;

        if (_selected) {
            _targetUnit = GetTargetValue();

            if (_targetUnit != _activeUnit) {
                if (!_inAnimation) {
                    _inAnimation = true;
                    StartCoroutine(AnimateBar());
                }
            }
        }
	}

    /// <summary>
    /// Each step lights the segment at _activeUnit divided by VirtualGoodData.attributeUnit, then
    /// adds one to _activeUnit. The number of steps comes from stepping i by attributeUnit from the
    /// starting amount up to the target. Indices past the last segment are skipped. When the target
    /// is not above the current amount, the loop is empty and the coroutine ends at once.
    /// </summary>
    IEnumerator AnimateBar() {
        int segmentsSinceYield = 0;
        for (float i = _activeUnit; i < _targetUnit; i += VirtualGoodData.attributeUnit) {
            Debug.Log("i=" + i);
            var unit = (int)(_activeUnit / VirtualGoodData.attributeUnit);
            if (unit < attribsUI.Length) {
                attribsUI[unit].SetActive(true);
            }
            _activeUnit++;

            if (_isSwitchAnim) {
                // Yields after every fifth segment, e.g. ten segments finish within two frames.
                if (segmentsSinceYield == 4) {
                    yield return new WaitForEndOfFrame();
                    segmentsSinceYield = 0;
                } else {
                    segmentsSinceYield++;
                }
            } else {
                yield return new WaitForSeconds(0.02f);
            }
        }
        _inAnimation = false;
        _isSwitchAnim = false;
    }

    void SetLabel(string s) {

        if (txtLabel) {
            txtLabel.text = s;
        }
    }

    /// <summary>
    /// Automatic resolves to the first attribute above zero, checked in the order accuracy, armor,
    /// fire rate, power, range, reload time, stealth speed. It overwrites type, so this bar keeps
    /// that attribute for later items: an item with accuracy 0 and armor 5 fixes it to Armor. If no
    /// attribute is above zero, the label shows the description and the target is 0.
    /// </summary>
    float GetTargetValue() {
        switch (type) {
            case AttributeType.Automatic:
                if (_selected.accuracy > 0) {
                    type = AttributeType.Accuracy;
                    return GetTargetValue();
                } else if (_selected.armor > 0) {
                    type = AttributeType.Armor;
                    return GetTargetValue();
                } else if (_selected.fireRate > 0) {
                    type = AttributeType.FireRate;
                    return GetTargetValue();
                } else if (_selected.power > 0) {
                    type = AttributeType.Power;
                    return GetTargetValue();
                } else if (_selected.range > 0) {
                    type = AttributeType.Range;
                    return GetTargetValue();
                } else if (_selected.reloadTime > 0) {
                    type = AttributeType.ReloadTime;
                    return GetTargetValue();
                } else if (_selected.stealthSpeed > 0) {
                    type = AttributeType.StealthSpeed;
                    return GetTargetValue();
                } else {
                    SetLabel(_selected.description);
                }
                break;

            case AttributeType.Power:
                SetLabel("POWER");
                // Items with a quantity above zero show the effective value, others the base
                // field; each attribute case below follows the same rule.
                if (_selected.GetQuantity() > 0) {
                    return _selected.GetEffectivePower();
                } else {
                    return _selected.power;
                }

            case AttributeType.Armor:
                SetLabel("ARMOR");
                if (_selected.GetQuantity() > 0) {
                    return _selected.GetEffectiveArmor();
                } else {
                    return _selected.armor;
                }

            case AttributeType.Accuracy:
                SetLabel("ACCURACY");
                if (_selected.GetQuantity() > 0) {
                    return _selected.GetEffectiveAccuracy();
                } else {
                    return _selected.accuracy;
                }

            case AttributeType.FireRate:
                SetLabel("FIRE RATE");
                if (_selected.GetQuantity() > 0) {
                    return _selected.GetEffectiveFireRate();
                } else {
                    return _selected.fireRate;
                }

            case AttributeType.Range:
                SetLabel("RANGE");
                if (_selected.GetQuantity() > 0) {
                    return _selected.GetEffectiveRange();
                } else {
                    return _selected.range;
                }

            case AttributeType.ReloadTime:
                SetLabel("RELOAD SPEED");
                if (_selected.GetQuantity() > 0) {
                    return _selected.GetEffectiveReloadTime();
                } else {
                    return _selected.reloadTime;
                }

            case AttributeType.StealthSpeed:
                SetLabel("STEALTH-SPEED");
                if (_selected.GetQuantity() > 0) {
                    return _selected.GetEffectiveStealthSpeed();
                } else {
                    return _selected.stealthSpeed;
                }
        }

        return 0;
    }
}
