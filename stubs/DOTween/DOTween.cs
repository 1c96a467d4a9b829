// Stand-in for DOTween (DG.Tweening): the shortcuts the game calls (DOMove, DORotate, DOLookAt,
// DOFade), loops, easing and TweenParams. Tweens move their values over scaled game time, frame by
// frame, driven by a component on a DontDestroyOnLoad object; a tween of a destroyed target stops.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
	public enum Ease { OutQuad, Linear, InOutSine }
	public enum LoopType { Yoyo }

	public class TweenParams {
		internal Ease ease = Ease.OutQuad;
		public TweenParams SetEase(Ease ease) { this.ease = ease; return this; }
	}

	public class Tweener {
		Component target;
		float duration, elapsed;
		int loops = 1;
		bool yoyo;
		Ease ease = Ease.OutQuad;
		// Reads the start value on the tween's first frame and returns the setter for eased t.
		System.Func<System.Action<float>> startup;
		System.Action<float> apply;

		internal Tweener(Component target, float duration, System.Func<System.Action<float>> startup) {
			this.target = target; this.duration = duration; this.startup = startup;
		}

		public Tweener SetLoops(int loops, LoopType loopType) { this.loops = loops; yoyo = loopType == LoopType.Yoyo; return this; }
		public Tweener SetEase(Ease ease) { this.ease = ease; return this; }
		public Tweener SetAs(TweenParams p) { ease = p.ease; return this; }

		// Advances by dt; false once finished (or its target is gone).
		internal bool Step(float dt) {
			if (target == null) return false;
			if (apply == null) apply = startup();
			elapsed += dt;
			bool done = loops >= 0 && elapsed >= duration * loops;
			float n = done ? loops : elapsed / duration;
			int i = done ? loops - 1 : (int)n;
			float t = n - i;
			if (yoyo && i % 2 == 1) t = 1 - t;
			apply(ease == Ease.Linear ? t : ease == Ease.InOutSine ? (1 - (float)System.Math.Cos(t * System.Math.PI)) / 2 : t * (2 - t));
			return !done;
		}
	}

	class TweenRunner : MonoBehaviour {
		static TweenRunner runner;
		List<Tweener> tweens = new List<Tweener>();

		internal static Tweener Add(Component target, float duration, System.Func<System.Action<float>> startup) {
			if (runner == null) {
				runner = new GameObject("[DOTween]").AddComponent<TweenRunner>();
				DontDestroyOnLoad(runner.gameObject);
			}
			Tweener tw = new Tweener(target, duration, startup);
			runner.tweens.Add(tw);
			return tw;
		}

		void Update() { tweens.RemoveAll(tw => !tw.Step(Time.deltaTime)); }
	}

	public static class ShortcutExtensions {
		public static Tweener DOMove(this Transform t, Vector3 endValue, float duration) {
			return TweenRunner.Add(t, duration, () => { Vector3 a = t.position; return v => t.position = Vector3.Lerp(a, endValue, v); });
		}

		public static Tweener DORotate(this Transform t, Vector3 endValue, float duration) {
			return Turn(t, duration, () => Quaternion.Euler(endValue));
		}

		public static Tweener DOLookAt(this Transform t, Vector3 towards, float duration) {
			return Turn(t, duration, () => Quaternion.LookRotation(towards - t.position));
		}

		static Tweener Turn(Transform t, float duration, System.Func<Quaternion> end) {
			return TweenRunner.Add(t, duration, () => { Quaternion a = t.rotation, b = end(); return v => t.rotation = Quaternion.Slerp(a, b, v); });
		}

		public static Tweener DOFade(this Image image, float endValue, float duration) {
			return TweenRunner.Add(image, duration, () => {
				float a = image.color.a;
				return v => { Color c = image.color; c.a = a + (endValue - a) * v; image.color = c; };
			});
		}
	}
}
