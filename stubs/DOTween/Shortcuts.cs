// Stand-in for DOTween's shortcut extensions (DG.Tweening), written for this project's calls.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	// Each shortcut's receiver is its tween's target, which DOKill and DOTween.Kill match.
	public static class ShortcutExtensions
	{
		static Tweener Make<T>(object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
			=> new ValueTweener<T>(target, get, set, end, duration, lerp);

		static Vector3 Add(Vector3 a, Vector3 v, float k) => new Vector3(a.x + v.x * k, a.y + v.y * k, a.z + v.z * k);

		static Vector3 With(Vector3 v, float? x = null, float? y = null) => new Vector3(x ?? v.x, y ?? v.y, v.z);

		// A punch's offset: `vibrato` half-waves that decay to zero; elasticity scales the back swings.
		static float Punch(float p, int vibrato, float elasticity)
		{
			float s = MathF.Sin(p * MathF.PI * Math.Max(1, vibrato)) * (1 - p);
			return s < 0 ? s * elasticity : s;
		}

		public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

		public static Tweener DOFade(this Graphic g, float endValue, float duration)
			=> Make(g, () => g.color, c => g.color = new Color(g.color.r, g.color.g, g.color.b, c.a), new Color(0, 0, 0, endValue), duration, Lerp.Color);

		public static Tweener DOFade(this CanvasGroup g, float endValue, float duration)
			=> Make(g, () => g.alpha, a => g.alpha = a, endValue, duration, Lerp.Float);

		public static Tweener DOColor(this Graphic g, Color endValue, float duration)
			=> Make(g, () => g.color, c => g.color = c, endValue, duration, Lerp.Color);

		public static Tweener DOScale(this Component c, float endValue, float duration)
			=> c.DOScale(new Vector3(endValue, endValue, endValue), duration);

		/// <summary>
		/// Unlike DOTween, where DOScale extends Transform and the tween's target is that
		/// Transform, this stub accepts any Component, scales its transform and makes the component
		/// itself the target. So DOKill on the transform does not stop a scale that was started
		/// from another component.
		/// </summary>
		public static Tweener DOScale(this Component c, Vector3 endValue, float duration)
			=> Make(c, () => c.transform.localScale, v => c.transform.localScale = v, endValue, duration, Lerp.Vector);

		public static Tweener DOScaleX(this Transform t, float endValue, float duration)
			=> Make(t, () => t.localScale.x, x => t.localScale = With(t.localScale, x: x), endValue, duration, Lerp.Float);

		public static Tweener DOScaleY(this Transform t, float endValue, float duration)
			=> Make(t, () => t.localScale.y, y => t.localScale = With(t.localScale, y: y), endValue, duration, Lerp.Float);

		public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
			=> Make(t, () => t.position, v => t.position = snapping ? new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z)) : v,
				endValue, duration, Lerp.Vector);

		public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration)
			=> Make(t, () => t.localPosition, v => t.localPosition = v, endValue, duration, Lerp.Vector);

		public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration)
			=> Make(t, () => t.localPosition.y, y => t.localPosition = With(t.localPosition, y: y), endValue, duration, Lerp.Float);

		// Moves in a line to endValue while hopping numJumps times, jumpPower high, along y.
		public static Tweener DOJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration)
			=> Make(t, () => t.position, v => t.position = v, endValue, duration,
				(a, b, p) => Add(Lerp.Vector(a, b, p), new Vector3(0, 1, 0), jumpPower * MathF.Abs(MathF.Sin(p * MathF.PI * numJumps))));

		public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
			=> Make(t, () => t.localPosition, v => t.localPosition = v, default, duration, (a, _, p) => Add(a, punch, Punch(p, vibrato, elasticity)));

		public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
			=> Make(t, () => t.localScale, v => t.localScale = v, default, duration, (a, _, p) => Add(a, punch, Punch(p, vibrato, elasticity)));

		// Blendable tweens add their change frame by frame, so they stack with other tweens.
		public static Tweener DOBlendableScaleBy(this Transform t, Vector3 byValue, float duration)
			=> Blend(t, byValue, duration, p => p, v => t.localScale = Add(t.localScale, v, 1));

		public static Tweener DOBlendablePunchRotation(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
			=> Blend(t, punch, duration, p => Punch(p, vibrato, elasticity), v => t.localEulerAngles = Add(t.localEulerAngles, v, 1));

		static Tweener Blend(Transform t, Vector3 by, float duration, Func<float, float> shape, Action<Vector3> add)
		{
			float last = 0;
			return Make(t, () => 0f, p =>
			{
				float k = shape(p);
				add(Add(default, by, k - last));
				last = k;
			}, 1f, duration, Lerp.Float);
		}
	}
}
