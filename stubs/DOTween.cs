// Stand-in for DOTween (DG.Tweening): only the members that src/ calls. Tweens advance with the
// engine's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {
	/// <summary>
	/// Only three eases exist. Eased falls back to k*(2-k), the OutQuad curve that DOTween uses as
	/// its default ease.
	/// </summary>
	public enum Ease { OutQuad, InQuad, OutBounce }

	public class Tweener {
		internal Action<float> apply;
		internal Action reverse;
		internal float duration, elapsed;
		internal Ease ease;
		internal Action complete;

		public Tweener SetEase(Ease ease) { this.ease = ease; return this; }
		public Tweener OnComplete(Action action) { complete = action; return this; }

		/// <summary>
		/// The target jumps to the given value and tweens back to where it was.
		/// </summary>
		public Tweener From() {
			reverse();
			apply(0);
			return this;
		}

		internal float Eased(float k) {
			const float n = 7.5625f, d = 2.75f;
			switch (ease) {
				case Ease.InQuad: return k * k;
				case Ease.OutBounce:
					if (k < 1 / d) return n * k * k;
					if (k < 2 / d) return n * (k -= 1.5f / d) * k + .75f;
					if (k < 2.5f / d) return n * (k -= 2.25f / d) * k + .9375f;
					return n * (k -= 2.625f / d) * k + .984375f;
				default: return k * (2 - k);
			}
		}
	}

	public static class DOTween {
		internal static List<Tweener> tweens = new List<Tweener>();

		public static Tweener To(Func<Color> getter, Action<Color> setter, Color endValue, float duration) { return Make(getter, setter, endValue, duration, Color.Lerp); }

		public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration) { return Make(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t); }

		internal static Tweener Make<T>(Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp) {
			T start = getter();
			Tweener tween = new Tweener { duration = duration };
			tween.apply = k => setter(lerp(start, endValue, k));
			tween.reverse = () => (start, endValue) = (endValue, start);
			tweens.Add(tween);
			return tween;
		}

		internal static void Update(float deltaTime) {
			foreach (Tweener tween in tweens.ToArray()) {
				tween.elapsed += deltaTime;
				float k = tween.duration > 0 ? Math.Min(tween.elapsed / tween.duration, 1) : 1;
				tween.apply(tween.Eased(k));
				if (k < 1) continue;
				tweens.Remove(tween);
				tween.complete?.Invoke();
			}
		}
	}

	public static class ShortcutExtensions {
		public static Tweener DOScale(this Transform target, float endValue, float duration) {
			return DOTween.Make(() => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue), duration, Vector3.Lerp);
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration) {
			return DOTween.Make(() => target.rotation, v => target.rotation = v, Quaternion.Euler(endValue.x, endValue.y, endValue.z), duration, Quaternion.Slerp);
		}
	}
}
