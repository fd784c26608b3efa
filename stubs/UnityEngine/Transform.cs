// Stand-in for Unity's Transform: the object hierarchy with local position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine {
	public class Transform : Component {
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;
		Vector3 localPos, localScl = Vector3.one;
		internal Quaternion localRotation = Quaternion.identity;

		public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
		/// <summary>
		/// Internal here; Unity's SetParent is public.
		/// </summary>
		internal void SetParent(Transform p, bool keepWorld) {
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = p;
			if (p != null) p.children.Add(this);
			if (keepWorld) {
				position = worldPosition;
				rotation = worldRotation;
			}
		}
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; } }
		public Vector3 position {
			get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
			set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}
		/// <summary>
		/// Internal here, though Unity's Transform.rotation is public.
		/// </summary>
		internal Quaternion rotation {
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : parentTransform.rotation.Inverse() * value; }
		}
		/// <summary>
		/// Internal here, though Unity's lossyScale is public.
		/// </summary>
		internal Vector3 lossyScale {
			get { Vector3 s = parentTransform == null ? Vector3.one : parentTransform.lossyScale; return new Vector3(s.x * localScl.x, s.y * localScl.y, s.z * localScl.z); }
		}
		public Vector3 eulerAngles { get { return rotation.ToEuler(); } set { rotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 p) {
			Vector3 v = localPos + localRotation * new Vector3(p.x * localScl.x, p.y * localScl.y, p.z * localScl.z);
			return parentTransform == null ? v : parentTransform.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			if (parentTransform != null) p = parentTransform.InverseTransformPoint(p);
			Vector3 v = localRotation.Inverse() * (p - localPos);
			return new Vector3(v.x / localScl.x, v.y / localScl.y, v.z / localScl.z);
		}
		public Vector3 InverseTransformDirection(Vector3 direction) { return rotation.Inverse() * direction; }

		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) { rotation = Quaternion.LookRotation(worldPosition - position, worldUp); }
		public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }
	}
}
