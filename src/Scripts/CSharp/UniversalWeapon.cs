using UnityEngine;

[AddComponentMenu("Shooter Engine/Weapons/Universal Weapon")]
public class UniversalWeapon : MonoBehaviour {
	public bool shoot;	//	The weapon is firing
}
