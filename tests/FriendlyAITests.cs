/*
 * Exercises FriendlyAI in scenes built by Scene: each test places friends with Friend and enemies
 * with Enemy, activates everything with Load, then steps the frame loop through PlayerLoop and
 * Scene.Until and checks positions, flags, audio clips and the messages a Received component
 * records. The AI reads the parts Friend builds: a controller, CharacterDamage, AIAnimation with
 * walk 3 and run 6, an eyes child tagged Friend and a rifle child. Scene's constructor resets the
 * shared engine statics, and the assembly attribute in Scene.cs runs these tests one at a time.
 */
using UnityEngine;
using Xunit;

public class FriendlyAITests {
	/// <summary>
	/// Builds an inactive friend at position, centred 1 m up like the player. The Received on the
	/// rifle child logs each Fire message the weapon gets. armed sets AIAnimation.hasWeapon, and
	/// only the panic test builds one without a weapon.
	/// </summary>
	static FriendlyAI Friend(Scene s, Vector3 position, bool armed = true) {
		GameObject g = s.Add("Friend", position);
		g.AddComponent<CharacterController>().center = new Vector3(0, 1, 0);
		g.AddComponent<CharacterDamage>();
		g.AddComponent<AudioSource>();
		AIAnimation anim = g.AddComponent<AIAnimation>();
		anim.hasWeapon = armed;
		anim.aiMovement.walkSpeed = 3;
		anim.aiMovement.runSpeed = 6;
		FriendlyAI ai = g.AddComponent<FriendlyAI>();
		// The eyes sit 1.6 m above the feet; as a child they move with the friend and stay
		// inactive until Load activates its root.
		ai.lookFrom = s.Add("Eyes", position + new Vector3(0, 1.6f, 0), g.transform).transform;
		ai.lookFrom.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.3f;
		ai.lookFrom.tag = "Friend";
		GameObject weapon = s.Add("Rifle", position + new Vector3(0.3f, 1.4f, 0.3f), g.transform);
		weapon.AddComponent<UniversalWeapon>();
		weapon.AddComponent<AimWeapons>();
		weapon.AddComponent<Received>();
		g.AddComponent<AIWeapons>();
		return ai;
	}

	/// <summary>
	/// The enemy is raised 1 m, so its 2 m tall box spans y 0 to 2 and stands on the ground.
	/// </summary>
	static Transform Enemy(Scene s, Vector3 position) {
		GameObject enemy = s.Add("Enemy", position + Vector3.up);
		enemy.tag = "Enemy";
		enemy.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
		return enemy.transform;
	}

	static float Distance(Component a, Vector3 b) => Vector3.Distance(a.transform.position, b);

	/// <summary>
	/// Runs once per path type; the Internal and AStar cases add the agent component that type
	/// uses. The player is put 500 m away.
	/// </summary>
	[Theory]
	[InlineData(FriendlyPathType.None)]
	[InlineData(FriendlyPathType.Internal)]
	[InlineData(FriendlyPathType.AStar)]
	public void PatrolWalksTheConnectedWaypointsAndWaitsAtEach(FriendlyPathType pathType) {
		var s = new Scene(true);
		s.player.transform.position = new Vector3(0, 0, -500);
		AutoWayPoint a = s.Waypoint(10, 0.5f, 0), b = s.Waypoint(10, 0.5f, 8), c = s.Waypoint(2, 0.5f, 8);
		FriendlyAI friend = Friend(s, new Vector3(3, 0, 0));
		friend.usePathfinding = pathType;
		if (pathType == FriendlyPathType.Internal) friend.gameObject.AddComponent<NavMeshAgent>();
		if (pathType == FriendlyPathType.AStar) friend.gameObject.AddComponent<AStarPath>();
		s.Load();
		// One step runs each AutoWayPoint.Start so the waypoints link to one another; the friend
		// is then disabled and re-enabled with those links already in place.
		PlayerLoop.Step();
		friend.enabled = false;
		friend.enabled = true;
		// From x 3, a is about 7 m away and c about 8 m. The friend must reach a, go idle and stay
		// put for 0.7 s of the 1 s pauseTime that Scene.Waypoint sets, then leave for b or c, both
		// linked to a.
		Assert.True(Scene.Until(() => Distance(friend, a.transform.position) < 2, 4));
		Assert.True(Scene.Until(() => friend.idle, 0.1f));
		Vector3 waiting = friend.transform.position;
		PlayerLoop.Run(0.7f);
		Assert.Equal(waiting, friend.transform.position);
		Assert.True(Scene.Until(() => Distance(friend, b.transform.position) < 2 || Distance(friend, c.transform.position) < 2, 6));
	}

	[Fact]
	public void FollowsThePlayerItSeesAndSearchesForHimOutOfSight() {
		var s = new Scene(true);
		FriendlyAI friend = Friend(s, new Vector3(0, 0, 20));
		friend.offsetFromPlayer = new Vector3(1, 0, -1);
		s.Load();
		Transform player = s.player.transform;
		Assert.True(Scene.Until(() => Distance(friend, player.position) <= 3, 5));
		Vector3 there = friend.transform.position;
		PlayerLoop.Run(1);
		Assert.Equal(there, friend.transform.position);
		Assert.True(friend.playerDetected);
		// Moving the player only 2 m leaves the friend where it stood, while the later move to z
		// -20 sends it after him.
		player.position = new Vector3(0, 0, -2);
		PlayerLoop.Run(1);
		Assert.Equal(there, friend.transform.position);
		player.position = new Vector3(0, 0, -20);
		Assert.True(Scene.Until(() => Distance(friend, player.position) <= 3, 5));
		// The wall spans x -20 to 20 and y -1 to 3 at z -25. It is added after Load, so it must be
		// activated by hand; with the player at z -40 sight is blocked, and z below -25 means the
		// friend has passed the wall's line.
		GameObject wall = s.Add("Wall", new Vector3(0, 1, -25));
		wall.AddComponent<BoxCollider>().size = new Vector3(40, 4, 1);
		wall.SetActive(true);
		player.position = new Vector3(0, 0, -40);
		Assert.False(friend.CanSeeTarget(player, 50));
		Assert.True(Scene.Until(() => friend.transform.position.z < -25, 5));
	}

	[Fact]
	public void FightsAnEnemyInSightUntilItDies() {
		var s = new Scene(true);
		s.player.transform.position = new Vector3(0, 0, -500);
		FriendlyAI friend = Friend(s, Vector3.zero), mate = Friend(s, new Vector3(-20, 0, 0));
		mate.receiveEnemies = true;
		Transform enemy = Enemy(s, new Vector3(0, 0, 20));
		// The wall spans x -10.5 to -9.5 and z -10 to 30, between the mate at x -20 and the enemy
		// at x 0, so the mate must learn of the enemy through receiveEnemies.
		GameObject wall = s.Add("Wall", new Vector3(-10, 1, 10));
		wall.AddComponent<BoxCollider>().size = new Vector3(1, 4, 40);
		s.Load();
		AimWeapons aim = friend.GetComponentInChildren<AimWeapons>();
		Assert.True(Scene.Until(() => friend.aiAnim.aim && aim.on && aim.customTargetSettings.customTarget == enemy, 3));
		Assert.True(Scene.Until(() => friend.GetComponentInChildren<Received>().names.Contains("Fire"), 3));
		Assert.True(Vector3.Angle(friend.transform.forward, enemy.position - friend.transform.position) < 5);
		Assert.True(Scene.Until(() => mate.closestEnemy == enemy, 3));
		// Moving the wall to x 15 puts it between the friend at x 0 and the enemy at x 30; the
		// friend must move past x 5 to go after the enemy.
		enemy.position = new Vector3(30, 1, 20);
		wall.transform.position = new Vector3(15, 1, 10);
		Assert.True(Scene.Until(() => friend.transform.position.x > 5, 3));
		// With the enemy inactive, a second of frames must end the aiming and clear wasDetected.
		enemy.gameObject.SetActive(false);
		PlayerLoop.Run(1);
		Assert.False(friend.aiAnim.aim || aim.on);
		Assert.False(friend.wasDetected);
	}

	[Fact]
	public void FleesFromAnEnemyThenGoesBackToItsWaypoints() {
		var s = new Scene(true);
		s.player.transform.position = new Vector3(0, 0, -500);
		AutoWayPoint waypoint = s.Waypoint(20, 0.5f, 8);
		FriendlyAI friend = Friend(s, new Vector3(0, 0, 8));
		friend.fleeProbability = 1;
		friend.minFleeTime = 1;
		friend.attackRange = 10;
		// The enemy stands 8 m from the friend along z. After 0.5 s the friend must be past z 9
		// with x still near 0, running straight away from it rather than toward the waypoint at x
		// 20.
		Enemy(s, Vector3.zero);
		s.Load();
		PlayerLoop.Run(0.5f);
		Assert.True(friend.transform.position.z > 9 && Mathf.Abs(friend.transform.position.x) < 0.1f);
		Assert.True(Scene.Until(() => Distance(friend, waypoint.transform.position) < 2, 12));
		Assert.False(friend.wasDetected);
	}

	[Fact]
	public void FleeingFromAFarEnemyPicksTheWaypointMostAwayFromHim() {
		var s = new Scene(true);
		s.player.transform.position = new Vector3(0, 0, -500);
		s.water.waterLevel = 0;
		// Beside the waypoint at the origin where the friend stands, away lies about 11.3 m from
		// the enemy at (0, 1, -15) and (-5, -0.5, -10) about 7.2 m.
		s.Waypoint(0, 0.5f, 0);
		s.Waypoint(-5, -0.5f, -10);
		AutoWayPoint away = s.Waypoint(5, -0.5f, -5);
		FriendlyAI friend = Friend(s, Vector3.zero);
		Transform enemy = Enemy(s, new Vector3(0, 0, -15));
		s.Load();
		enemy.gameObject.SetActive(false);
		PlayerLoop.Run(0.5f);
		friend.SendMessage("Danger");
		PlayerLoop.Run(0.1f);
		// the others lie under water, so in danger it holds its waypoint; then it flees from the enemy
		enemy.gameObject.SetActive(true);
		friend.danger = false;
		Assert.True(Scene.Until(() => Distance(friend, away.transform.position) < 2, 3));
	}

	[Fact]
	public void InDangerRunsToTheWaypointsAboveTheWater() {
		var s = new Scene(true);
		s.player.transform.position = new Vector3(0, 0, -500);
		s.water.waterLevel = 0;
		// From x 1, the waypoint at y -1 is under the water level of 0. high is 5 m off, which
		// takes about 0.8 s at the 6 m/s run speed, inside the 1 s allowed; danger must then end
		// within 3 s, after the 2 s minFleeTime.
		s.Waypoint(0, 0.5f, 0);
		s.Waypoint(-3, -1, 0);
		AutoWayPoint high = s.Waypoint(6, 0.5f, 0);
		FriendlyAI friend = Friend(s, new Vector3(1, 0, 0));
		friend.minFleeTime = 2;
		s.Load();
		PlayerLoop.Run(0.5f);
		friend.SendMessage("Danger");
		Assert.True(Scene.Until(() => Distance(friend, high.transform.position) < 2, 1));
		Assert.True(friend.danger);
		Assert.True(Scene.Until(() => !friend.danger, 3));
	}

	[Fact]
	public void ARecruitCrouchesWithThePlayer() {
		var s = new Scene(true);
		FriendlyAI friend = Friend(s, new Vector3(0, 0, 2));
		friend.isRecruit = true;
		friend.GetComponent<AIAnimation>().useCrouchLayer = true;
		s.Load();
		CharacterController body = friend.GetComponent<CharacterController>();
		PlayerLoop.Run(0.5f);
		// The standing values checked later match Friend's setup: eyes at 1.6 m and a 2 m
		// controller.
		s.player.tpsAnim.crouch = true;
		Assert.True(Scene.Until(() => body.height == 1.2f && friend.lookFrom.localPosition.y == 1f, 3.5f));
		s.player.tpsAnim.crouch = false;
		Assert.True(Scene.Until(() => body.height == 2f && friend.lookFrom.localPosition.y == 1.6f, 3.5f));
	}

	[Fact]
	public void FollowsOrders() {
		var s = new Scene(true);
		FriendlyAI friend = Friend(s, new Vector3(0, 0, 4));
		friend.isRecruit = true;
		Transform enemy = Enemy(s, new Vector3(0, 0, 25));
		s.Load();
		enemy.gameObject.SetActive(false);
		// The friend joins the player's squad by hand, as RecruitFriend would record it.
		s.player.recruitFriend.recruitedFriends.Add(friend);
		s.player.recruitFriend.activated = true;
		Vector3 spot = new Vector3(10, 0, 10);
		friend.CommandMove(spot);
		Assert.True(Scene.Until(() => Distance(friend, spot) < 1, 4));
		PlayerLoop.Run(1);
		Assert.True(Distance(friend, spot) < 1 && friend.commandMoveReached);
		friend.CommandReturn();
		Assert.True(Scene.Until(() => Distance(friend, s.player.transform.position) <= 3, 4));
		friend.CommandStop();
		Vector3 held = friend.transform.position;
		// After CommandStop, moving the player 10 m must leave the friend within 0.1 m of where it
		// stopped for 2 s.
		s.player.transform.position = new Vector3(-10, 0, 0);
		PlayerLoop.Run(2);
		Assert.True(Distance(friend, held) < 0.1f);
		friend.Dismiss();
		Assert.True(Scene.Until(() => Distance(friend, s.player.transform.position) <= 3, 4));

		// With fire ceased, the enemy at z 25 is 13 m from the friend at z 12, and no Fire may
		// reach the rifle for 3 s; after CommandFireAtWill one must arrive within 4 s.
		friend.CommandCeaseFire();
		enemy.gameObject.SetActive(true);
		friend.transform.position = new Vector3(0, 0, 12);
		s.player.transform.position = new Vector3(0, 0, 10);
		Received weapon = friend.GetComponentInChildren<Received>();
		PlayerLoop.Run(3);
		Assert.DoesNotContain("Fire", weapon.names);
		friend.CommandFireAtWill();
		Assert.True(Scene.Until(() => weapon.names.Contains("Fire"), 4));

		// ForceDismiss must clear both the friend's and the squad's records, and
		// maxDistanceToPlayer ends at 10, the default of recruitDistance.
		friend.ForceDismiss();
		Assert.False(friend.isRecruit || s.player.recruitFriend.activated);
		Assert.Empty(s.player.recruitFriend.recruitedFriends);
		Assert.Equal(10f, friend.maxDistanceToPlayer);
	}

	[Fact]
	public void ReportsItsNumberAndReadyWhenAMoveIsDone() {
		var s = new Scene(true);
		FriendlyAI friend = Friend(s, new Vector3(0, 0, 4)), other = Friend(s, new Vector3(4, 0, 4));
		friend.numberedSound = new[] { Scene.Clip("squad", 0.5f), Scene.Clip("one", 0.5f), Scene.Clip("two", 0.5f) };
		friend.readySound = new[] { Scene.Clip("ready", 0.5f) };
		s.Load();
		// friend is the first of two recruits, and the clip expected is numberedSound[1], not the
		// entry at index 0.
		s.player.recruitFriend.recruitedFriends.AddRange(new[] { friend, other });
		friend.CommandMove(new Vector3(0, 0, 8));
		AudioSource voice = friend.GetComponent<AudioSource>();
		Assert.True(Scene.Until(() => voice.clip == friend.numberedSound[1], 3));
		Assert.True(Scene.Until(() => voice.clip == friend.readySound[0], 2));
	}

	[Fact]
	public void SpeaksOneLineAtATimeAndNotOnceDead() {
		var s = new Scene(true);
		s.player.transform.position = new Vector3(0, 0, -500);
		FriendlyAI friend = Friend(s, Vector3.zero);
		friend.conversationSound = new[] { Scene.Clip("hello", 0.5f), Scene.Clip("there", 0.5f) };
		friend.conversationTransmit = new[] { Scene.Clip("radio hello", 0.5f), Scene.Clip("radio there", 0.5f) };
		s.Load();
		PlayerLoop.Step();
		AudioSource voice = friend.GetComponent<AudioSource>(), radio = s.player.GetComponent<AudioSource>();
		friend.Conversation(0, 0);
		friend.StartCoroutine(friend.MaySpeak(new[] { Scene.Clip("panic", 0.5f) }, new AudioClip[0], 0.4f));
		PlayerLoop.Run(0.5f);
		Assert.True(voice.clip == friend.conversationSound[0] && voice.isPlaying && radio.isPlaying);
		PlayerLoop.Run(0.5f);
		// The 0.5 s clips have ended by now, so an unchanged clip after Conversation(1, 0) comes
		// from the death flag, not from overlap.
		friend.aiAnim.cd.isDead = true;
		friend.Conversation(1, 0);
		PlayerLoop.Run(0.5f);
		Assert.Equal(friend.conversationSound[0], voice.clip);
	}

	[Fact]
	public void AnEmptyConfirmationSlotLeavesItFreeToConfirmTheNextOrder() {
		var s = new Scene(true);
		FriendlyAI friend = Friend(s, new Vector3(0, 0, 4));
		// confirmOrderSound holds a single null entry, so the stop order has nothing to play; the
		// move order 2.1 s later must still get its clip.
		friend.confirmOrderSound = new AudioClip[1];
		friend.confirmMoveSound = new[] { Scene.Clip("moving", 0.5f) };
		s.Load();
		PlayerLoop.Step();
		friend.CommandStop();
		PlayerLoop.Run(2.1f);
		friend.CommandMove(new Vector3(10, 0, 10));
		Assert.True(Scene.Until(() => friend.GetComponent<AudioSource>().clip == friend.confirmMoveSound[0], 2.1f));
	}

	[Fact]
	public void DamageFromThePlayerPanicsTheUnarmedAndAKillSetsFriendsOnHim() {
		var s = new Scene(true);
		s.player.transform.position = new Vector3(0, 0, -40);
		FriendlyAI victim = Friend(s, Vector3.zero), unarmed = Friend(s, new Vector3(5, 0, 0), false), recruit = Friend(s, new Vector3(-5, 0, 0));
		recruit.isRecruit = true;
		Transform enemy = Enemy(s, new Vector3(0, 0, -200));
		s.Load();
		s.player.recruitFriend.recruitedFriends.Add(recruit);
		PlayerLoop.Step();
		Transform player = s.player.transform;
		// While LevelStatus.fight is true, a hit from the player leaves the unarmed friend out of
		// danger; once it is false, the same hit puts the unarmed friend in danger but not the
		// recruit.
		LevelStatus.fight = true;
		victim.DamageEnemy(player);
		Assert.False(unarmed.danger);
		LevelStatus.fight = false;
		victim.DamageEnemy(player);
		Assert.True(unarmed.danger && !recruit.danger);

		// After Detonate the victim's eyes are retagged Flesh; a hit reported by the dead friend
		// must make the recruit leave the squad and take the player as its enemy within 1.1 s.
		victim.GetComponent<CharacterDamage>().Detonate(new DamageInfo(0, Vector3.zero, DamageType.Fall, true, null));
		Assert.Equal("Flesh", victim.lookFrom.tag);
		victim.DamageEnemy(player);
		PlayerLoop.Run(1.1f);
		Assert.True(recruit.closestEnemy == player && !recruit.isRecruit);
		Assert.Empty(s.player.recruitFriend.recruitedFriends);

		// A hit from a real enemy sets the unarmed friend's closestEnemy as well.
		unarmed.DamageEnemy(enemy);
		PlayerLoop.Run(1.1f);
		Assert.Equal(enemy, unarmed.closestEnemy);
	}

	[Fact]
	public void PicksTheNextWaypointAheadAndSeesOnlyWhatNothingHides() {
		var s = new Scene(true);
		AutoWayPoint a = s.Waypoint(0, 0.5f, 0), ahead = s.Waypoint(0, 0.5f, 10), behind = s.Waypoint(0, 0.5f, -10);
		FriendlyAI friend = Friend(s, new Vector3(2, 0, 1));
		s.player.transform.position = new Vector3(12, 0, 1);
		s.Load();
		PlayerLoop.Step();
		// From a at the origin the two other waypoints lie 10 m ahead and 10 m behind; the
		// friend's facing alone decides which is next.
		friend.transform.rotation = Quaternion.LookRotation(Vector3.forward);
		Assert.Equal(ahead, friend.PickNextWaypoint(a));
		friend.transform.rotation = Quaternion.LookRotation(-Vector3.forward);
		Assert.Equal(behind, friend.PickNextWaypoint(a));

		Transform player = s.player.transform;
		// The player is 10 m off, so a range of 50 sees him and a range of 5 does not.
		Assert.True(friend.CanSeeTarget(player, 50));
		Assert.False(friend.CanSeeTarget(player, 5));
		// The unit box at x 7 stands between the friend at x 2 and the player at x 12.
		GameObject wall = s.Add("Wall", new Vector3(7, 1, 1));
		wall.AddComponent<BoxCollider>();
		wall.SetActive(true);
		Assert.False(friend.CanSeeTarget(player, 50));
		wall.SetActive(false);
		player.gameObject.SetActive(false);
		Assert.False(friend.CanSeeTarget(player, 50));
	}
}
