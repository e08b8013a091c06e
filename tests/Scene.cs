using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// the engine's state is static: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Builds a scene as a scene load does: its objects are made inactive, their fields set, then activated
// in order. A level has ground at y 0, a camera, a player and water (UnderwaterEffects), and its
// LevelStatus comes last.
public class Scene {
	/// <summary>
	/// Only inactive roots are kept; Load activates them in the order they were added.
	/// </summary>
	readonly List<GameObject> roots = new List<GameObject>();
	readonly bool level;
	public Player player;
	public CharacterMotor motor;
	public Transform cam;
	public UnderwaterEffects water;

	public Scene(bool level = false) {
		// The engine and game state is static, so every test starts by clearing what the previous
		// one left.
		PlayerLoop.Clear();
		GameStatus.fade = GameStatus.isAdShown = LevelStatus.fight = false;
		GameStatus.enableWaterEffects = GameStatus.enableEffects = true;
		GameStatus.currQuestIndex = -1;
		GameStatus.addLevel = GameStatus.currAddLevel = "";
		PlayerSpeech.enemy = null;
		this.level = level;
		if (!level) return;
		// The ground's top face lies at y 0.
		Add("Ground", new Vector3(0, -0.5f, 0)).AddComponent<BoxCollider>().size = new Vector3(400, 1, 400);
		cam = Add("Camera", new Vector3(0, 1.6f, 0)).transform;
		cam.gameObject.AddComponent<Camera>();
		cam.gameObject.AddComponent<AudioSource>();
		GameObject p = Add("Player", new Vector3(0, 0, 0));
		p.tag = "Player";
		p.AddComponent<CharacterController>().center = new Vector3(0, 1, 0);
		motor = p.AddComponent<CharacterMotor>();
		p.AddComponent<AudioSource>();
		p.AddComponent<TPSAnimation>();
		p.AddComponent<RecruitFriend>();
		player = p.AddComponent<Player>();
		player.playerWeapons = Add("Weapons", new Vector3(0, 1.5f, 0), p.transform);
		water = Add("Water", new Vector3(0, -20, 0)).AddComponent<UnderwaterEffects>();
		// Water sits far below, so no waypoint counts as under water unless a test raises
		// waterLevel.
		water.waterLevel = -20;
	}

	public GameObject Add(string name, Vector3 position = default, Transform parent = null) {
		var g = new GameObject(name);
		// Roots start inactive so their components wake only at Load, after the test has set their
		// fields. Objects added after Load stay inactive until activated, as Wall does.
		if (parent == null) {
			g.SetActive(false);
			roots.Add(g);
		} else g.transform.parent = parent;
		g.transform.position = position;
		return g;
	}

	public AutoWayPoint Waypoint(float x, float y, float z) {
		AutoWayPoint waypoint = Add("Waypoint", new Vector3(x, y, z)).AddComponent<AutoWayPoint>();
		// The patrol tests time their assertions against this 1 s pause.
		waypoint.pauseTime = 1;
		return waypoint;
	}

	/// <summary>
	/// Samples equal 44100 times seconds, so 0.5 s gives 22050.
	/// </summary>
	public static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);

	// steps the frame loop until the condition holds, for that long at most
	public static bool Until(Func<bool> condition, float seconds) {
		// The condition is checked after each step. The time covered can overrun seconds by up to
		// one deltaTime.
		for (float t = 0; t < seconds; t += Time.deltaTime) {
			PlayerLoop.Step();
			if (condition()) return true;
		}
		return false;
	}

	public Scene Load() {
		// LevelStatus is added last, so it activates after every other root.
		if (level) Add("Level").AddComponent<LevelStatus>();
		foreach (GameObject g in roots) g.SetActive(true);
		return this;
	}
}

// Records the messages that reach its object
public class Received : MonoBehaviour {
	public readonly List<string> names = new List<string>();
	void OnTriggerStay(Collider other) { names.Add("Stay " + other.name); }
	void PlayDamageAnim(DamageInfo damageInfo) { names.Add("PlayDamageAnim"); }
	void Fire() { names.Add("Fire"); }
}
