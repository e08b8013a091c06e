/*
 * Gathers the level's shared references into static fields at Awake, so other scripts reach the
 * camera, player, water, sky and waypoints without searching. The searches see only active
 * objects, so it must wake after the rest of the level is active. FindClosest then picks the
 * nearest waypoint of a group from the cached list.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Intro {
	public GUITexture progressBarGUI;
	public Rect originalPixelRect;
	public float guiMult = 1f;
	public GUISkin introGuiSkin;
	public Color introGuiColor = Color.white;
	public string loadingTextGuiStyle;
}

[AddComponentMenu("Shooter Engine/Misc/Level Status")]
public class LevelStatus : MonoBehaviour {
	public static Transform currCamera;
	public static Player player;
	public static List<AutoWayPoint> waypoints = new List<AutoWayPoint>();
	public static UnderwaterEffects underwaterScript;
	public static SkySystem skySystem;
	public static bool fight;
	public Intro intro;	//	The loading screen settings when there is no game status

	//	The level's objects are built before it, as a scene load does
	public void Awake() {
		// Takes the first camera found; with none, currCamera is null.
		Camera levelCamera = (Camera)FindObjectOfType(typeof(Camera));
		currCamera = levelCamera != null ? levelCamera.transform : null;
		player = (Player)FindObjectOfType(typeof(Player));
		underwaterScript = (UnderwaterEffects)FindObjectOfType(typeof(UnderwaterEffects));
		skySystem = (SkySystem)FindObjectOfType(typeof(SkySystem));
		waypoints = new List<AutoWayPoint>(FindObjectsOfType<AutoWayPoint>());
	}

	public static AutoWayPoint FindClosest(Vector3 position, string group) {
		AutoWayPoint closest = null;
		float distance = Mathf.Infinity;
		for (int i = 0; i < waypoints.Count; i++) {
			// A null test also skips waypoints destroyed since Awake.
			if (waypoints[i] == null || waypoints[i].groupName != group) continue;
			float curDistance = Vector3.Distance(waypoints[i].transform.position, position);
			// Strict less-than keeps the earlier waypoint on a tie; with waypoints at 3 and 3
			// units the first listed wins, and with no match in the group the result is null.
			if (curDistance < distance) {
				closest = waypoints[i];
				distance = curDistance;
			}
		}
		return closest;
	}
}
