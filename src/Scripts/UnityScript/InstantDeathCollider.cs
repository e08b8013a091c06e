/*
 * Kills or removes whatever enters this trigger, choosing by the first component found on the
 * entering collider's root. A player gets Die after one frame, and a damageable character or
 * receiver gets Detonate. Timed-destructor hierarchies get a short timeout, and bare root objects
 * are despawned.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
[UnityEngine.AddComponentMenu("Shooter Engine/Misc/Instant Death Collider")]
public class InstantDeathCollider : MonoBehaviour
{

	/// <summary>
	/// Runs as a coroutine so the player branch can wait a frame. Only the first matching branch
	/// fires, so a root with several of these components takes the earliest.
	/// </summary>
	public virtual IEnumerator OnTriggerEnter( Collider col )
	{
		Player player = col.transform.root.GetComponent<Player>();
		CharacterDamage character = col.transform.root.GetComponent<CharacterDamage>();
		DamageReceiver mech = col.transform.root.GetComponent<DamageReceiver>();
		TimedObjectDestructor destructed = col.transform.root.GetComponent<TimedObjectDestructor>();

		if ( player != null ) {
			yield return null; //wait to allow moving platform unparent
			player.SendMessage( "Die", new DamageInfo( 0, Vector3.zero, DamageType.Fall, true, null ) );
		} else if ( character != null )
			character.SendMessage( "Detonate", new DamageInfo( 0, Vector3.zero, DamageType.Fall, true, null ) );
		else if ( mech != null )
			mech.SendMessage( "Detonate" );
		else if ( destructed != null ) {
			// Every TimedObjectDestructor under the root gets its timeout set to 3 seconds, not
			// just the root's own.
			TimedObjectDestructor[] destructors = destructed.gameObject.GetComponentsInChildren<TimedObjectDestructor>() ;
			for ( int i = 0, destructorsLength = destructors.Length; i < destructorsLength; i++ )
				destructors[ i ].timeOut = 3f;
		} else if ( col.transform.root == col.transform )
			Spawner.Destroy( col.gameObject );
	}

	public virtual void Reset()
	{
		if ( GetComponent<Collider>() == null )
			gameObject.AddComponent<BoxCollider>();

		GetComponent<Collider>().isTrigger = true;
	}

	public virtual void Main()
	{
	}
}
