using UnityEngine;

[System.Serializable]
public class HeadLookSegment {
	public float effect = 1f;
	public bool useForAiming;
}

//	Holds what the AI sets for the animation rig
[AddComponentMenu("Shooter Engine/Enemy/Head Look Controller")]
public class HeadLookController : MonoBehaviour {
	public HeadLookSegment[] segments;
	[HideInInspector] public Transform targetTransform;
}
