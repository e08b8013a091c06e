/*
 * Copies a prefab at a given position and rotation and activates the copy, even when the prefab
 * was inactive.
 */
using UnityEngine;

[AddComponentMenu("Shooter Engine/Misc/Spawner")]
public class Spawner : MonoBehaviour {
	public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation) {
		GameObject copy = (GameObject)Instantiate(prefab, position, rotation);
		copy.SetActive(true);
		return copy;
	}
}
