/*
 * Holds the first-person jump flag that other scripts read and set.
 */
using UnityEngine;

[System.Serializable]
public class Jumping {
	public bool doJump;	//	The player is jumping
}

[AddComponentMenu("Shooter Engine/Player/FPS Animation")]
public class FPSAnimation : MonoBehaviour {
	public Jumping fpsJumping;
}
