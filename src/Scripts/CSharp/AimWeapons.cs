/*
 * Holds an aiming switch and an optional custom target transform for a character's weapons.
 */
using UnityEngine;

[System.Serializable]
public class CustomTargetSettings {
	public Transform customTarget;
}

[AddComponentMenu("Shooter Engine/Weapons/Aim Weapons")]
public class AimWeapons : MonoBehaviour {
	public bool on;
	public CustomTargetSettings customTargetSettings;
}
