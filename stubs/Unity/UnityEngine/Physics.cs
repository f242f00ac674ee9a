// Stand-in for Unity's engine (UnityEngine): plain physics. Bodies move under their forces and
// gravity but do not collide; rays and sphere casts hit collider boxes; trigger boxes see bodies
// enter; wheels find the ground below them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force, Acceleration, Impulse, VelocityChange
	}

	public class Rigidbody : Component
	{
		public float mass = 1f;
		public Vector3 velocity = Vector3.zero;
		public Vector3 angularVelocity = Vector3.zero;
		public Vector3 centerOfMass = Vector3.zero;
		public Vector3 inertiaTensor = Vector3.one;
		public float drag = 0f;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic = false;
		[NonSerialized] Vector3 acceleration, velocityChange, torque, angularImpulse;

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			switch (mode)
			{
			case ForceMode.Force: acceleration += force / mass; break;
			case ForceMode.Acceleration: acceleration += force; break;
			case ForceMode.Impulse: velocityChange += force / mass; break;
			case ForceMode.VelocityChange: velocityChange += force; break;
			}
		}

		/// <summary>
		/// The force moves the body, and its torque about the world centre of mass turns it.
		/// </summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			Vector3 moment = Vector3.Cross(position - worldCenterOfMass, force);
			if (mode == ForceMode.Force)
				torque += moment;
			else if (mode == ForceMode.Impulse)
				angularImpulse += moment;
		}

		public Vector3 worldCenterOfMass
		{
			get { return transform.position + transform.rotation * centerOfMass; }
		}

		public void WakeUp()
		{
		}

		/// <summary>
		/// One step: forces and gravity, torque through the inertia tensor in the body's axes
		/// (angular speed capped at 7 rad/s), drag, then the move about the centre of mass.
		/// </summary>
		internal void Step(float dt)
		{
			if (!isKinematic)
			{
				velocity += acceleration * dt + velocityChange;
				if (useGravity)
					velocity += Physics.gravity * dt;
				Quaternion rotation = transform.rotation;
				Vector3 bodyTorque = Quaternion.Inverse(rotation) * (torque * dt + angularImpulse);
				Vector3 bodyChange = new Vector3(Divide(bodyTorque.x, inertiaTensor.x), Divide(bodyTorque.y, inertiaTensor.y), Divide(bodyTorque.z, inertiaTensor.z));
				angularVelocity += rotation * bodyChange;
				if (angularVelocity.magnitude > 7f)
					angularVelocity = angularVelocity.normalized * 7f;
				velocity *= Mathf.Max(0f, 1f - drag * dt);
				angularVelocity *= Mathf.Max(0f, 1f - angularDrag * dt);

				Vector3 center = worldCenterOfMass + velocity * dt;
				float angle = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
				if (angle > 0f)
					rotation = Quaternion.AngleAxis(angle, angularVelocity.normalized) * rotation;
				transform.rotation = rotation;
				transform.position = center - rotation * centerOfMass;
			}
			acceleration = velocityChange = torque = angularImpulse = Vector3.zero;
		}

		static float Divide(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}
	}

	public class Collider : Component
	{
		bool isEnabled = true;
		public bool isTrigger;

		public bool enabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}

		/// <summary>
		/// The collider as a box in its own axes: centre and half sizes, unscaled.
		/// </summary>
		internal virtual bool GetBox(out Vector3 center, out Vector3 halfSize)
		{
			center = halfSize = Vector3.zero;
			return false;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override bool GetBox(out Vector3 boxCenter, out Vector3 halfSize)
		{
			boxCenter = center;
			halfSize = size * 0.5f;
			return true;
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;

		internal override bool GetBox(out Vector3 boxCenter, out Vector3 halfSize)
		{
			boxCenter = center;
			halfSize = new Vector3(radius, radius, radius);
			halfSize[direction] = Mathf.Max(height * 0.5f, radius);
			return true;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal override bool GetBox(out Vector3 boxCenter, out Vector3 halfSize)
		{
			boxCenter = center;
			halfSize = new Vector3(radius, radius, radius);
			return true;
		}
	}

	public struct WheelHit
	{
		public Vector3 point;
	}

	/// <summary>
	/// Takes no part in rays; finds the ground straight below its centre.
	/// </summary>
	public class WheelCollider : Collider
	{
		public float radius = 0.5f;
		public float suspensionDistance = 0.3f;
		public float brakeTorque;
		[NonSerialized] float wheelRpm;

		public float rpm
		{
			get { return wheelRpm; }
		}

		public bool GetGroundHit(out WheelHit hit)
		{
			hit = new WheelHit();
			RaycastHit ground;
			if (!Physics.Cast(new Ray(transform.position, Vector3.down), 0f, out ground, radius + suspensionDistance, ~0, transform.root))
				return false;
			hit.point = ground.point;
			return true;
		}

		/// <summary>
		/// While the wheel touches, its rpm follows the ground speed of the body it belongs to.
		/// </summary>
		internal void Step()
		{
			WheelHit hit;
			if (!GetGroundHit(out hit))
				return;
			for (Transform t = transform; t != null; t = t.parent)
			{
				Rigidbody body = t.GetComponent<Rigidbody>();
				if (body != null)
				{
					wheelRpm = Vector3.Dot(body.velocity, transform.forward) / (2f * Mathf.PI * radius) * 60f;
					return;
				}
			}
		}
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Collider collider;
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		static HashSet<long> ignoredLayers = new HashSet<long>();
		static HashSet<KeyValuePair<Collider, Rigidbody>> inside = new HashSet<KeyValuePair<Collider, Rigidbody>>();

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			long key = Math.Min(layer1, layer2) * 64L + Math.Max(layer1, layer2);
			if (ignore)
				ignoredLayers.Add(key);
			else
				ignoredLayers.Remove(key);
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			return ignoredLayers.Contains(Math.Min(layer1, layer2) * 64L + Math.Max(layer1, layer2));
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			return Cast(ray, 0f, out hitInfo, distance, layerMask, null);
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float distance, int layerMask)
		{
			return Cast(ray, radius, out hitInfo, distance, layerMask, null);
		}

		/// <summary>
		/// The nearest hit among enabled, non-trigger colliders of active objects on the mask's
		/// layers, each taken as its box in its own axes and widened by the radius. A box the ray
		/// starts in is not hit.
		/// </summary>
		internal static bool Cast(Ray ray, float radius, out RaycastHit hitInfo, float distance, int layerMask, Transform skipRoot)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (Collider c in Colliders())
			{
				Vector3 center, half;
				if (c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0 || !c.GetBox(out center, out half) || (skipRoot != null && c.transform.root == skipRoot))
					continue;
				Vector3 scale = c.transform.lossyScale;
				half = new Vector3(Mathf.Abs(half.x * scale.x) + radius, Mathf.Abs(half.y * scale.y) + radius, Mathf.Abs(half.z * scale.z) + radius);
				Quaternion inverse = Quaternion.Inverse(c.transform.rotation);
				Vector3 origin = inverse * (ray.origin - c.transform.TransformPoint(center));
				Vector3 direction = inverse * ray.direction;
				float near = 0f, far = distance;
				bool starts = true;
				for (int i = 0; i < 3 && near <= far; i++)
				{
					starts &= Mathf.Abs(origin[i]) <= half[i];
					if (Mathf.Abs(direction[i]) < 1e-8f)
					{
						if (Mathf.Abs(origin[i]) > half[i])
							far = -1f;
						continue;
					}
					float t1 = (-half[i] - origin[i]) / direction[i];
					float t2 = (half[i] - origin[i]) / direction[i];
					near = Mathf.Max(near, Mathf.Min(t1, t2));
					far = Mathf.Min(far, Mathf.Max(t1, t2));
				}
				if (starts || near > far || (found && near >= hitInfo.distance))
					continue;
				found = true;
				hitInfo.distance = near;
				hitInfo.point = ray.GetPoint(near);
				hitInfo.collider = c;
			}
			return found;
		}

		static List<Collider> Colliders()
		{
			List<Collider> list = new List<Collider>();
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				foreach (Component c in go.components)
				{
					if (c is Collider && !c.destroyed && ((Collider)c).enabled)
						list.Add((Collider)c);
				}
			}
			return list;
		}

		/// <summary>
		/// Moves every body, turns the wheels, then tells each trigger box of the bodies that came
		/// inside it.
		/// </summary>
		internal static void Step(float dt)
		{
			List<Rigidbody> bodies = new List<Rigidbody>();
			foreach (GameObject go in Engine.SceneObjects())
			{
				Rigidbody body = go.GetComponent<Rigidbody>();
				if (body != null && go.activeInHierarchy)
					bodies.Add(body);
			}
			foreach (Rigidbody body in bodies)
				body.Step(dt);
			List<Collider> colliders = Colliders();
			foreach (Collider c in colliders)
			{
				if (c is WheelCollider)
					((WheelCollider)c).Step();
			}
			foreach (Collider trigger in colliders)
			{
				Vector3 center, half;
				if (!trigger.isTrigger || !trigger.GetBox(out center, out half))
					continue;
				foreach (Rigidbody body in bodies)
				{
					KeyValuePair<Collider, Rigidbody> pair = new KeyValuePair<Collider, Rigidbody>(trigger, body);
					Collider bodyCollider = body.GetComponent<Collider>();
					Vector3 local = trigger.transform.InverseTransformPoint(body.transform.position) - center;
					bool isInside = bodyCollider != null && Mathf.Abs(local.x) <= half.x && Mathf.Abs(local.y) <= half.y && Mathf.Abs(local.z) <= half.z;
					if (isInside && inside.Add(pair))
						trigger.gameObject.SendMessage("OnTriggerEnter", bodyCollider);
					else if (!isInside)
						inside.Remove(pair);
				}
			}
		}

		internal static void Clear()
		{
			ignoredLayers.Clear();
			inside.Clear();
		}
	}
}
