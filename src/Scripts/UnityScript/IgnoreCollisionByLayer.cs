/*
 * Makes physics ignore future contacts between this object's collider and any collider that enters
 * the trigger with a layer in the mask. When the editor runs Reset, it makes the Rigidbody
 * kinematic.
 */
using UnityEngine;

[System.Serializable]
[UnityEngine.RequireComponent(typeof(Rigidbody))]
[UnityEngine.AddComponentMenu("Shooter Engine/Misc/Ignore Collision by Layer")]
public class IgnoreCollisionByLayer : MonoBehaviour
{
	public LayerMask layersToIgnore;

	public virtual void OnTriggerEnter( Collider col )
	{
		// Layer 8 becomes bit 256. A zero AND means that layer is not in the mask.
		int layerBitmask = 1 << col.gameObject.layer;
		if ( ( layerBitmask & layersToIgnore.value ) == 0 )
			return;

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
