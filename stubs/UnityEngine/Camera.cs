// Stand-in for Unity's Camera (a plain perspective camera over the whole screen) and Screen (a fixed size).
using System;

namespace UnityEngine {
	public class Camera : Behaviour {
		public float fieldOfView { get; set; } = 60;
		public float nearClipPlane { get; set; } = 0.3f;

		public static Camera main {
			get {
				foreach (Camera c in Engine.cameras)
					if (c.on && !c.destroyed && c.gameObject.tag == "MainCamera" && c.gameObject.activeInHierarchy && Engine.InScene(c.gameObject)) return c;
				return null;
			}
		}

		float TanHalf { get { return (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2); } }
		float Aspect { get { return (float)Screen.width / Screen.height; } }
		// Camera-space point at depth z for a viewport point.
		Vector3 ViewportToCamera(float vx, float vy, float z) { return new Vector3((2 * vx - 1) * TanHalf * Aspect * z, (2 * vy - 1) * TanHalf * z, z); }

		public Ray ScreenPointToRay(Vector3 position) {
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, nearClipPlane));
			return new Ray(near, near - transform.position);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position) {
			return transform.position + transform.rotation * ViewportToCamera(position.x, position.y, position.z);
		}
		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 p = transform.rotation.Inverse() * (position - transform.position);
			return new Vector3((p.x / (p.z * TanHalf * Aspect) + 1) / 2, (p.y / (p.z * TanHalf) + 1) / 2, p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}
	}

	public static class Screen {
		/// <summary>
		/// Fixed at 1024 by 768 in this stub, unlike Unity, where width and height report the
		/// current window or screen resolution.
		/// </summary>
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout { get; set; }
	}
}
