// Stand-in for Unity's engine (UnityEngine): the player loop, scenes, prefabs, messages and
// serialization. The host program (example/, tests/) drives it through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// What the engine does around the scripts: runs frames, loads the registered scenes, keeps
	/// prefabs out of the scene and takes the host's input.
	/// </summary>
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> scripts = new List<MonoBehaviour>();
		static List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static string pendingLevel;
		static int deferAwake;

		/// <summary>
		/// Every exception thrown by a script message, in order, as printed.
		/// </summary>
		public static List<Exception> Exceptions = new List<Exception>();

		public static void RegisterScene(string name, Action build)
		{
			scenes[name] = build;
		}

		/// <summary>
		/// Makes the object a template: it and its children take no part in frames or searches.
		/// </summary>
		public static GameObject Prefab(GameObject go)
		{
			go.isPrefab = true;
			return go;
		}

		public static void DefineLayer(string name, int index)
		{
			LayerMask.layers[name] = index;
		}

		/// <summary>
		/// Destroys every object but DontDestroyOnLoad roots, then builds the named scene. Awake
		/// runs once the whole scene is built, as when the engine loads it.
		/// </summary>
		public static void LoadScene(string name)
		{
			if (!scenes.ContainsKey(name))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded");
				return;
			}
			foreach (GameObject go in objects.ToArray())
			{
				if (go.transform.parent == null && !go.persistent && !go.isPrefab)
					DestroyNow(go);
			}
			Application.loadedLevel = name;
			deferAwake++;
			try
			{
				scenes[name]();
			}
			finally
			{
				deferAwake--;
			}
			AwakePending();
		}

		/// <summary>
		/// One frame: pending Starts, FixedUpdate and a physics step, Update, LateUpdate, pending
		/// destroys, then a pending level load.
		/// </summary>
		public static void Frame()
		{
			foreach (MonoBehaviour mb in Live())
			{
				if (!mb.started && mb.awoken && IsRunning(mb))
				{
					mb.started = true;
					Messages.Send(mb, "Start", new object[0]);
				}
			}
			Broadcast("FixedUpdate");
			Physics.Step(Time.fixedDeltaTime);
			Broadcast("Update");
			Broadcast("LateUpdate");
			foreach (KeyValuePair<Object, float> entry in pendingDestroys.ToArray())
			{
				if (entry.Value <= Time.time)
				{
					pendingDestroys.Remove(entry);
					DestroyNow(entry.Key);
				}
			}
			Time.time += Time.deltaTime;
			Time.frameCount++;
			Input.EndFrame();
			if (pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				LoadScene(level);
			}
		}

		/// <summary>
		/// Drops every object, the PlayerPrefs, the input and the clock: a fresh engine for a test.
		/// </summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray())
				MarkDestroyed(go);
			objects.Clear();
			scripts.Clear();
			pendingDestroys.Clear();
			pendingLevel = null;
			Application.loadedLevel = string.Empty;
			PlayerPrefs.DeleteAll();
			Input.Clear();
			Physics.Clear();
			Time.time = 0f;
			Time.frameCount = 0;
			Exceptions.Clear();
		}

		static void MarkDestroyed(GameObject go)
		{
			go.destroyed = true;
			foreach (Component c in go.components)
				c.destroyed = true;
		}

		public static void PressKey(KeyCode key)
		{
			Input.held.Add(key);
		}

		public static void ReleaseKey(KeyCode key)
		{
			Input.held.Remove(key);
		}

		public static void SetMouse(Vector3 position)
		{
			Input.mouse = position;
		}

		public static void Scroll(float delta)
		{
			Input.scroll = delta;
		}

		/// <summary>
		/// Finds a scene object by name or by a path of names ("Parent/child"), inactive ones too
		/// when asked.
		/// </summary>
		public static GameObject Find(string path, bool includeInactive)
		{
			string[] names = path.Split('/');
			foreach (GameObject go in SceneObjects())
			{
				if (go.name != names[0] || (!includeInactive && !go.activeInHierarchy))
					continue;
				GameObject current = go;
				for (int i = 1; i < names.Length && current != null; i++)
				{
					GameObject next = null;
					foreach (Transform child in current.transform.children)
					{
						if (child.name == names[i] && (includeInactive || child.gameObject.activeInHierarchy))
						{
							next = child.gameObject;
							break;
						}
					}
					current = next;
				}
				if (current != null)
					return current;
			}
			return null;
		}

		internal static IEnumerable<GameObject> SceneObjects()
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.destroyed && !go.transform.root.gameObject.isPrefab)
					yield return go;
			}
		}

		static IEnumerable<MonoBehaviour> Live()
		{
			return scripts.ToArray().Where(mb => !mb.destroyed);
		}

		static bool IsRunning(MonoBehaviour mb)
		{
			return !mb.destroyed && mb.enabled && mb.go.activeInHierarchy && !mb.go.transform.root.gameObject.isPrefab;
		}

		static void Broadcast(string message)
		{
			object[] none = new object[0];
			foreach (MonoBehaviour mb in Live())
			{
				if (mb.started && IsRunning(mb))
					Messages.Send(mb, message, none);
			}
		}

		/// <summary>
		/// Calls Awake on each script of an active scene object that has not had it yet.
		/// </summary>
		internal static void AwakePending()
		{
			if (deferAwake > 0)
				return;
			foreach (MonoBehaviour mb in Live())
			{
				if (!mb.awoken && mb.go.activeInHierarchy && !mb.go.transform.root.gameObject.isPrefab)
				{
					mb.awoken = true;
					Messages.Send(mb, "Awake", new object[0]);
				}
			}
		}

		internal static void ScheduleDestroy(Object obj, float time)
		{
			pendingDestroys.Add(new KeyValuePair<Object, float>(obj, time));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
				return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				foreach (Transform child in go.transform.children.ToArray())
					DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray())
					DestroyComponent(c);
				go.destroyed = true;
				if (go.transform.parentTransform != null)
					go.transform.parentTransform.children.Remove(go.transform);
				objects.Remove(go);
			}
			else if (obj is Component)
			{
				Component c = (Component)obj;
				if (c is Transform)
				{
					Debug.LogError("Can't destroy Transform component of " + c.name);
					return;
				}
				DestroyComponent(c);
				c.go.components.Remove(c);
			}
			else
			{
				obj.destroyed = true;
			}
		}

		static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && mb.awoken)
				Messages.Send(mb, "OnDestroy", new object[0]);
			c.destroyed = true;
			if (mb != null)
				scripts.Remove(mb);
		}

		internal static void LogException(Exception e)
		{
			Exceptions.Add(e);
			Console.WriteLine(e.GetType().FullName + ": " + e.Message + Environment.NewLine + e.StackTrace);
		}

		/// <summary>
		/// Copies the object with its children and components. References inside the copied
		/// hierarchy point at the copies; the copy's scripts get Awake once all is copied.
		/// </summary>
		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original is Component ? ((Component)original).gameObject : original as GameObject;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			deferAwake++;
			GameObject copy;
			try
			{
				copy = CopyTree(source, map, pairs);
				foreach (KeyValuePair<Component, Component> pair in pairs)
					Serialization.CopyFields(pair.Key, pair.Value, map);
				copy.transform.localPosition = position ?? source.transform.position;
				copy.transform.localRotation = rotation ?? source.transform.rotation;
			}
			finally
			{
				deferAwake--;
			}
			AwakePending();
			return original is Component ? (Object)map[original] : copy;
		}

		static GameObject CopyTree(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject copy = new GameObject(source.name);
			copy.active = source.active;
			copy.layer = source.layer;
			map[source] = copy;
			map[source.transform] = copy.transform;
			pairs.Add(new KeyValuePair<Component, Component>(source.transform, copy.transform));
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed)
					continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.go = copy;
				copy.components.Add(cc);
				if (cc is MonoBehaviour)
					scripts.Add((MonoBehaviour)cc);
				map[c] = cc;
				pairs.Add(new KeyValuePair<Component, Component>(c, cc));
			}
			foreach (Transform child in source.transform.children)
			{
				if (child.gameObject.destroyed)
					continue;
				GameObject childCopy = CopyTree(child.gameObject, map, pairs);
				childCopy.transform.parentTransform = copy.transform;
				copy.transform.children.Add(childCopy.transform);
			}
			return copy;
		}
	}

	/// <summary>
	/// Finds a script's message by name, whatever its access: the most derived declaration whose
	/// parameters fit the arguments.
	/// </summary>
	internal static class Messages
	{
		static Dictionary<KeyValuePair<Type, string>, MethodInfo[]> cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();

		static MethodInfo[] Candidates(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			MethodInfo[] found;
			if (!cache.TryGetValue(key, out found))
			{
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == name && !list.Any(o => o.GetBaseDefinition() == m.GetBaseDefinition() && m.IsVirtual))
							list.Add(m);
					}
				}
				found = list.ToArray();
				cache[key] = found;
			}
			return found;
		}

		/// <summary>
		/// Calls the message if the component has it. An exception is printed and swallowed.
		/// </summary>
		internal static bool Send(Component target, string name, object[] args)
		{
			foreach (MethodInfo m in Candidates(target.GetType(), name))
			{
				object[] converted = Fit(m.GetParameters(), args);
				if (converted == null)
					continue;
				try
				{
					m.Invoke(target, converted);
				}
				catch (TargetInvocationException e)
				{
					Engine.LogException(e.InnerException);
				}
				return true;
			}
			return false;
		}

		static object[] Fit(ParameterInfo[] parameters, object[] args)
		{
			if (parameters.Length != args.Length)
				return null;
			object[] result = new object[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				Type p = parameters[i].ParameterType;
				if (args[i] == null ? !p.IsValueType : p.IsInstanceOfType(args[i]))
					result[i] = args[i];
				else if (args[i] is IConvertible && (p.IsPrimitive || p == typeof(string)))
					result[i] = Convert.ChangeType(args[i], p, System.Globalization.CultureInfo.InvariantCulture);
				else
					return null;
			}
			return result;
		}
	}

	/// <summary>
	/// Unity's serialization rules: which fields a scene or prefab stores, their empty values, and
	/// copies by value.
	/// </summary>
	internal static class Serialization
	{
		static bool IsEngineType(Type t)
		{
			return t.Namespace == "UnityEngine";
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
				&& !typeof(Object).IsAssignableFrom(t) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableType(t.GetGenericArguments()[0]);
			if (t.IsValueType)
				return IsEngineType(t) || t.IsDefined(typeof(SerializableAttribute), false);
			return IsSerializableClass(t);
		}

		/// <summary>
		/// The fields a scene stores for an object: all of an engine type's own state, and the
		/// public or [SerializeField] fields of a serializable type in scripts.
		/// </summary>
		static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized)
						continue;
					if (IsEngineType(t) || ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && IsSerializableType(f.FieldType)))
						yield return f;
				}
			}
		}

		/// <summary>
		/// Gives each null stored field of a script its empty value, as a scene object has.
		/// </summary>
		internal static void FillDefaults(object target)
		{
			FillDefaults(target, 0);
		}

		static void FillDefaults(object target, int depth)
		{
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				if (IsEngineType(f.DeclaringType) || f.GetValue(target) != null)
					continue;
				Type t = f.FieldType;
				if (t == typeof(string))
					f.SetValue(target, string.Empty);
				else if (t.IsArray)
					f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
					f.SetValue(target, Activator.CreateInstance(t));
				else if (IsSerializableClass(t) && depth < 5)
				{
					object value = Activator.CreateInstance(t, true);
					FillDefaults(value, depth + 1);
					f.SetValue(target, value);
				}
			}
		}

		internal static void CopyFields(object source, object target, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Fields(source.GetType()))
				f.SetValue(target, CopyValue(f.GetValue(source), map));
		}

		/// <summary>
		/// Lists, arrays and serializable objects are copied by value; a reference to an object
		/// inside the copied hierarchy points at its copy.
		/// </summary>
		internal static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null)
				return null;
			Type t = value.GetType();
			object mapped;
			if (value is Object)
				return map.TryGetValue(value, out mapped) ? mapped : value;
			if (t.IsArray)
			{
				Array source = (Array)value;
				Array copy = Array.CreateInstance(t.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
					copy.SetValue(CopyValue(source.GetValue(i), map), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value)
					copy.Add(CopyValue(item, map));
				return copy;
			}
			if (IsSerializableClass(t))
			{
				object copy = Activator.CreateInstance(t, true);
				CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}
	}
}
