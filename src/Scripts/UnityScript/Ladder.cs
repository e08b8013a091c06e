/*
 * Hides the optional ladderTop object at start. ToggleTop lets other code show or hide it, and
 * does nothing when none is assigned.
 */
using UnityEngine;

[System.Serializable]
[UnityEngine.AddComponentMenu("Shooter Engine/Misc/Ladder")]
public class Ladder : MonoBehaviour
{
	public GameObject ladderTop;

	public virtual void Start()
	{
		if ( ladderTop != null )
			ladderTop.SetActive( false );
	}

	public virtual void ToggleTop( bool activate )
	{
		if ( ladderTop != null )
			ladderTop.SetActive( activate );
	}

	public virtual void Main()
	{
	}
}
