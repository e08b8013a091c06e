using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Shooter Engine/Player/Recruit Friend")]
public class RecruitFriend : MonoBehaviour {
	public float recruitDistance = 10f;	//	The distance a dismissed friend keeps from the player
	[HideInInspector] public List<FriendlyAI> recruitedFriends;
	[HideInInspector] public bool activated;
}
