/*
 * Builds a small test level from UnityEngine objects, runs it frame by frame and prints a status
 * line every 50 frames. Add keeps each root object inactive and in the level list until all its
 * components and fields are set, so Awake and OnEnable see the finished setup when the final loop
 * activates them. Children stay active and wake with their root. Main forces the player's walk
 * each frame, moves the vehicle by the direction and speed its AI leaves, then fades to Level2 and
 * prints what was loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The start: plays Unity's part. It builds one small level as a scene load would (objects built
// inactive, their fields set, then activated, LevelStatus last), runs it while the player walks a
// fixed route, and last fades to the next level.
static class Program {
	/// <summary>
	/// Roots made by Add, in creation order; the activation loop walks this order, so a later entry
	/// wakes after every earlier one is active.
	/// </summary>
	static readonly List<GameObject> level = new List<GameObject>();

	/// <summary>
	/// Position is set after parenting, so x, y, z are world coordinates for children too; a child
	/// stays out of the level list and keeps its default active state, so it wakes only when its
	/// root is activated.
	/// </summary>
	static GameObject Add(string name, float x, float y, float z, Transform parent = null) {
		var g = new GameObject(name);
		if (parent == null) {
			// Inactive so AddComponent does not call Awake yet; it wakes a behaviour at once only
			// when the object is active in the hierarchy.
			g.SetActive(false);
			level.Add(g);
		} else g.transform.parent = parent;
		g.transform.position = new Vector3(x, y, z);
		return g;
	}

	/// <summary>
	/// Without trigger set, the box is solid and blocks movement.
	/// </summary>
	static BoxCollider Box(GameObject g, float x, float y, float z, bool trigger = false) {
		BoxCollider box = g.AddComponent<BoxCollider>();
		box.size = new Vector3(x, y, z);
		box.isTrigger = trigger;
		return box;
	}

	static void Main() {
		// Its Awake marks the object DontDestroyOnLoad, so it survives the final level load.
		GameStatus game = Add("Game", 0, 0, 0).AddComponent<GameStatus>();
		game.levels = new[] { new GameLevel { level = "Level2", additionalLevel = "Level2 extras" } };
		Box(Add("Ground", 0, -0.5f, 0), 60, 1, 60);
		Box(Add("Pool floor", 0, -3.5f, 45), 60, 1, 30);
		GameObject surface = Add("Water surface", 0, -0.5f, 45);
		surface.tag = "Water";
		surface.layer = 4;
		Box(surface, 60, 0.02f, 30, true);
		UnderwaterEffects underwater = Add("Water", 0, -0.5f, 45).AddComponent<UnderwaterEffects>();
		// Matches the surface's height of -0.5.
		underwater.waterLevel = -0.5f;

		GameObject p = Add("Player", 0, 0, 0);
		p.tag = "Player";
		p.AddComponent<CharacterController>().center = new Vector3(0, 1, 0);
		CharacterMotor motor = p.AddComponent<CharacterMotor>();
		p.AddComponent<AudioSource>();
		p.AddComponent<TPSAnimation>();
		p.AddComponent<RecruitFriend>();
		p.AddComponent<Player>().playerWeapons = Add("Weapons", 0, 1.5f, 0, p.transform);
		GameObject cam = Add("Camera", 0, 1.6f, 0, p.transform);
		cam.AddComponent<Camera>();
		cam.AddComponent<AudioSource>();
		WaterInteractions water = p.AddComponent<WaterInteractions>();
		// Bit 4 (value 16) selects only layer 4, the layer given to the water surface.
		water.waterLayers = 1 << 4;
		water.movementContainer = Add("Ripples", 0, 0, 0, p.transform).transform;
		water.movementContainer.gameObject.AddComponent<AudioSource>();
		water.standingContainer = Add("Still ripples", 0, 0, 0, p.transform).transform;
		water.jumpParticle = Add("Splash", 0, 0, 0);
		water.jumpParticle.AddComponent<AudioSource>();

		foreach (Vector3 at in new[] { new Vector3(10, 0.5f, 0), new Vector3(10, 0.5f, 20), new Vector3(-10, 0.5f, 20) })
			Add("Waypoint", at.x, at.y, at.z).AddComponent<AutoWayPoint>();

		GameObject f = Add("Friend", 4, 0, 6);
		f.AddComponent<CharacterController>().center = new Vector3(0, 1, 0);
		f.AddComponent<CharacterDamage>();
		f.AddComponent<AudioSource>();
		f.AddComponent<AIAnimation>().hasWeapon = true;
		FriendlyAI friend = f.AddComponent<FriendlyAI>();
		friend.lookFrom = Add("Eyes", 4, 1.6f, 6, f.transform).transform;
		friend.lookFrom.tag = "Friend";
		Box(friend.lookFrom.gameObject, 0.3f, 0.3f, 0.3f);
		GameObject rifle = Add("Rifle", 4.3f, 1.4f, 6.3f, f.transform);
		rifle.AddComponent<UniversalWeapon>();
		rifle.AddComponent<AimWeapons>();
		f.AddComponent<AIWeapons>();

		GameObject v = Add("Vehicle", -20, 0, 45);
		v.AddComponent<AudioSource>();
		VehicleAI vehicle = v.AddComponent<VehicleAI>();
		vehicle.walkSpeed = 2;
		vehicle.runSpeed = 4;
		vehicle.lookFrom = Add("Turret", -20, 1, 45, v.transform).transform;
		vehicle.lookFrom.tag = "Enemy";
		Box(vehicle.lookFrom.gameObject, 2, 2, 2);

		GameObject pad = Add("Jump pad", 0, 0, 15);
		Box(pad, 2, 0.5f, 2, true);
		pad.AddComponent<AudioSource>();
		pad.AddComponent<Jumppad>().trampoline = false;
		Ladder ladder = Add("Ladder", 20, 0, 10).AddComponent<Ladder>();
		ladder.ladderTop = Add("Ladder top", 20, 4, 10, ladder.transform);
		// Reset is called directly, as the editor does when the component is added.
		Add("Death zone", 0, -20, 0).AddComponent<InstantDeathCollider>().Reset();
		GameObject statue = Add("Statue", 0, 1, 58);
		statue.AddComponent<Renderer>();
		Box(statue, 1, 2, 1);
		statue.AddComponent<LevelOfDetail>().activeDistance = 30;
		GameObject filter = Add("Filter", -15, 0, 0);
		Box(filter, 4, 4, 4, true);
		filter.AddComponent<IgnoreCollisionByTag>().Reset();

		// Added after every other root so it wakes last: its Awake uses FindObjectOfType, which
		// sees only active objects, so anything activated after it would be missed.
		Add("Level", 0, 0, 0).AddComponent<LevelStatus>();
		foreach (GameObject g in level) g.SetActive(true);

		// 900 frames of 0.02 s run for 18 s of game time.
		for (int frame = 1; frame <= 900; frame++) {
			// At 3 units a second the player passes the ground's edge at z 30 and stops at z 34 in
			// the pool after about 11 s (567 frames); the vertical part is kept so gravity from
			// CharacterMotor keeps building.
			motor.velocity = new Vector3(0, motor.velocity.y, p.transform.position.z < 34 ? 3 : 0);
			PlayerLoop.Step();
			// The vehicle's position is advanced here from the AI's chosen direction; a zero
			// direction normalizes to zero, so a stopped vehicle stays put.
			v.transform.position += vehicle.direction.normalized * vehicle.speed * Time.deltaTime;
			// Every 50th frame prints a line, once per second of game time.
			if (frame % 50 != 0) continue;
			// States are tested from most to least specific, so a player under water is never
			// reported as wading.
			string player = water.underWater ? "under water" : water.inWater ? "wading" : motor.grounded ? "walking" : "in the air";
			string mate = friend.wasDetected ? "fighting" : friend.playerDetected ? "following the player" : friend.idle ? "waiting" : "patrolling";
			string enemy = vehicle.wasDetected ? "attacking" : vehicle.speed > 0 ? "patrolling" : "waiting";
			Console.WriteLine($"{Time.time,4:F0} s  player {p.transform.position} {player}  friend {f.transform.position} {mate}  vehicle {v.transform.position} {enemy}");
		}
		LevelLoadFade.FadeAndLoadLevel("Level2", Color.black, 0.5f);
		// 1.5 s is 75 frames, leaving time for the 0.5 s fade and the load before the result is
		// printed.
		PlayerLoop.Run(1.5f);
		Console.WriteLine($"loaded level {Application.loadedLevelName} with {string.Join(", ", Application.additiveLevels)}");
	}
}
