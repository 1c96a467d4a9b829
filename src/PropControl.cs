using System;
using UnityEngine;

/// <summary>
/// Marks an object as a prop and passes weapon hits on to its listeners (e.g. LightHandler).
/// </summary>
public class PropControl : MonoBehaviour {
	/** Raised with the damage when a weapon hits the prop */
	public event Action<int> OnHit;

	void OnWeaponHit(int damage) {
		if (OnHit != null) OnHit(damage);
	}
}
