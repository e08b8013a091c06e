// Stand-in for Unity: colliders, rays, triggers and the navigation agent; no physics simulation.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Colliders, ray and overlap queries and trigger messages all work on the axis-aligned bounds
	/// of live colliders, with no simulation step, unlike Unity's physics engine, which uses each
	/// collider's real shape.
	/// </summary>
	public class Collider : Component
	{
		static int count;
		internal readonly int id = ++count;
		public bool enabled = true;
		public bool isTrigger;
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

		public Rigidbody attachedRigidbody
		{
			get {
				for (Transform t = transform; t != null; t = t.parent)
					if (t.GetComponent<Rigidbody>() != null) return t.GetComponent<Rigidbody>();
				return null;
			}
		}

		internal bool Live => enabled && !destroyed && gameObject.activeInHierarchy;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get {
				Vector3 s = Vector3.Scale(transform.lossyScale, size);
				return new Bounds(transform.TransformPoint(center), new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}
	}

	public class CharacterController : Collider
	{
		public float radius = 0.5f;
		public float height = 2f;
		public Vector3 center;
		public bool isGrounded { get; private set; }
		public Vector3 velocity { get; private set; }

		public override Bounds bounds => new Bounds(transform.position + center, new Vector3(radius * 2, height, radius * 2));

		// moves, and a move down stops on top of the highest solid collider beneath
		public void Move(Vector3 motion)
		{
			// Unlike Unity's CharacterController.Move, which returns CollisionFlags and stops
			// against colliders in every direction, this one returns nothing and only stops a
			// downward move on top of a solid collider's bounds.
			Vector3 start = transform.position;
			Vector3 end = start + motion;
			isGrounded = false;
			if (motion.y <= 0) {
				float foot = start.y + center.y - height * 0.5f;
				Bounds b = bounds;
				b.center += new Vector3(motion.x, 0, motion.z);
				foreach (Collider c in Physics.Live().Where(c => !c.isTrigger && c.transform.root != transform.root && !Physics.Ignored(this, c))) {
					Bounds o = c.bounds;
					bool under = o.min.x < b.max.x && o.max.x > b.min.x && o.min.z < b.max.z && o.max.z > b.min.z;
					if (under && o.max.y <= foot + 0.01f && o.max.y >= foot + motion.y - 0.01f && o.max.y - foot >= end.y - start.y - 0.01f) {
						end.y = start.y + o.max.y - foot;
						isGrounded = true;
					}
				}
			}
			transform.position = end;
			velocity = (end - start) / Time.deltaTime;
		}
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;
		public Vector3 velocity;
		public bool useGravity = true;
		public float drag;
		public float angularDrag = 0.05f;
		public float mass = 1f;

		/// <summary>
		/// Unity's default ForceMode.Force scales the force by Time.fixedDeltaTime, while this stub
		/// always uses a fixed 0.02.
		/// </summary>
		public void AddForce(Vector3 force) => velocity += force / mass * 0.02f;
	}

	public struct LayerMask
	{
		public int value;
		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int value) => new LayerMask { value = value };
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Collider collider;
		public Transform transform => collider.transform;
	}

	public static class Physics
	{
		static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		internal static void Reset()
		{
			ignored.Clear();
			touching.Clear();
		}

		internal static IEnumerable<Collider> Live() =>
			PlayerLoop.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Collider>().Where(c => c.enabled && !c.destroyed);

		static (Collider, Collider) Pair(Collider a, Collider b) => a.id < b.id ? (a, b) : (b, a);
		internal static bool Ignored(Collider a, Collider b) => ignored.Contains(Pair(a, b));

		public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
		{
			if (ignore) ignored.Add(Pair(a, b));
			else ignored.Remove(Pair(a, b));
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
		{
			hit = new RaycastHit { distance = float.PositiveInfinity };
			direction = direction.normalized;
			foreach (Collider c in Live().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0)) {
				float enter = Enter(c.bounds, origin, direction);
				if (enter > 0 && enter <= maxDistance && enter < hit.distance)
					hit = new RaycastHit { point = origin + direction * enter, distance = enter, collider = c };
			}
			return hit.collider != null;
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit, int layerMask = -1) =>
			Raycast(start, end - start, out hit, Vector3.Distance(start, end), layerMask);

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = -1) => Linecast(start, end, out RaycastHit _, layerMask);

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1) =>
			Live().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && Vector3.Distance(c.bounds.ClosestPoint(position), position) <= radius).ToArray();

		// where the ray enters the box; -1 where it misses it or starts inside it
		static float Enter(Bounds b, Vector3 o, Vector3 d)
		{
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			float[] origin = { o.x, o.y, o.z }, dir = { d.x, d.y, d.z }, min = { b.min.x, b.min.y, b.min.z }, max = { b.max.x, b.max.y, b.max.z };
			for (int i = 0; i < 3; i++) {
				if (Mathf.Abs(dir[i]) < 1e-8f) {
					if (origin[i] < min[i] || origin[i] > max[i]) return -1;
					continue;
				}
				float t1 = (min[i] - origin[i]) / dir[i], t2 = (max[i] - origin[i]) / dir[i];
				near = System.Math.Max(near, System.Math.Min(t1, t2));
				far = System.Math.Min(far, System.Math.Max(t1, t2));
			}
			return near <= far && near > 0 ? near : -1;
		}

		// after FixedUpdate: a trigger meeting another collider, one of the two with a body, is told so
		internal static void TriggerStep()
		{
			Collider[] all = Live().ToArray();
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < all.Length; i++)
				for (int j = i + 1; j < all.Length; j++) {
					Collider a = all[i], b = all[j];
					if (!(a.isTrigger || b.isTrigger) || !(Body(a) || Body(b)) || Ignored(a, b) || !a.bounds.Intersects(b.bounds)) continue;
					var pair = Pair(a, b);
					now.Add(pair);
					Tell(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
				}
			foreach (var pair in touching.Where(p => !now.Contains(p) && p.Item1.Live && p.Item2.Live && !Ignored(p.Item1, p.Item2)).ToArray())
				Tell(pair, "OnTriggerExit");
			touching = now;
		}

		static bool Body(Collider c) => c is CharacterController || c.attachedRigidbody != null;

		static void Tell((Collider, Collider) pair, string message)
		{
			pair.Item1.SendMessage(message, pair.Item2, SendMessageOptions.DontRequireReceiver);
			if (pair.Item2.Live) pair.Item2.SendMessage(message, pair.Item1, SendMessageOptions.DontRequireReceiver);
		}
	}

	public class NavMeshPath
	{
		public Vector3[] corners = new Vector3[0];
	}

	// no navmesh here: a path is straight to the destination
	public class NavMeshAgent : Behaviour
	{
		/// <summary>
		/// Setting a destination only records it and a two-point path, and this agent has no code
		/// that moves its transform, unlike Unity's agent, which walks along the navmesh.
		/// </summary>
		Vector3 target;
		public bool updatePosition = true;
		public bool updateRotation = true;
		public NavMeshPath path { get; } = new NavMeshPath();
		public Vector3 steeringTarget => target;
		public float remainingDistance => Vector3.Distance(transform.position, target);

		public Vector3 destination
		{
			get => target;
			set {
				target = value;
				path.corners = new[] { transform.position, value };
			}
		}
	}
}
