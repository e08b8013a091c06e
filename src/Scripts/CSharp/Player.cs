using UnityEngine;

[AddComponentMenu("Shooter Engine/Player/Player")]
public class Player : MonoBehaviour {
	public GameObject playerWeapons;	//	The player's weapons
	[HideInInspector] public Transform playerTransform;
	[HideInInspector] public GameObject playerObject;
	[HideInInspector] public FPSAnimation fpsAnim;
	[HideInInspector] public TPSAnimation tpsAnim;
	[HideInInspector] public RecruitFriend recruitFriend;

	public void Awake() {
		playerTransform = transform;
		playerObject = gameObject;
		fpsAnim = GetComponentInChildren<FPSAnimation>();
		tpsAnim = GetComponentInChildren<TPSAnimation>();
		recruitFriend = GetComponentInChildren<RecruitFriend>();
	}

	//	A dead player leaves the level: the AIs take an inactive target for dead
	public void Die(DamageInfo damageInfo) {
		gameObject.SetActive(false);
	}
}
