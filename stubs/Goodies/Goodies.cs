// Stand-in for the Goodies helper library (namespace Goodies), written for this project's calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Goodies
{
	// One wait object per duration, shared by every coroutine that yields it.
	public static class CachedWaits
	{
		static readonly Dictionary<float, WaitForSeconds> waits = new Dictionary<float, WaitForSeconds>();

		public static WaitForEndOfFrame WaitForEndOfFrame { get; } = new WaitForEndOfFrame();

		public static WaitForSeconds WaitForSeconds(float seconds)
		{
			if (!waits.TryGetValue(seconds, out var wait))
			{
				waits[seconds] = wait = new WaitForSeconds(seconds);
			}
			return wait;
		}
	}

	public class Pool<T>
	{
		readonly Func<T> create;
		readonly Stack<T> free = new Stack<T>();

		public Pool(Func<T> create)
		{
			this.create = create;
		}

		public T Pop() => free.Count > 0 ? free.Pop() : create();

		public void Push(T item) => free.Push(item);
	}

	// Hands out active copies of the prefab, made under this object, reusing pushed ones.
	public class PrefabPool<T> : MonoBehaviour where T : Component
	{
		public T prefab;
		readonly Stack<T> free = new Stack<T>();

		public virtual T Pop()
		{
			while (free.Count > 0)
			{
				T item = free.Pop();
				if (item != null)
				{
					item.gameObject.SetActive(true);
					return item;
				}
			}
			T made = Instantiate(prefab, transform);
			made.gameObject.SetActive(true);
			return made;
		}

		public void Push(T item)
		{
			item.gameObject.SetActive(false);
			if (!free.Contains(item))
			{
				free.Push(item);
			}
		}
	}

	[Serializable]
	public class UnitySerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>
	{
	}

	public static class Utilities
	{
		public static IEnumerable<TEnum> EnumValues<TEnum>() where TEnum : struct, Enum => Enum.GetValues<TEnum>();
	}

	public static class Extensions
	{
		// Without a System.Random, the engine's Random draws.
		static int Draw(System.Random random, int count) => random?.Next(count) ?? UnityEngine.Random.Range(0, count);

		public static void Shuffle<T>(this IList<T> list, System.Random random = null)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = Draw(random, i + 1);
				(list[i], list[j]) = (list[j], list[i]);
			}
		}

		public static T RandomElement<T>(this IList<T> list, System.Random random = null) => list[Draw(random, list.Count)];

		public static int RangeInclusive(this System.Random random, int min, int max) => random.Next(min, max + 1);

		public static int Modulo(this int value, int divisor) => (value % divisor + divisor) % divisor;

		public static void SetAlpha(this Graphic graphic, float alpha)
		{
			var c = graphic.color;
			graphic.color = new Color(c.r, c.g, c.b, alpha);
		}

		public static int ChebyshevDistanceTo(this Vector2Int a, Vector2Int b) => Math.Max(Math.Abs(a.x - b.x), Math.Abs(a.y - b.y));

		public static Vector2 ToVector2(this Vector2Int v) => new Vector2(v.x, v.y);

		public static Vector3 ToVector3(this Vector2Int v) => new Vector3(v.x, v.y, 0);

		public static IEnumerable<T> GetComponentsInDirectChildren<T>(this Component parent, bool includeInactive = false)
		{
			var result = new List<T>();
			foreach (Transform child in parent.transform)
			{
				if ((includeInactive || child.gameObject.activeSelf) && child.GetComponent<T>() is T found)
				{
					result.Add(found);
				}
			}
			return result;
		}

		public static void KillActive(this Tween tween)
		{
			if (tween.IsAlive)
			{
				tween.Kill();
			}
		}
	}
}
