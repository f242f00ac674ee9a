// Stand-in for Unity's engine (UnityEngine): the transform hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Local pose with world pose through the parent chain, scale included.
	/// </summary>
	public class Transform : Component
	{
		Vector3 localPos = Vector3.zero;
		Quaternion localRot = Quaternion.identity;
		Vector3 localSc = Vector3.one;
		[NonSerialized] internal Transform parentTransform;
		[NonSerialized] internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition
		{
			get { return localPos; }
			set { localPos = value; }
		}

		public Quaternion localRotation
		{
			get { return localRot; }
			set { localRot = value; }
		}

		public Vector3 localScale
		{
			get { return localSc; }
			set { localSc = value; }
		}

		public Vector3 lossyScale
		{
			get { return parentTransform == null ? localSc : Vector3.Scale(parentTransform.lossyScale, localSc); }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
			set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return localRot.eulerAngles; }
			set { localRot = Quaternion.Euler(value); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Transform root
		{
			get { return parentTransform == null ? this : parentTransform.root; }
		}

		/// <summary>
		/// Setting the parent keeps the world pose.
		/// </summary>
		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 worldPos = position;
				Quaternion worldRot = rotation;
				Vector3 worldScale = lossyScale;
				if (parentTransform != null)
					parentTransform.children.Remove(this);
				// This setter has no check that stops a transform from being made a child of
				// itself or of one of its own children; such a loop makes root and the world-pose
				// getters recurse without end, whereas Unity refuses such a parent.
				parentTransform = value;
				if (value != null)
					value.children.Add(this);
				position = worldPos;
				rotation = worldRot;
				Vector3 parentScale = value == null ? Vector3.one : value.lossyScale;
				localSc = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
			}
		}

		static float Divide(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			// An index out of range throws the list's ArgumentOutOfRangeException here, where
			// Unity throws its own UnityException.
			return children[index];
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			return position + rotation * Vector3.Scale(lossyScale, point);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (point - position);
			Vector3 scale = lossyScale;
			return new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localRot = localRot * Quaternion.Euler(xAngle, yAngle, zAngle);
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 direction = worldPosition - position;
			if (direction.sqrMagnitude > 0f)
				rotation = Quaternion.LookRotation(direction, worldUp);
		}
	}
}
