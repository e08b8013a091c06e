/*
 * Tracks a character's hit points and death; Detonate kills outright and passes the DamageInfo on.
 */
using UnityEngine;

[AddComponentMenu("Shooter Engine/Damage/Character Damage")]
public class CharacterDamage : MonoBehaviour {
	public float hitPoints = 100f;
	[HideInInspector] public bool isDead;
	[HideInInspector] public bool isRagdoll;
	[HideInInspector] public bool underWater;

	//	The character dies, and its animation is told how
	public void Detonate(DamageInfo damageInfo) {
		hitPoints = 0;
		isDead = true;
		// DontRequireReceiver means no error is logged when nothing handles PlayDamageAnim.
		SendMessage("PlayDamageAnim", damageInfo, SendMessageOptions.DontRequireReceiver);
	}
}
