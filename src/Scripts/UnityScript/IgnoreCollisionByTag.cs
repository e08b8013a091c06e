/*
 * Makes physics ignore future contacts between this object's collider and any collider carrying
 * the configured tag once it enters the trigger. When the editor runs Reset, it makes the required
 * Rigidbody kinematic.
 */
using UnityEngine;

[System.Serializable]
[UnityEngine.RequireComponent(typeof(Rigidbody))]
[UnityEngine.AddComponentMenu("Shooter Engine/Misc/Ignore Collision by Tag")]
public class IgnoreCollisionByTag : MonoBehaviour
{
	public string tagToIgnore;

	public IgnoreCollisionByTag()
	{
		tagToIgnore = "Thing";
	}

	public virtual void OnTriggerEnter( Collider col )
	{
		if ( col.CompareTag( tagToIgnore ) )
			Physics.IgnoreCollision( col, GetComponent<Collider>(), true );
	}

	public virtual void Reset()
	{
		if ( GetComponent<Rigidbody>() != null )
			GetComponent<Rigidbody>().isKinematic = true;
	}

	public virtual void Main()
	{
	}

}
