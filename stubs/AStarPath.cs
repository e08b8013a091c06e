using UnityEngine;

// Stand-in for an A* pathfinding asset's path follower: with no obstacles here, the path to a
// position is straight, so its next waypoint is that position.
public class AStarPath : MonoBehaviour
{
	public void TargetPosition(Vector3 position)
	{
		SendMessage("CurrentWaypoint", position, SendMessageOptions.DontRequireReceiver);
	}
}
