using UnityEngine;

[AddComponentMenu("Shooter Engine/Player/TPS Animation")]
public class TPSAnimation : MonoBehaviour {
	public bool crouch;	//	The player is crouching
	public Jumping tpsJumping;
}
