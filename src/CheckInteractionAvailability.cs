/*
 * Decides whether a weapon-use interaction on this object can be used with the weapon its source
 * has selected, and sets the interaction's availability and short message. OnEnable hooks OnCheck
 * to the availability event of every ObjectInteraction on the GameObject, and OnDisable unhooks
 * it. Characters need a weapon in the "gun" group and objects with a LightHandler need one in the
 * "emp" group. After that, _CheckWeaponBasics checks ammo and range.
 */
using FenmeLin.MultiTag;
using UnityEngine;

public class CheckInteractionAvailability : MonoBehaviour {
    private const string NEED_WEAPON     = "need to select weapon";
    private const string NEED_EMP_WEAPON = "need to select emp";
    private const string OUT_OF_AMMO     = "out of ammo";
    private const string OUT_OF_RANGE    = "out of range";
    private const string LINE_OF_SIGHT   = "no clear shot";

    /// <summary>
    /// Found on the first enable and then reused, so interactions added later are never subscribed.
    /// </summary>
    private ObjectInteraction[] _ois;

    // Use this for initialization
    private void Start () {}

    private void OnEnable() {
        if (_ois == null) {
            _ois = gameObject.GetComponents<ObjectInteraction>();
        }

        foreach (var oi in _ois) {
            oi.OnCheckAvailibility += OnCheck;
        }
    }

    private void OnDisable() {
        // Unsubscribing matches OnEnable, so enabling again doesn't add OnCheck a second time.
        foreach (var oi in _ois) {
            oi.OnCheckAvailibility -= OnCheck;
        }
    }
    
	// Update is called once per frame
	private void Update() {
    }
    
    /// <summary>
    /// The target is Available only with ammo left and within range, and a range of zero or less
    /// means no limit. For example, range 10 at distance 12 gives OUT_OF_RANGE and
    /// AvailableDisabled.
    /// </summary>
    private void _CheckWeaponBasics(ObjectInteraction target, CharacterItem ci) {
        if (ci.GetWeaponRemainingAmmo() > 0) {
            // check if weapon is in range
            if (ci.weaponRange <= 0 || ci.weaponRange >= Vector3.Distance(ci.transform.position, target.transform.position)) {
                target.SetAvailibility(ObjectInteraction.AvailabilityState.Available);
            } else {
                target.shortMessage = OUT_OF_RANGE;
                target.SetAvailibility(ObjectInteraction.AvailabilityState.AvailableDisabled);
            }
        } else {
            target.shortMessage = OUT_OF_AMMO;
            target.SetAvailibility(ObjectInteraction.AvailabilityState.AvailableDisabled);
        }
    }

    private void OnCheck(ObjectInteraction target) {
        // Cleared first. Interactions that aren't UseWeaponInteraction keep the empty message, and
        // their availability is left unchanged.
        target.shortMessage = string.Empty;
        
        if (target is UseWeaponInteraction) {
            var player = target.GetSource().GetComponent<CharacterControl>();
            var ci     = player.GetSelectedWeapon();
            // With no weapon selected, control falls through to the closing message below.
            if (ci != null) {
                
                if (CharacterUtil.IsCharacter(target.gameObject)) {

                    if (ci.group == "gun") {
                        _CheckWeaponBasics(target, ci);
                        return;
                    } else {
                        target.shortMessage = NEED_WEAPON;
                        target.SetAvailibility(ObjectInteraction.AvailabilityState.AvailableDisabled);
                        return;
                    }

                } else {
                    // A target that is neither a character nor has a LightHandler also falls
                    // through and gets NEED_WEAPON.
                    LightHandler lightHandler = target.gameObject.GetComponent<LightHandler> ();
                    if (lightHandler != null) {
                        
                        if (ci.group == "emp") {
                            _CheckWeaponBasics(target, ci);
                            return;
                        } else {
                            target.shortMessage = NEED_EMP_WEAPON;
                            target.SetAvailibility(ObjectInteraction.AvailabilityState.AvailableDisabled);
                            return;
                        }
                    }
                }
            }
            
            // if shouldve had a usewapon interaction but didnt, print appropriate message
            target.shortMessage = (target.gameObject.GetComponent<LightHandler> () != null) ? NEED_EMP_WEAPON : NEED_WEAPON;
            target.SetAvailibility(ObjectInteraction.AvailabilityState.AvailableDisabled);
        }
    }
}
