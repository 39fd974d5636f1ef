// Stand-in for the Unity engine's maths, physics, rendering and audio types: only the members that
// src/ calls. There is no renderer or audio device: a material only holds its colour and texture,
// and an audio source prints the name of each clip it plays.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public float magnitude => (float) Math.Sqrt(x * x + y * y);
		public Vector2 normalized => magnitude > 1e-5f ? new Vector2(x / magnitude, y / magnitude) : new Vector2(0, 0);
		public static Vector2 operator *(float d, Vector2 v) { return new Vector2(d * v.x, d * v.y); }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 down => new Vector3(0, -1, 0);
		public static Vector3 right => new Vector3(1, 0, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);
		public static Vector3 back => new Vector3(0, 0, -1);
		public float this[int i] => i == 0 ? x : i == 1 ? y : z;
		public float sqrMagnitude => x * x + y * y + z * z;
		public float magnitude => (float) Math.Sqrt(sqrMagnitude);
		public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
		public void Normalize() { this = normalized; }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a) { return a * d; }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
		public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
		public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * Mathf.Clamp01(t); }

		public static float Angle(Vector3 from, Vector3 to) {
			float d = (float) Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
			return d < 1e-15f ? 0 : (float) (Math.Acos(Math.Clamp(Dot(from, to) / d, -1, 1)) * 180 / Math.PI);
		}

		public override string ToString() { return $"({x:F1}, {y:F1}, {z:F1})"; }
	}

	public struct Quaternion {
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity => new Quaternion(0, 0, 0, 1);

		public static Quaternion operator *(Quaternion a, Quaternion b) {
			return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v) {
			Vector3 u = new Vector3(q.x, q.y, q.z), t = 2 * Vector3.Cross(u, v);
			return v + q.w * t + Vector3.Cross(u, t);
		}

		public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }
		public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

		public static Quaternion AngleAxis(float angle, Vector3 axis) {
			double half = angle * Math.PI / 360;
			Vector3 v = axis.normalized * (float) Math.Sin(half);
			return new Quaternion(v.x, v.y, v.z, (float) Math.Cos(half));
		}

		public static Quaternion Euler(float x, float y, float z) {
			return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
		}

		public static float Angle(Quaternion a, Quaternion b) {
			float d = Math.Abs(Dot(a, b));
			return d > 0.999999f ? 0 : (float) (Math.Acos(d) * 360 / Math.PI);
		}

		public static Quaternion FromToRotation(Vector3 from, Vector3 to) {
			Vector3 axis = Vector3.Cross(from, to);
			// Opposite directions turn half round any axis that is square to them.
			if (axis.sqrMagnitude < 1e-10f) axis = Vector3.Cross(from, Math.Abs(from.x) < 0.9f ? Vector3.right : Vector3.up);
			return AngleAxis(Vector3.Angle(from, to), axis);
		}

		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
			Quaternion q = FromToRotation(Vector3.forward, forward);
			forward = forward.normalized;
			Vector3 up = q * Vector3.up, wanted = upwards - forward * Vector3.Dot(upwards, forward);
			float roll = Vector3.Angle(up, wanted);
			return AngleAxis(Vector3.Dot(Vector3.Cross(up, wanted), forward) < 0 ? -roll : roll, forward) * q;
		}

		/// <summary>
		/// Unlike Unity's Quaternion.Slerp, which clamps t to the range 0 to 1, this stub does not
		/// clamp t, so a t outside that range extrapolates past a or b.
		/// </summary>
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
			float d = Dot(a, b), sign = d < 0 ? -1 : 1;
			double angle = Math.Acos(Math.Min(d * sign, 1)), sin = Math.Sin(angle);
			float wa = sin < 1e-4 ? 1 - t : (float) (Math.Sin((1 - t) * angle) / sin);
			float wb = sign * (sin < 1e-4 ? t : (float) (Math.Sin(t * angle) / sin));
			return new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
		}

		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta) {
			float angle = Angle(from, to);
			return angle <= maxDegreesDelta ? to : Slerp(from, to, maxDegreesDelta / angle);
		}
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
		/// <summary>
		/// Unity's Color.Lerp clamps t to the range 0 to 1; this stub does not, so t = 2 between
		/// black and white gives a colour of 2 in each channel instead of white.
		/// </summary>
		public static Color Lerp(Color x, Color y, float t) { return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t); }
	}

	public static class Mathf {
		public static float Abs(float f) { return Math.Abs(f); }
		public static float Max(float a, float b) { return Math.Max(a, b); }
		public static float Min(float a, float b) { return Math.Min(a, b); }
		public static float Clamp01(float f) { return Math.Clamp(f, 0, 1); }
		public static int FloorToInt(float f) { return (int) Math.Floor(f); }
		public static float MoveTowards(float current, float target, float maxDelta) { return Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta; }
	}

	public static class LayerMask {
		// The project's layers, by index.
		static readonly string[] layers = { "Default", "Floor" };
		public static int NameToLayer(string layerName) { return Array.IndexOf(layers, layerName); }
	}

	public struct RaycastHit {
		public Vector3 point;
		public float distance;
	}

	public abstract class Collider : Behaviour {
		public bool isTrigger;

		public Rigidbody attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null) return body;
				}
				return null;
			}
		}

		internal abstract Vector3 ClosestPoint(Vector3 p);
		internal abstract bool Hit(Vector3 origin, Vector3 direction, out float distance);

		internal bool Overlaps(Collider other) {
			Vector3 p = other.ClosestPoint(transform.position);
			return (ClosestPoint(p) - p).sqrMagnitude < 1e-6f;
		}
	}

	/// <summary>
	/// A box of size around its transform, in the transform's space.
	/// </summary>
	public class BoxCollider : Collider {
		public Vector3 size = Vector3.one;

		internal override Vector3 ClosestPoint(Vector3 p) {
			Vector3 local = transform.InverseTransformPoint(p);
			return transform.TransformPoint(new Vector3(Math.Clamp(local.x, -size.x / 2, size.x / 2), Math.Clamp(local.y, -size.y / 2, size.y / 2), Math.Clamp(local.z, -size.z / 2, size.z / 2)));
		}

		internal override bool Hit(Vector3 origin, Vector3 direction, out float distance) {
			Vector3 o = transform.InverseTransformPoint(origin), d = transform.InverseTransformPoint(origin + direction) - o;
			float near = 0, far = float.MaxValue;
			for (int i = 0; i < 3; i++) {
				float a = (-size[i] / 2 - o[i]) / d[i], b = (size[i] / 2 - o[i]) / d[i];
				near = Math.Max(near, Math.Min(a, b));
				far = Math.Min(far, Math.Max(a, b));
			}
			distance = near;
			return near <= far;
		}
	}

	/// <summary>
	/// A sphere of radius around its transform's position.
	/// </summary>
	public class SphereCollider : Collider {
		public float radius = 0.5f;

		internal override Vector3 ClosestPoint(Vector3 p) {
			Vector3 d = p - transform.position;
			return d.magnitude <= radius ? p : transform.position + d.normalized * radius;
		}

		internal override bool Hit(Vector3 origin, Vector3 direction, out float distance) {
			Vector3 m = origin - transform.position;
			float b = Vector3.Dot(m, direction), disc = b * b - m.sqrMagnitude + radius * radius;
			distance = Math.Max(0, -b - (float) Math.Sqrt(Math.Max(disc, 0)));
			return disc >= 0 && -b + Math.Sqrt(disc) >= 0;
		}
	}

	/// <summary>
	/// Moved by its velocity each physics step; there is no gravity and no collision response.
	/// </summary>
	public class Rigidbody : Component {
		public Vector3 velocity;
		public float mass = 1;
		public void AddForce(Vector3 force) { velocity += force / mass * Time.deltaTime; }
	}

	public static class Physics {
		static HashSet<(Collider trigger, Collider other)> touching = new HashSet<(Collider trigger, Collider other)>();

		static Collider[] Enabled() { return Component.all.OfType<Collider>().Where(c => !c.destroyed && c.enabled && c.gameObject.activeInHierarchy).ToArray(); }

		/// <summary>
		/// Unity's Raycast does not report a collider whose inside the ray starts from. In this
		/// stub, Hit on a box or sphere that contains the origin succeeds at distance 0, so such a
		/// collider is hit here.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) {
			hitInfo = new RaycastHit { distance = float.MaxValue };
			direction = direction.normalized;
			foreach (Collider c in Enabled()) {
				if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Hit(origin, direction, out float distance) && distance <= maxDistance && distance < hitInfo.distance) {
					hitInfo = new RaycastHit { point = origin + direction * distance, distance = distance };
				}
			}
			return hitInfo.distance <= maxDistance;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius) {
			return Enabled().Where(c => (c.ClosestPoint(position) - position).magnitude <= radius).ToArray();
		}

		/// <summary>
		/// One physics step: bodies move by their velocity, then triggers that a body's collider
		/// leaves or enters get OnTriggerExit or OnTriggerEnter.
		/// </summary>
		internal static void Simulate() {
			foreach (Rigidbody body in Component.all.OfType<Rigidbody>()) {
				if (!body.destroyed && body.gameObject.activeInHierarchy) body.transform.position += body.velocity * Time.deltaTime;
			}
			Collider[] colliders = Enabled();
			var now = new HashSet<(Collider trigger, Collider other)>();
			foreach (Collider trigger in colliders.Where(c => c.isTrigger)) {
				foreach (Collider other in colliders) {
					if (!other.isTrigger && other.attachedRigidbody != null && trigger.Overlaps(other)) now.Add((trigger, other));
				}
			}
			foreach (var pair in touching.Except(now)) {
				if (pair.trigger != null && pair.other != null) Send(pair, "OnTriggerExit");
			}
			foreach (var pair in now.Except(touching)) Send(pair, "OnTriggerEnter");
			touching = now;
		}

		static void Send((Collider trigger, Collider other) pair, string message) {
			// Unity sends trigger messages to the scripts of both objects involved. This stub
			// calls only the MonoBehaviours on the trigger's GameObject and passes the other
			// collider, so scripts on the entering body's object get nothing.
			foreach (MonoBehaviour b in pair.trigger.gameObject.components.OfType<MonoBehaviour>().ToArray()) b.Call(message, pair.other);
		}
	}

	public class Texture2D : Object { }

	public class Material : Object {
		public Color color = new Color(1, 1, 1);
		public Texture2D mainTexture;
		public Vector2 mainTextureScale;
	}

	/// <summary>
	/// Draws nothing; each renderer has its own material.
	/// </summary>
	public class Renderer : Component {
		public Material material = new Material();
	}

	public class AudioClip : Object { }

	/// <summary>
	/// The audio device: prints the name of each clip it plays.
	/// </summary>
	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1;
		public bool loop;

		public void Play() { Console.WriteLine("Music: " + clip.name); }

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { Console.WriteLine("Sound: " + clip.name); }
	}
}
