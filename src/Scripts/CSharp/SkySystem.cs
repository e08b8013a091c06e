/*
 * Holds sky fog and light colours, finding a SkySounds child at Awake when none was assigned.
 */
using UnityEngine;

[AddComponentMenu("Shooter Engine/Environment/Sky System")]
public class SkySystem : MonoBehaviour {
	public Color currentFogColor = Color.gray;
	public Color currentAmbientLight = Color.white;
	public SkySounds soundsScript;

	public void Awake() {
		if (soundsScript == null) soundsScript = GetComponentInChildren<SkySounds>();
	}
}
