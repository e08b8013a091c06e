using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[AddComponentMenu("Shooter Engine/Environment/Sky Sounds")]
public class SkySounds : MonoBehaviour {
	//	The sky's ambient sound is not heard under water
	public void SetInHouseEffect() {
		GetComponent<AudioSource>().mute = LevelStatus.underwaterScript.belowWater;
	}
}
