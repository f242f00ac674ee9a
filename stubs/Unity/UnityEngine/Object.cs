// Stand-in for Unity's engine (UnityEngine): objects, game objects and components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Base of everything the engine owns. A destroyed object equals null, as in Unity.
	/// </summary>
	public class Object
	{
		[NonSerialized] internal bool destroyed;
		[NonSerialized] string objectName = string.Empty;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other == null ? destroyed : other is Object && this == (Object)other;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("{0} ({1})", name, GetType().Name);
		}

		public static Object Instantiate(Object original)
		{
			return Engine.Instantiate(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Engine.Instantiate(original, position, rotation);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (obj != null)
				Engine.ScheduleDestroy(obj, Time.time + t);
		}

		public static void DestroyImmediate(Object obj)
		{
			Engine.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
			if (go != null)
				go.transform.root.gameObject.persistent = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				foreach (Component c in go.components)
				{
					if (type.IsInstanceOfType(c) && !c.destroyed)
						return c;
				}
			}
			return null;
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool active = true;
		internal bool isPrefab;
		internal bool persistent;
		int objectLayer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			Transform t = new Transform();
			t.go = this;
			components.Add(t);
			transform = t;
			Engine.objects.Add(this);
		}

		public Transform transform { get; private set; }

		public int layer
		{
			get { return objectLayer; }
			// This stub stores any value as the layer, while Unity accepts only 0 to 31 and logs
			// an error for anything else.
			set { objectLayer = value; }
		}

		public bool activeSelf
		{
			get { return active; }
		}

		public bool activeInHierarchy
		{
			get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			// This stub only sets the flag and runs pending awakes; Unity also calls OnEnable or
			// OnDisable on the object's scripts when its active state changes.
			active = value;
			if (value)
				Engine.AwakePending();
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			Serialization.FillDefaults(c);
			if (c is MonoBehaviour)
				Engine.scripts.Add((MonoBehaviour)c);
			Engine.AwakePending();
			return c;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (Component c in components)
			{
				if (c is T && !c.destroyed)
					return c as T;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>() where T : class
		{
			List<T> found = new List<T>();
			Collect(this, found);
			return found.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> found) where T : class
		{
			if (!go.active || go.destroyed)
				return;
			foreach (Component c in go.components)
			{
				if (c is T && !c.destroyed)
					found.Add(c as T);
			}
			foreach (Transform child in go.transform.children)
				Collect(child.gameObject, found);
		}

		public Rigidbody rigidbody
		{
			get { return GetComponent<Rigidbody>(); }
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null);
		}

		/// <summary>
		/// Calls the named method on every script of this object. A missing receiver is logged.
		/// </summary>
		public void SendMessage(string methodName, object value)
		{
			object[] args = value == null ? new object[0] : new object[] { value };
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour && !c.destroyed)
					received |= Messages.Send(c, methodName, args);
			}
			if (!received)
				Debug.LogError(string.Format("SendMessage {0} has no receiver on {1}", methodName, name));
		}

		public static GameObject Find(string name)
		{
			return Engine.Find(name, false);
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject go;

		public GameObject gameObject
		{
			get { return go; }
		}

		public Transform transform
		{
			get { return go.transform; }
		}

		public override string name
		{
			get { return go.name; }
			set { go.name = value; }
		}

		public T GetComponent<T>() where T : class
		{
			return go.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>() where T : class
		{
			return go.GetComponentsInChildren<T>();
		}

		public Rigidbody rigidbody
		{
			get { return go.rigidbody; }
		}

		public Renderer renderer
		{
			get { return go.renderer; }
		}

		public Collider collider
		{
			get { return go.collider; }
		}

		public void SendMessage(string methodName, object value = null)
		{
			go.SendMessage(methodName, value);
		}
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			// This stub only stores the flag; Unity also calls OnEnable or OnDisable on a script
			// when enabled changes.
			set { isEnabled = value; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool started;
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}
}
