/*
 * Moves and turns an AI character through its CharacterController at a speed set beforehand, and
 * holds weapon, crouch and state flags for other scripts. SetSpeed must come before MoveTowards or
 * MoveBackwards, since speed starts at zero and they move nothing until then.
 */
using UnityEngine;

[System.Serializable]
public class AIMovement {
	public float walkSpeed = 1.5f;
	public float runSpeed = 4f;
}

[RequireComponent(typeof(CharacterController))]
[AddComponentMenu("Shooter Engine/Enemy/AI Animation")]
public class AIAnimation : MonoBehaviour {
	public AIMovement aiMovement;
	public int weaponIndex;
	public bool hasWeapon;
	public bool useCrouchLayer;
	public float crouchedControllerHeight = 1.2f;
	public float crouchedLookFromY = 1f;
	[HideInInspector] public CharacterDamage cd;
	[HideInInspector] public CharacterController controller;
	[HideInInspector] public Animation a;
	[HideInInspector] public bool busy;
	[HideInInspector] public bool aim;
	[HideInInspector] public bool waiting;
	[HideInInspector] public bool stopWaiting;
	[HideInInspector] public bool crouch;
	[HideInInspector] public float currControllerHeight;
	float speed;

	public void Awake() {
		cd = GetComponent<CharacterDamage>();
		controller = GetComponent<CharacterController>();
		a = GetComponentInChildren<Animation>();
		// The standing height as found at Awake.
		currControllerHeight = controller.height;
	}

	public void SetSpeed(float newSpeed) {
		speed = newSpeed;
	}

	public void MoveTowards(Vector3 direction) {
		RotateTowards(direction);
		// The direction is normalized, so each frame covers speed × 0.02 whatever its length; a
		// zero direction gives no move.
		controller.Move(direction.normalized * speed * Time.deltaTime);
	}

	public void RotateTowards(Vector3 direction) {
		// Directions shorter than 0.01 keep the current rotation, as they give no usable heading.
		if (direction.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(direction);
	}

	public void MoveBackwards(Vector3 direction) {
		// Backs away without turning, so the character keeps facing the direction.
		controller.Move(-direction.normalized * speed * Time.deltaTime);
	}
}
