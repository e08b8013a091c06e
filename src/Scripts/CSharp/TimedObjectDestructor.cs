using UnityEngine;

[AddComponentMenu("Shooter Engine/Misc/Timed Object Destructor")]
public class TimedObjectDestructor : MonoBehaviour {
	public float timeOut = 1f;	//	The seconds from its start to its object's end, whenever it is set
	float age;

	public void Update() {
		age += Time.deltaTime;
		if (age >= timeOut) Destroy(gameObject);
	}
}
