// Stand-in for Unity: objects, game objects, components, behaviours and their messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string ownName = "";
		internal bool destroyed, keepOnLoad;

		public virtual string name { get => ownName; set => ownName = value; }

		static bool IsNull(Object o) => o is null || o.destroyed;
		public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object o) => ReferenceEquals(this, o);
		public override int GetHashCode() => base.GetHashCode();

		public static void Destroy(Object obj)
		{
			if (obj) PlayerLoop.pending.Add(obj);
		}

		/// <summary>
		/// Marks only the object passed, so a component passed here does not keep its GameObject,
		/// unlike Unity; LoadLevel checks the flag on root GameObjects.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj) => obj.keepOnLoad = true;

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy = source.Clone(null, map);
			copy.name = source.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component from && !(from is Transform))
					CopyFields(from, (Component)pair.Value, map);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			if (source.activeSelf) copy.SetActive(true);
			return map[original];
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (Type type = from.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					object value = f.GetValue(from);
					if (value is Object o && map.TryGetValue(o, out Object mapped)) value = mapped;
					f.SetValue(to, value);
				}
			if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
		}

		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

		public static Object[] FindObjectsOfType(Type type) =>
			PlayerLoop.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		bool active = true;
		public int layer;
		/// <summary>
		/// Any string is accepted as a tag, unlike Unity, which throws for a tag not defined in the
		/// project; FindGameObjectsWithTag likewise returns an empty array where Unity throws.
		/// </summary>
		public string tag = "Untagged";
		public Transform transform { get; }

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool active)
		{
			this.name = name;
			this.active = active;
			transform = new Transform { gameObject = this };
			components.Add(transform);
			PlayerLoop.objects.Add(this);
		}

		public bool activeSelf => active;
		public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (value == active) return;
			bool was = activeInHierarchy;
			MonoBehaviour[] going = was ? Behaviours() : new MonoBehaviour[0];
			active = value;
			if (!was && activeInHierarchy) Activate();
			else if (was && !value) foreach (MonoBehaviour b in going) {
				if (b.enabled && b.awoken) b.Call("OnDisable");
				b.StopAll();
			}
		}

		void Activate()
		{
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour b && activeInHierarchy) b.Wake();
			foreach (Transform child in transform.children.ToArray())
				if (child.gameObject.activeSelf) child.gameObject.Activate();
		}

		// the behaviours of this object and its active children
		internal MonoBehaviour[] Behaviours() => GetComponentsInChildren<MonoBehaviour>();

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.type) == null) AddComponent(r.type);
			var c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			Serializer.Fill(c, 0);
			components.Add(c);
			if (c is MonoBehaviour b && activeInHierarchy) b.Wake();
			return c;
		}

		public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			if (includeInactive || activeInHierarchy) {
				found.AddRange(components.Where(c => !c.destroyed).OfType<T>());
				foreach (Transform child in transform.children.ToArray()) found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
			}
			return found.ToArray();
		}

		public bool CompareTag(string value) => tag == value;

		public static GameObject[] FindGameObjectsWithTag(string tag) => PlayerLoop.objects.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

		internal GameObject Clone(Transform parent, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(name, false) { tag = tag, layer = layer };
			map[this] = copy;
			map[transform] = copy.transform;
			copy.transform.parent = parent;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localRotation = transform.localRotation;
			copy.transform.localScale = transform.localScale;
			foreach (Component c in components.Where(c => !(c is Transform))) {
				var n = (Component)Activator.CreateInstance(c.GetType());
				n.gameObject = copy;
				copy.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in transform.children) child.gameObject.Clone(copy.transform, map).active = child.gameObject.active;
			return copy;
		}

		// gone at once: its behaviours are told, its children go with it
		internal void DestroyNow(bool tell)
		{
			foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow(tell);
			foreach (Component c in components.ToArray()) c.DestroyNow(tell);
			if (transform.parent != null) transform.parent.children.Remove(transform);
			destroyed = true;
			PlayerLoop.objects.Remove(this);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		public bool CompareTag(string value) => gameObject.tag == value;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public Component GetComponent(string type) => gameObject.components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
		public T GetComponentInChildren<T>() => gameObject.GetComponentsInChildren<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (Component c in gameObject.components.ToArray())
				if (c is MonoBehaviour b && !b.destroyed) received |= b.Call(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			// The options argument is ignored and nothing is logged when no behaviour receives the
			// message, unlike Unity, which logs an error under RequireReceiver.
			foreach (MonoBehaviour b in gameObject.Behaviours()) b.Call(methodName);
		}

		internal virtual void DestroyNow(bool tell)
		{
			gameObject.components.Remove(this);
			destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get => isEnabled;
			set {
				if (value == isEnabled) return;
				isEnabled = value;
				if (this is MonoBehaviour b && b.awoken && gameObject.activeInHierarchy) b.Call(value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();

		internal void Wake()
		{
			if (!awoken) {
				awoken = true;
				Call("Awake");
			}
			if (enabled && gameObject.activeInHierarchy) Call("OnEnable");
		}

		// calls a message's method, public or private, with the value where it takes one; a coroutine starts
		internal bool Call(string methodName, object value = null)
		{
			Type type = GetType();
			if (!methods.TryGetValue((type, methodName), out MethodInfo[] found))
				methods[(type, methodName)] = found = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.Where(m => m.Name == methodName && m.GetParameters().Length <= 1).ToArray();
			MethodInfo none = found.FirstOrDefault(m => m.GetParameters().Length == 0);
			MethodInfo method = value == null && none != null ? none
				: found.FirstOrDefault(m => m.GetParameters().Length == 1 && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value))) ?? none;
			if (method == null) return false;
			object result;
			try {
				result = method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value });
			} catch (TargetInvocationException e) {
				// An exception from a message method reaches the caller with its original stack
				// trace, unlike Unity, which logs it and carries on with the frame.
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
			if (result is IEnumerator routine) StartCoroutine(routine);
			return true;
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var c = new Coroutine { owner = this, routine = routine };
			PlayerLoop.coroutines.Add(c);
			c.Resume();
			return c;
		}

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			return StartCoroutine((IEnumerator)method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value }));
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in PlayerLoop.coroutines.Where(c => c.owner == this)) c.done = true;
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate) =>
			PlayerLoop.invokes.Add(new PlayerLoop.Invoke { owner = this, method = methodName, next = Time.time + time, rate = repeatRate });

		public void CancelInvoke() => PlayerLoop.invokes.RemoveAll(i => i.owner == this);

		internal void StopAll()
		{
			StopAllCoroutines();
			CancelInvoke();
		}

		internal override void DestroyNow(bool tell)
		{
			if (tell && awoken) {
				if (enabled && gameObject.activeInHierarchy) Call("OnDisable");
				Call("OnDestroy");
			}
			StopAll();
			base.DestroyNow(tell);
		}
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		object waitFor;
		float resumeAt;
		int frame;

		internal bool Ready() => PlayerLoop.frame > frame && (waitFor switch {
			WaitForSeconds _ => Time.time >= resumeAt - 1e-4f,
			Coroutine c => c.done,
			AsyncOperation a => a.isDone,
			_ => true
		});

		internal void Resume()
		{
			if (!routine.MoveNext()) {
				done = true;
				return;
			}
			waitFor = routine.Current;
			frame = PlayerLoop.frame;
			if (waitFor is WaitForSeconds w) resumeAt = Time.time + w.seconds;
		}
	}

	public sealed class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	// Unity's serialiser: a new component's empty serialisable fields get values, as the inspector shows them
	static class Serializer
	{
		internal static void Fill(object target, int depth)
		{
			foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
				if (f.IsNotSerialized || f.GetValue(target) != null || depth > 5) continue;
				Type type = f.FieldType;
				if (type == typeof(string)) f.SetValue(target, "");
				else if (type.IsArray) f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
				else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(type));
				else if (type.IsClass && type.IsSerializable && !typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null) {
					object value = Activator.CreateInstance(type);
					Fill(value, depth + 1);
					f.SetValue(target, value);
				}
			}
		}
	}
}
