/*
 * Checks small level components one by one in scenes built by Scene: Ladder's top,
 * InstantDeathCollider, Jumppad, the layer and tag collision filters, and LevelOfDetail. Box makes
 * an inactive root, or a child, with a box collider and, when asked, a rigidbody.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelPiecesTests {
	static GameObject Box(Scene s, string name, Vector3 position, bool body = false, Transform parent = null) {
		GameObject g = s.Add(name, position, parent);
		g.AddComponent<BoxCollider>();
		if (body) g.AddComponent<Rigidbody>();
		return g;
	}

	[Fact]
	public void LadderHidesItsTopAtStartAndTogglesIt() {
		var s = new Scene();
		Ladder ladder = s.Add("Ladder").AddComponent<Ladder>();
		ladder.ladderTop = s.Add("Top", Vector3.up * 3, ladder.transform);
		s.Load();
		// The top is still active right after Load and is hidden only once the first frame has
		// run.
		Assert.True(ladder.ladderTop.activeSelf);
		PlayerLoop.Step();
		Assert.False(ladder.ladderTop.activeSelf);
		ladder.ToggleTop(true);
		Assert.True(ladder.ladderTop.activeInHierarchy);
	}

	[Fact]
	public void DeathZoneKillsOrDestroysWhatEntersIt() {
		var s = new Scene(true);
		Vector3 zone = new Vector3(50, 0, 0);
		GameObject death = s.Add("Death zone", zone);
		// After Reset the death zone has a box collider, enlarged here to 20 by 4 by 20.
		death.AddComponent<InstantDeathCollider>().Reset();
		death.GetComponent<BoxCollider>().size = new Vector3(20, 4, 20);
		s.player.transform.position = zone;
		GameObject soldier = s.Add("Soldier", zone + Vector3.forward);
		soldier.AddComponent<CharacterController>();
		CharacterDamage character = soldier.AddComponent<CharacterDamage>();
		Received heard = soldier.AddComponent<Received>();
		GameObject machine = Box(s, "Machine", zone + new Vector3(1, 0, 0), true);
		machine.AddComponent<DamageReceiver>();
		machine.AddComponent<AudioSource>();
		VehicleAI vehicle = machine.AddComponent<VehicleAI>();
		vehicle.lookFrom = Box(s, "Eyes", zone + new Vector3(1, 1, 0), false, machine.transform).transform;
		vehicle.lookFrom.tag = "Enemy";
		GameObject timed = Box(s, "Timed", zone - new Vector3(1, 0, 0), true);
		timed.AddComponent<TimedObjectDestructor>().timeOut = 100;
		TimedObjectDestructor inner = s.Add("Part", zone, timed.transform).AddComponent<TimedObjectDestructor>();
		inner.timeOut = 100;
		GameObject rock = Box(s, "Rock", zone - Vector3.forward, true);
		GameObject held = Box(s, "Held", zone - Vector3.forward * 2, true, s.Add("Holder", zone).transform);
		s.Load();
		Assert.True(death.GetComponent<Collider>().isTrigger);

		// One frame in the zone kills the soldier with 0 hit points and a PlayDamageAnim message
		// and destroys the machine and the rock, but held, a child of holder, survives.
		PlayerLoop.Step();
		Assert.True(s.player.gameObject.activeSelf);
		Assert.True(character.isDead);
		Assert.Equal(0, character.hitPoints);
		Assert.Contains("PlayDamageAnim", heard.names);
		Assert.True(machine == null && rock == null);
		Assert.False(held == null);
		// The inner destructor's 100 s timeout is cut to 3, and the timed root is gone within the
		// next 3 s; the player is deactivated one frame after the others.
		Assert.Equal(3f, inner.timeOut);
		PlayerLoop.Step();
		Assert.False(s.player.gameObject.activeSelf);
		PlayerLoop.Run(3);
		Assert.True(timed == null);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void JumpPadLaunchesThePlayer(bool trampoline) {
		var s = new Scene(true);
		GameObject pad = Box(s, "Pad", Vector3.zero);
		pad.GetComponent<BoxCollider>().isTrigger = true;
		AudioSource sound = pad.AddComponent<AudioSource>();
		Jumppad jumppad = pad.AddComponent<Jumppad>();
		jumppad.trampoline = trampoline;
		jumppad.jumpHeight = 3;
		s.Load();
		// A 3 m jump under CharacterMotor's gravity of 20 needs a launch speed of √120, about 11
		// m/s, and peaks about 0.55 s later, so after 0.6 s the player should be above 2.5 m. The
		// trampoline launches one frame later than the plain pad.
		PlayerLoop.Step();
		Assert.Equal(!trampoline, s.motor.velocity.y > 0);
		PlayerLoop.Step();
		Assert.True(s.motor.velocity.y > 0 && sound.isPlaying);
		PlayerLoop.Run(0.6f);
		Assert.True(s.player.transform.position.y > 2.5f);
	}

	[Fact]
	public void CollisionFiltersSilenceTheLayerOrTagTheyIgnore() {
		var s = new Scene();
		GameObject byLayer = Box(s, "Layer filter", Vector3.zero);
		byLayer.GetComponent<BoxCollider>().isTrigger = true;
		// Bit 8 is set, so objects on layer 8 are ignored; Reset runs again after the mask is set.
		byLayer.AddComponent<IgnoreCollisionByLayer>().layersToIgnore = 1 << 8;
		byLayer.GetComponent<IgnoreCollisionByLayer>().Reset();
		GameObject byTag = Box(s, "Tag filter", new Vector3(10, 0, 0));
		byTag.GetComponent<BoxCollider>().isTrigger = true;
		byTag.AddComponent<IgnoreCollisionByTag>();
		Received layerHeard = byLayer.AddComponent<Received>(), tagHeard = byTag.AddComponent<Received>();
		Box(s, "Layered", Vector3.zero).layer = 8;
		Box(s, "Plain", Vector3.zero);
		Box(s, "Thing", new Vector3(10, 0, 0)).tag = "Thing";
		Box(s, "Other", new Vector3(10, 0, 0));
		s.Load();
		Assert.True(byLayer.GetComponent<Rigidbody>().isKinematic);
		PlayerLoop.Run(0.1f);
		// Received logs "Stay " plus the other's name each physics step; Substring(5) drops that
		// prefix, as "Stay Plain" becomes "Plain", and Distinct folds the repeats.
		Assert.Equal(new[] { "Plain" }, layerHeard.names.ConvertAll(n => n.Substring(5)).Distinct());
		Assert.Equal(new[] { "Other" }, tagHeard.names.ConvertAll(n => n.Substring(5)).Distinct());
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void LevelOfDetailShowsWhatIsNearTheCamera(bool checkOnEnable) {
		var s = new Scene(true);
		GameObject statue = Box(s, "Statue", new Vector3(0, 0, 5));
		Renderer look = statue.AddComponent<Renderer>();
		LevelOfDetail lod = statue.AddComponent<LevelOfDetail>();
		lod.activeDistance = 10;
		lod.updateInterval = 0.5f;
		lod.checkOnEnable = checkOnEnable;
		s.Load();
		// The statue is about 5.2 m from the camera, inside the 10 m activeDistance; without
		// checkOnEnable it waits for the first 0.5 s check.
		PlayerLoop.Step();
		Assert.Equal(checkOnEnable, look.enabled);
		PlayerLoop.Run(0.5f);
		Assert.True(look.enabled && statue.GetComponent<Collider>().enabled);
		s.cam.position = new Vector3(0, 0, 50);
		PlayerLoop.Run(0.5f);
		Assert.False(look.enabled || statue.GetComponent<Collider>().enabled);
		// A disabled component stops checking, so the renderer stays off with the camera back;
		// re-enabling it turns the renderer on within one interval.
		lod.enabled = false;
		s.cam.position = Vector3.zero;
		PlayerLoop.Run(1);
		Assert.False(look.enabled);
		lod.enabled = true;
		PlayerLoop.Run(0.5f);
		Assert.True(look.enabled);
	}
}
