// Stand-in for Unity's physics queries: box and sphere colliders, rays, sphere overlaps and sphere casts, with layer masks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Collider : Component {
		public bool enabled { get; set; } = true;
		public Bounds bounds { get { return WorldBounds(); } }
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) {
			float d;
			hitInfo = new RaycastHit();
			if (!enabled || !Hit(ray, distance, 0, out d)) return false;
			hitInfo = new RaycastHit { collider = this, distance = d, point = ray.GetPoint(d) };
			return true;
		}
		// A hit at distance 0 when the ray starts inside counts only for sphere casts, as in the engine.
		internal virtual bool Hit(Ray ray, float maxDistance, float radius, out float distance) { distance = 0; return false; }
		internal virtual bool Overlaps(Vector3 center, float radius) { return false; }
		internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }
	}

	public class BoxCollider : Collider {
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override bool Hit(Ray ray, float maxDistance, float radius, out float distance) {
			Vector3 o = transform.InverseTransformPoint(ray.origin), d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
			Vector3 s = transform.lossyScale;
			float[] origin = { o.x, o.y, o.z }, dir = { d.x, d.y, d.z }, c = { center.x, center.y, center.z };
			// Grows the box by radius along each axis, a box with square corners, so a sphere cast
			// here can hit near corners and edges where Unity's rounded swept sphere would miss.
			float[] half = { size.x / 2 + radius / Math.Abs(s.x), size.y / 2 + radius / Math.Abs(s.y), size.z / 2 + radius / Math.Abs(s.z) };
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			distance = 0;
			for (int i = 0; i < 3; i++) {
				float lo = c[i] - half[i] - origin[i], hi = c[i] + half[i] - origin[i];
				if (Math.Abs(dir[i]) < 1e-9f) {
					if (lo > 0 || hi < 0) return false;
					continue;
				}
				float t1 = lo / dir[i], t2 = hi / dir[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			if (far < Math.Max(near, 0) || (near < 0 && radius == 0)) return false;
			distance = Math.Max(near, 0);
			return distance <= maxDistance;
		}
		internal override bool Overlaps(Vector3 point, float radius) {
			Vector3 p = transform.InverseTransformPoint(point), h = size * 0.5f;
			Vector3 closest = new Vector3(Mathf.Clamp(p.x, center.x - h.x, center.x + h.x), Mathf.Clamp(p.y, center.y - h.y, center.y + h.y), Mathf.Clamp(p.z, center.z - h.z, center.z + h.z));
			return (transform.TransformPoint(closest) - point).magnitude <= radius;
		}
		internal override Bounds WorldBounds() {
			Vector3 h = size * 0.5f, min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = min * -1;
			for (int i = 0; i < 8; i++) {
				Vector3 p = transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));
				min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
				max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}
	}

	public class SphereCollider : Collider {
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
		float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
		internal override bool Hit(Ray ray, float maxDistance, float radius, out float distance) {
			Vector3 m = ray.origin - WorldCenter;
			float r = WorldRadius + radius, b = Vector3.Dot(m, ray.direction), disc = b * b - (m.sqrMagnitude - r * r);
			distance = 0;
			if (disc < 0) return false;
			float root = (float)Math.Sqrt(disc), t = -b - root;
			if (t < 0) {
				if (radius == 0 || -b + root < 0) return false;
				t = 0;
			}
			distance = t;
			return t <= maxDistance;
		}
		internal override bool Overlaps(Vector3 point, float radius) { return (point - WorldCenter).magnitude <= WorldRadius + radius; }
		internal override Bounds WorldBounds() { float r = WorldRadius * 2; return new Bounds(WorldCenter, new Vector3(r, r, r)); }
	}

	public static class Physics {
		static Collider[] Live(int layerMask) {
			return Engine.colliders.Where(c => c.enabled && !c.destroyed && ((1 << c.gameObject.layer) & layerMask) != 0
				&& c.gameObject.activeInHierarchy && Engine.InScene(c.gameObject)).ToArray();
		}
		static RaycastHit[] Cast(Ray ray, float maxDistance, float radius, int layerMask) {
			var hits = new List<RaycastHit>();
			float d;
			foreach (Collider c in Live(layerMask))
				if (c.Hit(ray, maxDistance, radius, out d)) hits.Add(new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) });
			// Hits are sorted nearest first in this stub, while Unity's RaycastAll and
			// SphereCastAll give no guaranteed order.
			return hits.OrderBy(h => h.distance).ToArray();
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask) {
			RaycastHit[] hits = Cast(ray, distance, 0, layerMask);
			hitInfo = hits.FirstOrDefault();
			return hits.Length > 0;
		}
		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask) { return Cast(ray, distance, 0, layerMask); }
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask) { return Cast(new Ray(origin, direction), distance, 0, layerMask); }
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance, int layerMask) { return Cast(new Ray(origin, direction), distance, radius, layerMask); }
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) { return Live(layerMask).Where(c => c.Overlaps(position, radius)).ToArray(); }
		public static bool CheckSphere(Vector3 position, float radius, int layerMask) { return OverlapSphere(position, radius, layerMask).Length > 0; }
	}

	public struct LayerMask {
		/// <summary>
		/// A fixed table in this stub, unlike Unity, which reads layer names from the project's
		/// settings.
		/// </summary>
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "", "", "", "", "Soldier", "", "Building" };
		public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
	}
}
