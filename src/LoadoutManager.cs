/*
 * Holds the player's current equipment in memory: single slots for pistol, alternate weapon, suit
 * and goggles, a list of up to two gadgets, and a focused item that UiAttributeBar reads to show
 * stats. Equip and Unequip only swap references, and null stands for an empty slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LoadoutManager : MonoBehaviour {
    public String storageSlot = "slot-1";

    public VirtualGoodData _pistol;
    private VirtualGoodData _altWeapon;
    private List<VirtualGoodData> _gadgets = new List<VirtualGoodData> { };
    private VirtualGoodData _goggles;
    private VirtualGoodData _suite;

    private VirtualGoodData _focus;

	// Use this for initialization
	void Start () {
	
	}

    // Update is called once per frame
    void Update () {
	
	}

    public void Save() {
        
    }

    public void Load() {
        
    }

    public void EquipPistol(VirtualGoodData item) {
        _pistol = item;
    }
    public void UnequipPistol() {
        _pistol = null;
    }
    public VirtualGoodData GetPistol() {
        return _pistol;
    }

    public void EquipAltWeapon(VirtualGoodData item) {
        _altWeapon = item;
    }
    public void UnequipAltWeapon() {
        _altWeapon = null;
    }
    public VirtualGoodData GetAltWeapon() {
        return _altWeapon;
    }

    // SUITE
    public void EquipSuite(VirtualGoodData item) {
        _suite = item;
    }
    public void UnequipSuite() {
        _suite = null;
    }
    public VirtualGoodData GetSuite() {
        return _suite;
    }

    // GOGGLE
    public VirtualGoodData GetGoggles() {
        return _goggles;
    }

    // GADGET
    public int GetMaxGadgetCount() {
        return 2;
    }

    public Boolean HasGadget(VirtualGoodData virtualGood) {
        return _gadgets.Contains(virtualGood);
    }

    /// <summary>
    /// Caps the reported count at the maximum even if the list returned by GetGadgets was grown
    /// from outside.
    /// </summary>
    public int GetGadgetCount() {
        if (_gadgets.Count > GetMaxGadgetCount()) {
            return GetMaxGadgetCount();
        } else {
            return _gadgets.Count;
        }
    }

    /// <summary>
    /// Only the list's own bounds check applies, so an index at or past the list's count throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public VirtualGoodData GetGadget(int ndx) {
        return _gadgets[ndx];
    }

    /// <summary>
    /// Returns the live list, not a copy, so changes made by callers affect the loadout.
    /// </summary>
    public List<VirtualGoodData> GetGadgets() {
        return _gadgets;
    }

    /// <summary>
    /// Duplicates are ignored; when the list is full, the oldest gadget is dropped first, e.g. [A,
    /// B] plus C becomes [B, C].
    /// </summary>
    public void EquipGadget(VirtualGoodData gadget) {
        if (!_gadgets.Contains(gadget)) {
            if (_gadgets.Count + 1 > GetMaxGadgetCount()) {
                _gadgets.Remove(_gadgets[0]);
            }

            _gadgets.Add(gadget);
        }
            
    }

    public void UnequipGadget(VirtualGoodData gadget) {
        if (_gadgets.Contains(gadget)) {
            _gadgets.Remove(gadget);
        }
    }



    public void SetItemFocus(VirtualGoodData focus) {
        _focus = focus;
    }
    public VirtualGoodData GetItemFocus() {
        return _focus;
    }
}
