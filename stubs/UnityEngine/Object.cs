// Stand-in for the Unity engine's object model (UnityEngine), written for this project's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	public class Object
	{
		[NonSerialized] internal bool destroyed, dying;
		string objectName;

		public virtual string name { get => objectName; set => objectName = value; }

		public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !(o is null || o.destroyed);
		public override bool Equals(object other) => ReferenceEquals(this, other);
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => $"{name} ({GetType().Name})";

		public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			if (original == null)
			{
				throw new ArgumentException("Instantiate needs an object to copy, not a missing or destroyed one.");
			}
			if (original is GameObject go)
			{
				return (T)(Object)Serialization.CloneTree(go, parent, out _);
			}
			// Callers copy a GameObject or a Component: a component comes with a copy of its whole object.
			var c = (Component)(Object)original;
			Serialization.CloneTree(c.gameObject, parent, out var map);
			return (T)map[c];
		}

		public static void Destroy(Object obj) => Destroy(obj, 0f);

		public static void Destroy(Object obj, float t)
		{
			if (obj is null)
			{
				return;
			}
			if (t > 0f)
			{
				Host.DestroyLater(obj, t);
			}
			else
			{
				// With no delay, the object is torn down at once here and compares equal to null
				// straight away. Unity only finishes destruction after the current Update loop, so
				// until then the object still reads as alive.
				obj.DestroyNow();
			}
		}

		/// <summary>
		/// A plain Object, such as a ScriptableObject, is only flagged as destroyed and gets no
		/// OnDisable or OnDestroy message. Unity sends both of these to ScriptableObjects.
		/// </summary>
		internal virtual void DestroyNow() => destroyed = true;

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target is Component component ? component.gameObject : target as GameObject;
			while (go.transform.parent != null) go = go.transform.parent.gameObject;
			go.keptOnLoad = true;
		}

		public static T FindObjectOfType<T>() where T : Object =>
			GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject go;
		[NonSerialized] internal bool awoken, isOn, started;

		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public override string name { get => go?.name; set => go.name = value; }

		public T GetComponent<T>() => go.GetComponent<T>();
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);

		internal bool Live => !dying && go.activeInHierarchy;
		internal virtual bool Enabled => true;

		// Brings the engine messages up to date with the object's state: Awake once it is first
		// active, then OnEnable/OnDisable as it becomes live and enabled or stops being so.
		internal void Sync()
		{
			if (!awoken && Live)
			{
				awoken = true;
				if (this is MonoBehaviour)
				{
					Host.starting.Add(this);
				}
				Messages.Send(this, "Awake");
			}
			if (!Live && this is MonoBehaviour behaviour)
			{
				behaviour.StopAllCoroutines();
			}
			bool on = awoken && Live && Enabled;
			if (on != isOn)
			{
				isOn = on;
				Messages.Send(this, on ? "OnEnable" : "OnDisable");
			}
		}

		internal override void DestroyNow()
		{
			if (destroyed || dying)
			{
				return;
			}
			dying = true;
			Sync();
			if (awoken)
			{
				Messages.Send(this, "OnDestroy");
			}
			destroyed = true;
			go.components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		bool on = true;

		public bool enabled
		{
			get => on;
			set
			{
				if (on != value)
				{
					on = value;
					if (go != null)
					{
						Sync();
					}
				}
			}
		}

		public bool isActiveAndEnabled => on && go != null && Live;
		internal override bool Enabled => on;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (!Live)
			{
				Debug.LogError($"{name} is not active, so its coroutine does not run.");
				return null;
			}
			return new Coroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine) => routine?.Stop();

		public void StopAllCoroutines()
		{
			foreach (var c in Coroutine.all.Where(c => c.owner == this).ToArray())
			{
				c.Stop();
			}
		}
	}

	public class ScriptableObject : Object
	{
	}

	public class Sprite : Object
	{
	}

	public class TextAsset : Object
	{
		/// <summary>
		/// text is read-only and has no initializer, so it reads null. Unity's TextAsset holds the
		/// contents of its file.
		/// </summary>
		public string text { get; }
		public override string ToString() => text;
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> all = new();
		[NonSerialized] internal readonly List<Component> components = new();
		internal bool active = true;
		internal bool keptOnLoad;

		public GameObject(string name)
		{
			this.name = name;
			// Every object here carries a RectTransform, as UI objects do in the engine.
			transform = new RectTransform { go = this };
			components.Add(transform);
			all.Add(this);
		}

		public Transform transform { get; }
		public bool activeSelf => active;
		public bool activeInHierarchy => active && !dying && !destroyed && (transform.parent == null || transform.parent.go.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (active != value)
			{
				active = value;
				Refresh();
			}
		}

		internal void Refresh()
		{
			foreach (var c in transform.Subtree().SelectMany(t => t.go.components).ToArray())
			{
				c.Sync();
			}
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				return transform;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			Serialization.Defaults(c);
			c.Sync();
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
			transform.Subtree().Where(t => includeInactive || t.go.activeInHierarchy).SelectMany(t => t.go.components).OfType<T>().ToArray();

		internal override void DestroyNow()
		{
			if (destroyed || dying)
			{
				return;
			}
			var tree = transform.Subtree().Select(t => t.go).ToArray();
			var parts = tree.SelectMany(g => g.components).ToArray();
			foreach (var g in tree)
			{
				g.dying = true;
			}
			foreach (var c in parts)
			{
				c.dying = true;
				c.Sync();
			}
			foreach (var c in parts)
			{
				if (c.awoken)
				{
					Messages.Send(c, "OnDestroy");
				}
				c.destroyed = true;
			}
			transform.Attach(null);
			foreach (var g in tree)
			{
				g.destroyed = true;
			}
			all.RemoveAll(g => g.destroyed);
		}
	}

	public class Transform : Component, IEnumerable
	{
		[NonSerialized] Transform parentTransform;
		[NonSerialized] internal readonly List<Transform> children = new();

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;
		public Vector3 localEulerAngles { get; set; }
		/// <summary>
		/// up and forward are stored separately and do not follow localEulerAngles. In Unity they
		/// are derived from the rotation.
		/// </summary>
		public Vector3 up { get; set; } = Vector3.up;
		public Vector3 forward { get; set; } = Vector3.forward;

		// Positions add up along the parents; rotation and scale do not move children here.
		public Vector3 position
		{
			get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
			set => localPosition = parentTransform == null ? value : value - parentTransform.position;
		}

		public Transform parent { get => parentTransform; set => SetParent(value); }
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

		public void SetParent(Transform parent) => SetParent(parent, true);

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			for (var p = parent; p != null; p = p.parentTransform)
			{
				if (p == this)
				{
					throw new InvalidOperationException($"Can't parent {name} under its own descendant {parent.name}.");
				}
			}
			var world = position;
			Attach(parent);
			if (worldPositionStays)
			{
				position = world;
			}
			go.Refresh();
		}

		internal void Attach(Transform parent)
		{
			parentTransform?.children.Remove(this);
			parentTransform = parent;
			parent?.children.Add(this);
		}

		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public void SetSiblingIndex(int index)
		{
			if (parentTransform != null)
			{
				var siblings = parentTransform.children;
				siblings.Remove(this);
				siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
			}
		}

		internal List<Transform> Subtree()
		{
			var list = new List<Transform> { this };
			for (int i = 0; i < list.Count; i++)
			{
				list.InsertRange(i + 1, list[i].children);
			}
			return list;
		}
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		public Vector2 anchoredPosition
		{
			get => localPosition;
			set => localPosition = new Vector3(value.x, value.y, localPosition.z);
		}

		// Anchors and pivot sit at the centre: the edges are the position less or plus half the size.
		public Vector2 offsetMin
		{
			get => anchoredPosition - sizeDelta * 0.5f;
			set => SetEdges(value, offsetMax);
		}

		public Vector2 offsetMax
		{
			get => anchoredPosition + sizeDelta * 0.5f;
			set => SetEdges(offsetMin, value);
		}

		public Rect rect => new Rect(sizeDelta * -0.5f, sizeDelta);

		void SetEdges(Vector2 min, Vector2 max)
		{
			sizeDelta = max - min;
			anchoredPosition = (min + max) * 0.5f;
		}
	}

	static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> found = new();

		// Engine messages are looked up by name, any access, the most derived declaration first.
		internal static void Send(object target, string message)
		{
			var type = target.GetType();
			if (!found.TryGetValue((type, message), out var method))
			{
				for (var t = type; method == null && t != null; t = t.BaseType)
				{
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				found[(type, message)] = method;
			}
			try
			{
				method?.Invoke(target, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}
	}
}
