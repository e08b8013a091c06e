/*
 * Drives splashes, ripples, wading sound and optional buoyancy for a character or a physics
 * object. Start picks one of two modes: a CharacterController body measured from the controller
 * each call, or an advanced collider whose rigidbodies get water drag and a downward force, and
 * adv decides whether Interactions runs in Update or FixedUpdate. Interactions casts rays up and
 * down from a point near the top of the body against waterLayers to classify it as submerged,
 * wading or out of water. Players fall back to the shared LevelStatus.underwaterScript.waterLevel,
 * which they also write.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Misc/Water Interactions")]
public class WaterInteractions : MonoBehaviour
{
	/// <summary>
	/// Gate for Interactions; set by entering a Water trigger or, for players, by being below the
	/// shared water level, and cleared once no water is found.
	/// </summary>
	public bool on;
	
	public Transform movementContainer;
	public Transform standingContainer;

	public GameObject jumpParticle;
	public float jumpImpactDepth = 0.4f;
	public float jumpImpactSpeed = 0.4f;
	public AudioClip waterImpactSound;
	public AudioClip waterJumpingSound;
	public float fadeSpeed = 0.6f;
	public LayerMask waterLayers;
	/// <summary>
	/// Added to the controller height and offset, so the default -0.2 starts the ray 0.2 below the
	/// top of the controller.
	/// </summary>
	public float charWaterlineOffset = -0.2f;

	public bool advanced;
	public float objAboveWaterPart = 0.2f;
	public float waterGravity = 0.2f;
	public float waterDrag = 0.6f;
	public float waterAngularDrag = 0.15f;
	public bool noWaves = true;
	
	[HideInInspector]
	public Vector3 raycastPos = Vector3.zero;
	[HideInInspector]
	public bool inWater;
	[HideInInspector]
	public bool underWater;
	/// <summary>
	/// Length of the downward ray lying under the surface, characterHeight minus the distance to
	/// the hit; reset to 0 on leaving water.
	/// </summary>
	[HideInInspector]
	public float waterDepth;
	//private
	ParticleEmitter[] movementEmitters;
	ParticleEmitter[] standingEmitters;
	bool emitMovement;
	bool emitStand;
	RaycastHit hitAbove;
	RaycastHit hitBelow;
	CharacterController controller;
	CharacterMotor cm;
	Player player;
	Transform tr;
	Collider col;
	/// <summary>
	/// Filled only in advanced mode without a controller; entries can later be destroyed, and every
	/// loop skips null ones.
	/// </summary>
	Rigidbody[] rbs;
	AudioSource movementAudio;
	float characterHeight;
	float characterOffset;
	bool grounded;
	bool jumped;
	bool emittedHit;
	float jumpTimer;
	
	/// <summary>
	/// True only when advanced is set, there is no controller, a collider exists and at least one
	/// rigidbody was found.
	/// </summary>
	bool adv;
	Vector3 lastPositon;
	Vector3 currentPosition;
	
	void Start()
	{
		tr = transform.root;
		
		controller = tr.GetComponent<CharacterController>();
		if (controller != null)
		{
			cm = tr.GetComponent<CharacterMotor>();
			player = tr.GetComponent<Player>();
		}
		else if (advanced)
		{
			col = GetComponent<Collider>();
			rbs = tr.GetComponentsInChildren<Rigidbody>();
		}
		
		if (col != null)
		{
			if (waterGravity <= 0)
				objAboveWaterPart = 0;
			
			// The ray covers the collider height minus the part left above water, and the offset
			// moves its start up from the bounds centre. With a 1 m collider and objAboveWaterPart
			// 0.2: height 0.8 and offset 0.3, so the ray starts 0.2 below the top and ends at the
			// bottom. If under 0.02 would remain, the ray is 0.02 long and starts 0.02 above the
			// bottom.
			if (col.bounds.size.y - col.bounds.size.y*Mathf.Clamp01(objAboveWaterPart) > 0.02f)
			{
				characterHeight = col.bounds.size.y - col.bounds.size.y*Mathf.Clamp01(objAboveWaterPart);
				characterOffset = col.bounds.size.y*0.5f - col.bounds.size.y*Mathf.Clamp01(objAboveWaterPart);
			}else
			{
				characterHeight = 0.02f;
				characterOffset = col.bounds.size.y*0.5f - (col.bounds.size.y - 0.02f);
			}
		}
		
		// Both containers are required, and movementContainer needs an AudioSource, which starts
		// silent and is faded by Update.
		movementEmitters = movementContainer.GetComponentsInChildren<ParticleEmitter>();
		standingEmitters = standingContainer.GetComponentsInChildren<ParticleEmitter>();
		
		movementAudio = movementContainer.GetComponent<AudioSource>();
		movementAudio.volume = 0;
		
		// The left-hand test short-circuits, so rbs.Length is read only when advanced, no
		// controller and a collider all hold, which is exactly when rbs was filled.
		if ((!advanced || controller != null || col == null) || (rbs.Length == 0))
			adv = false;
		else if (advanced && col != null && rbs.Length != 0)
			adv = true;
	}
	
	void Update () 
	{
		if (!on && player != null)
			if (LevelStatus.underwaterScript.waterLevel > tr.position.y)
				on = true;
		
		//sound controller
		if (GameStatus.enableWaterEffects && emitMovement)
		{
			// Wading sound fades in at fadeSpeed per second up to 0.65 and fades out twice as fast
			// before pausing; with fadeSpeed 0.6, rising takes about 1.1 s and falling about 0.54
			// s.
			if (movementAudio.volume < 0.65f)
			{
				if (!movementAudio.isPlaying)
					movementAudio.Play();
				movementAudio.volume += Time.deltaTime*fadeSpeed;
			}else
				movementAudio.volume = 0.65f;
		}else
		{
			if (movementAudio.isPlaying)
			{
				if (movementAudio.volume > 0)
					movementAudio.volume -= Time.deltaTime*fadeSpeed*2f;
				else
					movementAudio.Pause();
			}
		}

		//interactions
		if (on && !adv)
			Interactions();
	}
	
	/// <summary>
	/// Advanced bodies are handled here, so their forces and velocity edits happen once per physics
	/// step.
	/// </summary>
	void FixedUpdate()
	{
		//interactions
		if (on && adv)
			Interactions();
	}
	
	/// <summary>
	/// The parameter hides the col field and is the water collider here. Only entry while off has
	/// an effect; a splash appears at the body's x and z at the water object's height if a
	/// controller is airborne or the first rigidbody moves at least jumpImpactSpeed.
	/// </summary>
	void OnTriggerEnter(Collider col)
	{
		if (col.CompareTag("Water"))
		{
			if (on) return;

			on = true;
			inWater = true;

			if (GameStatus.enableWaterEffects && on)
			{
				bool impact;
				if (controller != null)
					impact = (!cm.grounded);
				else
				{
					impact = (rbs != null && rbs.Length != 0 && rbs[0] != null);
					if (impact)
						impact = (rbs[0].velocity.magnitude >= jumpImpactSpeed);
				}
				
				//emit jump impact
				if (impact)
				{
					Vector3 tempPos = transform.position;
					tempPos.y = col.transform.position.y;
					emittedHit = true;
					EmitJumpParticles(true, tempPos);
				}	
			}
		}
	}

	/// <summary>
	/// Upward water hit means submerged; water within characterHeight below means wading, with
	/// depth and splash handling; otherwise a player is measured against the shared water level the
	/// same way; anything else is released and switched off.
	/// </summary>
	public void Interactions()
	{
		//return if there is no frame change
		if (Time.deltaTime==0 || Time.timeScale==0)
			return;
	
		//interactions
		if (!tr.gameObject.activeSelf)
			return;

		float velocity = 0;
		Vector3 waveDir;
		
		//get character offset from raycast position
		if (controller != null)
		{
			characterHeight = controller.height + charWaterlineOffset;
			// A 2 m controller centred at 0 with the default offset gives characterHeight 1.8 and
			// characterOffset 0.8, so the ray starts 0.8 above the root and reaches 1.0 below it.
			characterOffset = controller.height*0.5f + controller.center.y + charWaterlineOffset;
			raycastPos = tr.position + new Vector3(0, characterOffset, 0);
		
		
			Debug.DrawRay(raycastPos, -Vector3.up*(characterHeight), Color.red);
			
			velocity = controller.velocity.magnitude;
			grounded = cm.grounded;
			
			if (player != null)
				jumped = (Input.GetButtonDown("Jump") || (player.fpsAnim!=null?player.fpsAnim.fpsJumping.doJump:player.tpsAnim.tpsJumping.doJump));
		}else if (col != null)
		{
			//instead of controller height and offset, use captured bounds size and center
			raycastPos = col.bounds.center + new Vector3(0, characterOffset, 0);
		
			Debug.DrawRay(raycastPos, -Vector3.up*(characterHeight), Color.red);

			if (col.attachedRigidbody != null)
			{
				velocity = col.attachedRigidbody.velocity.magnitude;
				// Rigidbody objects count as grounded while slower than jumpImpactSpeed and as
				// jumping otherwise.
				grounded = velocity < jumpImpactSpeed;
				jumped = !grounded;
			}else
			{
				//walk
				lastPositon = currentPosition;
				// Motion is the change in horizontal position since the last call; normalizing
				// makes velocity 1 after any move and 0 with none, which the 0.2 threshold below
				// turns into movement or standing ripples.
				currentPosition = new Vector3(tr.position.x, 0, tr.position.z);
				waveDir = (currentPosition - lastPositon).normalized;
				velocity = waveDir.magnitude;
			}
		}

		
		//check if player is grounded
		if (grounded)
		{
			jumpTimer = 0;
			emittedHit = false;
		}else
			jumpTimer += Time.deltaTime;
		
		
		// The upward ray has no length limit, so water on waterLayers anywhere above counts as
		// being submerged.
		if (Physics.Raycast(raycastPos, Vector3.up, out hitAbove, float.PositiveInfinity, waterLayers) && hitAbove.collider.CompareTag("Water"))
		{
			underWater = true;
			
			if (player != null)
				LevelStatus.underwaterScript.waterLevel = hitAbove.point.y;

			if (GameStatus.enableWaterEffects)
			{
				if (adv)
				{
					foreach(Rigidbody rbss in rbs)
					{
						if (rbss == null)//ragdoll needs rigibodies
							continue;
					
						rbss.useGravity = false;
						rbss.drag = waterDrag;
						rbss.angularDrag = waterAngularDrag;
						// Gravity is replaced by a downward force of waterGravity per unit mass
						// each step, slowed by water drag.
						rbss.AddForce(new Vector3(0, -waterGravity*rbss.mass, 0));
					}
				}
			
				ChangeMovementState(false);
				ChangeStandingState(false);
			}
			
			Debug.DrawRay(raycastPos, Vector3.up*hitAbove.distance, Color.blue);
		}else if (Physics.Raycast(raycastPos, -Vector3.up, out hitBelow, characterHeight, waterLayers) && hitBelow.collider.CompareTag("Water"))
		{
			inWater = true;
			
			//object status
			if (player != null)
				LevelStatus.underwaterScript.waterLevel = hitBelow.point.y;

			// Example: characterHeight 1.8 with the surface 0.5 below the ray start gives
			// waterDepth 1.3, past the default jumpImpactDepth of 0.4.
			waterDepth = characterHeight - hitBelow.distance;
				
			//water interactions status
			if (GameStatus.enableWaterEffects && adv && underWater)
			{
				if (noWaves)
				{
					// With positive waterGravity or the surface within 0.02 of the ray start,
					// vertical velocity is zeroed so the body rests there; otherwise default
					// gravity and drags of 0 and 0.05 return and it no longer counts as submerged.
					if (waterGravity > 0 || hitBelow.distance < 0.02f)
					{
						foreach(Rigidbody rbss in rbs)
						{
							if (rbss == null)//ragdoll needs rigibodies
								continue;
							
							rbss.useGravity = false;
							rbss.drag = waterDrag;
							rbss.angularDrag = waterAngularDrag;
							
							//nowaves
							rbss.velocity = new Vector3(rbss.velocity.x, 0, rbss.velocity.z);
						}
					}else if (hitBelow.distance > 0.02f)
					{
						foreach(Rigidbody rbss in rbs)
						{
							
							if (rbss == null)//ragdoll needs rigibodies
								continue;
							
							rbss.angularDrag = 0.05f;
							rbss.drag = 0;
							rbss.useGravity = true;
						}
							
						underWater = false;
					}
				}else
				{
					//original
					foreach(Rigidbody rbss in rbs)
					{	
						if (rbss == null)//ragdoll needs rigibodies
							continue;

						rbss.angularDrag = 0.05f;
						rbss.drag = 0;
						rbss.useGravity = true;
					}
					
					underWater = false;
				}
			}else
				underWater = false;
			
			
			Debug.DrawRay(raycastPos, -Vector3.up*hitBelow.distance, Color.cyan);
			
			//particle effects
			if (GameStatus.enableWaterEffects)
			{
				if (!grounded)
				{
					// Controllers need depth beyond jumpImpactDepth, collider bodies only a
					// collider; emittedHit and the 0.1 s airborne minimum allow one splash per
					// jump, reset on grounding.
					if ((controller != null ? waterDepth > jumpImpactDepth : col != null))
					if (!emittedHit && jumpTimer > 0.1f)
					{
						emittedHit = true;
						jumped = false;
						
						EmitJumpParticles(true, hitBelow.point);
					
						ChangeMovementState(false);
						ChangeStandingState(false);
					}
				}else if (jumped)
				{
					ChangeMovementState(false);
					ChangeStandingState(false);
				}else if (grounded)
				{
					// Ripples sit 0.01 above the surface point; faster than 0.2 uses the movement
					// emitters, otherwise the standing ones.
					if (velocity > 0.2f)
					{
						movementContainer.position = hitBelow.point;
						
						movementContainer.position += new Vector3(0, 0.01f, 0);

						ChangeMovementState(true);
						ChangeStandingState(false);	
					}else
					{
						standingContainer.position = hitBelow.point;
						
						standingContainer.position += new Vector3(0, 0.01f, 0);

						ChangeMovementState(false);
						ChangeStandingState(true);
					}
				}
			}
		}else if (player != null)//player closer to the surface
		{
			// Player fallback when neither ray hits water: the shared level is compared with the
			// ray start and then with its end at raycastPos.y - characterHeight, mirroring the two
			// ray branches.
			if (LevelStatus.underwaterScript.waterLevel >= raycastPos.y)
			{
				underWater = true;
				
				//interactions
				if (GameStatus.enableWaterEffects)
				{
					if (adv)
					{
						foreach(Rigidbody rbss in rbs)
						{
							if (rbss == null)//ragdoll needs rigibodies
								continue;
						
							rbss.useGravity = false;
							rbss.drag = waterDrag;
							rbss.angularDrag = waterAngularDrag;
							rbss.AddForce(new Vector3(0, -waterGravity*rbss.mass, 0));
						}
					}
					
					ChangeMovementState(false);
					ChangeStandingState(false);
				}
				
				Debug.DrawRay(raycastPos, Vector3.up*(LevelStatus.underwaterScript.waterLevel - raycastPos.y), Color.blue);
			}else if (LevelStatus.underwaterScript.waterLevel >= raycastPos.y - characterHeight)
			{
				inWater = true;

				//object status
				Vector3 hitBelowPos;
				float distance;

				// distance takes the place of hitBelow.distance, and hitBelowPos is the surface
				// point straight below the ray start.
				distance = raycastPos.y - LevelStatus.underwaterScript.waterLevel;

				hitBelowPos = new Vector3(raycastPos.x, raycastPos.y - distance, raycastPos.z);

				waterDepth = characterHeight - distance;
				
				//water interactions status
				if (GameStatus.enableWaterEffects && adv && underWater)
				{
					if (noWaves)
					{
						if (waterGravity > 0 || distance < 0.02f)
						{
							foreach(Rigidbody rbss in rbs)
							{
								if (rbss == null)//ragdoll needs rigibodies
									continue;
								
								rbss.useGravity = false;
								rbss.drag = waterDrag;
								rbss.angularDrag = waterAngularDrag;
								
								//nowaves
								rbss.velocity = new Vector3(rbss.velocity.x, 0, rbss.velocity.z);
							}
						}else if (distance > 0.02f)
						{
							foreach(Rigidbody rbss in rbs)
							{
								
								if (rbss == null)//ragdoll needs rigibodies
									continue;
								
								rbss.angularDrag = 0.05f;
								rbss.drag = 0;
								rbss.useGravity = true;
							}
								
							underWater = false;
						}
					}else
					{
						//original
						foreach(Rigidbody rbss in rbs)
						{	
							if (rbss == null)//ragdoll needs rigibodies
								continue;

							rbss.angularDrag = 0.05f;
							rbss.drag = 0;
							rbss.useGravity = true;
						}
						
						underWater = false;
					}
				}else
					underWater = false;
				
				
				Debug.DrawRay(raycastPos, -Vector3.up*distance, Color.cyan);
				
				//particle effects
				if (GameStatus.enableWaterEffects)
				{
					if (!grounded)
					{
						if ((controller != null ? waterDepth > jumpImpactDepth : col != null))
						if (!emittedHit && jumpTimer > 0.1f)
						{
							emittedHit = true;
							jumped = false;
							
							EmitJumpParticles(true, hitBelowPos);
						
							ChangeMovementState(false);
							ChangeStandingState(false);
						}
					}else if (jumped)
					{
						ChangeMovementState(false);
						ChangeStandingState(false);
					}else if (grounded)
					{
						if (velocity > 0.2f)
						{
							movementContainer.position = hitBelowPos;
							
							movementContainer.position += new Vector3(0, 0.01f, 0);

							ChangeMovementState(true);
							ChangeStandingState(false);	
						}else
						{
							standingContainer.position = hitBelowPos;
							
							standingContainer.position += new Vector3(0, 0.01f, 0);

							ChangeMovementState(false);
							ChangeStandingState(true);
						}
					}
				}
			}else
			{
				ChangeMovementState(false);
				ChangeStandingState(false);
				
				//underwater
				if (underWater || inWater)
				{
					//ragdoll stuck to terrain recovering under water
					if (adv)
					{
						foreach(Rigidbody rbss in rbs)
						{	
							if (rbss == null)//ragdoll needs rigibodies
								continue;
							
							rbss.useGravity = true;
							rbss.drag = 0;
							rbss.angularDrag = 0.05f;
						}
					}

					waterDepth = 0;
					inWater = false;
					underWater = false;
				}
				
				// Further calls stop until a trigger or the check in Update switches it on again.
				on = false;
			}
		}else//underwater deactivation
		{
			// Non-players with no water found stop emitting, get default physics back and switch
			// off.
			ChangeMovementState(false);
			ChangeStandingState(false);

			//underwater
			if (underWater || inWater)
			{
				//ragdoll stuck to terrain recovering under water
				if (adv)
				{
					foreach(Rigidbody rbss in rbs)
					{	
						if (rbss == null)//ragdoll needs rigibodies
							continue;
						
						rbss.useGravity = true;
						rbss.drag = 0;
						rbss.angularDrag = 0.05f;
					}
				}
			}
			
			waterDepth = 0;
			inWater = false;
			underWater = false;

			//object status
			on = false;
		}
		
		//turn it off
		if (!GameStatus.enableWaterEffects && on)
		{
			// If water effects are disabled globally while still on, emitters stop and floating
			// rigidbodies get default gravity and drag back.
			ChangeMovementState(false);
			ChangeStandingState(false);

			//underwater
			if (underWater || inWater)
			{
				//ragdoll stuck to terrain recovering under water
				if (adv)
				{
					foreach(Rigidbody rbss in rbs)
					{	
						if (rbss == null)//ragdoll needs rigibodies
							continue;
						
						rbss.useGravity = true;
						rbss.drag = 0;
						rbss.angularDrag = 0.05f;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Spawns jumpParticle 0.01 above the point, plays the impact clip at half the splash
	/// AudioSource volume or the jumping clip at full, fires one burst from each child emitter with
	/// continuous emission off, and adds a TimedObjectDestructor with a 2 s timeOut. Calls in this
	/// class all pass impact as true.
	/// </summary>
	public virtual void EmitJumpParticles(bool impact, Vector3 hitBelow)
	{
		hitBelow.y = hitBelow.y+0.01f;

		GameObject jumpSplash = Spawner.Spawn(jumpParticle, hitBelow, Quaternion.identity);
	
		//audio
		if (jumpSplash.GetComponent<AudioSource>() != null)
		{
			if (impact)
				jumpSplash.GetComponent<AudioSource>().PlayOneShot(waterImpactSound, 0.5f*jumpSplash.GetComponent<AudioSource>().volume);
			else
				jumpSplash.GetComponent<AudioSource>().PlayOneShot(waterJumpingSound, 1*jumpSplash.GetComponent<AudioSource>().volume);
		}
		
		//particles
		ParticleEmitter emitterTemp = null;
		for (int i=0; i<jumpSplash.transform.childCount; i++)
		{
			emitterTemp = jumpSplash.transform.GetChild(i).GetComponent<ParticleEmitter>();
			
			if (emitterTemp == null)
				continue;
			
			emitterTemp.emit = false;
			emitterTemp.Emit();
		}

		TimedObjectDestructor timed = jumpSplash.AddComponent<TimedObjectDestructor>();
		timed.timeOut = 2f;
	}

	public virtual void ChangeMovementState(bool emit)
	{
		//consitioner
		if (emit == emitMovement)
			return;
		
		emitMovement = emit;
		
		for (int i=0; i<movementEmitters.Length; i++)
			movementEmitters[i].emit = emit;
	}
	
	public virtual void ChangeStandingState(bool emit)
	{
		//consitioner
		if (emit == emitStand)
			return;
		
		emitStand = emit;
		
		for (int i=0; i<standingEmitters.Length; i++)
			standingEmitters[i].emit = emit;
	}
	
	//respawn
	void OnDisable()
	{
		// Both arrays are null only if the component is disabled before Start filled them.
		if (movementEmitters == null && standingEmitters == null)
			return;
		
		for (int i=0; i<movementEmitters.Length; i++)
			if (movementEmitters[i] != null)
				movementEmitters[i].emit = false;

		for (int i=0; i<standingEmitters.Length; i++)
			if (standingEmitters[i] != null)
				standingEmitters[i].emit = false;
	}
	
	//scene load
	void OnDestroy()
	{
		if (movementEmitters == null && standingEmitters == null)
			return;
		
		for (int i=0; i<movementEmitters.Length; i++)
			if (movementEmitters[i] != null)
				movementEmitters[i].emit = false;

		for (int i=0; i<standingEmitters.Length; i++)
			if (standingEmitters[i] != null)
				standingEmitters[i].emit = false;
				
		//destroy all particles
		if (movementContainer != null)
		{
			TimedObjectDestructor timed = movementContainer.gameObject.AddComponent<TimedObjectDestructor>();
			timed.timeOut = 2f;
		}
		
		if (standingContainer != null)
		{
			TimedObjectDestructor timed = standingContainer.gameObject.AddComponent<TimedObjectDestructor>();
			timed.timeOut = 2f;
		}
	}
}
