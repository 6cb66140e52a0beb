// Stand-in for the Unity engine's settings, display, input and saving services, and its CanvasGroup, ParticleSystem, Gradient and LineRenderer (UnityEngine), written for this project's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> ints { get; set; } = new();
			public Dictionary<string, float> floats { get; set; } = new();
			public Dictionary<string, string> strings { get; set; } = new();
		}

		static Store store;
		static string storeFolder;

		static string FilePath => Path.Combine(storeFolder, "playerprefs.json");

		static Store Prefs
		{
			get
			{
				if (store == null || storeFolder != Application.persistentDataPath)
				{
					storeFolder = Application.persistentDataPath;
					try
					{
						store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : null;
					}
					catch (JsonException e)
					{
						Debug.LogWarning($"Unreadable {FilePath}, starting empty: {e.Message}");
					}
					store ??= new Store();
				}
				return store;
			}
		}

		internal static void Unload() => store = null;

		static void Set<T>(Func<Store, Dictionary<string, T>> table, string key, T value)
		{
			DeleteKey(key);
			table(Prefs)[key] = value;
			// Every set writes the whole store to disk immediately. Unity keeps changes in memory
			// until PlayerPrefs.Save is called or the application quits.
			Save();
		}

		public static int GetInt(string key, int defaultValue = 0) => Prefs.ints.TryGetValue(key, out var v) ? v : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => Prefs.floats.TryGetValue(key, out var v) ? v : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Prefs.strings.TryGetValue(key, out var v) ? v : defaultValue;
		public static void SetInt(string key, int value) => Set(s => s.ints, key, value);
		public static void SetFloat(string key, float value) => Set(s => s.floats, key, value);
		public static void SetString(string key, string value) => Set(s => s.strings, key, value);
		public static bool HasKey(string key) => Prefs.ints.ContainsKey(key) || Prefs.floats.ContainsKey(key) || Prefs.strings.ContainsKey(key);

		static void DeleteKey(string key)
		{
			Prefs.ints.Remove(key);
			Prefs.floats.Remove(key);
			Prefs.strings.Remove(key);
		}

		static void Save()
		{
			Directory.CreateDirectory(storeFolder);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
		}
	}

	public static class JsonUtility
	{
		static readonly JsonSerializerOptions options = new()
		{
			IncludeFields = true,
			NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
			TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { SerializedFieldsOnly } },
		};

		// As the engine's serializer: fields by its rules, never properties.
		static void SerializedFieldsOnly(JsonTypeInfo info)
		{
			if (info.Kind != JsonTypeInfoKind.Object)
			{
				return;
			}
			info.Properties.Clear();
			foreach (var field in Serialization.Fields(info.Type))
			{
				var property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
				property.Get = field.GetValue;
				property.Set = field.SetValue;
				info.Properties.Add(property);
			}
		}

		public static string ToJson(object obj) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), options);
		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

		public static object FromJson(string json, Type type)
		{
			try
			{
				return JsonSerializer.Deserialize(json, type, options);
			}
			catch (JsonException e)
			{
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
		}
	}

	public enum FullScreenMode
	{
		ExclusiveFullScreen,
		FullScreenWindow,
		Windowed,
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public static class Screen
	{
		/// <summary>
		/// This is a fixed list of five modes, all at 60 Hz. Unity reports the modes of the actual
		/// display.
		/// </summary>
		public static Resolution[] resolutions => new[] { Mode(1280, 720), Mode(1366, 768), Mode(1600, 900), Mode(1920, 1080), Mode(2560, 1440) };
		public static Resolution currentResolution { get; private set; } = Mode(1920, 1080);
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
		public static Rect safeArea => new Rect(0f, 0f, width, height);

		static Resolution Mode(int width, int height) => new() { width = width, height = height, refreshRate = 60 };

		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreenMode = fullscreenMode;
			if (fullscreenMode != FullScreenMode.Windowed)
			{
				currentResolution = Mode(width, height);
			}
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}

	public enum KeyCode
	{
		Comma,
		Period,
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> pressed = new(), down = new();

		/// <summary>
		/// Only keys passed to SimulateKeyDown ever read as down, because no real keyboard is read.
		/// Unity reads the device.
		/// </summary>
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);

		// The host's keyboard: the key reads as pressed down during the next Host.Step.
		public static void SimulateKeyDown(KeyCode key) => pressed.Add(key);

		internal static void BeginFrame()
		{
			down.Clear();
			down.UnionWith(pressed);
			pressed.Clear();
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		/// <summary>
		/// These values are only stored, and nothing here fades, disables or blocks anything based
		/// on them. In Unity a CanvasGroup changes how its children draw and receive input.
		/// </summary>
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear,
		StopEmitting,
	}

	public sealed class ParticleSystem : Component
	{
		Vector3 shapeScale = Vector3.one;
		float rateOverTimeMultiplier = 1f, speedModifierMultiplier = 1f;

		// No particles are simulated or drawn here, so playing, stopping and emitting change nothing.
		public void Play(bool withChildren = true)
		{
		}

		public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
		{
		}

		public void Emit(int count)
		{
		}

		public ShapeModule shape => new(this);
		public EmissionModule emission => new(this);
		public VelocityOverLifetimeModule velocityOverLifetime => new(this);

		public struct ShapeModule
		{
			readonly ParticleSystem system;
			internal ShapeModule(ParticleSystem system) => this.system = system;
			public Vector3 scale { get => system.shapeScale; set => system.shapeScale = value; }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem system;
			internal EmissionModule(ParticleSystem system) => this.system = system;
			public float rateOverTimeMultiplier { get => system.rateOverTimeMultiplier; set => system.rateOverTimeMultiplier = value; }
		}

		public struct VelocityOverLifetimeModule
		{
			readonly ParticleSystem system;
			internal VelocityOverLifetimeModule(ParticleSystem system) => this.system = system;
			public float speedModifierMultiplier { get => system.speedModifierMultiplier; set => system.speedModifierMultiplier = value; }
		}
	}

	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	public class Gradient
	{
		public GradientColorKey[] colorKeys { get; set; } = { new(Color.white, 0f), new(Color.white, 1f) };
		public GradientAlphaKey[] alphaKeys { get; set; } = { new(1f, 0f), new(1f, 1f) };

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}
	}

	public sealed class LineRenderer : Component
	{
		Vector3[] points = new Vector3[2];

		public Gradient colorGradient { get; set; } = new();

		public int positionCount
		{
			get => points.Length;
			set => Array.Resize(ref points, value);
		}

		public int GetPositions(Vector3[] positions)
		{
			int n = Math.Min(points.Length, positions.Length);
			Array.Copy(points, positions, n);
			return n;
		}

		public void SetPositions(Vector3[] positions) => Array.Copy(positions, points, Math.Min(points.Length, positions.Length));
	}
}
