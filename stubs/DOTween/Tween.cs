// Stand-in for DOTween's tween engine (DG.Tweening), written for this project's calls.
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace DG
{
	// Keeps every live tween and advances the top-level ones on each engine frame.
	internal static class TweenRunner
	{
		static readonly List<Tween> all = new List<Tween>();

		static TweenRunner()
		{
			Host.Updating += Update;
			Host.Resetting += () => KillWhere(t => true, false);
		}

		internal static void Add(Tween t) => all.Add(t);

		static void Update()
		{
			all.RemoveAll(t => !t.IsAlive);
			foreach (var t in all.ToArray())
			{
				if (t.owner == null)
				{
					t.Advance(Time.deltaTime);
				}
			}
		}

		internal static int KillWhere(Predicate<Tween> match, bool complete)
		{
			var found = all.FindAll(t => t.IsAlive && match(t));
			foreach (var t in found)
			{
				t.Stop(complete);
			}
			return found.Count;
		}
	}

	// What WaitForCompletion and WaitForPosition yield: waits while the tween lives, up to a position.
	internal sealed class TweenWait : CustomYieldInstruction
	{
		readonly Tween tween;
		readonly float position;

		internal TweenWait(Tween tween, float position)
		{
			this.tween = tween;
			this.position = position;
		}

		public override bool keepWaiting => tween.IsAlive && tween.elapsed < position;
	}
}

namespace DG.Tweening
{
	public enum Ease { Linear, InSine, InOutSine, InOutQuad, OutCubic, InBack, OutBack }

	public enum LoopType { Restart, Yoyo }

	public delegate void TweenCallback();

	public abstract class Tween
	{
		public float timeScale = 1f;
		internal object target;
		internal Sequence owner;
		internal float duration, delay, waited, elapsed;
		internal int loops = 1, loop;
		internal LoopType loopType;
		/// <summary>
		/// With no SetEase call a tween here eases Linear, the enum's first member, whereas
		/// DOTween's default ease is OutQuad, which this stub's Ease lacks.
		/// </summary>
		internal Ease ease;
		internal TweenCallback onUpdate, onStepComplete, onComplete;
		internal bool started, completed, killed;

		internal Tween(object target, float duration)
		{
			this.target = target;
			this.duration = duration;
			TweenRunner.Add(this);
		}

		internal bool IsAlive => !killed && !completed;

		// Length inside a sequence.
		internal float Span => delay + duration * Math.Max(loops, 1);

		// Reads the start value, once any delay is over.
		internal virtual void Begin()
		{
		}

		// Shows the state `pos` seconds into loop number `loop`.
		internal abstract void Render(float pos, int loop);

		internal void Advance(float dt)
		{
			if (!IsAlive)
			{
				return;
			}
			if (target is UnityEngine.Object o && o == null)
			{
				Stop(false);
				return;
			}
			dt *= timeScale;
			if (!started)
			{
				waited += dt;
				if (waited < delay)
				{
					return;
				}
				dt = waited - delay;
				started = true;
				Begin();
			}
			elapsed += dt;
			while (IsAlive)
			{
				float pos = elapsed - loop * duration;
				if (pos < duration - 1e-4f)
				{
					Render(pos, loop);
					onUpdate?.Invoke();
					return;
				}
				Render(duration, loop);
				onUpdate?.Invoke();
				loop++;
				onStepComplete?.Invoke();
				if (loops >= 0 && loop >= loops)
				{
					Complete();
				}
				else if (duration <= 0)
				{
					return;
				}
			}
		}

		void Complete()
		{
			if (IsAlive)
			{
				completed = true;
				onComplete?.Invoke();
			}
		}

		// Kills; with complete, first jumps to the end and fires OnComplete.
		internal virtual void Stop(bool complete)
		{
			if (!IsAlive)
			{
				return;
			}
			if (complete)
			{
				if (!started)
				{
					started = true;
					Begin();
				}
				elapsed = Span;
				Render(duration, Math.Max(loops - 1, 0));
				Complete();
			}
			killed = true;
		}

		public CustomYieldInstruction WaitForCompletion() => new TweenWait(this, float.MaxValue);

		public CustomYieldInstruction WaitForPosition(float position) => new TweenWait(this, position);
	}

	public abstract class Tweener : Tween
	{
		internal Tweener(object target, float duration) : base(target, duration)
		{
		}

		/// <summary>
		/// In this stub only the end value changes, and the tween keeps its start value and
		/// progress, whereas DOTween's ChangeEndValue also rewinds the tween.
		/// </summary>
		public Tweener ChangeEndValue(Color endValue)
		{
			SetEnd(endValue);
			return this;
		}

		internal abstract void SetEnd(object endValue);

		internal abstract void MakeFrom();
	}

	// A tweener of one value read and written through a getter and a setter.
	internal sealed class ValueTweener<T> : Tweener
	{
		readonly Func<T> get;
		readonly Action<T> set;
		readonly Func<T, T, float, T> lerp;
		T start, end;
		bool fixedStart;

		internal ValueTweener(object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
			: base(target, duration)
		{
			this.get = get;
			this.set = set;
			this.end = end;
			this.lerp = lerp;
		}

		internal override void Begin()
		{
			if (!fixedStart)
			{
				start = get();
			}
		}

		internal override void Render(float pos, int loop)
		{
			float p = duration > 0 ? Math.Clamp(pos / duration, 0f, 1f) : 1f;
			if (loopType == LoopType.Yoyo && loop % 2 == 1)
			{
				p = 1 - p;
			}
			set(lerp(start, end, Eased(p)));
		}

		float Eased(float p) => ease switch
		{
			Ease.InSine => 1 - MathF.Cos(p * MathF.PI / 2),
			Ease.InOutSine => (1 - MathF.Cos(p * MathF.PI)) / 2,
			Ease.InOutQuad => p < .5f ? 2 * p * p : 1 - 2 * (1 - p) * (1 - p),
			Ease.OutCubic => 1 - (1 - p) * (1 - p) * (1 - p),
			Ease.InBack => p * p * (2.70158f * p - 1.70158f),
			Ease.OutBack => 1 + (p - 1) * (p - 1) * (2.70158f * (p - 1) + 1.70158f),
			_ => p,
		};

		internal override void SetEnd(object endValue)
		{
			end = endValue is T t ? t : throw new ArgumentException($"A {typeof(T).Name} tween cannot end at {endValue}.");
		}

		internal override void MakeFrom()
		{
			start = end;
			end = get();
			fixedStart = true;
			set(start);
		}
	}

	// A sequence step that calls back when reached.
	internal sealed class CallbackTween : Tween
	{
		readonly TweenCallback callback;

		internal CallbackTween(TweenCallback callback) : base(null, 0)
		{
			this.callback = callback;
		}

		internal override void Begin() => callback?.Invoke();

		internal override void Render(float pos, int loop)
		{
		}
	}

	// Owns its children and runs each from its start time; its duration is the latest end.
	public sealed class Sequence : Tween
	{
		readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
		float cursor;

		internal Sequence() : base(null, 0)
		{
		}

		public Sequence Append(Tween tween) => Insert(duration, tween);

		public Sequence AppendInterval(float interval)
		{
			duration += interval;
			return this;
		}

		public Sequence AppendCallback(TweenCallback callback) => Insert(duration, new CallbackTween(callback));

		public Sequence Insert(float atPosition, Tween tween)
		{
			tween.owner = this;
			duration = Math.Max(duration, atPosition + tween.Span);
			items.Insert(items.FindLastIndex(x => x.at <= atPosition) + 1, (atPosition, tween));
			return this;
		}

		internal override void Render(float pos, int loop)
		{
			foreach (var (at, tween) in items.ToArray())
			{
				if (killed)
				{
					return;
				}
				if (pos >= at)
				{
					tween.Advance(pos - Math.Max(cursor, at));
				}
			}
			cursor = pos;
		}

		internal override void Stop(bool complete)
		{
			base.Stop(complete);
			foreach (var (_, tween) in items)
			{
				tween.Stop(false);
			}
		}
	}

	public static class DOTween
	{
		public static Sequence Sequence() => new Sequence();

		public static int Kill(object target, bool complete = false)
			=> target == null ? 0 : TweenRunner.KillWhere(t => ReferenceEquals(t.target, target), complete);

		public static Tweener To(Func<Color> getter, Action<Color> setter, Color endValue, float duration)
			=> new ValueTweener<Color>(null, getter, setter, endValue, duration, Lerp.Color);
	}

	// The chain settings; each returns its receiver, so a Tweener stays a Tweener.
	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
		{
			t.loops = loops;
			t.loopType = loopType;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			t.delay = delay;
			return t;
		}

		public static T OnUpdate<T>(this T t, TweenCallback callback) where T : Tween
		{
			t.onUpdate = callback;
			return t;
		}

		public static T OnStepComplete<T>(this T t, TweenCallback callback) where T : Tween
		{
			t.onStepComplete = callback;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback callback) where T : Tween
		{
			t.onComplete = callback;
			return t;
		}

		public static T From<T>(this T t) where T : Tweener
		{
			t.MakeFrom();
			return t;
		}

		// Tweens play as soon as they are made.
		public static T Play<T>(this T t) where T : Tween => t;

		// An extension, so a field that still holds no tween can be killed safely.
		public static void Kill(this Tween t, bool complete = false) => t?.Stop(complete);
	}

	internal static class Lerp
	{
		internal static float Float(float a, float b, float p) => a + (b - a) * p;

		internal static Vector3 Vector(Vector3 a, Vector3 b, float p)
			=> new Vector3(Float(a.x, b.x, p), Float(a.y, b.y, p), Float(a.z, b.z, p));

		internal static Color Color(Color a, Color b, float p)
			=> new Color(Float(a.r, b.r, p), Float(a.g, b.g, p), Float(a.b, b.b, p), Float(a.a, b.a, p));
	}
}
