/*
 * Checks VehicleAI's choices of direction and speed in scenes built by Scene. Driver, added where
 * a test needs motion, moves the object along that direction at that speed; elsewhere the vehicle
 * stays where it was built. Vehicle builds an inactive vehicle with walk 3, run 6 and eyes tagged
 * for its side, Wall adds an active obstacle after Load, and Heads checks the speed exactly and
 * the direction to within 10° of a point.
 */
using UnityEngine;
using Xunit;

// Drives a vehicle as its controller would: along the AI's direction at its speed
public class Driver : MonoBehaviour {
	/// <summary>
	/// LateUpdate runs after every Update, so it moves by what the AI chose this frame; turning is
	/// skipped when the direction is shorter than 0.1, since a zero vector gives no facing.
	/// </summary>
	void LateUpdate() {
		VehicleAI ai = GetComponent<VehicleAI>();
		transform.position += ai.direction.normalized * ai.speed * Time.deltaTime;
		if (ai.direction.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(ai.direction);
	}
}

public class VehicleAITests {
	static VehicleAI Vehicle(Scene s, Vector3 position, string side = "Enemy") {
		GameObject g = s.Add("Vehicle", position);
		g.AddComponent<AudioSource>();
		VehicleAI ai = g.AddComponent<VehicleAI>();
		ai.walkSpeed = 3;
		ai.runSpeed = 6;
		ai.lookFrom = s.Add("Eyes", position + Vector3.up, g.transform).transform;
		ai.lookFrom.gameObject.AddComponent<BoxCollider>();
		ai.lookFrom.tag = side;
		return ai;
	}

	static GameObject Wall(Scene s, Vector3 position, Vector3 size) {
		GameObject wall = s.Add("Wall", position);
		wall.AddComponent<BoxCollider>().size = size;
		wall.SetActive(true);
		return wall;
	}

	/// <summary>
	/// The speed must match exactly, so walk 3, run 6 or a stop at 0.
	/// </summary>
	static bool Heads(VehicleAI ai, Vector3 position, float speed) =>
		ai.speed == speed && Vector3.Angle(ai.direction, position - ai.transform.position) < 10;

	[Theory]
	[InlineData(VehiclePathType.None)]
	[InlineData(VehiclePathType.Internal)]
	[InlineData(VehiclePathType.AStar)]
	public void PatrolDrivesAlongTheWaypointsAndIdlesAtEach(VehiclePathType pathType) {
		var s = new Scene(true);
		s.player.transform.position = new Vector3(0, 0, -500);
		AutoWayPoint a = s.Waypoint(10, 0.5f, 0), b = s.Waypoint(10, 0.5f, 10);
		VehicleAI vehicle = Vehicle(s, Vector3.zero);
		vehicle.usePathfinding = pathType;
		if (pathType == VehiclePathType.Internal) vehicle.gameObject.AddComponent<NavMeshAgent>();
		if (pathType == VehiclePathType.AStar) vehicle.gameObject.AddComponent<AStarPath>();
		s.Load();
		// Without a Driver the vehicle stays put and only its choice of direction is checked.
		PlayerLoop.Run(0.1f);
		Assert.True(Heads(vehicle, a.transform.position, 3));
		vehicle.gameObject.AddComponent<Driver>();
		vehicle.enabled = false;
		vehicle.enabled = true;
		// a is 10 m away, about 3.3 s at walk speed. The vehicle must stop there before turning to
		// b, stay stopped for 0.5 s, and head for b within 1.5 s, past the 1 s pauseTime.
		Assert.True(Scene.Until(() => vehicle.speed == 0 || Heads(vehicle, b.transform.position, 3), 4));
		Assert.Equal(0, vehicle.speed);
		PlayerLoop.Run(0.5f);
		Assert.Equal(0, vehicle.speed);
		Assert.True(Scene.Until(() => Heads(vehicle, b.transform.position, 3), 1.5f));
	}

	[Fact]
	public void AttacksThePlayerInSightAndCallsTheOthers() {
		var s = new Scene(true);
		s.player.transform.position = new Vector3(0, 0, 20);
		VehicleAI vehicle = Vehicle(s, Vector3.zero), mate = Vehicle(s, new Vector3(-30, 0, 0));
		mate.receiveEnemies = true;
		vehicle.detectionSound = new[] { Scene.Clip("there", 0.1f) };
		vehicle.playerDeadSound = new[] { Scene.Clip("got him", 0.1f) };
		s.Load();
		// The wall runs along z at x -20, between the mate at x -30 and the player, so the mate
		// gets the target only through receiveEnemies.
		Wall(s, new Vector3(-20, 1, 0), new Vector3(1, 4, 100));
		Transform player = s.player.transform;
		PlayerLoop.Run(0.1f);
		Assert.True(Heads(vehicle, player.position, 6));
		Assert.True(Scene.Until(() => mate.target == player, 1.2f));
		// The vehicle stays at the origin: with the player 3 m off it stops while facing him, and
		// at 1.5 m it drives toward (0, 0, -1.5), away from him at full speed.
		player.position = new Vector3(0, 0, 3);
		PlayerLoop.Run(0.1f);
		Assert.True(Heads(vehicle, player.position, 0));
		player.position = new Vector3(0, 0, 1.5f);
		PlayerLoop.Run(0.1f);
		Assert.True(Heads(vehicle, -player.position, 6));
		player.position = new Vector3(0, 0, 20);
		// Behind the wall the player is out of sight, yet the vehicle still heads for him at run
		// speed.
		GameObject wall = Wall(s, new Vector3(0, 1, 10), new Vector3(10, 4, 1));
		PlayerLoop.Run(0.5f);
		Assert.True(Heads(vehicle, player.position, 6) && !vehicle.CanSeeTarget(player, 50));
		wall.SetActive(false);
		PlayerLoop.Run(0.2f);
		s.player.Die(null);
		PlayerLoop.Run(0.5f);
		Assert.Equal(vehicle.playerDeadSound[0], vehicle.GetComponent<AudioSource>().clip);
		Assert.False(vehicle.wasDetected);
	}

	[Fact]
	public void FleesAlongTheWaypointsAwayFromTheTargetUntilItIsOutOfSight() {
		var s = new Scene(true);
		Transform player = s.player.transform;
		player.position = new Vector3(0, 0, -10);
		s.Waypoint(0, 0.5f, 2);
		s.Waypoint(0, 0.5f, 20);
		s.Waypoint(5, 0.5f, 25);
		s.Waypoint(0, 0.5f, -20);
		VehicleAI vehicle = Vehicle(s, Vector3.zero);
		vehicle.fleeProbability = 1;
		vehicle.minFleeTime = 1;
		s.Load();
		// The player starts 10 m away; the flee must run at 6 within 30° of straight away from
		// him, then fall back to walk speed once he is far off.
		PlayerLoop.Run(0.1f);
		Assert.True(vehicle.speed == 6 && Vector3.Angle(vehicle.direction, vehicle.transform.position - player.position) < 30);
		player.position = new Vector3(0, 0, -500);
		Assert.True(Scene.Until(() => vehicle.speed == 3, 2));
	}

	[Fact]
	public void FleeingFromAFarTargetPicksTheWaypointMostAwayFromHim() {
		var s = new Scene(true);
		s.player.transform.position = new Vector3(0, 0, -15);
		s.Waypoint(0, 0.5f, 0);
		s.Waypoint(-5, 0.5f, -10);
		AutoWayPoint away = s.Waypoint(5, 0.5f, -5);
		VehicleAI vehicle = Vehicle(s, new Vector3(0, 0, 0.5f));
		vehicle.fleeProbability = 1;
		s.Load();
		// Beside the waypoint it starts next to, away is about 11.2 m from the player at (0, 0,
		// -15) and (-5, 0.5, -10) about 7.1 m.
		PlayerLoop.Run(0.1f);
		Assert.True(Heads(vehicle, away.transform.position, 6));
	}

	[Fact]
	public void PicksTheWaypointAheadOrInDangerTheClosestAboveTheWater() {
		var s = new Scene(true);
		s.water.waterLevel = 0;
		AutoWayPoint a = s.Waypoint(0, 0.5f, 0), ahead = s.Waypoint(0, 0.5f, 10), behind = s.Waypoint(3, 0.5f, -10);
		s.Waypoint(2, -1, 1);
		VehicleAI vehicle = Vehicle(s, new Vector3(2, 0, 1));
		s.Load();
		PlayerLoop.Step();
		// Stopping the vehicle's coroutines leaves PickNextWaypoint as the only thing choosing.
		vehicle.StopAllCoroutines();
		vehicle.transform.rotation = Quaternion.LookRotation(Vector3.forward);
		Assert.Equal(ahead, vehicle.PickNextWaypoint(a));
		vehicle.transform.rotation = Quaternion.LookRotation(-Vector3.forward);
		Assert.Equal(behind, vehicle.PickNextWaypoint(a));
		// In danger from behind, a at about 2.3 m is the closest waypoint above the water; the one
		// at y -1 is nearer, but under the water.
		vehicle.danger = true;
		Assert.Equal(a, vehicle.PickNextWaypoint(behind));
	}

	[Fact]
	public void AFriendlyVehicleGoesWithThePlayerAndAttacksEnemies() {
		var s = new Scene(true);
		VehicleAI vehicle = Vehicle(s, new Vector3(0, 0, 20), "Friend");
		vehicle.gameObject.AddComponent<Driver>();
		s.Load();
		// Driven toward the player, the friendly vehicle must halt between 8 and 10 m from him.
		Assert.True(Scene.Until(() => vehicle.speed == 0, 4));
		float distance = Vector3.Distance(vehicle.transform.position, s.player.transform.position);
		Assert.True(distance < 10 && distance > 8);
		s.player.transform.position = new Vector3(15, 0, -5);
		Assert.True(Scene.Until(() => Heads(vehicle, s.player.transform.position, 3), 0.5f));
		// The enemy is added after Load, so it is activated by hand.
		GameObject enemy = s.Add("Enemy", new Vector3(20, 1, 0));
		enemy.tag = "Enemy";
		enemy.AddComponent<BoxCollider>();
		enemy.SetActive(true);
		Assert.True(Scene.Until(() => vehicle.target == enemy.transform, 0.5f));
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void APlayerHittingAFriendlyVehicleOnPurposeSetsItsFriendsOnHim(bool inFight) {
		var s = new Scene(true);
		s.player.transform.position = new Vector3(0, 0, -40);
		VehicleAI vehicle = Vehicle(s, Vector3.zero, "Friend"), mate = Vehicle(s, new Vector3(10, 0, 0), "Friend");
		s.Load();
		PlayerLoop.Step();
		// The hit makes the mate target the player only when LevelStatus.fight is false.
		LevelStatus.fight = inFight;
		vehicle.DamageEnemy(s.player.transform);
		PlayerLoop.Run(1.1f);
		Assert.Equal(!inFight, mate.target == s.player.transform);
	}

	[Fact]
	public void OrdersAndMessagesSteerIt() {
		var s = new Scene(true);
		s.player.transform.position = new Vector3(0, 0, -500);
		AutoWayPoint a = s.Waypoint(5, 0.5f, 0), b = s.Waypoint(5, 0.5f, 10);
		VehicleAI vehicle = Vehicle(s, new Vector3(-5, 0, 0));
		GameObject enemy = s.Add("Target", new Vector3(-20, 1, 0));
		enemy.AddComponent<BoxCollider>();
		s.Load();
		PlayerLoop.Step();
		// a is 10 m off and b about 14.1 m; after NextWaypoint the vehicle must head for b at walk
		// speed.
		vehicle.NextWaypoint();
		PlayerLoop.Run(0.1f);
		Assert.True(Heads(vehicle, b.transform.position, 3));
		vehicle.minFleeTime = 1;
		vehicle.SendMessage("Danger");
		PlayerLoop.Run(0.1f);
		Assert.True(vehicle.danger && vehicle.speed == 6);
		Assert.True(Scene.Until(() => !vehicle.danger, 2));
		// The target has no Enemy tag, yet ForceEnemy makes it the vehicle's target within 1.1 s.
		vehicle.SendMessage("ForceEnemy", enemy.transform);
		PlayerLoop.Run(1.1f);
		Assert.True(vehicle.target == enemy.transform && Heads(vehicle, enemy.transform.position, 6));
		// After Disable and Detonate the vehicle keeps the direction and speed it had, toward the
		// target's old place at (-20, 1, 0), though the target has moved to x 20.
		vehicle.SendMessage("Disable");
		vehicle.SendMessage("Detonate");
		enemy.transform.position = new Vector3(20, 1, 0);
		PlayerLoop.Run(0.5f);
		Assert.True(Heads(vehicle, new Vector3(-20, 1, 0), 6));
	}
}
