// Stand-in for the Unity engine's asset loading and serialization rules (UnityEngine), written for this project's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	// Each asset is <dataPath>/Resources/<path>.json: {"type": "<ScriptableObject class>", ...serialized fields}.
	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new();
		static Dictionary<string, Type> assetTypes = new();

		internal static void Clear() => loaded.Clear();

		public static T Load<T>(string path) where T : Object => Load(path) as T;

		public static T[] LoadAll<T>(string path) where T : Object
		{
			path = path.Replace('\\', '/').Trim('/');
			var folder = Path.Combine(Application.dataPath, "Resources", path);
			if (!Directory.Exists(folder))
			{
				return new T[0];
			}
			return Directory.GetFiles(folder, "*.json")
				.Select(Path.GetFileNameWithoutExtension)
				.OrderBy(name => name, StringComparer.Ordinal)
				.Select(name => Load(path.Length == 0 ? name : path + "/" + name))
				.OfType<T>()
				.ToArray();
		}

		/// <summary>
		/// Only ScriptableObject classes stored as JSON load here. Any other path finds no file,
		/// and a JSON file whose type is not a ScriptableObject class throws. Unity also loads
		/// textures, prefabs, text and other asset kinds.
		/// </summary>
		static Object Load(string path)
		{
			path = path.Replace('\\', '/').Trim('/');
			if (loaded.TryGetValue(path, out var cached))
			{
				return cached;
			}
			var file = Path.Combine(Application.dataPath, "Resources", path + ".json");
			if (!File.Exists(file))
			{
				return null;
			}
			var where = "Resources/" + path + ".json";
			JsonDocument document;
			try
			{
				document = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
			}
			catch (JsonException e)
			{
				throw new InvalidDataException($"{where}: {e.Message}", e);
			}
			using (document)
			{
				var json = document.RootElement;
				if (json.ValueKind != JsonValueKind.Object || !json.TryGetProperty("type", out var typeName) || typeName.ValueKind != JsonValueKind.String)
				{
					throw new InvalidDataException($"{where}: expected an object with a \"type\" string");
				}
				var type = FindType(typeName.GetString()) ?? throw new InvalidDataException($"{where}: no single ScriptableObject class is named '{typeName.GetString()}'");
				var asset = (ScriptableObject)Activator.CreateInstance(type, true);
				asset.name = Path.GetFileName(path);
				loaded[path] = asset;
				try
				{
					Fill(asset, json, where);
				}
				catch
				{
					loaded.Remove(path);
					throw;
				}
				Serialization.Defaults(asset);
				Messages.Send(asset, "Awake");
				Messages.Send(asset, "OnEnable");
				return asset;
			}
		}

		static Type FindType(string name)
		{
			if (!assetTypes.ContainsKey(name))
			{
				foreach (var reference in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetReferencedAssemblies()).ToArray())
				{
					try
					{
						Assembly.Load(reference);
					}
					catch (Exception)
					{
					}
				}
				assetTypes = AppDomain.CurrentDomain.GetAssemblies()
					.SelectMany(Types)
					.Where(t => t.IsSubclassOf(typeof(ScriptableObject)) && !t.IsAbstract)
					.GroupBy(t => t.Name)
					.ToDictionary(g => g.Key, g => g.Count() == 1 ? g.First() : null);
			}
			return assetTypes.GetValueOrDefault(name);
		}

		static IEnumerable<Type> Types(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null);
			}
		}

		static InvalidDataException Bad(string where, string message) => new($"{where}: {message}");

		static object Fill(object target, JsonElement json, string where)
		{
			if (json.ValueKind != JsonValueKind.Object)
			{
				throw Bad(where, "expected an object");
			}
			var fields = Serialization.Fields(target.GetType()).ToDictionary(Serialization.Key);
			foreach (var member in json.EnumerateObject())
			{
				if (member.Name == "type" && target is ScriptableObject)
				{
					continue;
				}
				if (!fields.TryGetValue(member.Name, out var field))
				{
					// An unknown key throws here. Unity's serializer silently ignores data for
					// fields the class does not have.
					throw Bad(where, $"{target.GetType().Name} has no serialized field '{member.Name}'");
				}
				field.SetValue(target, Read(member.Value, field.FieldType, field.GetValue(target), where + "." + member.Name));
			}
			return target;
		}

		static object Read(JsonElement json, Type type, object current, string where)
		{
			try
			{
				if (json.ValueKind == JsonValueKind.Null)
				{
					return type.IsValueType ? Activator.CreateInstance(type) : null;
				}
				if (typeof(Object).IsAssignableFrom(type))
				{
					// A reference is a Resources path; only assets load, art stays blank.
					var path = json.GetString();
					if (string.IsNullOrEmpty(path) || !type.IsAssignableFrom(typeof(ScriptableObject)) && !type.IsSubclassOf(typeof(ScriptableObject)))
					{
						return null;
					}
					var asset = Load(path) ?? throw Bad(where, $"no asset at Resources/{path}.json");
					return type.IsInstanceOfType(asset) ? asset : throw Bad(where, $"{path} is a {asset.GetType().Name}, not a {type.Name}");
				}
				if (type == typeof(string))
				{
					return json.GetString();
				}
				if (type == typeof(bool))
				{
					return json.GetBoolean();
				}
				if (type.IsEnum)
				{
					return json.ValueKind == JsonValueKind.String ? Enum.Parse(type, json.GetString()) : Enum.ToObject(type, json.GetInt64());
				}
				if (type == typeof(float) || type == typeof(double))
				{
					return Convert.ChangeType(json.GetDouble(), type, CultureInfo.InvariantCulture);
				}
				if (type.IsPrimitive)
				{
					return Convert.ChangeType(json.GetInt64(), type, CultureInfo.InvariantCulture);
				}
				if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				{
					var itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
					var items = json.EnumerateArray().Select((item, i) => Read(item, itemType, null, $"{where}[{i}]")).ToArray();
					var array = Array.CreateInstance(itemType, items.Length);
					Array.Copy(items, array, items.Length);
					return type.IsArray ? array : Activator.CreateInstance(type, array);
				}
				if (type.IsValueType || Serialization.IsPlainSerializable(type))
				{
					return Fill(current ?? Activator.CreateInstance(type, true), json, where);
				}
				throw Bad(where, $"{type.Name} is not a serializable type");
			}
			catch (Exception e) when (e is not InvalidDataException)
			{
				throw Bad(where, e.Message);
			}
		}
	}

	static class Serialization
	{
		static readonly Dictionary<Type, FieldInfo[]> fieldsByType = new();
		static readonly Dictionary<Type, FieldInfo[]> cloneFieldsByType = new();

		// The engine's rules: public or [SerializeField] instance fields, inherited ones too, not readonly or [NonSerialized].
		internal static FieldInfo[] Fields(Type type)
		{
			if (!fieldsByType.TryGetValue(type, out var fields))
			{
				fieldsByType[type] = fields = Chain(type).Where(Serialized).ToArray();
			}
			return fields;
		}

		// Copied on Instantiate: the engine's rules, and all the state of this stand-in's own types.
		static FieldInfo[] CloneFields(Type type)
		{
			if (!cloneFieldsByType.TryGetValue(type, out var fields))
			{
				var own = typeof(Object).Assembly;
				cloneFieldsByType[type] = fields = Chain(type)
					.Where(f => f.DeclaringType.Assembly == own ? !Transient(f) : Serialized(f))
					.ToArray();
			}
			return fields;
		}

		static bool Serialized(FieldInfo f) =>
			!f.IsInitOnly && !Transient(f) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !typeof(Delegate).IsAssignableFrom(f.FieldType);

		static bool Transient(FieldInfo f) => f.IsDefined(typeof(NonSerializedAttribute), false);

		static IEnumerable<FieldInfo> Chain(Type type)
		{
			for (var t = type; t != null; t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					yield return f;
				}
			}
		}

		internal static string Key(FieldInfo field) => field.Name.StartsWith('<') ? field.Name[1..field.Name.IndexOf('>')] : field.Name;

		internal static bool IsPlainSerializable(Type type) =>
			type.IsClass && !typeof(Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false) && type.Namespace?.StartsWith("System") != true;

		// As the engine's serializer leaves them: no null strings, lists, arrays or nested serializable objects.
		internal static void Defaults(object target, int depth = 0)
		{
			if (depth > 7)
			{
				return;
			}
			foreach (var field in Fields(target.GetType()))
			{
				var type = field.FieldType;
				var value = field.GetValue(target);
				if (value == null)
				{
					if (type == typeof(string))
					{
						value = "";
					}
					else if (type.IsArray)
					{
						value = Array.CreateInstance(type.GetElementType(), 0);
					}
					else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) || IsPlainSerializable(type) && type.GetConstructor(Type.EmptyTypes) != null)
					{
						value = Activator.CreateInstance(type);
					}
					else
					{
						continue;
					}
					field.SetValue(target, value);
				}
				if (IsPlainSerializable(type))
				{
					Defaults(value, depth + 1);
				}
				else if (value is IList list)
				{
					foreach (var item in list)
					{
						if (item != null && IsPlainSerializable(item.GetType()))
						{
							Defaults(item, depth + 1);
						}
					}
				}
			}
		}

		internal static GameObject CloneTree(GameObject original, Transform parent, out Dictionary<Object, Object> map)
		{
			map = new Dictionary<Object, Object>();
			var clone = Shell(original, map);
			foreach (var (from, to) in map)
			{
				if (from is Component)
				{
					CopyFields(from, to, map, 0);
				}
			}
			clone.name = original.name + "(Clone)";
			if (parent != null)
			{
				clone.transform.SetParent(parent, false);
			}
			else
			{
				clone.Refresh();
			}
			return clone;
		}

		static GameObject Shell(GameObject original, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(original.name) { active = original.active };
			map[original] = copy;
			foreach (var c in original.components)
			{
				if (c is Transform)
				{
					map[c] = copy.transform;
					continue;
				}
				var part = (Component)Activator.CreateInstance(c.GetType(), true);
				part.go = copy;
				copy.components.Add(part);
				map[c] = part;
			}
			foreach (var child in original.transform.children)
			{
				Shell(child.gameObject, map).transform.Attach(copy.transform);
			}
			return copy;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			foreach (var field in CloneFields(from.GetType()))
			{
				var value = CloneValue(field.GetValue(from), map, depth);
				if (value != Keep)
				{
					field.SetValue(to, value);
				}
			}
		}

		static readonly object Keep = new();

		static object CloneItem(object value, Dictionary<Object, Object> map, int depth)
		{
			var copy = CloneValue(value, map, depth);
			return copy == Keep ? value : copy;
		}

		// Deep copy of serialized data; references to objects inside the cloned tree point at their clones.
		// Keep: data the serializer would not copy, so the clone keeps its own initial value.
		static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
		{
			switch (value)
			{
				case null:
					return null;
				case Object o:
					return map.TryGetValue(o, out var mapped) ? mapped : o;
				case Delegate:
					return Keep;
				case Array array:
					var arrayCopy = (Array)array.Clone();
					for (int i = 0; i < array.Length && array.Rank == 1; i++)
					{
						arrayCopy.SetValue(CloneItem(array.GetValue(i), map, depth), i);
					}
					return arrayCopy;
			}
			var type = value.GetType();
			if (type.IsValueType || value is string)
			{
				return value;
			}
			if (depth > 10 || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null)
			{
				return Keep;
			}
			// A dictionary in a public or [SerializeField] field of a project class is deep-copied
			// here. Unity does not serialize dictionaries, so in Unity the clone keeps its own
			// initial value.
			if (value is IDictionary dictionary)
			{
				var dictionaryCopy = (IDictionary)Activator.CreateInstance(type, true);
				foreach (DictionaryEntry entry in dictionary)
				{
					dictionaryCopy[CloneItem(entry.Key, map, depth)] = CloneItem(entry.Value, map, depth);
				}
				return dictionaryCopy;
			}
			if (value is IList list && type.IsGenericType)
			{
				var listCopy = (IList)Activator.CreateInstance(type);
				foreach (var item in list)
				{
					listCopy.Add(CloneItem(item, map, depth));
				}
				return listCopy;
			}
			if (IsPlainSerializable(type))
			{
				var copy = Activator.CreateInstance(type, true);
				CopyFields(value, copy, map, depth + 1);
				return copy;
			}
			return Keep;
		}
	}
}
