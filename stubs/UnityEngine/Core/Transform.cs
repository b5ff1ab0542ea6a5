// Stands in for UnityEngine.Transform: the hierarchy (parent, children, Find, siblings) and the
// local/world position, rotation and scale with their conversions, computed for real.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 localPositionField;
		internal Quaternion localRotationField = Quaternion.identity;
		internal Vector3 localScaleField = Vector3.one;
		internal Transform parentField;
		internal readonly List<Transform> children = new List<Transform>();
		public bool hasChanged = true;

		internal Transform() { }

		// ---- hierarchy ----
		public Transform parent { get { return parentField; } set { SetParent(value, true); } }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			SetParentCore(p, worldPositionStays);
			Engine.Refresh(gameObject);
		}
		internal void SetParentCore(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, parentField)) return;
			for (Transform t = p; t != null; t = t.parentField) if (t == this) return;
			Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
			AttachCore(p);
			if (worldPositionStays) {
				position = pos; rotation = rot;
				Vector3 ps = (object)p == null ? Vector3.one : p.lossyScale;
				localScaleField = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			hasChanged = true;
		}
		internal void AttachCore(Transform p)
		{
			if (parentField != null) parentField.children.Remove(this);
			parentField = p;
			if (p != null) p.children.Add(this);
		}
		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public Transform root { get { Transform t = this; while (t.parentField != null) t = t.parentField; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		/// <summary>
		/// Enumerates a copy of the child list taken when enumeration starts, so children added,
		/// removed or reparented during a foreach don't change what it visits; Unity's enumerator
		/// reads the live children by index.
		/// </summary>
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform found = null;
				foreach (Transform c in t.children) if (c.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}

		// ---- local values ----
		public Vector3 localPosition { get { return localPositionField; } set { localPositionField = value; hasChanged = true; } }
		public Quaternion localRotation { get { return localRotationField; } set { localRotationField = value; hasChanged = true; } }
		public Vector3 localScale { get { return localScaleField; } set { localScaleField = value; hasChanged = true; } }

		// ---- world values ----
		public Vector3 position
		{
			get { return (object)parentField == null ? localPositionField : parentField.TransformPoint(localPositionField); }
			set { localPosition = (object)parentField == null ? value : parentField.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return (object)parentField == null ? localRotationField : parentField.rotation * localRotationField; }
			set { localRotation = (object)parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		/// <summary>
		/// Multiplies the scales up the parent chain component by component and ignores rotations,
		/// while Unity reads lossyScale from the world rotation-and-scale matrix, so the two can
		/// differ when a parent is scaled non-uniformly. For example, a parent with scale (2, 1, 1)
		/// and a child turned 90° about z gives (2, 1, 1) here, where Unity gives about (1, 2, 1).
		/// </summary>
		public Vector3 lossyScale { get { return (object)parentField == null ? localScaleField : Vector3.Scale(parentField.lossyScale, localScaleField); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

		public Matrix4x4 localToWorldMatrix
		{
			get {
				Matrix4x4 m = Matrix4x4.TRS(localPositionField, localRotationField, localScaleField);
				return (object)parentField == null ? m : parentField.localToWorldMatrix * m;
			}
		}

		// ---- conversions ----
		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 r = localPositionField + localRotationField * Vector3.Scale(localScaleField, p);
			return (object)parentField == null ? r : parentField.TransformPoint(r);
		}
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parentField != null) p = parentField.InverseTransformPoint(p);
			Vector3 r = Quaternion.Inverse(localRotationField) * (p - localPositionField);
			return new Vector3(Div(r.x, localScaleField.x), Div(r.y, localScaleField.y), Div(r.z, localScaleField.z));
		}
		public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

		// ---- moves ----
		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.World ? translation : TransformDirection(translation);
		}
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
		public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
		public void Translate(Vector3 translation, Transform relativeTo)
		{
			position += relativeTo == null ? translation : relativeTo.TransformDirection(translation);
		}
		public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = localRotationField * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
		public void Rotate(float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z), relativeTo); }
		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self) localRotation = localRotationField * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}
		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
		}
	}
}
