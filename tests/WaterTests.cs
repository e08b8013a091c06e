/*
 * Exercises the water components through a Scene fixture whose time is advanced with
 * PlayerLoop.Step or PlayerLoop.Run. The first test moves the camera across the water level and
 * checks fog, audio, surface renderers and image effects. The second drops the player into deep
 * water, walks it into shallow water and onto a bank. The third toggles
 * GameStatus.enableWaterEffects and checks how a rigidbody's physics change in and out of the
 * water. The static helpers build water triggers and the particle and audio containers that
 * WaterInteractions needs.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Empty effects whose type names matter: GlowEffect is listed in disableEffects and is expected
/// off underwater, while BlurEffect is expected on there.
/// </summary>
public class BlurEffect : MonoBehaviour { }
public class GlowEffect : MonoBehaviour { }

public class WaterTests {
	// a thin trigger at the water's surface, tagged and layered as water
	static void Water(Scene s, float surface, float z, float length) {
		GameObject water = s.Add("Water surface", new Vector3(0, surface, z));
		water.tag = "Water";
		// Layer 4 matches the waterLayers mask 1 << 4 set in Interactions, so only these triggers
		// count as water.
		water.layer = 4;
		BoxCollider box = water.AddComponent<BoxCollider>();
		// The box is 0.02 thick, so its top sits 0.01 above surface: for surface 2.5 that is the
		// 2.51 splash height asserted later.
		box.size = new Vector3(20, 0.02f, length);
		box.isTrigger = true;
	}

	static ParticleEmitter Ripples(Scene s, string name, Transform owner) {
		ParticleEmitter emitter = s.Add(name, Vector3.zero, owner).AddComponent<ParticleEmitter>();
		// Emission starts off, so any emit flag seen in a test was switched on by
		// WaterInteractions.
		emitter.emit = false;
		return emitter;
	}

	static WaterInteractions Interactions(Scene s, GameObject owner) {
		WaterInteractions water = owner.AddComponent<WaterInteractions>();
		water.waterLayers = 1 << 4;
		water.movementContainer = Ripples(s, "Moving ripples", owner.transform).transform;
		// This AudioSource on the moving container is the wading sound checked in the player test.
		water.movementContainer.gameObject.AddComponent<AudioSource>();
		water.standingContainer = Ripples(s, "Standing ripples", owner.transform).transform;
		GameObject splash = s.Add("Splash");
		splash.AddComponent<AudioSource>();
		// The splash template carries its own sound and a child emitter for drops.
		Ripples(s, "Drops", splash.transform);
		water.jumpParticle = splash;
		return water;
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void UnderwaterEffectsFollowTheCamera(bool sky) {
		var s = new Scene(true);
		AudioClip under = Scene.Clip("under", 1), above = Scene.Clip("above", 1);
		UnderwaterEffects water = s.water;
		water.waterLevel = 0;
		water.uAudio = under;
		water.aAudio = above;
		water.uColor = new Color(0, 0.5f, 1);
		water.aAudioObject = s.Add("Birds");
		water.disableEffects = new[] { "GlowEffect" };
		water.waterSurface = s.Add("Surface").AddComponent<Renderer>();
		water.underwaterSurface = s.Add("Underside").AddComponent<Renderer>();
		MonoBehaviour blur = s.cam.gameObject.AddComponent<BlurEffect>(), glow = s.cam.gameObject.AddComponent<GlowEffect>();
		AudioSource ambient = null;
		if (sky) {
			SkySystem skySystem = s.Add("Sky").AddComponent<SkySystem>();
			skySystem.currentAmbientLight = new Color(0.5f, 0.5f, 0.5f);
			skySystem.currentFogColor = Color.red;
			ambient = skySystem.gameObject.AddComponent<AudioSource>();
			skySystem.gameObject.AddComponent<SkySounds>();
		}
		// Linear yellow fog is set before loading so the return above water can show which fog is
		// restored: yellow without a sky, the sky's red with one.
		RenderSettings.fogMode = FogMode.Linear;
		RenderSettings.fogColor = Color.yellow;
		s.Load();
		AudioSource heard = s.cam.GetComponent<AudioSource>();
		PlayerLoop.Step();
		Assert.Equal(above, heard.clip);
		Assert.True(water.aAudioObject.activeSelf && water.waterSurface.enabled && !water.underwaterSurface.enabled && !blur.enabled && glow.enabled);

		s.cam.position = new Vector3(0, -1, 0);
		PlayerLoop.Step();
		Assert.Equal(FogMode.ExponentialSquared, RenderSettings.fogMode);
		Assert.Equal(0.05f, RenderSettings.fogDensity);
		// With a sky the expected fog is uColor (0, 0.5, 1) halved, matching the sky's 0.5 grey
		// ambient light.
		Assert.Equal(sky ? new Color(0, 0.25f, 0.5f, 1) : water.uColor, RenderSettings.fogColor);
		Assert.True(heard.clip == under && heard.loop && heard.isPlaying);
		Assert.True(!water.aAudioObject.activeSelf && !water.waterSurface.enabled && water.underwaterSurface.enabled && blur.enabled && !glow.enabled);
		if (sky) Assert.True(ambient.mute);

		s.cam.position = new Vector3(0, 1, 0);
		PlayerLoop.Step();
		Assert.Equal(FogMode.Linear, RenderSettings.fogMode);
		Assert.Equal(sky ? Color.red : Color.yellow, RenderSettings.fogColor);
		Assert.True(heard.clip == above && water.aAudioObject.activeSelf && !blur.enabled && glow.enabled);
		if (sky) Assert.False(ambient.mute);

		// A second camera already below the water checks that audio moves to the new camera after
		// SwitchCamera.
		GameObject diver = s.Add("Diver camera", new Vector3(0, -2, 0));
		AudioSource diverHeard = diver.AddComponent<AudioSource>();
		diver.SetActive(true);
		water.SwitchCamera(diver.transform);
		PlayerLoop.Step();
		Assert.True(!heard.isPlaying && diverHeard.clip == under && diverHeard.isPlaying);
	}

	[Fact]
	public void PlayerSplashesWadesDivesAndLeavesTheWater() {
		var s = new Scene(true);
		// Deep water spans z 10 to 30 at height 2.5, shallow water z 30 to 50 at 0.5, and the bank
		// starts at z 50.
		Water(s, 2.5f, 20, 20);
		Water(s, 0.5f, 40, 20);
		s.Add("Bank", new Vector3(0, 0.5f, 60)).AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
		s.player.transform.position = new Vector3(0, 4, 20);
		WaterInteractions water = Interactions(s, s.player.gameObject);
		ParticleEmitter moving = water.movementContainer.GetComponent<ParticleEmitter>(), standing = water.standingContainer.GetComponent<ParticleEmitter>();
		AudioSource wading = water.movementContainer.GetComponent<AudioSource>();
		s.Load();
		PlayerLoop.Run(0.5f);
		// The only TimedObjectDestructor present is the splash spawned on entry, timed to vanish
		// after 2 seconds.
		GameObject splash = GameObject.FindObjectsOfType<TimedObjectDestructor>()[0].gameObject;
		Assert.Equal(2.51f, splash.transform.position.y, 3);
		Assert.True(water.on && splash.GetComponent<AudioSource>().isPlaying);
		Assert.Equal(2f, splash.GetComponent<TimedObjectDestructor>().timeOut);
		PlayerLoop.Run(1);
		Assert.True(water.underWater && s.motor.grounded);
		Assert.Equal(2.5f, s.water.waterLevel, 1);

		s.motor.velocity = new Vector3(0, 0, 4);
		// At 4 units per second for 3 seconds the player goes from z 20 to 32, into the shallow
		// water, and the 2 second splash has expired.
		PlayerLoop.Run(3);
		Assert.True(splash == null);
		Assert.True(water.inWater && !water.underWater && moving.emit && !standing.emit && wading.isPlaying);
		Assert.Equal(0.52f, water.movementContainer.position.y, 3);
		Assert.Equal(0.5f, s.water.waterLevel, 1);
		float volume = wading.volume;
		s.motor.velocity = Vector3.zero;
		PlayerLoop.Run(0.5f);
		// Standing still switches to standing ripples and the wading sound fades.
		Assert.True(standing.emit && !moving.emit && wading.volume < volume);

		// z 60 lies outside both triggers, so every water flag must clear.
		s.player.transform.position = new Vector3(0, 1, 60);
		PlayerLoop.Run(0.1f);
		Assert.False(water.on || water.inWater || water.underWater || standing.emit);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void FloatingObjectsSinkSlowlyInTheWater(bool effects) {
		var s = new Scene(true);
		Water(s, 2.5f, 0, 20);
		GameObject crate = s.Add("Crate", new Vector3(0, 2.4f, 0));
		crate.AddComponent<BoxCollider>();
		Rigidbody body = crate.AddComponent<Rigidbody>();
		WaterInteractions water = Interactions(s, crate);
		water.advanced = true;
		body.velocity = new Vector3(0, -1, 0);
		// Set before loading, this flag decides whether entering water changes the body's physics
		// and spawns a splash.
		GameStatus.enableWaterEffects = effects;
		s.Load();
		PlayerLoop.Run(0.1f);
		Assert.True(water.on);
		// Moving the crate below the 2.5 surface puts it fully under water.
		crate.transform.position = new Vector3(0, 1, 0);
		PlayerLoop.Run(0.1f);
		// With effects off this whole conjunction is false, since the physics stay untouched.
		Assert.Equal(effects, !body.useGravity && body.drag == water.waterDrag && body.angularDrag == water.waterAngularDrag && body.velocity.y < 0);
		Assert.Equal(effects, GameObject.FindObjectsOfType<TimedObjectDestructor>().Length > 0);
		crate.transform.position = new Vector3(0, 5, 0);
		PlayerLoop.Run(0.1f);
		// Drag 0 and angular drag 0.05 are Unity's Rigidbody defaults, restored once the crate
		// leaves the water.
		Assert.True(body.useGravity && body.drag == 0 && body.angularDrag == 0.05f && !water.on);
	}
}
