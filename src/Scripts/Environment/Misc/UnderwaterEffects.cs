/*
 * Switches the scene between above-water and underwater presentation when the tracked camera's
 * height crosses waterLevel. Start records the level's fog mode, density and colour so they can be
 * put back on surfacing. Update compares the camera height with waterLevel every frame but acts
 * only on the frame a crossing happens. Each switch changes the camera AudioSource's looping clip,
 * the RenderSettings fog, the camera effect components found by type name on every child camera,
 * and which surface renderer is shown. SwitchCamera points all of this at another camera.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Misc/Underwater Effects")]
//this script allows you to add water effects to your game
//and creates underwater effects

public class UnderwaterEffects : MonoBehaviour
{
	public float waterLevel;
	
	//underwater
	public string[] underwaterEffects = new string[]{"BlurEffect", "TwirlEffect"};
	public Renderer underwaterSurface;
	public AudioClip uAudio;
	public Color uColor = Color.white;
	public float uDensity = 0.05f;
	/// <summary>
	/// Type names of camera components that are turned off under water and set back to
	/// GameStatus.enableEffects on surfacing, the reverse of underwaterEffects.
	/// </summary>
	public string[] disableEffects;
	
	//above
	public Renderer waterSurface;
	public AudioClip aAudio;
	public GameObject aAudioObject;
	//private above
	Color aColor = Color.white;
	float aDensity = 0.008f;
	FogMode aMode;
	
	[HideInInspector]
	public bool belowWater = true;
	Transform currCamera;
	AudioSource currAudio;
	
	MonoBehaviour uEffect;
	MonoBehaviour dEffect;
	
	Camera[] cams;
	
	void Start()
	{
		currCamera = LevelStatus.currCamera;
		currAudio = currCamera.GetComponent<AudioSource>();
		cams = currCamera.GetComponentsInChildren<Camera>(true);
		//above
		aDensity = RenderSettings.fogDensity;
		aColor = RenderSettings.fogColor;
		aMode = RenderSettings.fogMode;
		// The flag starts opposite to the camera's real side, so the first Update sees a crossing
		// and applies matching settings: a camera at y 5 over waterLevel 0 starts with belowWater
		// true, and Update then runs the above-water branch.
		belowWater = waterLevel < currCamera.position.y;
	}
	
	void Update() 
	{
		if (belowWater && currCamera.position.y > waterLevel)
		{
			belowWater = false;
			
			//audio
			if (currAudio != null && aAudio != null)//for fps dying scene
			{
				currAudio.clip = aAudio;
				currAudio.loop = true;
				currAudio.Play();
			}
			else if (currAudio != null)
				currAudio.Stop();
			
			//audio
			if (aAudioObject != null)
				aAudioObject.SetActive(true);
			
			//effects
			RenderSettings.fogMode = aMode;
			RenderSettings.fogDensity = aDensity;
			RenderSettings.fogColor = LevelStatus.skySystem==null ? aColor : LevelStatus.skySystem.currentFogColor;
			
			if (LevelStatus.skySystem != null)
				LevelStatus.skySystem.soundsScript.SetInHouseEffect();
			
			for (int n=0; n<cams.Length; n++)
			{
				//underwater effects
				if (underwaterEffects.Length != 0)
					for (int i=0; i<underwaterEffects.Length; i++)
					{
						uEffect = cams[n].GetComponent(underwaterEffects[i]) as MonoBehaviour;
						if (uEffect != null)
							uEffect.enabled = false;
					}
			
				if (disableEffects.Length != 0)
					for (int i=0; i<disableEffects.Length; i++)
					{
						dEffect = cams[n].GetComponent(disableEffects[i]) as MonoBehaviour;
						if (dEffect != null)
							dEffect.enabled = GameStatus.enableEffects;
					}
			}
			
			if (waterSurface != null && underwaterSurface != null)
			{
				waterSurface.enabled = true;
				underwaterSurface.enabled = false;
			}
		}
		else if (!belowWater && currCamera.position.y < waterLevel)
		{
			belowWater = true;
			
			//audio
			if (currAudio != null && uAudio != null)//for fps dying scene
			{
				currAudio.clip = uAudio;
				currAudio.loop = true;
				currAudio.Play();
			}
			else if (currAudio != null)
				currAudio.Stop();
				
			//audio
			if (aAudioObject != null)
				aAudioObject.SetActive(false);
			
			//effects
			RenderSettings.fogMode = FogMode.ExponentialSquared;
			RenderSettings.fogDensity = uDensity;
			// Under water the tint is multiplied per channel by the sky system's ambient light, so
			// a 0.5 grey ambient with the default white uColor gives 0.5 grey fog.
			RenderSettings.fogColor = LevelStatus.skySystem==null ? uColor : LevelStatus.skySystem.currentAmbientLight*uColor;
			
			if (LevelStatus.skySystem != null)
				LevelStatus.skySystem.soundsScript.SetInHouseEffect();
			
			for (int n=0; n<cams.Length; n++)
			{
				//underwater effects
				if (underwaterEffects.Length != 0)
					for (int i=0; i<underwaterEffects.Length; i++)
					{
						uEffect = cams[n].GetComponent(underwaterEffects[i]) as MonoBehaviour;
						if (uEffect != null)
							uEffect.enabled = GameStatus.enableEffects;
					}
			
				if (disableEffects.Length != 0)
					for (int i=0; i<disableEffects.Length; i++)
					{
						dEffect = cams[n].GetComponent(disableEffects[i]) as MonoBehaviour;
						if (dEffect != null)
							dEffect.enabled = false;
					}
			}
			
			if (waterSurface != null && underwaterSurface != null)
			{
				waterSurface.enabled = false;
				underwaterSurface.enabled = true;
			}
		}
	}
	
	/// <summary>
	/// Stops the old camera's audio, rebinds to the new camera and its child cameras, and resets
	/// the flag the same way Start does, so the next Update applies the settings for the new
	/// camera's side.
	/// </summary>
	public void SwitchCamera(Transform newCamera)
	{
		if (currAudio != null)
			currAudio.Stop();
		
		currCamera = newCamera;
		currAudio = newCamera.GetComponent<AudioSource>();
		cams = newCamera.GetComponentsInChildren<Camera>(true);

		belowWater = waterLevel < currCamera.position.y;
	}
}
