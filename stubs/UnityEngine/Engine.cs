// Stand-in for the Unity engine (UnityEngine): the player loop that the start program drives. It keeps the scene's
// objects, sends the messages by name, runs coroutines, destroys at the end of the frame and loads scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		public const int FrameRate = 50;
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
		static readonly HashSet<Behaviour> awoken = new HashSet<Behaviour>();
		static readonly Dictionary<int, KeyValuePair<string, Action>> scenes = new Dictionary<int, KeyValuePair<string, Action>>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static int pendingScene = -1;
		internal static Scene activeScene;

		/// <summary>True once Application.Quit was called.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>Registers the builder of a build index; SceneManager.LoadScene runs it.</summary>
		public static void RegisterScene(int buildIndex, string name, Action build)
		{
			scenes[buildIndex] = new KeyValuePair<string, Action>(name, build);
		}

		/// <summary>Turns a built object into an asset (a prefab): out of the scene, never updated, kept across loads.</summary>
		public static GameObject MakePrefab(GameObject go)
		{
			foreach (GameObject g in Tree(go)) { g.isAsset = true; objects.Remove(g); }
			return go;
		}

		/// <summary>Runs one frame: Start, FixedUpdate, physics, Update, coroutines, end of frame.</summary>
		public static void Step()
		{
			Time.frameCount++;
			if (Time.frameCount > 1) Time.time += Time.deltaTime;
			RunStarts();
			// FixedUpdate and Physics.Simulate run exactly once per Step here, always with the
			// fixed step, whereas Unity runs them zero, one or several times per frame to keep
			// pace with elapsed time.
			foreach (MonoBehaviour b in Running()) if (b.started && b.isActiveAndEnabled) Send(b, "FixedUpdate");
			Physics.Simulate(Time.fixedDeltaTime);
			RunStarts();
			foreach (MonoBehaviour b in Running()) if (b.started && b.isActiveAndEnabled) Send(b, "Update");
			TickCoroutines(false);
			foreach (MonoBehaviour b in Running()) if (b.started && b.isActiveAndEnabled) Send(b, "LateUpdate");
			TickCoroutines(true);
			// Objects are removed only after the end-of-frame coroutines have run, so those still
			// see them; in Unity destruction happens after the Update loop, before rendering, and
			// so before WaitForEndOfFrame resumes.
			foreach (KeyValuePair<Object, float> d in doomed.Where(d => d.Value <= Time.time).ToList())
			{
				doomed.Remove(d);
				if (d.Key) DestroyNow(d.Key);
			}
			if (pendingScene >= 0) LoadPendingScene();
			Input.EndFrame();
		}

		public static void Step(int frames) { for (int i = 0; i < frames; i++) Step(); }

		/// <summary>Clears every object, coroutine, input and clock: a new start of the program.</summary>
		public static void Reset()
		{
			foreach (GameObject g in Live().Where(g => g.transform.parent == null)) DestroyNow(g);
			objects.Clear();
			coroutines.Clear();
			doomed.Clear();
			awoken.Clear();
			pendingScene = -1;
			activeScene = new Scene(0, "");
			Time.time = 0;
			Time.frameCount = 0;
			QuitRequested = false;
			Input.Reset();
			Physics.gravity = new Vector3(0, -9.81f, 0);
			PlayerPrefs.Reload();
		}

		internal static void LoadScene(int buildIndex) { pendingScene = buildIndex; }

		static void LoadPendingScene()
		{
			int index = pendingScene;
			pendingScene = -1;
			foreach (GameObject g in Live().Where(g => g.transform.parent == null && !g.keepOnLoad)) DestroyNow(g);
			KeyValuePair<string, Action> scene;
			// An index with no registered builder still clears the scene and leaves an empty one
			// named "Scene" plus the index; Unity instead reports an error for a build index it
			// cannot load and keeps the current scene.
			scenes.TryGetValue(index, out scene);
			activeScene = new Scene(index, scene.Key ?? "Scene" + index);
			scene.Value?.Invoke();
		}

		internal static List<GameObject> Live() { return objects.Where(g => !g.destroyed).ToList(); }

		/// <summary>Every object of the scene, active or not, in the order they were made.</summary>
		public static List<GameObject> Objects() { return Live(); }

		internal static void Register(GameObject go) { objects.Add(go); }

		static IEnumerable<GameObject> Tree(GameObject go)
		{
			yield return go;
			foreach (Transform child in go.transform)
				foreach (GameObject g in Tree(child.gameObject)) yield return g;
		}

		internal static IEnumerable<Behaviour> Behaviours(GameObject go)
		{
			return Tree(go).SelectMany(g => g.components).OfType<Behaviour>().ToList();
		}

		static List<MonoBehaviour> Running()
		{
			return Live().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled).ToList();
		}

		/// <summary>Start, before the first update, also for what an earlier Start made.</summary>
		static void RunStarts()
		{
			List<MonoBehaviour> waiting;
			while ((waiting = Running().Where(b => !b.started).ToList()).Count > 0)
				foreach (MonoBehaviour b in waiting)
				{
					if (b.started || !b.isActiveAndEnabled) continue;
					b.started = true;
					Send(b, "Start");
				}
		}

		internal static Component Attach(GameObject go, Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.owner = go;
			go.components.Add(c);
			return c;
		}

		internal static void Enable(Behaviour b)
		{
			if (awoken.Add(b)) Send(b, "Awake");
			Send(b, "OnEnable");
		}

		internal static MethodInfo FindMethod(Type type, string name, int args)
		{
			string key = type.FullName + "." + name + "/" + args;
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args);
			return methods[key] = found;
		}

		/// <summary>Calls a message method by name, whatever its access, as Unity does; exceptions are logged.</summary>
		internal static void Send(Component target, string message, params object[] args)
		{
			if (!(target is MonoBehaviour mb)) return;
			MethodInfo m = FindMethod(target.GetType(), message, args.Length);
			if (m == null) return;
			try
			{
				object result = m.Invoke(target, args);
				if (result is IEnumerator routine) StartCoroutine(mb, routine);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		/// <summary>Sends a message to every script of a game object, as physics events do.</summary>
		internal static void SendToObject(GameObject go, string message, object arg)
		{
			if (!go || !go.activeInHierarchy) return;
			foreach (Component c in go.components.ToList()) Send(c, message, arg);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine(owner, routine);
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		static void Advance(Coroutine c)
		{
			c.atEndOfFrame = false;
			c.waitingFor = null;
			c.resumeAt = 0;
			c.resumeFrame = Time.frameCount + 1;
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (!more) { c.done = true; coroutines.Remove(c); return; }
			object current = c.routine.Current;
			if (current is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
			else if (current is WaitForEndOfFrame) c.atEndOfFrame = true;
			else if (current is Coroutine other) c.waitingFor = other;
			else if (current is IEnumerator nested) c.waitingFor = StartCoroutine(c.owner, nested);
		}

		static void TickCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToList())
			{
				if (c.done) continue;
				if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; coroutines.Remove(c); continue; }
				if (c.atEndOfFrame != endOfFrame || (c.waitingFor != null && !c.waitingFor.done)) continue;
				if (!endOfFrame && c.waitingFor == null && (Time.frameCount < c.resumeFrame || Time.time < c.resumeAt)) continue;
				Advance(c);
			}
		}

		internal static void StopCoroutines(Object owner)
		{
			foreach (Coroutine c in coroutines.ToList())
				if (c.owner == owner || c.owner.gameObject == owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; coroutines.Remove(c); }
		}

		internal static void DestroyLater(Object obj, float at) { doomed.Add(new KeyValuePair<Object, float>(obj, at)); }

		internal static void DestroyNow(Object obj)
		{
			if (obj is GameObject go)
			{
				foreach (Behaviour b in Behaviours(go).Where(b => b.isActiveAndEnabled)) Send(b, "OnDisable");
				foreach (GameObject g in Tree(go).ToList())
				{
					foreach (Component c in g.components) { Send(c, "OnDestroy"); c.destroyed = true; }
					g.destroyed = true;
					objects.Remove(g);
				}
				StopCoroutines(go);
				if (go.transform.parentValue != null) go.transform.parentValue.children.Remove(go.transform);
			}
			else if (obj is Component c && !(c is Transform))
			{
				if (c is Behaviour b && b.isActiveAndEnabled) Send(b, "OnDisable");
				Send(c, "OnDestroy");
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			}
			else if (!(obj is Transform)) obj.destroyed = true;
		}

		/// <summary>Instantiate: copies the whole hierarchy and points the copy's references inside it at the copy.</summary>
		internal static T Clone<T>(T original, Transform parent) where T : Object
		{
			GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(source, map);
			copy.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map.ToList())
				if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
			if (parent) copy.transform.SetParent(parent, false);
			// Only behaviours that are active and enabled get Awake and OnEnable here, so a
			// disabled script on an active object gets no Awake; Unity calls Awake on such a
			// script anyway.
			foreach (Behaviour b in Behaviours(copy).Where(b => b.isActiveAndEnabled)) Enable(b);
			return (T)map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.activeSelfValue = source.activeSelfValue;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			if (source.transform is RectTransform rect) ((RectTransform)copy.transform).sizeDelta = rect.sizeDelta;
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (Component c in source.components.Where(c => !(c is Transform)))
				map[c] = Attach(copy, c.GetType());
			foreach (Transform child in source.transform)
				CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
			return copy;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
			{
				bool engineType = t.Assembly == typeof(Engine).Assembly || t.Assembly.GetName().Name.StartsWith("FluffyUnderware");
				foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (engineType || f.IsPublic || f.IsDefined(typeof(SerializeField)))
						f.SetValue(to, MapValue(f.GetValue(from), map));
			}
			if (to is Behaviour b) b.started = false;
		}

		static object MapValue(object value, Dictionary<Object, Object> map)
		{
			Object mapped;
			if (value is Object o) return (object)o != null && map.TryGetValue(o, out mapped) ? mapped : value;
			if (value is Array array)
			{
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(MapValue(array.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(MapValue(item, map));
				return copy;
			}
			if (value is ICloneable cloneable && !(value is string)) return cloneable.Clone();
			// Any other reference, such as an object of a plain serializable class or a
			// dictionary, is shared between original and copy here, whereas Unity's Instantiate
			// gives the copy its own instance of a serialized one.
			return value;
		}
	}
}
