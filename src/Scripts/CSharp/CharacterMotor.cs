using UnityEngine;

[RequireComponent(typeof(CharacterController))]
[AddComponentMenu("Shooter Engine/Player/Character Motor")]
public class CharacterMotor : MonoBehaviour {
	public float gravity = 20f;
	public Vector3 velocity;	//	The player's movement, its input sets the horizontal part
	[HideInInspector] public bool grounded;
	CharacterController controller;

	public void Awake() {
		controller = GetComponent<CharacterController>();
	}

	public void Update() {
		velocity.y -= gravity * Time.deltaTime;
		controller.Move(velocity * Time.deltaTime);
		grounded = controller.isGrounded;
		if (grounded && velocity.y < 0) velocity.y = 0;
	}

	//	Launches the player upward to reach that height
	public void SuperJump(float height) {
		velocity.y = Mathf.Sqrt(2f * gravity * height);
	}
}
