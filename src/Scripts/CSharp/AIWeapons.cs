/*
 * Collects at Awake every UniversalWeapon on the character and its children, inactive ones
 * included.
 */
using UnityEngine;

[AddComponentMenu("Shooter Engine/Weapons/AI Weapons")]
public class AIWeapons : MonoBehaviour {
	public int weaponIndex;
	[HideInInspector] public UniversalWeapon[] universalWeapons;

	public void Awake() {
		universalWeapons = GetComponentsInChildren<UniversalWeapon>(true);
	}
}
