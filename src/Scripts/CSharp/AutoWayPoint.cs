using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Shooter Engine/Misc/Auto Way Point")]
public class AutoWayPoint : MonoBehaviour {
	public List<AutoWayPoint> connected = new List<AutoWayPoint>();
	public float pauseTime = 3f;	//	The seconds an AI waits at this waypoint
	public string groupName = "Shared";	//	The AIs of this group name walk to this waypoint

	//	Connects itself to every waypoint of its group in sight
	public void Start() {
		foreach (AutoWayPoint other in FindObjectsOfType<AutoWayPoint>()) {
			if (other == this || other.groupName != groupName || connected.Contains(other)) continue;
			if (!Physics.Linecast(transform.position, other.transform.position)) connected.Add(other);
		}
	}
}
