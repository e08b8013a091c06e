/*
 * Turns this object's renderer, and its collider if set, on or off by distance to
 * LevelStatus.currCamera. The check repeats every updateInterval seconds, with a random first
 * delay so objects do not all check together. It starts hidden unless checkOnEnable requests an
 * immediate check. OnDisable cancels the repeat and OnEnable restarts it.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
[UnityEngine.AddComponentMenu("Shooter Engine/Misc/LevelOfDetail")]
public class LevelOfDetail : MonoBehaviour
{
	public float activeDistance;
	public float updateInterval;
	public bool checkOnEnable;
	public Transform thisTransform;
	public Renderer thisRenderer;
	public Collider thisCollider;
	/// <summary>
	/// Stays -1 until checks are first scheduled, so an OnEnable before Start leaves the first run
	/// to Start.
	/// </summary>
	private float startIn;

	public LevelOfDetail()
	{
		activeDistance = 100f;
		updateInterval = 1f;
		startIn = -1;
	}

	public virtual void OnEnable()
	{
		if ( startIn >= 0 )
			StartChecking();
	}

	public virtual void Start()
	{
		if ( thisTransform == null ) {
			thisTransform = transform;
			if ( thisRenderer == null )
				thisRenderer = gameObject.GetComponent< Renderer >();
			// These fields are auto-filled only when thisTransform is unassigned. A collider is
			// picked up only when there is no Rigidbody.
			if ( thisCollider == null && GetComponent< Rigidbody >() == null )
				thisCollider = gameObject.GetComponent< Collider >();
		}
		StartChecking();
	}

	public virtual void StartChecking()
	{
		if ( checkOnEnable )
			StartCoroutine( CheckOnEnable() );
		else {
			thisRenderer.enabled = false;
			if ( thisCollider != null )
				thisCollider.enabled = false;
		}
		startIn = UnityEngine.Random.Range( 0, updateInterval );
		InvokeRepeating( "CheckLOD", startIn, updateInterval );
	}

	public virtual IEnumerator CheckOnEnable()
	{
		// Waits until a camera exists and no level is loading, because CheckLOD reads the camera
		// position.
		while ( LevelStatus.currCamera == null )
			yield return LevelStatus.currCamera != null;
		while ( Application.isLoadingLevel )
			yield return !Application.isLoadingLevel;
		CheckLOD();
	}

	public virtual void CheckLOD()
	{
		bool active = Vector3.Distance( thisTransform.position, LevelStatus.currCamera.position ) < activeDistance;
		thisRenderer.enabled = active;
		if ( thisCollider != null ) {
			thisCollider.enabled = active;
		}
	}

	public virtual void OnDisable()
	{
		CancelInvoke();
	}

	public virtual void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.gray;
		Gizmos.DrawWireSphere( transform.position, activeDistance );
	}

	public virtual void Main()
	{
	}

}
