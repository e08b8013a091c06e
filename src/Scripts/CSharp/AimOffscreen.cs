using UnityEngine;

//	Holds what the AI sets for the animation rig
[AddComponentMenu("Shooter Engine/Enemy/Aim Offscreen")]
public class AimOffscreen : MonoBehaviour {
	[HideInInspector] public Transform target;
}
