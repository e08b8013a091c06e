using UnityEngine;

[AddComponentMenu("Shooter Engine/Player/Player Speech")]
public class PlayerSpeech : MonoBehaviour {
	public static Transform enemy;	//	The enemy the player is talking about
}
