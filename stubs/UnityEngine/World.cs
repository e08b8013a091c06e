// Stand-in for Unity: the transform hierarchy and the frame loop that the host (Unity's player) runs.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// The transform hierarchy keeps world position and rotation when a transform is reparented,
	/// and each PlayerLoop Step runs one frame: Start, FixedUpdate, triggers, Update, coroutines,
	/// invokes, LateUpdate, OnGUI, then pending destroys.
	/// </summary>
	public class Transform : Component
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get => parentTransform;
			set {
				Vector3 p = position;
				Quaternion r = rotation;
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
				position = p;
				rotation = r;
			}
		}

		public Transform root => parentTransform == null ? this : parentTransform.root;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

		public Vector3 position
		{
			get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
			set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
			set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
		}

		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
		public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 s = lossyScale, p = Quaternion.Inverse(rotation) * (point - position);
			return new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
		}
	}

	// The host's part: the frame loop that Unity's player runs, one fixed frame at a time
	public static class PlayerLoop
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<Invoke> invokes = new List<Invoke>();
		internal static List<Object> pending = new List<Object>();
		internal static int frame;

		internal class Invoke
		{
			internal MonoBehaviour owner;
			internal string method;
			internal float next, rate;
		}

		static MonoBehaviour[] Running() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray();

		static bool Live(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

		static void Send(string message)
		{
			foreach (MonoBehaviour b in Running())
				if (b.started && Live(b)) b.Call(message);
		}

		public static void Step()
		{
			frame++;
			Time.time += Time.deltaTime;
			foreach (MonoBehaviour b in Running())
				if (!b.started && Live(b)) {
					b.started = true;
					b.Call("Start");
				}
			// Exactly one FixedUpdate runs per Step, where Unity may run none or several in a
			// frame.
			Send("FixedUpdate");
			Physics.TriggerStep();
			Send("Update");
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && !c.owner.destroyed && c.owner.gameObject.activeInHierarchy && c.Ready()) c.Resume();
			coroutines.RemoveAll(c => c.done);
			foreach (Invoke i in invokes.ToArray())
				if (invokes.Contains(i) && Time.time >= i.next - 1e-4f && Live(i.owner)) {
					i.next += i.rate;
					i.owner.Call(i.method);
				}
			Send("LateUpdate");
			Send("OnGUI");
			while (pending.Count > 0) {
				Object o = pending[0];
				pending.RemoveAt(0);
				if (o.destroyed) continue;
				if (o is GameObject g) g.DestroyNow(true);
				else if (o is Component c) c.DestroyNow(true);
				else o.destroyed = true;
			}
		}

		public static void Run(float seconds)
		{
			for (int n = Mathf.RoundToInt(seconds / Time.deltaTime); n > 0; n--) Step();
		}

		// a new scene: every object goes, time and the engine's other state start again
		public static void Clear()
		{
			foreach (GameObject g in objects.ToArray()) g.DestroyNow(false);
			objects.Clear();
			coroutines.Clear();
			invokes.Clear();
			pending.Clear();
			frame = 0;
			// Unity keeps Time.time and PlayerPrefs across a scene load, but this reset clears
			// both.
			Time.time = 0;
			Time.timeScale = 1;
			Random.rng = new System.Random(0);
			Physics.Reset();
			RenderSettings.Reset();
			Application.loadedLevelName = "";
			PlayerPrefs.prefs.Clear();
		}
	}
}
