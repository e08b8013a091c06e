/*
 * Launches players by sending SuperJump with jumpHeight, playing an attached sound if present. In
 * trampoline mode it fires on every physics step while a player stays inside; otherwise it fires
 * once on entry.
 */
using UnityEngine;

[System.Serializable]
[UnityEngine.AddComponentMenu("Shooter Engine/Misc/Jump Pad")]
public class Jumppad : MonoBehaviour {

	public float jumpHeight;
	public bool trampoline;

	public Jumppad()
	{
		jumpHeight = 5;
		trampoline = true;
	}

	public virtual void OnTriggerEnter( Collider col )
	{
		if ( trampoline )
			return;

		// Only the collider's own object is searched, so the Player component must sit beside the
		// collider.
		Player player = col.GetComponent<Player>();
		if ( player != null ) {
			if ( GetComponent<AudioSource>() )
				GetComponent<AudioSource>().Play();
			player.SendMessage( "SuperJump", jumpHeight );
		}
	}

	public virtual void OnTriggerStay( Collider col )
	{
		if ( !trampoline )
			return;

		Player player = col.GetComponent<Player>();
		if ( player != null ) {
			if ( GetComponent<AudioSource>() )
				GetComponent<AudioSource>().Play();
			player.SendMessage( "SuperJump", jumpHeight );
		}
	}

	public virtual void Main()
	{
	}
}
