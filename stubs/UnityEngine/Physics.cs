// Stand-in for the Unity engine's physics: sphere, box and capsule colliders placed by their
// transforms, rigidbodies moved by their velocity (no gravity, no collision response), ray and
// sphere queries with layer masks, and trigger enter/exit messages, as Unity 5 does them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine {
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	public class Rigidbody : Component {
		public bool isKinematic, detectCollisions = true;
		public Vector3 velocity;

		// Mass is 1: a force of one step changes the velocity by force * deltaTime.
		public void AddExplosionForce(float power, Vector3 position, float radius, float upwardsModifier = 0, ForceMode mode = ForceMode.Force) {
			if (isKinematic) return;
			position.y -= upwardsModifier;
			Vector3 d = transform.position - position;
			float dist = d.magnitude;
			if (radius > 0 && dist > radius) return;
			float f = radius > 0 ? power * (1 - dist / radius) : power;
			velocity += d.normalized * f * (mode == ForceMode.Force || mode == ForceMode.Acceleration ? Time.deltaTime : 1);
		}
	}

	// The world shape of a collider: a capsule (segment a-b, radius r; a sphere when a == b) or an
	// oriented box (center a, rotation q, half extents h).
	internal struct Shape {
		public bool box;
		public Vector3 a, b, h;
		public float r;
		public Quaternion q;
		public Vector3 Center { get { return box ? a : (a + b) * 0.5f; } }
		public float Reach { get { return box ? h.magnitude : (b - a).magnitude * 0.5f + r; } }
		public Vector3 Local(Vector3 p) { return Quaternion.Inverse(q) * (p - a); }
	}

	public abstract class Collider : Component {
		public bool enabled = true, isTrigger;

		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		internal bool Live { get { return this && enabled && gameObject.activeInHierarchy; } }
		internal abstract Shape World();
		internal static float MaxAbs(float a, float b, float c) { return Math.Max(Math.Abs(a), Math.Max(Math.Abs(b), Math.Abs(c))); }
	}

	public class SphereCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f;
		internal override Shape World() {
			Vector3 s = transform.lossyScale, c = transform.TransformPoint(center);
			return new Shape { a = c, b = c, r = radius * MaxAbs(s.x, s.y, s.z) };
		}
	}

	public class BoxCollider : Collider {
		public Vector3 center, size = Vector3.one;
		internal override Shape World() {
			Vector3 h = Vector3.Scale(size, transform.lossyScale) * 0.5f;
			return new Shape { box = true, a = transform.TransformPoint(center), q = transform.rotation, h = new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z)) };
		}
	}

	public class CapsuleCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f, height = 2;
		public int direction = 1; // 0: x, 1: y, 2: z
		internal override Shape World() {
			Vector3 s = transform.lossyScale, c = transform.TransformPoint(center);
			float along = Math.Abs(direction == 0 ? s.x : direction == 1 ? s.y : s.z);
			float r = radius * (direction == 0 ? MaxAbs(0, s.y, s.z) : direction == 1 ? MaxAbs(s.x, 0, s.z) : MaxAbs(s.x, s.y, 0));
			Vector3 axis = transform.rotation * (direction == 0 ? Vector3.right : direction == 1 ? Vector3.up : Vector3.forward);
			float half = Math.Max(0, height * along * 0.5f - r);
			return new Shape { a = c - axis * half, b = c + axis * half, r = r };
		}
	}

	public struct Ray {
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 GetPoint(float distance) { return origin + direction * distance; }
	}

	public struct RaycastHit {
		public Collider collider;
		public Vector3 point;
		public float distance;
		// As in Unity: the hit rigidbody's transform, else the collider's.
		public Transform transform {
			get { Rigidbody rb = collider ? collider.attachedRigidbody : null; return rb ? rb.transform : collider ? collider.transform : null; }
		}
	}

	public static partial class Physics {
		public const int IgnoreRaycastLayer = 1 << 2, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = ~0;

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Cast(new Ray(origin, direction), maxDistance, layerMask).Any();
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		}
		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Cast(ray, maxDistance, layerMask).Any();
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			hitInfo = Cast(ray, maxDistance, layerMask).FirstOrDefault();
			return hitInfo.collider != null;
		}
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return Cast(ray, maxDistance, layerMask).ToArray();
		}
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) {
			var probe = new Shape { a = position, b = position, r = radius };
			return Colliders().Where(c => InMask(c, layerMask) && Overlap(probe, c.World())).ToArray();
		}

		static bool InMask(Collider c, int mask) { return ((1 << c.gameObject.layer) & mask) != 0; }

		static IEnumerable<Collider> Colliders() {
			return Engine.Live<Collider>().Where(c => c.Live);
		}

		// Hits sorted nearest first. Triggers are hit (Unity 5's default); a collider the ray starts
		// inside is not.
		static IEnumerable<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask) {
			if (ray.direction == Vector3.zero) return new RaycastHit[0];
			var hits = new List<RaycastHit>();
			foreach (Collider c in Colliders()) {
				if (!InMask(c, layerMask)) continue;
				float t = Hit(c.World(), ray.origin, ray.direction);
				if (t >= 0 && t <= maxDistance) hits.Add(new RaycastHit { collider = c, distance = t, point = ray.GetPoint(t) });
			}
			return hits.OrderBy(h => h.distance);
		}

		// Distance along the (unit) direction to where the ray enters the shape, or -1.
		static float Hit(Shape s, Vector3 o, Vector3 d) {
			if (Distance(s, o) <= 0) return -1;
			if (s.box) {
				Vector3 lo = s.Local(o), ld = Quaternion.Inverse(s.q) * d;
				float tmin = 0, tmax = float.MaxValue;
				for (int i = 0; i < 3; i++) {
					float oi = i == 0 ? lo.x : i == 1 ? lo.y : lo.z, di = i == 0 ? ld.x : i == 1 ? ld.y : ld.z;
					float hi = i == 0 ? s.h.x : i == 1 ? s.h.y : s.h.z;
					if (Math.Abs(di) < 1e-8f) { if (Math.Abs(oi) > hi) return -1; continue; }
					float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
					tmin = Math.Max(tmin, Math.Min(t1, t2));
					tmax = Math.Min(tmax, Math.Max(t1, t2));
					if (tmin > tmax) return -1;
				}
				return tmin;
			}
			float best = Min(SphereHit(s.a, s.r, o, d), SphereHit(s.b, s.r, o, d));
			float len = (s.b - s.a).magnitude;
			if (len > 1e-6f) { // the side of the capsule
				Vector3 u = (s.b - s.a) / len, m = o - s.a;
				Vector3 dp = d - u * Vector3.Dot(d, u), mp = m - u * Vector3.Dot(m, u);
				float A = Vector3.Dot(dp, dp), B = 2 * Vector3.Dot(mp, dp), C = Vector3.Dot(mp, mp) - s.r * s.r;
				float disc = B * B - 4 * A * C;
				if (A > 1e-10f && disc >= 0) {
					float t = (-B - (float)Math.Sqrt(disc)) / (2 * A), along = Vector3.Dot(m + d * t, u);
					if (t >= 0 && along >= 0 && along <= len) best = Min(best, t);
				}
			}
			return best;
		}
		static float Min(float a, float b) { return a < 0 ? b : b < 0 ? a : Math.Min(a, b); }
		static float SphereHit(Vector3 c, float r, Vector3 o, Vector3 d) {
			Vector3 m = o - c;
			float b = Vector3.Dot(m, d), disc = b * b - (Vector3.Dot(m, m) - r * r);
			if (disc < 0) return -1;
			float t = -b - (float)Math.Sqrt(disc);
			return t >= 0 ? t : -1;
		}

		// Distance from a point to the shape (0 inside).
		static float Distance(Shape s, Vector3 p) {
			if (!s.box) return Math.Max(0, (p - Closest(s.a, s.b, p)).magnitude - s.r);
			Vector3 l = s.Local(p);
			Vector3 c = new Vector3(Mathf.Clamp(l.x, -s.h.x, s.h.x), Mathf.Clamp(l.y, -s.h.y, s.h.y), Mathf.Clamp(l.z, -s.h.z, s.h.z));
			return (l - c).magnitude;
		}
		static Vector3 Closest(Vector3 a, Vector3 b, Vector3 p) {
			Vector3 ab = b - a;
			float len2 = ab.sqrMagnitude;
			return len2 < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
		}

		// The distance to a convex shape is convex along a segment, so a ternary search finds its least.
		static float MinAlong(Vector3 a, Vector3 b, Func<Vector3, float> f) {
			float lo = 0, hi = 1;
			for (int i = 0; i < 40 && (b - a).sqrMagnitude > 1e-12f; i++) {
				float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
				if (f(Vector3.LerpUnclamped(a, b, m1)) <= f(Vector3.LerpUnclamped(a, b, m2))) hi = m2; else lo = m1;
			}
			return f(Vector3.LerpUnclamped(a, b, (lo + hi) / 2));
		}

		internal static bool Overlap(Shape x, Shape y) {
			if ((x.Center - y.Center).magnitude > x.Reach + y.Reach) return false;
			if (x.box && y.box) return BoxesOverlap(x, y);
			if (x.box) { Shape t = x; x = y; y = t; }
			return MinAlong(x.a, x.b, p => Distance(y, p)) <= x.r + 1e-5f;
		}

		// Separating axis test of two oriented boxes.
		static bool BoxesOverlap(Shape x, Shape y) {
			Vector3[] ax = { x.q * Vector3.right, x.q * Vector3.up, x.q * Vector3.forward };
			Vector3[] ay = { y.q * Vector3.right, y.q * Vector3.up, y.q * Vector3.forward };
			var axes = ax.Concat(ay).Concat(ax.SelectMany(u => ay.Select(v => Vector3.Cross(u, v))));
			Vector3 d = y.a - x.a;
			foreach (Vector3 l in axes) {
				if (l.sqrMagnitude < 1e-10f) continue;
				float rx = Math.Abs(x.h.x * Vector3.Dot(ax[0], l)) + Math.Abs(x.h.y * Vector3.Dot(ax[1], l)) + Math.Abs(x.h.z * Vector3.Dot(ax[2], l));
				float ry = Math.Abs(y.h.x * Vector3.Dot(ay[0], l)) + Math.Abs(y.h.y * Vector3.Dot(ay[1], l)) + Math.Abs(y.h.z * Vector3.Dot(ay[2], l));
				if (Math.Abs(Vector3.Dot(d, l)) > rx + ry + 1e-5f) return false;
			}
			return true;
		}

		// Trigger pairs touching after the last step, unordered, compared by reference.
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>(new PairComparer());

		// One physics step: non-kinematic bodies move by their velocity, then trigger pairs that
		// started or stopped touching get OnTriggerEnter/OnTriggerExit on both sides. A pair counts
		// when one side is a trigger and at least one has a rigidbody (itself or a parent) that
		// detects collisions; colliders of one rigidbody do not pair.
		internal static void Step() {
			foreach (Rigidbody rb in Engine.Live<Rigidbody>())
				if (!rb.isKinematic) rb.transform.position += rb.velocity * Time.deltaTime;

			var live = Colliders().Select(c => (c: c, rb: c.attachedRigidbody)).Where(e => e.rb == null || e.rb.detectCollisions)
				.Select(e => (e.c, e.rb, s: e.c.World())).ToList();
			var now = new HashSet<(Collider, Collider)>(new PairComparer());
			for (int i = 0; i < live.Count; i++)
				for (int j = i + 1; j < live.Count; j++) {
					var x = live[i];
					var y = live[j];
					if (!x.c.isTrigger && !y.c.isTrigger) continue;
					if (x.rb == null && y.rb == null || ReferenceEquals(x.rb, y.rb)) continue;
					if (Overlap(x.s, y.s)) now.Add((x.c, y.c));
				}
			var entered = now.Where(p => !touching.Contains(p)).ToList();
			var exited = touching.Where(p => !now.Contains(p)).ToList();
			touching = now;
			// Enters first, so a body crossing from one trigger into the next is never in neither.
			foreach (var p in entered) { Send(p.Item1, p.Item2, "OnTriggerEnter"); Send(p.Item2, p.Item1, "OnTriggerEnter"); }
			foreach (var p in exited) { Send(p.Item1, p.Item2, "OnTriggerExit"); Send(p.Item2, p.Item1, "OnTriggerExit"); }
		}

		// To every MonoBehaviour (enabled or not, as in Unity) on the collider's object and on its
		// rigidbody's object when that is a parent; inactive or destroyed objects get nothing.
		static void Send(Collider self, Collider other, string message) {
			if (!self) return;
			Rigidbody rb = self.attachedRigidbody;
			foreach (GameObject go in new[] { self.gameObject, rb ? rb.gameObject : null }.Distinct())
				if (go) go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
		}

		sealed class PairComparer : IEqualityComparer<(Collider, Collider)> {
			public bool Equals((Collider, Collider) p, (Collider, Collider) q) {
				return ReferenceEquals(p.Item1, q.Item1) && ReferenceEquals(p.Item2, q.Item2) || ReferenceEquals(p.Item1, q.Item2) && ReferenceEquals(p.Item2, q.Item1);
			}
			public int GetHashCode((Collider, Collider) p) { return RuntimeHelpers.GetHashCode(p.Item1) ^ RuntimeHelpers.GetHashCode(p.Item2); }
		}
	}
}
