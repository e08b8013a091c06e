using UnityEngine;

[AddComponentMenu("Shooter Engine/Damage/Damage Receiver")]
public class DamageReceiver : MonoBehaviour {
	//	The machine blows up
	public void Detonate() {
		Destroy(gameObject);
	}
}
