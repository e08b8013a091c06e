using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
[AddComponentMenu("Shooter Engine/Enemy/Vehicle AI")]
public class VehicleAI : MonoBehaviour
{
	//References
	public float walkSpeed = 1.0f; //This is the speed when the AI walks
	public float runSpeed = 1.0f;  //This is the speed when the AI runs
	[HideInInspector]
	public Transform target; //This is the target to attack (normally is player)
	[HideInInspector]
	public bool wasDetected; //This makes the AI attack frecuently
	[HideInInspector]
	public bool playerDetected; //If friendly == TRUE, tells if the player is being followed
	[HideInInspector]
	public bool danger; //When this is true, the AI is in panic
	[HideInInspector]
	public float speed; //Current AI speed while moving
	[HideInInspector]
	public Vector3 direction; //Direction to move towards

	public float attackRange = 50; //This a the max. distance from the target that the AI can start attacking
	public float fleeProbability = 0.0f; //The probability that the AI flee after seeing the player
	public float minFleeTime = 15; //The time the AI will try to remain far from the player when fleeing
	public float shootRange = 30; //Minimun distance from the player at which the AI will start shooting
	public float dontComeCloserRange = 5; //Minimun distance to the player at which the AI will stop to shoot
	public bool receiveEnemies; //Whether or not the AI should accept orders of the enemies of other AIs
	public bool shootEnemies = true; //If TRUE, it will shoot at ennemies
	public bool moveTowardsEnemies = true; //If TRUE, it will go near to enemies to shoot, else it will stop when dontComeCloserRange is reached
	public bool searchForEnemies = true; //If TRUE, it will keep searching for the enemies when they disappear
	public float moveOnRange = 10; //Minimun distance from the enemy at which the AI will continue shooting
	public float searchTimeMin = 15; //When the player is hidden, Minimun time the AI will be looking for the player
	public float searchTimeMax = 30; //When the player is hidden, Maximun time the AI will be looking for the player
	public float minDistanceToPlayer = 10; //When the AI is friendly, Minimun distance from the player at which the AI will start following him
	public float maxDistanceToPlayer = 20; //When the AI is friendly, Maximun distance from the player at which the AI will start following him
	public float playerLostDistance = 50; //When the AI is friendly, if it loses the player, this is the distance within it will keep looking for the player

	//Patrolling
	public string waypointsGroupName = "Shared"; //The AI will get the current waypoint only from this group
	public float pickNextWaypointDistance = 2; //Distance from the AI to the waypoint at which the script picks a new waypoint

	public AudioClip[] detectionSound; //Sound when detecting an ennemy
	public float detectionInterval = 10; //Time between one play and the next of this sound
	public AudioClip[] panicSound; //Sound when the AI is beeing shooting in atleast one hand 
	public float panicInterval = 6; //Time between one play and the next of this sound
	public float panicRepathInterval = 1; //Tiem interval between paths in panic
	public AudioClip[] beforeShootSound; //Sound when the AI is getting close then before shoot range
	public float beforeShootInterval = 10; //Time between one play and the next of this sound
	public AudioClip[] searchSound; //Sound when looking for the target
	public float searchInterval = 30; //Time between one play and the next of this sound
	public AudioClip[] playerDeadSound; //Sound when the player target is not found
	public float playerDeadInterval = 10; //Time between one play and the next of this sound
	//VehicleAI variables
	public Transform lookFrom; //Position where raycast are fired from 
	public LayerMask lookFromLayerMask = -1;
	public LayerMask gridProjectionMask;
	public VehiclePathType usePathfinding = VehiclePathType.None;
	public float internalRepathRate = 0.5f;
	//VehicleAI private variables
	private Transform t;
	private NavMeshAgent agent;
	//VehicleAI special settings
	private Transform dangerEnemy; //Enemy that caused panick
	private AutoWayPoint curWayPoint = null; //The current waypoint the AI is headed to
	private Vector3 currentWaypoint = Vector3.zero; //The waypoint position for pathfinding
	private Vector3 initialPosition; //The AI resting point

	private float patrolPauseTime = 10; //The time that the AI will stay if no waypoint was assigned
	private float intuitiveSearchTime = 4; //The time the AI will take to draw an intuitive guess of where the target has been going
	//Internal timers
	private float internalRepathTimer = -1.0f;
	private float detectionTimer = -1.0f;
	private float panicTimer = -1.0f;
	private float panicRepathTimer = -1.0f;
	private float shootTimer = -1.0f;
	private float beforeShootTimer = -1.0f;
	private float searchTimer = -1.0f;
	private float playerDeadTimer = -1.0f;
	//Checkers
	private bool wasReceived;
	private bool friendly; //We will check in Start function if this script is attached to an AI friendly
	private string lookFromTag = "Enemy";
	private bool disable = false;
	private bool reached;
	private bool playing = false;
	private float vol = 0;
	
	//Start
	public virtual void Start()
	{
		t = transform;
		initialPosition = t.position;
		
		agent = GetComponent<NavMeshAgent>();
		if(agent != null)
		{
		    // The agent only plans the route. Its simulated position and rotation are not applied
		    // to the transform, so FindPath reads agent.steeringTarget and turns it into
		    // direction.
		    agent.updatePosition = false;
		    agent.updateRotation = false;
		}
		
		// Only these two tags set the side. Any other tag leaves friendly at its default of false.
		if(lookFrom.CompareTag("Enemy")) friendly = false;
		else if(lookFrom.CompareTag("Friend")) friendly = true;
		
		lookFromTag = lookFrom.tag;
		// This volume is reapplied on every MaySpeak play.
		vol = GetComponent<AudioSource>().volume;
	}
	
	//OnEnable
	public virtual void OnEnable()
	{		
		disable = false;
		danger = false;
		playing = false;
		currentWaypoint = this.transform.position;
		
		// If lookFrom was retagged "Flesh", this restores the tag saved in Start. On the very
		// first enable Start has not run yet, so the fallback is the field default "Enemy".
		if(lookFrom.CompareTag("Flesh")) lookFrom.tag = lookFromTag;
		
		// Clears any running Patrol, attack or flee loop so that re-enabling never runs two Patrol
		// loops at once.
		StopAllCoroutines();
		StartCoroutine(FindPlayer());
	}
	
	//OnDisable
	public virtual void OnDisable()
	{
		disable = true;
		wasDetected = false;
	}
	
	//Disable
	public virtual void Disable() => CancelInvoke();
	//Detonate
	public virtual void Detonate() => StopAllCoroutines();
	
	//Find The Player at Awakening
	public virtual IEnumerator FindPlayer()
	{	
	    if(null == t)
	    {
		    // When Start has not set t yet, this waits one frame so Patrol starts with t assigned.
		    // It does not loop.
		    yield return null != t;
		}
		
		StartCoroutine(Patrol());
	}
	
	public virtual void Update()
	{
		if(usePathfinding == VehiclePathType.AStar) Debug.DrawLine(t.position, currentWaypoint, Color.blue);
	}
	
	//FindPath
	public virtual void FindPath(Vector3 destination)
	{
		if(!enabled) return;
		
		switch(usePathfinding)
		{
			case VehiclePathType.Internal:
				if(Time.time > internalRepathTimer)
				{
					agent.destination = destination;
					// The repath time is jittered from 0.75 to 1.25 times internalRepathRate. For
					// example, 0.5 gives 0.375 to 0.625 s. All the other interval timers use the
					// same spread.
					internalRepathTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * internalRepathRate;
				}
				Vector3[] corners = agent.path.corners;
				for(int corner = 0, iEnd = corners.Length; corner < iEnd; corner++) Debug.DrawRay(corners[corner], Vector3.up * 2.0f, Color.yellow);
				MoveTowards(agent.steeringTarget);
				break;
			case VehiclePathType.AStar:
				SendMessage("TargetPosition", destination, SendMessageOptions.DontRequireReceiver);
                MoveTowards(currentWaypoint);
				break;
			default: MoveTowards(destination);
				break;
		}
	}
	
	public virtual void CurrentWaypoint(Vector3 position) => currentWaypoint = position;
	
	//NextWaypoint
	public virtual void NextWaypoint()
	{
		curWayPoint = LevelStatus.FindClosest(t.position, waypointsGroupName); 	//Called externally to restore the current waypoint in the
		if(null != curWayPoint) curWayPoint = PickNextWaypoint(curWayPoint);		//vehicle in case the player has killed his path and the vehicle
	}																				//is looking for another path beginning in a current waypoint
	
	//Patrol
	public virtual IEnumerator Patrol()
	{
		curWayPoint = LevelStatus.FindClosest(t.position, waypointsGroupName);
		do
		{	
			if(null == target || !target.gameObject.activeInHierarchy)
			{
				wasDetected = false; wasReceived = false;
			}

			//Detect any Target, Player or Friend
			if(null != FindClosest()) target = FindClosest().transform; //If nothing is in danger, the target will be player

			//If in danger, stop in your current waypoint
			if(danger) yield return StartCoroutine("StopAttack");

			//If we found something that attract us...
			else if(CanSeeTarget(target, attackRange) || wasReceived)
			{
			    wasDetected = true;
				// fleeProbability is clamped to 0..1. For example, 0.3 flees on about 30% of the
				// passes where the target is seen.
				if(UnityEngine.Random.value <= Mathf.Clamp01(fleeProbability))
				{
					yield return StartCoroutine("StopAttack");
					// A friendly AI that flees from the player or a friend drops it as its target.
					if(friendly && (null != target && (target.CompareTag("Player") || target.CompareTag("Friend")))) target = null;
				}
				else
				{
				    if(null != detectionSound && detectionSound.Length > 0 && Time.time > detectionTimer)
					{
						StartCoroutine(MaySpeak(detectionSound, 0.3f));
						detectionTimer = Time.time + 
						    UnityEngine.Random.Range(0.75f, 1.25f) * detectionInterval;
						// Allies are alerted only when the detection sound is due. With an empty
						// detectionSound, this call never runs from here.
						SendEnemy(target);
					}
					if(shootEnemies) yield return StartCoroutine("AttackPlayer");
				}
			}
			else if(friendly && !wasReceived)
			{
			    if(playerDetected || CanSeeTarget(LevelStatus.player.playerTransform, playerLostDistance))
			    {
			        playerDetected = true;
				    if(moveTowardsEnemies) yield return StartCoroutine("GoTogether");
				}
			}

			Vector3 destination = new Vector3();
			// With no waypoint, the AI returns to the point where it spawned.
			if(null == curWayPoint) destination = initialPosition;
			else
			{
			    destination = curWayPoint.transform.position;
				patrolPauseTime = curWayPoint.pauseTime;
			}
			
			// Coming within pickNextWaypointDistance counts as arriving. The AI then advances and
			// idles.
			if(Vector3.Distance(destination, t.position) > pickNextWaypointDistance)
			{
				FindPath(destination);
				speed = walkSpeed;
			}
			else
			{
			    if(null != curWayPoint) curWayPoint = PickNextWaypoint(curWayPoint);
				
				yield return StartCoroutine("Idle");
			}
			
			yield return null;
		}while(true);
	}
	
	//Idle
	public virtual IEnumerator Idle()
	{
		wasDetected = false; //Avoid this AI is in panick if is idling
		
		// For example, a pause of 10 gives an idle of 7.5 to 12.5 s.
		float timeout = UnityEngine.Random.Range(0.75f, 1.25f) * patrolPauseTime; //How long the character should wait before new reconnaissant
		while (timeout > 0)
		{
			if(null != FindClosest()) target = FindClosest().transform;
			// Any threat, order or visible target ends the idle early.
			if(danger || wasReceived || CanSeeTarget(target, attackRange) 
			|| (friendly && CanSeeTarget(LevelStatus.player.playerTransform, playerLostDistance))) yield break;
		    speed = 0;
		    timeout -= Time.deltaTime;

		    yield return null;
		}
	}

	//StopAttack
	public virtual IEnumerator StopAttack()
	{
		// Remembering the source lets PickNextWaypoint head away from it.
		dangerEnemy = target;
		curWayPoint = PickNextWaypoint(curWayPoint);

		// For example, minFleeTime 15 gives 11.25 to 18.75 s of fleeing.
		float curTime = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * minFleeTime;
		while(true)
		{
		    if(null != FindClosest()) target = FindClosest().transform;
			if(null != panicSound && panicSound.Length > 0 && Time.time > panicTimer && !playing)
			{
			    StartCoroutine(MaySpeak(panicSound, 0.3f));
				panicTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * panicInterval;
			}
		    
		    if(Time.time > curTime)
		    {
		        // While the target is still visible and no new danger has come, the flee time
		        // restarts.
		        if(CanSeeTarget(target, attackRange) && !danger)
		            curTime = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * minFleeTime;
		        else
		        {
		            danger = false;
		            wasDetected = false;
		            wasReceived = false;
		            dangerEnemy = null;

		            curWayPoint = LevelStatus.FindClosest(t.position, waypointsGroupName);
				    if(null != curWayPoint) curWayPoint = PickNextWaypoint(curWayPoint);

		            break;
		        }
		    }
		    
		    // The AI picks a new waypoint when the timer lapses, when the closest enemy changes
		    // outside danger, or when the current waypoint is reached.
		    if(Time.time > panicRepathTimer || (((!danger && dangerEnemy != target) 
		        || null != curWayPoint && Vector3.Distance(curWayPoint.transform.position, t.position) < pickNextWaypointDistance)))
		    {
		        dangerEnemy = target;
				if(null != curWayPoint) curWayPoint = PickNextWaypoint(curWayPoint);
				panicRepathTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * panicRepathInterval;
			}
			
			if(null != curWayPoint)
			{
			    speed = runSpeed;
			    FindPath(curWayPoint.transform.position);
			}else speed = 0;

		    yield return null;
		}
	}

	//GoTogether (friendly)
	public virtual IEnumerator GoTogether()
	{
	reached = false;
	do
	{
		if(null == LevelStatus.player || !LevelStatus.player.playerObject.activeInHierarchy || danger)
	    {
	        playerDetected = false;
	        yield break;
	    }
	    
	    //Detect any Target, Player or Friend
		if(null != FindClosest()) target = FindClosest().transform; //If nothing is in danger, the target will be player

	    if(CanSeeTarget(target, attackRange) || wasReceived) yield break;

		var distance = Vector3.Distance(t.position, LevelStatus.player.playerTransform.position);
		if(distance > playerLostDistance)
		{
			playerDetected = false;
			yield break;
		}
		
		// The AI walks once within shootRange and runs from farther away.
		speed = distance <= shootRange ? walkSpeed : runSpeed;
		
		if(CanSeeTarget(LevelStatus.player.playerTransform, playerLostDistance))
		{
			//Get Player Direction
			var forward = t.TransformDirection(Vector3.forward);
			var targetDirection = LevelStatus.player.playerTransform.position - t.position;
			targetDirection.y = 0;
			var angle = Vector3.Angle(targetDirection, forward);
			
			// These two checks give hysteresis. With min 10 and max 20, the AI stops below 10 and
			// only follows again after the gap grows past 20.
			if(distance < minDistanceToPlayer)
			{
			    reached = true;
			    speed = 0;
			}
			
			if((!reached && distance > minDistanceToPlayer)
			     || (reached && distance > maxDistanceToPlayer))
			{
				FindPath(LevelStatus.player.playerTransform.root.position);
				if(distance > maxDistanceToPlayer) reached = false;
			}
		}
		else 
		{
			yield return StartCoroutine("SearchPlayer", LevelStatus.player.playerTransform);
			reached = false;
		}
		
	    yield return null;
	}while(true);
	}
	
	//CanSeeTarget
	public virtual bool CanSeeTarget(Transform target, float distanceToTarget)
	{
		// A target is visible only when the first collider hit by the line belongs to the target's
		// own transform. A hit on one of its child colliders counts as blocked.
		if(null == target || !target.gameObject.activeInHierarchy) return false;
	    if(Vector3.Distance(t.position, target.position) > distanceToTarget) return false;

		RaycastHit hit;
		return Physics.Linecast(lookFrom.position, target.position, out hit, lookFromLayerMask.value) && hit.transform == target;
	}
	
	public virtual void Danger() => danger = true;
	
	//SendEnemy
	public virtual void SendEnemy(Transform enemy) //Called from other AI when found enemy
	{
		if(null == enemy) return;
	    // The sphere uses the sight mask, so only AIs on those layers hear the alert. The AI's own
	    // lookFrom is skipped below.
	    var enemies = Physics.OverlapSphere(t.position, attackRange, lookFromLayerMask.value);
	    foreach(var AI in enemies)
	    {
	        // Enemy AIs pass on only Player or Friend targets. Friendly AIs pass on any target.
	        if((!friendly ? AI.CompareTag("Enemy") : AI.CompareTag("Friend")) && AI.transform != lookFrom)
	        if(friendly || enemy.CompareTag("Player") || enemy.CompareTag("Friend"))
	            AI.transform.root.SendMessage("SetEnemy", enemy, SendMessageOptions.DontRequireReceiver);
	    }
	}
	
	//SetEnemy
	public virtual IEnumerator SetEnemy(Transform enemy)
	{
		if(null == enemy) yield break;
		
		// The order takes effect after one second, and only if the AI has no live target by then.
		yield return new WaitForSeconds(1.0f);
		if(null != enemy)
		if(receiveEnemies || (friendly && (enemy.CompareTag("Player") 
		    || enemy.CompareTag("Friend"))))
		    {
		        if(null == target || !target.gameObject.activeInHierarchy)
			    {
				    target = enemy;
				    wasReceived = true;
			    }
		    }
	}
	
	//Damage Enemy
	public virtual void DamageEnemy(Transform enemy)
	{
	    if(null == enemy) return;
	    
		// A friendly AI reports the player only when the hit was not judged accidental.
		if(friendly? (enemy.CompareTag("Player") && !Accedentally())
		    : (enemy.CompareTag("Player") || enemy.CompareTag("Friend")))
		    SendEnemy(enemy);
	}
	
	public virtual bool Accedentally()
	{
		Transform t = LevelStatus.player.playerWeapons.transform;
		// A hit counts as accidental during a fight, or when the player's weapon points within 45°
		// of PlayerSpeech.enemy.
		return (LevelStatus.fight || (null != PlayerSpeech.enemy && Vector3.Angle(
			t.TransformDirection(Vector3.forward),
			PlayerSpeech.enemy.position - t.position)<45.0f));
	}

	//ForceEnemy
	public virtual IEnumerator ForceEnemy(Transform enemy) //Receive Orders
	{
		// The target is cleared for one second before the order is taken.
		target = null;
		yield return new WaitForSeconds(1.0f);
		target = enemy;
		wasReceived = true;
	}

	//AttackPlayer
	public virtual IEnumerator AttackPlayer()
	{			
		do
        {	
			if(danger) yield break;
			
			if(null == target || !target.gameObject.activeInHierarchy)
		    {
				if(playerDeadSound.Length > 0 && Time.time > playerDeadTimer)
				{
					StartCoroutine(MaySpeak(playerDeadSound, 0.3f));
					playerDeadTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * playerDeadInterval;
				}
				
				yield break;
			}

			if(null != FindClosest()) target = FindClosest().transform;
				
			//Do we could find an enemy or lose it? So, this AI has been detected recently and don't set panick!
			var distance = Vector3.Distance(t.position, target.position);
		    // A received order keeps the attack going beyond attackRange.
		    if(distance <= attackRange || wasReceived)
		    {
				if(CanSeeTarget(target, attackRange))
				{
					wasDetected = true; //Direct conexion with the target
					
					//Get This AI Direction
					var forward = t.TransformDirection(Vector3.forward);
					var targetDirection = target.position - t.position;
					targetDirection.y = 0;
					var angle = Vector3.Angle(targetDirection, forward);		//Angle between shooter and target
					
					// Coming within moveOnRange turns moving and searching back on. These fields
					// stay true afterwards.
					if(distance < moveOnRange)
					{
						if(!(moveTowardsEnemies && searchForEnemies))
						{
							moveTowardsEnemies = true;
							searchForEnemies = true;
						}
					}
					
					// Closer than 2 units, the AI backs off. targetDirection is not normalized, so
					// at distance 1.5 the point lies 1.5 × 0.5 = 0.75 units behind.
					if(distance < 2.0f)
					{
						var direction = t.position - targetDirection * (2.0f - distance);
						speed = runSpeed;
						MoveTowards(direction);
					}
					else if(distance < dontComeCloserRange)
					{
						//Sound Shoot Before
			            if(beforeShootSound.Length > 0 && Time.time > beforeShootTimer)
			            {
						    StartCoroutine(MaySpeak(beforeShootSound, 0.1f));
						    beforeShootTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * beforeShootInterval;
						    SendEnemy(target);
						 }
						 
						RotateTowards(target.position);
					}
					else
					{
						if(moveTowardsEnemies)
						{
						    FindPath(target.root.position);
							// The AI stops once the agent is within pickNextWaypointDistance of
							// the target.
							if(usePathfinding == VehiclePathType.Internal && !disable && agent.remainingDistance < pickNextWaypointDistance)
							speed = 0;
							else speed = runSpeed;
						}
						else if(!moveTowardsEnemies) break;
					}
				}
				else
				{	//We was locking the AI and suddenly it cannot see the enemy
					wasReceived = false; //Continue finding enemy
					if(searchForEnemies) yield return StartCoroutine("SearchPlayer", target);
					// If the target is still unseen after searching, the attack ends.
					if(!CanSeeTarget(target, attackRange)) break;
				}
			}
			else break;

			yield return null;
        }while(true);
	}
	
	//SearchPlayer begin with StopAttack paused timer
	public virtual IEnumerator SearchPlayer(Transform searched)
	{
		// The int overload gives whole seconds from 60 to 119 when searching for something other
		// than the current target.
		float timeTosearch = searched == target ? UnityEngine.Random.Range(searchTimeMin, searchTimeMax) : UnityEngine.Random.Range(60, 120);
		// The live position is tracked only for the first 0.8 to 1.25 × intuitiveSearchTime
		// seconds. After that the AI keeps heading for the last tracked point. For example, 4
		// gives 3.2 to 5 s.
		float timeToFinal = timeTosearch - UnityEngine.Random.Range(0.8f, 1.25f) * intuitiveSearchTime;
		Vector3 position = new Vector3();

		while(timeTosearch > 0)
		{	
			if(null == searched || !searched.gameObject.activeInHierarchy || danger) break;
			
			// A friendly AI stops searching for the player once it sees him again or is farther
			// than playerLostDistance.
			if(friendly && searched == LevelStatus.player.playerTransform
			    && (CanSeeTarget(LevelStatus.player.playerTransform, playerLostDistance)
			    || Vector3.Distance(t.position, LevelStatus.player.playerTransform.position) > playerLostDistance)) break;
		    
		    if(null != FindClosest()) target = FindClosest().transform;
		    if(CanSeeTarget(target, attackRange)) break; //Move towards to the found enemy
			
			if(searched == target)
			{
			    if(timeTosearch > timeToFinal) position = target.root.position;
		     }else position = LevelStatus.player.playerTransform.root.position;
		        
		    if(searched == target && null != searchSound && searchSound.Length > 0 && Time.time > searchTimer && !playing)
			{
			    StartCoroutine(MaySpeak(searchSound, 0.5f));
				
				searchTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * searchInterval;
			}
			
		    FindPath(position);
		    if(usePathfinding == VehiclePathType.Internal && agent.remainingDistance < pickNextWaypointDistance)
		    speed = 0;
		    else speed = runSpeed;

		    timeTosearch -= Time.deltaTime;
		    
		    yield return null;
		}
	}
	
	//RotateTowards
	public virtual void RotateTowards(Vector3 position)
	{
		// Speed is set to zero, so the direction only turns the vehicle.
		speed = 0;
		direction = position - t.position;
		direction.y = 0;
	}
	
	//MoveTowards
	public virtual void MoveTowards(Vector3 position)
	{
		direction = position - t.position;
		direction.y = 0;
	}

	//Pick the next waypoint
	public virtual AutoWayPoint PickNextWaypoint(AutoWayPoint currentWaypoint)
	{
	    // When a danger source is known and danger has passed, "forward" points away from it.
	    // Otherwise it is the facing direction.
	    var forward = !danger && null != dangerEnemy ? Vector3.Normalize(t.position - dangerEnemy.position) : t.TransformDirection(Vector3.forward);
		var closer = currentWaypoint;
		var closerDistance = 1e+06f;
		// The start value -10 is below the lowest possible dot of -1, so the first candidate
		// always wins.
		var closerDot = -10.0f;
		
		// In danger or while fleeing, every level waypoint is a candidate. Otherwise only the
		// waypoints connected to the current one are.
		for(var i = 0; i < (danger || dangerEnemy != null ? LevelStatus.waypoints.Count : currentWaypoint.connected.Count); i++)
		{
			var tmpWaypoint = danger || dangerEnemy != null ? LevelStatus.waypoints[i] : currentWaypoint.connected[i];
			if(null != tmpWaypoint)
			{
			    var pos = tmpWaypoint.transform.position;
				if(tmpWaypoint != currentWaypoint)
				if(!(danger) || pos.y > LevelStatus.underwaterScript.waterLevel)
				 if(danger && null == dangerEnemy) //Get closer waypoint
				 {
					 var tDistance = Vector3.Distance(pos, t.position);
					 if(tDistance < closerDistance)
					 {
						 closerDistance = tDistance;
						 closer = tmpWaypoint;
					 }
				 }else{ //Try to find the waypoint in opposite direction
					var direction = Vector3.Normalize(pos - t.position);
					var dot = Vector3.Dot(direction, forward);
					 
	  				if(dot > closerDot)
					{  
						 closerDot = dot;
						 closer = tmpWaypoint;
					}
				 }
			}
		}
		
		// If no candidate qualifies, the current waypoint is returned.
		return closer;
	}

	//Find the closest visible enemy
	public virtual GameObject FindClosest()
	{
		var gos = new List<GameObject>();
		if(!friendly) //Search for all enemies
		{
			if(null != LevelStatus.player) gos.Add(LevelStatus.player.playerObject);
			var friendlies = GameObject.FindGameObjectsWithTag("Friend");
			foreach(var gameObject in friendlies) gos.Add(gameObject);
		}
		else
		{
			var enemies = GameObject.FindGameObjectsWithTag("Enemy");
			foreach(var gameObject in enemies) gos.Add(gameObject);
		}
		GameObject closest = null;
		float distance = float.PositiveInfinity;
		var position = t.position;
		for(var iGo = 0; iGo < gos.Count; iGo++)
		{
			var diff = gos[iGo].transform.position - position;
			var curDistance = diff.sqrMagnitude;
			// The cheap distance test runs before the linecast, so only targets closer than the
			// best so far are raycast.
			if(curDistance < distance && CanSeeTarget(gos[iGo].transform, attackRange))
			{
				closest = gos[iGo];
				distance = curDistance;
			}
		}
		
		return closest;
	}

	//MaySpeak
	public virtual IEnumerator MaySpeak(AudioClip[] sound, float delay) //After delay sec. will play a random sound from array
	{
		if(null == sound || sound.Length == 0) yield break;
		
		yield return new WaitForSeconds(delay);
		// A clip started during the delay wins. This call then plays nothing.
		if (playing) yield break;

		playing = true;
		GetComponent<AudioSource>().clip = sound[UnityEngine.Random.Range(0, sound.Length)];
		GetComponent<AudioSource>().volume = vol;
		GetComponent<AudioSource>().Play();
		// playing stays true for the whole clip, which blocks overlapping voices.
		yield return new WaitForSeconds(GetComponent<AudioSource>().clip.length);
		playing = false;
	}
	
	public virtual Vector3 GridProjection(Vector3 target, float gridProjectionDist)
	{
		RaycastHit pHit;
		// The point is dropped onto gridProjectionMask. With no hit within range, the input point
		// is returned unchanged.
		if(Physics.Raycast(target, -Vector3.up, out pHit, gridProjectionDist, gridProjectionMask.value))
		{
			Debug.DrawRay(target, -Vector3.up * pHit.distance, Color.cyan);
			return pHit.point; //Return landed cursor position
		}
		return target;
	}
	
	public virtual void Main(){}
}
