// Stand-in for Unity: rendering, audio, GUI, input, levels and preferences; nothing is drawn or heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
	}

	public class Camera : Behaviour { }

	public class Animation : Behaviour
	{
		public void CrossFade(string animation, float fadeLength) { }
		public void Stop(string animation) { }
	}

	public class ParticleEmitter : Component
	{
		public bool emit = true;
		public void Emit() { }
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public void SetPixel(int x, int y, Color color) { }
		public void Apply() { }
	}

	public class GUITexture : Behaviour
	{
		public Texture texture;
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset;
	}

	public class GUIText : Behaviour
	{
		public string text = "";
		public int fontSize;
		public Vector2 pixelOffset;
	}

	public class GUISkin : Object { }

	public class GUIStyle
	{
		public static implicit operator GUIStyle(string name) => new GUIStyle();
	}

	public static class GUI
	{
		public static GUISkin skin;
		public static Color color = Color.white;
		public static Matrix4x4 matrix;
		public static void Label(Rect position, string text, GUIStyle style) { }
	}

	public static class Gizmos
	{
		public static Color color;
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	public static class Debug
	{
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void Log(object message) => Console.Error.WriteLine(message);
		public static void LogError(object message) => Console.Error.WriteLine(message);
	}

	public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

	public static class RenderSettings
	{
		public static FogMode fogMode;
		public static float fogDensity;
		public static Color fogColor;

		static RenderSettings() => Reset();

		internal static void Reset()
		{
			fogMode = FogMode.ExponentialSquared;
			fogDensity = 0.01f;
			fogColor = Color.gray;
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1024 by 768, unlike Unity, which reports the actual screen or window size.
		/// </summary>
		public static int width => 1024;
		public static int height => 768;
	}

	public static class Input
	{
		/// <summary>
		/// Always false, unlike Unity, which reads the input set up under that button name.
		/// </summary>
		public static bool GetButtonDown(string buttonName) => false;
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, length = (float)lengthSamples / frequency };
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop, mute;
		public bool isPlaying { get; private set; }
		/// <summary>
		/// isPlaying stays true until Pause or Stop, unlike Unity, where it turns false when a
		/// non-looping clip ends.
		/// </summary>
		public void Play() => isPlaying = true;
		public void Pause() => isPlaying = false;
		public void Stop() => isPlaying = false;
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => isPlaying = true;
	}

	public class AsyncOperation
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
	}

	// no scenes here: a level is a name, and loading one clears the objects that are not kept
	public static class Application
	{
		public static string loadedLevelName = "";
		public static readonly List<string> additiveLevels = new List<string>();
		public static bool isLoadingLevel => false;

		// Unity's licence check: there is no licence here
		public static bool HasProLicense() => false;

		/// <summary>
		/// Destroys the old objects at once, unlike Unity, which finishes a LoadLevel only at the
		/// end of the frame.
		/// </summary>
		public static void LoadLevel(string name)
		{
			foreach (GameObject g in PlayerLoop.objects.ToArray())
				if (g.transform.parent == null && !g.keepOnLoad) g.DestroyNow(true);
			loadedLevelName = name;
			additiveLevels.Clear();
		}

		public static void LoadLevelAdditive(string name) => additiveLevels.Add(name);

		public static AsyncOperation LoadLevelAsync(string name)
		{
			LoadLevel(name);
			return new AsyncOperation { isDone = true, progress = 1 };
		}
	}

	public static class PlayerPrefs
	{
		internal static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
		public static bool HasKey(string key) => prefs.ContainsKey(key);
		public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out object v) ? (int)v : defaultValue;
		public static string GetString(string key, string defaultValue = "") => prefs.TryGetValue(key, out object v) ? (string)v : defaultValue;
		public static void SetInt(string key, int value) => prefs[key] = value;
		public static void SetString(string key, string value) => prefs[key] = value;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public readonly Type type;
		public RequireComponent(Type type) { this.type = type; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }
}
