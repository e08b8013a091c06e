/*
 * Drives a friendly NPC that patrols waypoints, follows and obeys the player, and fights, flees or
 * searches when enemies appear. OnEnable restarts everything through FindPlayer, which launches
 * the Patrol loop; Patrol runs each frame and hands control to Flee, StopAttack, AttackPlayer,
 * GoTogether or Idle by yielding on them, so only one of these behaviour coroutines drives the
 * character at a time. They share closestEnemy, the alert flags (danger, wasDetected, wasReceived)
 * and the command flags, which messages such as SetEnemy, Danger and the Command methods change
 * while the loops poll them. All movement goes through FindPath, which turns a destination into a
 * flat direction for aiAnim, and all speech goes through MaySpeak or IndexedSpeak, serialised by
 * the playing flag.
 */
using UnityEngine;
using Boo.Lang;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Enemy/Friendly AI")]
public class FriendlyAI : MonoBehaviour {
	public	 string	friendName	=	"John";	//	The "name" of the friend, for information sake only
	public	 Texture	avatar;	//	How the friend will appear on the Go-Cards
	public	 Texture	deactivatedAvatar;	//	How the friend's avatar texture will appear when deactivated or killed
	public	 float	attackRange	=	50.0f;	//	At what distance from the OBJECT will the friend detect enemies
	public	 float	fleeProbability	=	0.0f;	//	The chance that the friend will runaway when it spots an enemy
	public	 float	minFleeTime	=	10.0f;	//	The minimum amount of seconds the friend will be fleeing for
	public	 float	fleeDistance	=	5.0f;	//	The distance the friend will try to keep from enemies when fleeing
	public	 float	shootRange	=	30.0f;	//	The maximum distance the friend will halt advancing and shoot
	public	 float	shootDistStep	=	5.0f;	//	How much the distance to an enemy needs to change from the last detected distance before it would update its distance with the new enemy position
	public	 float	shootTimeStep	=	5.0f;	//	The time interval before friend can update it's enemy distance
	public	 float	shootAngle	=	4.0f;	//	The angle threshold between the friend's shoot trajectory and the target when it starts firing
	public	 float	dontComeCloserRange	=	5.0f;	//	The maximum distance the friend will get closer in
	public	 bool	receiveEnemies;	//	Can the friend be notified of enemies spotted by teammates
	public	 bool	shootEnemies	=	true;	//	Allow the friend to engage in combat
	public	 bool	moveTowardsEnemies	=	true;	//	Should the friend stop at the sight of enemies or move towards them?
	public	 bool	searchForEnemies	=	true;	//	Should the friend search where it last saw the enemy
	public	 float	moveOnRange	=	10.0f;	//	How far from target must an object wander off for friend to relax and continue where it left off
	public	 float	searchTimeMin	=	15.0f;	//	The minimum time in seconds friend searches after target
	public	 float	searchTimeMax	=	30.0f;	//	The maximum time in seconds friend searches after target
	public	 float	burstIntervalMin	=	0.5f;	//	The minimum time interval between bursts
	public	 float	burstIntervalMax	=	1.0f;	//	The maximum time interval between bursts
	public	 float	burstTimeMin	=	0.05f;	//	The minimum duration of each burst of fire
	public	 float	burstTimeMax	=	0.3f;	//	The maximum duration of each burst of fire
	public	 string	waypointsGroupName	=	"Shared";	//	AI friend group name, the friend will wander to waypoints marked with that group name
	public	 float	pickNextWaypointDistance	=	2.0f;	//	The distance the AI has to get within to get to it's next destination waypoint
	public	 Vector3	offsetFromPlayer;	//	The offset from the player position when he's following the player, make z negative to fall behind
	public	 float	minDistanceToPlayer	=	3.0f;	//	The minimum distance AI will keep from player
	public	 float	maxDistanceToPlayer	=	6.0f;	//	The maximum distance AI will keep from player
	public	 float	playerLostDistance	=	50.0f;	//	The distance beyond which the AI loses track of the player
	public	 bool	avengeForFriendKill	=	true;	//	Shoot at the player after killing a friend if he's the previously spotted enemy
	public	 bool	isRecruit;	//	Is this AI currently recruited by the player?
	public	 AudioClip[]	playerDetectionSound;	//	The spoken sounds when player is first detected
	public	 AudioClip[]	playerDetectionTransmit;	//	The transmission sounds when player is first detected
	public	 AudioClip[]	conversationSound;	//	The spoken sounds played at the randomized intervals in conversation
	public	 AudioClip[]	conversationTransmit;	//	The transmission sounds played at the randomized intervals in conversation
	public	 AudioClip[]	enemyDetectionSound;	//	The spoken sounds when first spotting enemies
	public	 AudioClip[]	enemyDetectionTransmit;	//	The transmission sounds when first spotting enemies
	public	 float	enemyDetectionInterval	=	10f;	//	The minimum interval in seconds speaking the enemy detection sound
	public	 AudioClip[]	panicSound;	//	The spoken sounds when running from enemies
	public	 AudioClip[]	panicTransmit;	//	The transmission sounds when running from enemies
	public	 float	panicInterval	=	6f;	//	The minimum interval in seconds speaking the panic sound
	public	 float	panicRepathInterval	=	1f;	//	The minimum interval in seconds updating the panic path 
	public	 AudioClip[]	beforeShootSound;	//	The spoken sounds before shooting at enemies
	public	 AudioClip[]	beforeShootTransmit;	//	The transmission sounds before shooting at enemies
	public	 float	beforeShootInterval	=	10f;	//	The minimum interval in seconds speaking the before shoot sound
	public	 AudioClip[]	playerSearchSound;	//	The spoken sounds when searching for the player
	public	 AudioClip[]	playerSearchTransmit;	//	The transmission sounds when searching for the player
	public	 float	playerSearchInterval	=	30f;	//	The minimum interval in seconds speaking the player search sound
	public	 AudioClip[]	enemySearchSound;	//	The spoken sounds when searching for enemies
	public	 AudioClip[]	enemySearchTransmit;	//	The transmission sounds when searching for enemies
	public	 float	enemySearchInterval	=	30f;	//	The minimum interval in seconds speaking the enemy search sound
	public	 AudioClip[]	enemyDeadSound;	//	The spoken sounds when enemies are dead nearby
	public	 AudioClip[]	enemyDeadTransmit;	//	The transmission sounds when enemies are dead nearby
	public	 float	enemyDeadInterval	=	10f;	//	The minimum interval in seconds speaking the enemy dead sound
	public	 AudioClip[]	numberedSound;	//	The spoken sounds telling player which squad does the AI solider belong to along with sequence
	public	 AudioClip[]	numberedTransmit;	//	The transmission sounds telling player which squad does the AI solider belong to along with sequence
	public	 AudioClip[]	confirmOrderSound;	//	The spoken sounds confirming a follow, stop and dismiss order
	public	 AudioClip[]	confirmOrderTransmit;	//	The transmission sounds confirming a follow, stop and dismiss order
	public	 AudioClip[]	confirmMoveSound;	//	The spoken sounds confirming a move order
	public	 AudioClip[]	confirmMoveTransmit;	//	The transmission sounds confirming a move order
	public	 AudioClip[]	readySound;	//	The spoken sounds confirming they are ready to assist player after receiving order to move
	public	 AudioClip[]	readyTransmit;	//	The transmission sounds confirming they are ready to assist player after receiving order to move
	public	 Transform	lookFrom;	//	The source of the line of sight, make it look at eye level for best results
	public	 LayerMask	lookFromLayerMask	=	-1;	//	The layers which the AI can look from his eyes and see
	public	 LayerMask	gridProjectionMask;	//	The layers which waypoints should be project on to
	public	 FriendlyPathType	usePathfinding	=	FriendlyPathType.None;	//	The method which friend will use to avoid obstacles
	public	 float	internalRepathRate	=	0.5f;	//	The internal repathing rate when avoidance is set to internal path finding
	[HideInInspector] public	 AIAnimation	aiAnim;
	/// <summary>
	/// Current target: replaced by FindClosest whenever a nearer visible enemy exists, or set by
	/// SetEnemy and ForceEnemy from messages, so it may also hold the player or another friend.
	/// </summary>
	[HideInInspector] public	 Transform	closestEnemy;
	/// <summary>
	/// True while a target is being handled; cleared when the target disappears, when Idle starts
	/// and on disable, and fed into aiAnim.stopWaiting every frame.
	/// </summary>
	[HideInInspector] public	 bool	wasDetected;
	/// <summary>
	/// Set once the player is seen within playerLostDistance; GoTogether keeps it for recruits, and
	/// OnEnable resets it only for non-recruits.
	/// </summary>
	[HideInInspector] public	 bool	playerDetected;
	/// <summary>
	/// One-shot latch so the player greeting is spoken only once; Start presets it when the player
	/// is already visible within minDistanceToPlayer.
	/// </summary>
	[HideInInspector] public	 bool	playerDetection;
	/// <summary>
	/// Set by Danger or by FriendlyFire on unarmed friends; makes Patrol run StopAttack, which
	/// clears it when it ends.
	/// </summary>
	[HideInInspector] public	 bool	danger;
	[HideInInspector] public	 Vector3	waypointPosition;
	[HideInInspector] public	 bool	idle;
	[HideInInspector] public	 bool	commandMove;
	/// <summary>
	/// True once the friend has come within 1 unit of a commanded position; while false, detection
	/// ranges shrink to moveOnRange.
	/// </summary>
	[HideInInspector] public	 bool	commandMoveReached;
	[HideInInspector] public	 bool	commandCease;
	Transform	t;
	HeadLookController	headLookControl;
	AIWeapons	aiWeapons;
	AimWeapons[]	aimWeapons;
	AimOffscreen	aimOffscreen;
	NavMeshAgent	agent;
	/// <summary>
	/// Enemy StopAttack runs from; while set, PickNextWaypoint searches every waypoint, and once
	/// danger has cleared it prefers waypoints leading away from this enemy.
	/// </summary>
	Transform	dangerEnemy;
	AutoWayPoint	curWayPoint;
	AutoWayPoint	prevWayPoint;
	/// <summary>
	/// Fallback patrol destination when the waypoint group has no waypoint.
	/// </summary>
	Vector3	initialPosition;
	/// <summary>
	/// Next corner for A* movement; it only changes through CurrentWaypoint, so until that is
	/// called it holds the position set in OnEnable.
	/// </summary>
	Vector3	currentWaypoint;
	/// <summary>
	/// Distance at which the last burst was fired; AttackPlayer fires again early when the enemy's
	/// distance drifts from it by more than shootDistStep.
	/// </summary>
	float	currDistance;
	/// <summary>
	/// Base pause for Idle, overwritten by each waypoint's pauseTime; commands set 1800, giving a
	/// hold of 1350 to 2250 seconds after the 0.75–1.25 jitter.
	/// </summary>
	float	patrolPauseTime	=	10.0f;
	/// <summary>
	/// Base length of the opening part of an enemy search in which SearchPlayer still tracks the
	/// enemy's live position.
	/// </summary>
	float	intuitiveSearchTime	=	4.0f;
	/// <summary>
	/// All timers below hold Time.time deadlines; starting at -1 lets the first check pass at once.
	/// </summary>
	float	internalRepathTimer	=	-1.0f;
	float	enemyDetectionTimer	=	-1.0f;
	float	panicTimer	=	-1.0f;
	float	panicRepathTimer	=	-1.0f;
	float	shootTimer	=	-1.0f;
	float	beforeShootTimer	=	-1.0f;
	float	playerSearchTimer	=	-1.0f;
	float	enemySearchTimer	=	-1.0f;
	float	enemyDeadTimer	=	-1.0f;
	float	orderMoveTimer	=	-1.0f;
	/// <summary>
	/// Facing error in degrees tolerated in GoTogether before the friend turns in place toward its
	/// look target.
	/// </summary>
	float	angleToPlayer	=	90.0f;
	float	randomValue	=	0.5f;
	/// <summary>
	/// Guard so only one Crouch coroutine runs at once, since Update may request one every frame.
	/// </summary>
	bool	busy;
	/// <summary>
	/// True when the target came from a message rather than from sight; Patrol then attacks without
	/// a visibility check and AttackPlayer ignores attackRange.
	/// </summary>
	bool	wasReceived;
	/// <summary>
	/// Follow hysteresis for GoTogether: once within minDistanceToPlayer the friend stays put until
	/// the player is beyond maxDistanceToPlayer.
	/// </summary>
	bool	reached;
	/// <summary>
	/// Speech lock shared by MaySpeak and IndexedSpeak, so lines never overlap and a request made
	/// while another plays is dropped.
	/// </summary>
	bool	playing;
	/// <summary>
	/// Eye tag restored by OnEnable after PlayDamageAnim retagged the eye on death.
	/// </summary>
	string	lookFromTag	=	"Friend";
	/// <summary>
	/// Standing eye height, restored when Crouch stands the friend back up.
	/// </summary>
	float	currLookFromY;
	/// <summary>
	/// AudioSource volume read once in Start and reused for every spoken and transmitted line.
	/// </summary>
	float	vol;

	/// <summary>
	/// Caches components and start state. The NavMeshAgent has position and rotation updates turned
	/// off, so it only plans paths while aiAnim moves and turns the body; FindPath reads
	/// agent.steeringTarget each frame instead.
	/// </summary>
	public void Start() {
		t = transform;
		initialPosition = t.position;
		aiAnim = GetComponent<AIAnimation>();
		headLookControl = GetComponent<HeadLookController>();
		aiWeapons = GetComponent<AIWeapons>();
		aimWeapons = GetComponentsInChildren<AimWeapons>(true);
		aimOffscreen = GetComponentInChildren<AimOffscreen>();
		agent = GetComponent<NavMeshAgent>();
		if (agent != null) {
			agent.updatePosition = false;
			agent.updateRotation = false;
		}
		if (CanSeeTarget(LevelStatus.player.playerTransform, minDistanceToPlayer)) playerDetection = true;
		lookFromTag = lookFrom.tag;
		currLookFromY = lookFrom.localPosition.y;
		vol = GetComponent<AudioSource>().volume;
	}

	/// <summary>
	/// Resets alert and speech state and restarts the behaviour from scratch: StopAllCoroutines
	/// ends any running Patrol, Flee, attack or speech coroutine before FindPlayer starts a fresh
	/// Patrol.
	/// </summary>
	public void OnEnable() {
		currentWaypoint = transform.position;
		currDistance = shootRange;
		if (!isRecruit) playerDetected = false;
		danger = false;
		playing = false;
		busy = false;
		if (lookFrom.CompareTag("Flesh")) lookFrom.tag = lookFromTag;
		StopAllCoroutines();
		StartCoroutine(FindPlayer());
	}

	public void OnDisable() {
		wasDetected = false;
	}

	/// <summary>
	/// When aiAnim is still null, as on the first enable, which Unity runs before Start, yielding
	/// once defers the rest by a frame so Start has cached aimWeapons first; then aim helpers are
	/// switched off and Patrol begins.
	/// </summary>
	public IEnumerator FindPlayer() {
		if (aiAnim == null) yield return aiAnim != null;
		if (aimWeapons.Length != 0) {
			for (int i = 0; i < aimWeapons.Length; i++) aimWeapons[i].on = false;
		}
		StartCoroutine(Patrol());
	}

	/// <summary>
	/// Mirrors the alert flags into aiAnim.stopWaiting and keeps a following recruit's crouch in
	/// step with the player's; any other friend stands up.
	/// </summary>
	public void Update() {
		aiAnim.stopWaiting = danger || wasDetected || wasReceived;
		if (usePathfinding == FriendlyPathType.AStar) Debug.DrawLine(t.position, currentWaypoint, Color.blue);
		if (closestEnemy != null && closestEnemy.gameObject.activeInHierarchy) Debug.DrawLine(t.position, closestEnemy.position, Color.red);
		if (aiAnim.useCrouchLayer) {
			if (isRecruit && playerDetected) {
				if (LevelStatus.player.tpsAnim.crouch != aiAnim.crouch) StartCoroutine(Crouch());
			} else if (aiAnim.crouch) aiAnim.crouch = false;
		}
	}

	/// <summary>
	/// Waits 1–3 seconds and then re-reads the conditions instead of trusting those at the call, so
	/// a player who stood back up meanwhile cancels the crouch.
	/// </summary>
	public IEnumerator Crouch() {
		if (busy) yield break;
		busy = true;
		yield return new WaitForSeconds(Random.Range(1f, 3f));
		aiAnim.crouch = isRecruit && playerDetected && LevelStatus.player.tpsAnim.crouch;
		if (aiAnim.crouch) {
			aiAnim.controller.height = aiAnim.crouchedControllerHeight;
			Vector3 center = aiAnim.controller.center;
			// Keeps the capsule's bottom a fixed 0.08 above the pivot: for a crouched height of
			// 1.2 the centre goes to 0.68.
			center.y = aiAnim.controller.height * 0.5f + 0.08f;
			aiAnim.controller.center = center;
			Vector3 eyePosition = lookFrom.localPosition;
			eyePosition.y = aiAnim.crouchedLookFromY;
			lookFrom.localPosition = eyePosition;
		} else {
			aiAnim.controller.height = aiAnim.currControllerHeight;
			Vector3 center = aiAnim.controller.center;
			center.y = aiAnim.controller.height * 0.5f + 0.08f;
			aiAnim.controller.center = center;
			Vector3 eyePosition = lookFrom.localPosition;
			eyePosition.y = currLookFromY;
			lookFrom.localPosition = eyePosition;
		}
		busy = false;
	}

	/// <summary>
	/// Turns a destination into movement by one of three modes. Internal asks the NavMeshAgent and
	/// steers at its next steering target; AStar sends TargetPosition to this object and steers at
	/// currentWaypoint; otherwise it heads straight for the destination. Speed is set by the caller
	/// beforehand.
	/// </summary>
	public void FindPath(Vector3 destination) {
		if (!enabled) return;
		if (usePathfinding == FriendlyPathType.Internal) {
			if (Time.time > internalRepathTimer) {
				agent.destination = destination;
				// Re-plans at most once per 0.75–1.25 × internalRepathRate seconds, e.g.
				// 0.375–0.625 s at 0.5, so calling FindPath every frame does not recompute the
				// path every frame.
				internalRepathTimer = Time.time + Random.Range(0.75f, 1.25f) * internalRepathRate;
			}
			Vector3[] corners = agent.path.corners;
			for (int i = 0; i < corners.Length; i++) Debug.DrawRay(corners[i], Vector3.up * 2, Color.yellow);
			MoveTowards(agent.steeringTarget);
		} else if (usePathfinding == FriendlyPathType.AStar) {
			SendMessage("TargetPosition", destination, SendMessageOptions.DontRequireReceiver);
			MoveTowards(currentWaypoint);
		} else MoveTowards(destination);
	}

	public void CurrentWaypoint(Vector3 position) {
		currentWaypoint = position;
	}

	/// <summary>
	/// Picks the group waypoint closest to the friend and then advances one step from it with
	/// PickNextWaypoint.
	/// </summary>
	public void NextWaypoint() {
		curWayPoint = LevelStatus.FindClosest(t.position, waypointsGroupName);
		if (curWayPoint != null) curWayPoint = PickNextWaypoint(curWayPoint);
	}

	/// <summary>
	/// Main loop, one pass per frame: refresh the target, handle danger, engage or flee a seen or
	/// received target, follow the player, then walk to the next patrol or commanded point. Each
	/// nested behaviour is awaited, so this loop pauses until it ends.
	/// </summary>
	public IEnumerator Patrol() {
		curWayPoint = LevelStatus.FindClosest(t.position, waypointsGroupName);
		prevWayPoint = curWayPoint;
		while (true) {
			// A target that is gone or inactive clears both alert flags before the next check.
			if (closestEnemy == null || !closestEnemy.gameObject.activeInHierarchy) {
				wasDetected = false;
				wasReceived = false;
			}
			// Only a visible enemy replaces the target, so a received target stays until something
			// nearer is seen.
			if (FindClosest() != null) closestEnemy = FindClosest().transform;
			if (danger) yield return StartCoroutine("StopAttack");
			// During an unfinished move order, only enemies within moveOnRange count, so the
			// friend keeps moving past distant ones.
			if (wasReceived || CanSeeTarget(closestEnemy, commandMove && !commandMoveReached ? moveOnRange : attackRange)) {
				if (enemyDetectionSound.Length != 0 || enemyDetectionTransmit.Length != 0) {
					if (Time.time > enemyDetectionTimer) {
						StartCoroutine(MaySpeak(enemyDetectionSound, enemyDetectionTransmit, 0.3f));
						enemyDetectionTimer = Time.time + Random.Range(0.75f, 1.25f) * enemyDetectionInterval;
						// Teammates are alerted here only when detection sounds exist and the
						// speech timer has expired, so they are told at the speech cadence.
						SendEnemy(closestEnemy);
					}
				}
				wasDetected = true;
				// With fleeProbability 0.25, about a quarter of detections make the friend flee
				// rather than attack.
				if (Random.value <= Mathf.Clamp01(fleeProbability)) {
					yield return StartCoroutine("Flee");
					// After fleeing from the player or a friend, that target is forgotten so the
					// friend does not go on to attack it.
					if (closestEnemy != null && (closestEnemy.CompareTag("Player") || closestEnemy.CompareTag("Friend"))) closestEnemy = null;
				} else if (shootEnemies) {
					yield return StartCoroutine("AttackPlayer");
				}
			}
			// The player is followed only when the friend is not busy with a received target, is
			// not targeting the player, and has no move order still in progress.
			if (!wasReceived && closestEnemy != LevelStatus.player.playerTransform && (!commandMove || commandMoveReached)) {
				if (playerDetected || CanSeeTarget(LevelStatus.player.playerTransform, playerLostDistance)) {
					playerDetected = true;
					// Unarmed friends always follow; armed ones follow only when
					// moveTowardsEnemies is set.
					if (!aiAnim.hasWeapon || moveTowardsEnemies) yield return StartCoroutine("GoTogether");
				}
			}
			SetHeadLookEffect(closestEnemy, 0, 0, 3);
			// Under a command, waypointPosition keeps the spot set by CommandMove or CommandStop
			// instead of the patrol waypoint.
			if (!commandMove) {
				if (curWayPoint == null) waypointPosition = initialPosition;
				else {
					waypointPosition = curWayPoint.transform.position;
					patrolPauseTime = curWayPoint.pauseTime;
				}
			}
			// The arrival radius is 1 under a command and pickNextWaypointDistance while
			// patrolling.
			if (Vector3.Distance(waypointPosition, t.position) < (commandMove ? 1f : pickNextWaypointDistance)) {
				if (commandMove && !commandMoveReached) {
					commandMoveReached = true;
					if (readySound.Length != 0 || readyTransmit.Length != 0) {
						// The ready line is skipped when the friend arrives within 3 seconds of
						// confirming the move order, so the two lines do not come back to back.
						if (Time.time > orderMoveTimer) StartCoroutine(CommandMoveReached());
					}
				}
				if (curWayPoint != null && !commandMove) {
					prevWayPoint = curWayPoint;
					curWayPoint = PickNextWaypoint(curWayPoint);
				}
				yield return StartCoroutine("Idle");
			} else commandMoveReached = false;
			aiAnim.SetSpeed(commandMove ? aiAnim.aiMovement.runSpeed : aiAnim.aiMovement.walkSpeed);
			FindPath(waypointPosition);
			yield return null;
		}
	}

	/// <summary>
	/// Flees from a snapshot of the enemy's position rather than its live position. Each frame it
	/// aims fleeDistance away from that point; when the randomized timer expires it renews the
	/// snapshot if the enemy is still visible within 1.3 × attackRange (65 at the default 50),
	/// otherwise it ends and resumes the route from prevWayPoint.
	/// </summary>
	public IEnumerator Flee() {
		Vector3 enemyPosition = closestEnemy.position;
		float fleeTimer = Time.time + Random.Range(0.75f, 1.25f) * minFleeTime;
		while (true) {
			if (FindClosest() != null) closestEnemy = FindClosest().transform;
			if (Time.time > fleeTimer) {
				if (CanSeeTarget(closestEnemy, attackRange * 1.3f)) {
					enemyPosition = closestEnemy.position;
					SendEnemy(closestEnemy);
					fleeTimer = Time.time + Random.Range(0.75f, 1.25f) * minFleeTime;
				} else {
					wasDetected = false;
					wasReceived = false;
					if (prevWayPoint != null) curWayPoint = PickNextWaypoint(prevWayPoint);
					yield break;
				}
			}
			if (!aiAnim.cd.underWater && panicSound.Length != 0 && Time.time > panicTimer && !playing) {
				StartCoroutine(MaySpeak(panicSound, panicTransmit, 0.3f));
				panicTimer = Time.time + Random.Range(0.75f, 1.25f) * panicInterval;
			}
			Vector3 direction = Vector3.Normalize(enemyPosition - t.position);
			// The y component is flattened after normalising, so on a slope the flee point lies a
			// little less than fleeDistance away.
			direction.y = 0;
			Vector3 fleePosition = t.position - direction * fleeDistance;
			SetHeadLookEffect(closestEnemy, 0, 0, 3);
			aiAnim.SetSpeed(aiAnim.aiMovement.runSpeed);
			FindPath(fleePosition);
			yield return null;
		}
	}

	/// <summary>
	/// Runs between waypoints while in danger. Waypoints come from PickNextWaypoint, which while
	/// danger is set prefers the nearest one above the water. When the randomized timer expires,
	/// the flight is extended only if danger has been cleared meanwhile and the enemy is still
	/// visible; otherwise it ends and clears danger, the alert flags and dangerEnemy.
	/// </summary>
	public IEnumerator StopAttack() {
		dangerEnemy = closestEnemy;
		prevWayPoint = curWayPoint;
		curWayPoint = PickNextWaypoint(curWayPoint);
		float stopTimer = Time.time + Random.Range(0.75f, 1.25f) * minFleeTime;
		while (true) {
			if (FindClosest() != null) closestEnemy = FindClosest().transform;
			if (Time.time > stopTimer) {
				if (!danger && CanSeeTarget(closestEnemy, attackRange)) stopTimer = Time.time + Random.Range(0.75f, 1.25f) * minFleeTime;
				else {
					danger = false;
					wasDetected = false;
					wasReceived = false;
					dangerEnemy = null;
					if (prevWayPoint != null) curWayPoint = PickNextWaypoint(prevWayPoint);
					else curWayPoint = null;
					yield break;
				}
			}
			if (!aiAnim.cd.underWater && panicSound.Length != 0 && Time.time > panicTimer && !playing) {
				StartCoroutine(MaySpeak(panicSound, panicTransmit, 0.3f));
				panicTimer = Time.time + Random.Range(0.75f, 1.25f) * panicInterval;
			}
			SetHeadLookEffect(closestEnemy, 0, 0, 3);
			// Repaths after 0.75–1.25 × panicRepathInterval seconds, when the enemy changes after
			// danger has cleared, or when the current waypoint is nearly reached.
			if (Time.time > panicRepathTimer || (!danger && dangerEnemy != closestEnemy) || (curWayPoint != null && Vector3.Distance(curWayPoint.transform.position, t.position) < pickNextWaypointDistance)) {
				dangerEnemy = closestEnemy;
				if (curWayPoint != null) curWayPoint = PickNextWaypoint(curWayPoint);
				panicRepathTimer = Time.time + Random.Range(0.75f, 1.25f) * panicRepathInterval;
			}
			if (curWayPoint != null) {
				aiAnim.SetSpeed(aiAnim.aiMovement.runSpeed);
				FindPath(curWayPoint.transform.position);
			}
			yield return null;
		}
	}

	/// <summary>
	/// Stands still for patrolPauseTime × 0.75–1.25 seconds, leaving early on danger, a received
	/// target, a visible enemy or the player, or when a command clears idle. Only a full timeout
	/// clears the command flags, so an early exit leaves a stop or move order in force.
	/// </summary>
	public IEnumerator Idle() {
		idle = true;
		wasDetected = false;
		float timeout = Random.Range(0.75f, 1.25f) * patrolPauseTime;
		while (timeout > 0) {
			if (FindClosest() != null) closestEnemy = FindClosest().transform;
			if (!idle || danger || wasReceived || CanSeeTarget(closestEnemy, attackRange) || CanSeeTarget(LevelStatus.player.playerTransform, playerLostDistance)) {
				idle = false;
				yield break;
			}
			SetHeadLookEffect(closestEnemy, 0, 0, 3);
			aiAnim.SetSpeed(0);
			timeout -= Time.deltaTime;
			yield return null;
		}
		commandMove = false;
		commandMoveReached = false;
		idle = false;
	}

	/// <summary>
	/// Follow loop: walks to the player's offset position, stops and faces the player or enemy when
	/// close, searches when the player is out of sight, and exits when an enemy should be fought,
	/// an order arrives or a non-recruit loses the player.
	/// </summary>
	public IEnumerator GoTogether() {
		reached = false;
		while (true) {
			if (LevelStatus.player == null || !LevelStatus.player.playerObject.activeInHierarchy) {
				if (!isRecruit) playerDetected = false;
				yield break;
			}
			if (danger || (commandMove && !commandMoveReached) || wasReceived) yield break;
			if (FindClosest() != null) closestEnemy = FindClosest().transform;
			bool enemyVisible = false;
			if (CanSeeTarget(closestEnemy, attackRange)) {
				wasDetected = true;
				enemyVisible = true;
				// A visible enemy ends following so Patrol can attack, except under cease-fire
				// while the enemy is still beyond moveOnRange.
				if (!commandCease || CanSeeTarget(closestEnemy, moveOnRange)) yield break;
			} else {
				wasDetected = false;
				enemyVisible = false;
			}
			Transform player = LevelStatus.player.playerTransform;
			float distance = Vector3.Distance(t.position, player.position);
			// Non-recruits give up beyond playerLostDistance; recruits keep following from any
			// distance.
			if (!isRecruit && distance > playerLostDistance) {
				playerDetected = false;
				yield break;
			}
			Vector3 forward = t.TransformDirection(Vector3.forward);
			Vector3 direction = enemyVisible ? closestEnemy.position - t.position : player.position - t.position;
			direction.y = 0;
			// Horizontal angle between the facing and the enemy if one is visible, otherwise the
			// player.
			float angle = Vector3.Angle(direction, forward);
			if (CanSeeTarget(player, playerLostDistance)) {
				if (distance <= minDistanceToPlayer) {
					reached = true;
					aiAnim.SetSpeed(0);
					if (enemyVisible) {
						if (angle > angleToPlayer) RotateTowards(closestEnemy.position);
						SetHeadLookEffect(closestEnemy, 0, 1, 3);
					} else {
						if (angle > angleToPlayer) RotateTowards(player.position);
						SetHeadLookEffect(player, 0, 0, 3);
					}
					if (playerDetectionSound.Length != 0 || playerDetectionTransmit.Length != 0) {
						// The greeting latch is set even when LevelStatus.fight suppresses the
						// line, so it is not spoken later either.
						if (!playerDetection) {
							if (!LevelStatus.fight) StartCoroutine(MaySpeak(playerDetectionSound, playerDetectionTransmit, 0.5f));
							playerDetection = true;
						}
					}
					// A recruit the player walks into, closer than 1.5, backs off before the loop
					// continues.
					if (distance < 1.5f && isRecruit && !commandMove && !commandMoveReached) yield return StartCoroutine("StepBackwards", player);
				} else {
					if (enemyVisible) SetHeadLookEffect(closestEnemy, 0, 1, 3);
					else SetHeadLookEffect(player, 0, aiAnim.waiting ? 0 : 1, 3);
				}
				// With min 3 and max 6: before reaching the player the friend moves whenever it is
				// farther than 3; after reaching at 2.8 it waits until the player is beyond 6.
				if (reached ? distance > maxDistanceToPlayer : distance > minDistanceToPlayer) {
					if (!commandMove) {
						// Walks only when not yet reached and within 0.5 of the lost distance,
						// otherwise runs; the goal is offsetFromPlayer taken in the player root's
						// local space.
						aiAnim.SetSpeed(!reached && distance > playerLostDistance - 0.5f ? aiAnim.aiMovement.walkSpeed : aiAnim.aiMovement.runSpeed);
						FindPath(player.root.TransformPoint(offsetFromPlayer));
					} else aiAnim.SetSpeed(0);
					if (distance > maxDistanceToPlayer) reached = false;
				}
			} else if (distance > minDistanceToPlayer) {
				if (!commandMove) yield return StartCoroutine("SearchPlayer", player);
				reached = false;
			} else {
				reached = true;
				aiAnim.SetSpeed(0);
				if (enemyVisible) {
					if (angle > angleToPlayer) RotateTowards(closestEnemy.position);
					SetHeadLookEffect(closestEnemy, 0, 1, 3);
				} else SetHeadLookEffect(player, 0, 0, 3);
			}
			yield return null;
		}
	}

	/// <summary>
	/// True only when the target is active, within the given straight-line distance, and the first
	/// collider on the line from the eye belongs to the target's own transform; a hit on a child
	/// collider reads as not seen.
	/// </summary>
	public bool CanSeeTarget(Transform target, float distanceToTarget) {
		if (target == null || !target.gameObject.activeInHierarchy) return false;
		if (Vector3.Distance(t.position, target.position) > distanceToTarget) return false;
		RaycastHit hit;
		return Physics.Linecast(lookFrom.position, target.position, out hit, lookFromLayerMask.value) && hit.transform == target;
	}

	/// <summary>
	/// Clear to fire when neither the eye-to-target line nor a weapon ray of attackRange hits
	/// anything other than the target first. With no weapon in the slot, only the target and
	/// aiAnim.busy checks apply.
	/// </summary>
	public bool CanSeeAimed() {
		if (closestEnemy == null || !closestEnemy.gameObject.activeInHierarchy || aiAnim.busy) return false;
		if (aiWeapons.universalWeapons[aiWeapons.weaponIndex] != null) {
			RaycastHit hit;
			Transform weapon = aiWeapons.universalWeapons[aiWeapons.weaponIndex].transform;
			Vector3 direction = closestEnemy.position - weapon.position;
			if (Physics.Linecast(lookFrom.position, closestEnemy.position, out hit, lookFromLayerMask.value) && hit.transform != closestEnemy) return false;
			if (Physics.Raycast(weapon.position, direction, out hit, attackRange, lookFromLayerMask.value) && hit.transform != closestEnemy) return false;
		}
		return true;
	}

	public void Danger() {
		danger = true;
	}

	/// <summary>
	/// Sent by teammates when this friend's target is the player or a friend; unarmed friends treat
	/// it as danger and run, armed ones ignore it.
	/// </summary>
	public void FriendlyFire() {
		if (!aiAnim.hasWeapon) danger = true;
	}

	/// <summary>
	/// Passes a target to every collider tagged Friend within attackRange, except this friend's own
	/// eye. While this friend is alive and the target is the player or a friend, teammates get
	/// FriendlyFire instead of SetEnemy.
	/// </summary>
	public void SendEnemy(Transform enemy) {
		if (enemy == null) return;
		Collider[] colliders = Physics.OverlapSphere(t.position, attackRange, lookFromLayerMask);
		for (int i = 0; i < colliders.Length; i++) {
			Collider hit = colliders[i];
			if (hit.CompareTag("Friend") && hit.transform != lookFrom) {
				if (aiAnim.cd.hitPoints > 0 && (enemy.CompareTag("Player") || enemy.CompareTag("Friend"))) {
					hit.transform.root.SendMessage("FriendlyFire", SendMessageOptions.DontRequireReceiver);
					continue;
				}
				hit.transform.root.SendMessage("SetEnemy", enemy, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// After a 1 second delay, adopts the target only if none is currently live. Player and friend
	/// targets are always accepted; other enemies only with receiveEnemies and no move or cease
	/// order. A recruit told the player is the enemy leaves the squad.
	/// </summary>
	public IEnumerator SetEnemy(Transform enemy) {
		if (enemy == null || (!avengeForFriendKill && enemy.CompareTag("Player"))) yield break;
		yield return new WaitForSeconds(1f);
		if (enemy != null && (enemy.CompareTag("Player") || enemy.CompareTag("Friend") || (receiveEnemies && !commandMove && !commandCease))) {
			if (closestEnemy == null || !closestEnemy.gameObject.activeInHierarchy) {
				closestEnemy = enemy;
				wasReceived = true;
				if (isRecruit && enemy.CompareTag("Player")) ForceDismiss();
			}
		}
	}

	/// <summary>
	/// Player targets are passed to teammates only when the hit does not count as accidental;
	/// friend targets are ignored; anything else is forced as this friend's own target.
	/// </summary>
	public void DamageEnemy(Transform enemy) {
		if (enemy == null) return;
		if (enemy.CompareTag("Player") || enemy.CompareTag("Friend")) {
			if (enemy.CompareTag("Player") && !Accedentally()) SendEnemy(enemy);
		} else StartCoroutine(ForceEnemy(enemy));
	}

	/// <summary>
	/// A hit counts as accidental during a fight or when the player's weapons point within 45
	/// degrees of PlayerSpeech.enemy.
	/// </summary>
	public bool Accedentally() {
		Transform weapons = LevelStatus.player.playerWeapons.transform;
		return LevelStatus.fight || (PlayerSpeech.enemy != null && Vector3.Angle(weapons.TransformDirection(Vector3.forward), PlayerSpeech.enemy.position - weapons.position) < 45f);
	}

	/// <summary>
	/// Clearing the target for one second and then setting it as received lets it override whatever
	/// the loops had chosen.
	/// </summary>
	public IEnumerator ForceEnemy(Transform enemy) {
		closestEnemy = null;
		yield return new WaitForSeconds(1f);
		closestEnemy = enemy;
		wasReceived = true;
	}

	/// <summary>
	/// Fires one burst in two phases: an aiming hold of burstIntervalMin–Max seconds spent turning
	/// to the target, then burstTimeMin–Max seconds of sending Fire to children every frame,
	/// 0.5–1.0 s and 0.05–0.3 s by default. Either phase ends early when the target is lost; the
	/// burst also ends when CanSeeAimed fails.
	/// </summary>
	public IEnumerator Shoot() {
		aiAnim.aim = true;
		if (aimWeapons.Length != 0) {
			for (int i = 0; i < aimWeapons.Length; i++) {
				aimWeapons[i].customTargetSettings.customTarget = closestEnemy;
				aimWeapons[i].on = true;
			}
		}
		if (aimOffscreen != null) aimOffscreen.target = closestEnemy;
		if (aiAnim.a != null) aiAnim.a.CrossFade("aiming" + aiAnim.weaponIndex, 0.1f);
		float timer = Random.Range(burstIntervalMin, burstIntervalMax);
		while (timer > 0) {
			if (closestEnemy == null || !closestEnemy.gameObject.activeInHierarchy || aiAnim.busy) yield break;
			SetHeadLookEffect(closestEnemy, 1, 0, 3);
			RotateTowards(closestEnemy.position);
			timer -= Time.deltaTime;
			yield return null;
		}
		randomValue = Random.value;
		timer = Random.Range(burstTimeMin, burstTimeMax);
		while (timer > 0) {
			if (!CanSeeAimed()) {
				if (aiAnim.a != null) aiAnim.a.Stop("shoot" + aiAnim.weaponIndex);
				yield break;
			}
			if (aiAnim.a != null && aiWeapons.universalWeapons[aiWeapons.weaponIndex] != null) {
				// The shoot animation follows the weapon's shoot flag, so it only plays on frames
				// the weapon reports firing.
				if (aiWeapons.universalWeapons[aiWeapons.weaponIndex].shoot) aiAnim.a.CrossFade("shoot" + aiAnim.weaponIndex, 0);
				else aiAnim.a.Stop("shoot" + aiAnim.weaponIndex);
			}
			SetHeadLookEffect(closestEnemy, 1, 0, 3);
			RotateTowards(closestEnemy.position);
			BroadcastMessage("Fire", SendMessageOptions.DontRequireReceiver);
			timer -= Time.deltaTime;
			yield return null;
		}
		if (aiAnim.a != null) aiAnim.a.Stop("shoot" + aiAnim.weaponIndex);
	}

	/// <summary>
	/// Called at the top of each AttackPlayer pass, so aiming stays switched off except while Shoot
	/// is running.
	/// </summary>
	public void StopAim() {
		aiAnim.aim = false;
		if (aimWeapons.Length != 0) {
			for (int i = 0; i < aimWeapons.Length; i++) aimWeapons[i].on = false;
		}
		SetHeadLookEffect(closestEnemy, 0, 1, 3);
		if (aiAnim.a != null) aiAnim.a.Stop("aiming" + aiAnim.weaponIndex);
	}

	public IEnumerator Reloading(float reloadTime) {
		yield return new WaitForSeconds(reloadTime);
	}

	/// <summary>
	/// Combat loop against closestEnemy. Each frame it ends on a lost target or danger, backs off
	/// when closer than 2, fires when in range and facing, closes in otherwise, and on losing sight
	/// searches and ends unless the enemy reappears.
	/// </summary>
	public IEnumerator AttackPlayer() {
		while (true) {
			StopAim();
			if (danger) yield break;
			if (closestEnemy == null || !closestEnemy.gameObject.activeInHierarchy) {
				if (enemyDeadSound.Length != 0 || enemyDeadTransmit.Length != 0) {
					if (Time.time > enemyDeadTimer) {
						StartCoroutine(MaySpeak(enemyDeadSound, enemyDeadTransmit, 0.5f));
						enemyDeadTimer = Time.time + Random.Range(0.75f, 1.25f) * enemyDeadInterval;
					}
				}
				yield break;
			}
			if (FindClosest() != null) closestEnemy = FindClosest().transform;
			float distance = Vector3.Distance(t.position, closestEnemy.position);
			// A received target is chased beyond attackRange; a seen one is dropped there.
			if (distance > attackRange && !wasReceived) yield break;
			if (CanSeeTarget(closestEnemy, commandCease || (commandMove && !commandMoveReached) ? moveOnRange : attackRange)) {
				if (enemyDetectionSound.Length != 0 || enemyDetectionTransmit.Length != 0) {
					if (Time.time > enemyDetectionTimer) {
						StartCoroutine(MaySpeak(enemyDetectionSound, enemyDetectionTransmit, 0.3f));
						enemyDetectionTimer = Time.time + Random.Range(0.75f, 1.25f) * enemyDetectionInterval;
					}
				}
				wasDetected = true;
				Vector3 forward = t.TransformDirection(Vector3.forward);
				Vector3 direction = closestEnemy.position - t.position;
				direction.y = 0;
				float angle = Vector3.Angle(direction, forward);
				// Meeting an enemy within moveOnRange turns both movement options on for good,
				// overriding the inspector settings.
				if (distance < moveOnRange && (!moveTowardsEnemies || !searchForEnemies)) {
					moveTowardsEnemies = true;
					searchForEnemies = true;
				}
				if (distance > shootRange) currDistance = shootRange;
				if (distance < 2f) {
					aiAnim.SetSpeed(aiAnim.aiMovement.runSpeed);
					yield return StartCoroutine("MoveBackwards");
				} else if (distance < shootRange && (distance <= dontComeCloserRange || Mathf.Abs(distance - currDistance) > shootDistStep || Time.time > shootTimer)) {
					RotateTowards(closestEnemy.position);
					// The friend only fires when facing within shootAngle; otherwise it keeps
					// turning on later frames.
					if (angle < shootAngle && !aiAnim.busy) {
						if (beforeShootSound.Length != 0 || beforeShootTransmit.Length != 0) {
							if (Time.time > beforeShootTimer) {
								StartCoroutine(MaySpeak(beforeShootSound, beforeShootTransmit, 0.1f));
								beforeShootTimer = Time.time + Random.Range(0.75f, 1.25f) * beforeShootInterval;
							}
						}
						yield return StartCoroutine("Shoot");
						SendEnemy(closestEnemy);
						currDistance = distance <= dontComeCloserRange ? dontComeCloserRange : distance;
						// At close range the timer is set to now, so bursts repeat without
						// waiting.
						shootTimer = distance <= dontComeCloserRange ? Time.time : Time.time + Random.Range(0.75f, 1.25f) * shootTimeStep;
					}
				} else if (moveTowardsEnemies && !commandMove && distance > dontComeCloserRange) {
					aiAnim.SetSpeed(aiAnim.aiMovement.runSpeed);
					FindPath(closestEnemy.root.position);
				} else aiAnim.SetSpeed(0);
			} else {
				currDistance = shootRange;
				wasReceived = false;
				if (searchForEnemies && !commandMove && !commandCease) yield return StartCoroutine("SearchPlayer", closestEnemy);
				if (!CanSeeTarget(closestEnemy, commandCease || (commandMove && !commandMoveReached) ? moveOnRange : attackRange)) yield break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Searches for an enemy for searchTimeMin–Max seconds or for the player for whole seconds
	/// 60–119. For the enemy it tracks its live position during an opening window, then keeps going
	/// to the last tracked point; for the player it follows the live position. It ends on danger,
	/// orders, any visible enemy, or the player reappearing.
	/// </summary>
	public IEnumerator SearchPlayer(Transform target) {
		float searchTime = target == closestEnemy ? Random.Range(searchTimeMin, searchTimeMax) : Random.Range(60, 120);
		// Example: searchTime 20 and a jittered intuitive time of 4 give 16, so the enemy is
		// tracked while more than 16 seconds remain.
		float intuitiveTime = searchTime - Random.Range(0.8f, 1.25f) * intuitiveSearchTime;
		Vector3 searchPosition = Vector3.zero;
		while (searchTime > 0) {
			if (target == null || !target.gameObject.activeInHierarchy || danger || commandMove || (commandCease && target == closestEnemy)) yield break;
			// A player search ends once the player is seen again, or when a non-recruit is farther
			// than playerLostDistance.
			if (target != closestEnemy && target == LevelStatus.player.playerTransform && (CanSeeTarget(target, playerLostDistance) || (!isRecruit && Vector3.Distance(t.position, LevelStatus.player.playerTransform.position) > playerLostDistance))) yield break;
			if (FindClosest() != null) closestEnemy = FindClosest().transform;
			if (CanSeeTarget(closestEnemy, commandCease ? moveOnRange : attackRange)) yield break;
			if (target == closestEnemy) {
				if (searchTime > intuitiveTime) searchPosition = closestEnemy.root.position;
			} else searchPosition = LevelStatus.player.playerTransform.root.position;
			SetHeadLookEffect(closestEnemy, 0, 0, 3);
			if (playerSearchSound.Length != 0 || playerSearchTransmit.Length != 0) {
				if (target != closestEnemy && target == LevelStatus.player.playerTransform && Time.time > playerSearchTimer) {
					StartCoroutine(MaySpeak(playerSearchSound, playerSearchTransmit, 0.5f));
					playerSearchTimer = Time.time + Random.Range(0.75f, 1.25f) * playerSearchInterval;
				}
			}
			if (enemySearchSound.Length != 0 || enemySearchTransmit.Length != 0) {
				if (target == closestEnemy && Time.time > enemySearchTimer) {
					StartCoroutine(MaySpeak(enemySearchSound, enemySearchTransmit, 0.5f));
					enemySearchTimer = Time.time + Random.Range(0.75f, 1.25f) * enemySearchInterval;
				}
			}
			aiAnim.SetSpeed(aiAnim.aiMovement.runSpeed);
			FindPath(searchPosition);
			searchTime -= Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Moves each head-look segment's effect toward the aimed or not-aimed weight at a rate of
	/// Time.deltaTime × speed (5% per frame at 60 fps with speed 3); a dead, non-ragdoll friend
	/// fades everything to zero.
	/// </summary>
	public void SetHeadLookEffect(Transform targetTransform, float aimed, float notAimed, float speed) {
		if (headLookControl == null) return;
		if (aiAnim.cd.isDead && !aiAnim.cd.isRagdoll) {
			aimed = 0;
			notAimed = 0;
		}
		headLookControl.targetTransform = targetTransform;
		for (int i = 0; i < headLookControl.segments.Length; i++) headLookControl.segments[i].effect = Mathf.Lerp(headLookControl.segments[i].effect, headLookControl.segments[i].useForAiming ? aimed : notAimed, Time.deltaTime * speed);
	}

	/// <summary>
	/// Sets speed to zero so the friend turns in place toward the flattened direction.
	/// </summary>
	public void RotateTowards(Vector3 position) {
		aiAnim.SetSpeed(0);
		Vector3 direction = position - t.position;
		direction.y = 0;
		aiAnim.RotateTowards(direction);
	}

	public void MoveTowards(Vector3 position) {
		Vector3 direction = position - t.position;
		direction.y = 0;
		aiAnim.MoveTowards(direction);
	}

	/// <summary>
	/// Backs away for half a second while facing the enemy.
	/// </summary>
	public IEnumerator MoveBackwards() {
		Vector3 direction;
		float timeout = 0.5f;
		while (timeout > 0) {
			if (closestEnemy == null || !closestEnemy.gameObject.activeInHierarchy) yield break;
			direction = closestEnemy.position - t.position;
			direction.y = 0;
			aiAnim.RotateTowards(direction);
			aiAnim.MoveBackwards(direction);
			timeout -= Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Backs away from the target at walk speed until it is more than 1.5 away horizontally, with
	/// no time limit.
	/// </summary>
	public IEnumerator StepBackwards(Transform target) {
		Vector3 direction;
		while (true) {
			if (target == null || !target.gameObject.activeInHierarchy) yield break;
			direction = target.position - t.position;
			direction.y = 0;
			if (direction.magnitude > 1.5f) {
				aiAnim.SetSpeed(0);
				yield break;
			}
			aiAnim.SetSpeed(aiAnim.aiMovement.walkSpeed);
			aiAnim.RotateTowards(direction);
			aiAnim.MoveBackwards(direction);
			yield return null;
		}
	}

	/// <summary>
	/// Chooses the next waypoint. In danger, it takes the nearest waypoint above the water among
	/// all waypoints. With a danger enemy but no danger, it takes the waypoint best aligned with
	/// the direction away from that enemy. Otherwise, it takes the connected waypoint best aligned
	/// with the friend's facing. If none qualifies, it returns the current one.
	/// </summary>
	public AutoWayPoint PickNextWaypoint(AutoWayPoint currentWaypoint) {
		Vector3 forward = !danger && dangerEnemy != null ? Vector3.Normalize(t.position - dangerEnemy.position) : t.TransformDirection(Vector3.forward);
		AutoWayPoint best = currentWaypoint;
		float closestDistance = 1e+06f;
		// Starting below the lowest possible dot of -1 guarantees the first candidate is taken.
		float bestDot = -10f;
		for (int i = 0; i < (danger || dangerEnemy != null ? LevelStatus.waypoints.Count : currentWaypoint.connected.Count); i++) {
			AutoWayPoint waypoint = danger || dangerEnemy != null ? LevelStatus.waypoints[i] : currentWaypoint.connected[i];
			if (waypoint == null) continue;
			Vector3 position = waypoint.transform.position;
			if (waypoint == currentWaypoint) continue;
			if (danger && position.y <= LevelStatus.underwaterScript.waterLevel) continue;
			if (danger) {
				float distance = Vector3.Distance(position, t.position);
				if (distance < closestDistance) {
					closestDistance = distance;
					best = waypoint;
				}
			} else {
				Vector3 direction = Vector3.Normalize(position - t.position);
				float dot = Vector3.Dot(direction, forward);
				if (dot > bestDot) {
					bestDot = dot;
					best = waypoint;
				}
			}
		}
		return best;
	}

	/// <summary>
	/// Nearest Enemy-tagged object that is visible within attackRange, or null; the cheap
	/// squared-distance test runs before the raycast.
	/// </summary>
	public GameObject FindClosest() {
		GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
		GameObject closest = null;
		float distance = Mathf.Infinity;
		Vector3 position = t.position;
		for (int i = 0; i < enemies.Length; i++) {
			Vector3 diff = enemies[i].transform.position - position;
			float curDistance = diff.sqrMagnitude;
			if (curDistance < distance && CanSeeTarget(enemies[i].transform, attackRange)) {
				closest = enemies[i];
				distance = curDistance;
			}
		}
		return closest;
	}

	/// <summary>
	/// Speaks a random line after the delay unless another is playing or the friend is dead. The
	/// same index picks from both arrays, so they are paired, and the transmitted clip plays on the
	/// player's AudioSource. The lock is held for the spoken clip's length, else the transmitted
	/// one's, else released at once.
	/// </summary>
	public IEnumerator MaySpeak(AudioClip[] sound, AudioClip[] transmitted, float delay) {
		if (sound.Length == 0 && transmitted.Length == 0) yield break;
		yield return new WaitForSeconds(delay);
		if (playing || aiAnim.cd.isDead) yield break;
		playing = true;
		int index;
		if (sound.Length != 0) index = Random.Range(0, sound.Length);
		else index = Random.Range(0, transmitted.Length);
		if (sound.Length != 0 && sound[index] != null) {
			AudioSource source = GetComponent<AudioSource>();
			source.clip = sound[index];
			source.volume = vol;
			source.Play();
		}
		if (index < transmitted.Length && transmitted[index] != null) LevelStatus.player.playerTransform.root.GetComponent<AudioSource>().PlayOneShot(transmitted[index], vol);
		if (sound.Length != 0 && sound[index] != null) yield return new WaitForSeconds(sound[index].length);
		else if (index < transmitted.Length && transmitted[index] != null) yield return new WaitForSeconds(transmitted[index].length);
		playing = false;
	}

	/// <summary>
	/// Like MaySpeak but with given clips, sharing the same playing lock.
	/// </summary>
	public IEnumerator IndexedSpeak(AudioClip sound, AudioClip transmitted, float delay) {
		if (sound == null && transmitted == null) yield break;
		yield return new WaitForSeconds(delay);
		if (!playing && !aiAnim.cd.isDead) {
			playing = true;
			if (sound != null) {
				AudioSource source = GetComponent<AudioSource>();
				source.clip = sound;
				source.volume = vol;
				source.Play();
			}
			if (transmitted != null) LevelStatus.player.playerTransform.root.GetComponent<AudioSource>().PlayOneShot(transmitted, vol);
			if (sound != null) yield return new WaitForSeconds(sound.length);
			else yield return new WaitForSeconds(transmitted.length);
			playing = false;
		}
	}

	/// <summary>
	/// Speaks the conversation line at the caller's index with an extra 0.3 s delay, staying silent
	/// while an enemy is visible.
	/// </summary>
	public void Conversation(int index, float delay) {
		if (conversationSound.Length == 0 && conversationTransmit.Length == 0) return;
		if (CanSeeTarget(closestEnemy, attackRange)) return;
		if (conversationSound.Length == 0) StartCoroutine(IndexedSpeak(null, conversationTransmit[index], delay + 0.3f));
		else if (conversationTransmit.Length == 0) StartCoroutine(IndexedSpeak(conversationSound[index], null, delay + 0.3f));
		else StartCoroutine(IndexedSpeak(conversationSound[index], conversationTransmit[index], delay + 0.3f));
	}

	/// <summary>
	/// Drops a point straight down onto gridProjectionMask within the given distance; returns it
	/// unchanged when nothing is hit.
	/// </summary>
	public Vector3 GridProjection(Vector3 target, float gridProjectionDist) {
		RaycastHit hit;
		if (Physics.Raycast(target, -Vector3.up, out hit, gridProjectionDist, gridProjectionMask.value)) {
			Debug.DrawRay(target, -Vector3.up * hit.distance, Color.cyan);
			return hit.point;
		}
		return target;
	}

	/// <summary>
	/// On death the eye is retagged Flesh; OnEnable restores the saved tag.
	/// </summary>
	public void PlayDamageAnim(DamageInfo damageInfo) {
		if (aiAnim.cd.isDead) lookFrom.tag = "Flesh";
	}

	/// <summary>
	/// After a random 0.1–1.1 s delay, a friend in a squad of two or more says its number, taken
	/// from numberedSound at index + 1 (the third recruit uses entry 3), waits that clip plus 0.1
	/// s, then gives the ready line.
	/// </summary>
	public IEnumerator CommandMoveReached() {
		float delay = Random.Range(0.1f, 1.1f);
		yield return new WaitForSeconds(delay);
		if (numberedSound.Length != 0 && LevelStatus.player.recruitFriend.recruitedFriends.Count > 1) {
			delay = 0;
			for (int i = 0; i < LevelStatus.player.recruitFriend.recruitedFriends.Count; i++) {
				if (LevelStatus.player.recruitFriend.recruitedFriends[i] == this) {
					delay = numberedSound[i + 1].length;
					StartCoroutine(IndexedSpeak(numberedSound[i + 1], numberedTransmit.Length == 0 ? null : numberedTransmit[i + 1], 0));
				}
			}
			yield return new WaitForSeconds(delay + 0.1f);
		}
		StartCoroutine(MaySpeak(readySound, readyTransmit, 0));
	}

	/// <summary>
	/// Holds the current spot: marked as reached, so Patrol goes straight into a 1800-second Idle.
	/// </summary>
	public void CommandStop() {
		waypointPosition = t.position;
		patrolPauseTime = 1800;
		commandMove = true;
		commandMoveReached = true;
		if (gameObject.activeSelf && (confirmOrderSound.Length != 0 || confirmOrderTransmit.Length != 0)) StartCoroutine(MaySpeak(confirmOrderSound, confirmOrderTransmit, Random.Range(1f, 2f)));
	}

	/// <summary>
	/// The move is confirmed only when the target is farther than twice pickNextWaypointDistance (4
	/// by default), which also starts the 3-second window that suppresses the ready line.
	/// </summary>
	public void CommandMove(Vector3 position) {
		waypointPosition = position;
		patrolPauseTime = 1800;
		commandMove = true;
		commandMoveReached = false;
		idle = false;
		if (gameObject.activeSelf && (confirmMoveSound.Length != 0 || confirmMoveTransmit.Length != 0)) {
			if (Vector3.Distance(t.position, waypointPosition) > pickNextWaypointDistance * 2) {
				StartCoroutine(MaySpeak(confirmMoveSound, confirmMoveTransmit, Random.Range(1f, 2f)));
				orderMoveTimer = Time.time + 3f;
			}
		}
	}

	/// <summary>
	/// Ends a move or stop order; the confirmation is skipped when the friend is already at the
	/// player's side.
	/// </summary>
	public void CommandReturn() {
		commandMove = false;
		commandMoveReached = false;
		idle = false;
		if (gameObject.activeSelf && !reached && (confirmOrderSound.Length != 0 || confirmOrderTransmit.Length != 0)) StartCoroutine(MaySpeak(confirmOrderSound, confirmOrderTransmit, Random.Range(1f, 2f)));
	}

	public void CommandCeaseFire() {
		commandCease = true;
		if (gameObject.activeSelf && (confirmOrderSound.Length != 0 || confirmOrderTransmit.Length != 0)) StartCoroutine(MaySpeak(confirmOrderSound, confirmOrderTransmit, Random.Range(1f, 2f)));
	}

	public void CommandFireAtWill() {
		commandCease = false;
		if (gameObject.activeSelf && (confirmOrderSound.Length != 0 || confirmOrderTransmit.Length != 0)) StartCoroutine(MaySpeak(confirmOrderSound, confirmOrderTransmit, Random.Range(1f, 2f)));
	}

	/// <summary>
	/// Clears every order; no confirmation is spoken while the player is the target.
	/// </summary>
	public void Dismiss() {
		commandMove = false;
		commandMoveReached = false;
		commandCease = false;
		idle = false;
		if (gameObject.activeSelf && closestEnemy != LevelStatus.player.playerTransform && (confirmOrderSound.Length != 0 || confirmOrderTransmit.Length != 0)) StartCoroutine(MaySpeak(confirmOrderSound, confirmOrderTransmit, Random.Range(1f, 2f)));
	}

	/// <summary>
	/// Takes this friend out of the recruit list, turns all three follow distances into the recruit
	/// distance, and deactivates the squad once it is empty.
	/// </summary>
	public void ForceDismiss() {
		if (LevelStatus.player.recruitFriend.recruitedFriends.Count == 0) return;
		for (int i = 0; i < LevelStatus.player.recruitFriend.recruitedFriends.Count; i++) {
			if (LevelStatus.player.recruitFriend.recruitedFriends[i] == this) {
				Dismiss();
				isRecruit = false;
				minDistanceToPlayer = LevelStatus.player.recruitFriend.recruitDistance;
				maxDistanceToPlayer = LevelStatus.player.recruitFriend.recruitDistance;
				playerLostDistance = LevelStatus.player.recruitFriend.recruitDistance;
				LevelStatus.player.recruitFriend.recruitedFriends.RemoveAt(i);
			}
		}
		if (LevelStatus.player.recruitFriend.recruitedFriends.Count == 0) {
			LevelStatus.player.recruitFriend.recruitedFriends.Clear();
			LevelStatus.player.recruitFriend.activated = false;
		}
	}
}
