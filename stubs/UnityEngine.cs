// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement), which these machines
// lack: a plain object model with Unity's lifecycle order and a frame loop that the host program
// drives, so that the game's scripts run as they do in a player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}

	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header)
		{
		}
	}

	public class Object
	{
		public string name;
		internal bool m_destroyed;

		// As in Unity, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b)
		{
			bool aliveA = !(a is null) && !a.m_destroyed, aliveB = !(b is null) && !b.m_destroyed;
			return aliveA || aliveB ? ReferenceEquals(a, b) : true;
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return base.Equals(other);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Destroys the object and its children at once, after OnDisable.
		/// </summary>
		public static void Destroy(GameObject obj)
		{
			// The object and its children are destroyed at once and no OnDestroy is sent. Unity
			// instead destroys at the end of the current frame and sends OnDestroy.
			if(obj.activeInHierarchy)
				Engine.Activate(obj, false);
			Engine.Kill(obj);
			obj.transform.SetParent(null);
		}

		public static void DontDestroyOnLoad(GameObject target)
		{
			target.m_keep = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach(GameObject go in Engine.s_objects)
				if(go.activeInHierarchy && go.GetComponent(typeof(T)) is T found)
					return found;
			return null;
		}

		/// <summary>
		/// Copies the object and its components (not its children) under parent.
		/// </summary>
		public static GameObject Instantiate(GameObject original, Transform parent)
		{
			// The clone keeps the original's name, where Unity appends "(Clone)". Each component
			// is also a shallow copy of every field, sharing arrays and lists with the original,
			// whereas Unity copies only serialized fields into new arrays.
			GameObject clone = new GameObject(original.name, original.transform.GetType());
			clone.m_active = original.m_active;
			clone.transform.SetParent(parent);
			foreach(Component c in original.m_components)
				if(!(c is Transform))
					clone.Attach((Component)c.MemberwiseClone());
			return clone;
		}
	}

	public class GameObject : Object
	{
		internal List<Component> m_components = new List<Component>();
		internal bool m_active = true, m_keep;
		public string tag = "Untagged";

		public Transform transform { get; private set; }

		public GameObject(string name = "GameObject", params Type[] components)
		{
			this.name = name;
			Engine.s_objects.Add(this);
			Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
			transform = (Transform)Activator.CreateInstance(transformType);
			Attach(transform);
			foreach(Type t in components)
				if(t != transformType)
					AddComponent(t);
		}

		public bool activeSelf
		{
			get { return m_active; }
		}

		public bool activeInHierarchy
		{
			get { return m_active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if(m_active == value)
				return;
			bool was = activeInHierarchy;
			m_active = value;
			if(was != activeInHierarchy)
				Engine.Activate(this, !was);
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			Attach(c);
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			return m_components.Find(type.IsInstanceOfType);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		internal void Attach(Component c)
		{
			c.m_gameObject = this;
			m_components.Add(c);
			if(activeInHierarchy)
				Engine.Enable(c, true);
		}
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public Transform transform
		{
			get { return m_gameObject.transform; }
		}

		public string tag
		{
			get { return m_gameObject.tag; }
		}

		public T GetComponent<T>()
		{
			return m_gameObject.GetComponent<T>();
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool m_awoken, m_started;

		// Calls a message method such as Awake or Update, public or not, if the script has one.
		internal void Send(string message, params object[] args)
		{
			MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			method?.Invoke(this, method.GetParameters().Length == 0 ? null : args);
		}

		public void StartCoroutine(IEnumerator routine)
		{
			// Unity refuses to start a coroutine on an inactive object and logs an error. Here the
			// coroutine runs to its first yield and is dropped in the next frame.
			Engine.StartRoutine(this, routine);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine.Repeat(this, methodName, time, repeatRate);
		}
	}

	/// <summary>
	/// Keeps its local position and scale when reparented. An inactive child still counts in
	/// childCount, as in Unity.
	/// </summary>
	public class Transform : Component
	{
		internal List<Transform> m_children = new List<Transform>();

		public Transform parent { get; private set; }
		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;

		public Vector3 position
		{
			// Sums local positions only, whereas Unity also applies each parent's rotation and
			// scale.
			get { return parent is null ? localPosition : parent.position + localPosition; }
		}

		public int childCount
		{
			get { return m_children.Count; }
		}

		public Transform GetChild(int index)
		{
			return m_children[index];
		}

		public void SetParent(Transform newParent)
		{
			// Unity's one-argument SetParent keeps the world position and adjusts localPosition
			// instead.
			parent?.m_children.Remove(this);
			parent = newParent;
			newParent?.m_children.Add(this);
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get; set; }
	}

	/// <summary>
	/// The player loop, driven by the host: scene loads between frames, then Start before a
	/// behaviour's first Update, Update, InvokeRepeating, coroutines and tweens.
	/// </summary>
	public static class Engine
	{
		class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float at, rate;
		}

		class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator steps;
			public float at;
			public int frame;
		}

		internal static List<GameObject> s_objects = new List<GameObject>();
		static List<Invocation> s_invocations = new List<Invocation>();
		static List<Routine> s_routines = new List<Routine>();
		internal static string s_nextScene;

		/// <summary>
		/// Sends no FixedUpdate or LateUpdate. A MonoBehaviour here has no enabled flag, so every
		/// script on an active object gets Update, unlike Unity, which skips disabled ones.
		/// </summary>
		public static void Frame(float deltaTime)
		{
			if(s_nextScene != null)
			{
				string scene = s_nextScene;
				s_nextScene = null;
				DestroyRoots(false);
				SceneManager.builder(scene);
			}
			Time.frameCount++;
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Time.timeSinceLevelLoad += deltaTime;
			foreach(MonoBehaviour b in Behaviours())
				if(Runs(b) && !b.m_started)
				{
					b.m_started = true;
					b.Send("Start");
				}
			foreach(MonoBehaviour b in Behaviours())
				if(Runs(b) && b.m_started)
					b.Send("Update");
			foreach(Invocation call in s_invocations.ToArray())
			{
				if(call.owner.m_destroyed)
					s_invocations.Remove(call);
				else if(Time.time >= call.at)
				{
					call.at += call.rate;
					call.owner.Send(call.method);
				}
			}
			foreach(Routine routine in s_routines.ToArray())
			{
				if(!Runs(routine.owner))
					s_routines.Remove(routine);
				else if(Time.frameCount > routine.frame && Time.time >= routine.at)
					Step(routine);
			}
			LeanTween.Update(deltaTime);
		}

		/// <summary>
		/// Sends a message such as OnApplicationPause or OnApplicationQuit to every running script.
		/// </summary>
		public static void Broadcast(string message, params object[] args)
		{
			foreach(MonoBehaviour b in Behaviours())
				if(Runs(b))
					b.Send(message, args);
		}

		/// <summary>
		/// Destroys every object, those kept across scene loads too, for a fresh start.
		/// </summary>
		public static void Reset()
		{
			s_nextScene = null;
			DestroyRoots(true);
		}

		static void DestroyRoots(bool all)
		{
			foreach(GameObject go in s_objects.ToArray())
				if(go.transform.parent is null && (all || !go.m_keep))
					Object.Destroy(go);
			Time.timeSinceLevelLoad = 0;
		}

		static List<MonoBehaviour> Behaviours()
		{
			return s_objects.SelectMany(go => go.m_components).OfType<MonoBehaviour>().ToList();
		}

		static bool Runs(MonoBehaviour b)
		{
			return !b.m_destroyed && b.gameObject.activeInHierarchy;
		}

		internal static void Enable(Component c, bool on)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if(b is null)
				return;
			if(on && !b.m_awoken)
			{
				b.m_awoken = true;
				b.Send("Awake");
			}
			b.Send(on ? "OnEnable" : "OnDisable");
		}

		internal static void Activate(GameObject go, bool on)
		{
			foreach(Component c in go.m_components.ToArray())
				Enable(c, on);
			foreach(Transform child in go.transform.m_children.ToArray())
				if(child.gameObject.m_active)
					Activate(child.gameObject, on);
		}

		internal static void Kill(GameObject go)
		{
			foreach(Transform child in go.transform.m_children)
				Kill(child.gameObject);
			go.m_destroyed = true;
			foreach(Component c in go.m_components)
				c.m_destroyed = true;
			s_objects.Remove(go);
		}

		internal static void StartRoutine(MonoBehaviour owner, IEnumerator steps)
		{
			Routine routine = new Routine { owner = owner, steps = steps };
			s_routines.Add(routine);
			Step(routine);
		}

		static void Step(Routine routine)
		{
			if(!routine.steps.MoveNext())
			{
				s_routines.Remove(routine);
				return;
			}
			WaitForSeconds wait = routine.steps.Current as WaitForSeconds;
			routine.at = Time.time + (wait == null ? 0 : wait.m_seconds);
			routine.frame = Time.frameCount;
		}

		internal static void Repeat(MonoBehaviour owner, string method, float time, float rate)
		{
			s_invocations.Add(new Invocation { owner = owner, method = method, at = Time.time + time, rate = rate });
		}
	}

	public class WaitForSeconds
	{
		internal float m_seconds;

		public WaitForSeconds(float seconds)
		{
			m_seconds = seconds;
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float timeSinceLevelLoad { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	/// <summary>
	/// The pointer and keys, set by the host.
	/// </summary>
	public static class Input
	{
		public static Vector3 mousePosition;
		public static bool anyKeyDown;
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1080x1920, the design size that GameDefines.Deviation divides by, so Deviation
		/// is exactly 1 here; Unity reports the real screen.
		/// </summary>
		public static int width = 1080, height = 1920;
	}

	public static class Debug
	{
		/// <summary>
		/// False unless set, whereas Unity gives true in the Editor and in development builds.
		/// </summary>
		public static bool isDebugBuild;

		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}
	}

	public static class Application
	{
		public static string companyName = "Example Company", productName = "Example Game";
		public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", companyName, productName);

		public static void OpenURL(string url)
		{
			Debug.Log("[OpenURL] " + url);
		}
	}

	public class WWW
	{
		public static string EscapeURL(string s)
		{
			return System.Net.WebUtility.UrlEncode(s);
		}
	}

	/// <summary>
	/// Loads from the Resources folder beside the program: a table from &lt;path&gt;.json, which
	/// names its class in "type", or a Sprite where &lt;path&gt;.png exists. Else null.
	/// </summary>
	public static class Resources
	{
		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if(systemTypeInstance == typeof(Sprite))
				return File.Exists(file + ".png") ? new Sprite { name = Path.GetFileName(path) } : null;
			if(!File.Exists(file + ".json"))
				return null;
			string json = File.ReadAllText(file + ".json");
			string typeName = JsonDocument.Parse(json).RootElement.GetProperty("type").GetString();
			Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).First(t => t != null);
			Object asset = (Object)JsonSerializer.Deserialize(json, type, new JsonSerializerOptions { IncludeFields = true });
			return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
		}
	}

	/// <summary>
	/// Kept in a file under Application.persistentDataPath, written on each change.
	/// </summary>
	public static class PlayerPrefs
	{
		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
		}

		static Dictionary<string, string> Read()
		{
			if(!File.Exists(FilePath))
				return new Dictionary<string, string>();
			return File.ReadAllLines(FilePath).Select(line => line.Split('=', 2)).ToDictionary(pair => pair[0], pair => pair[1]);
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			string value;
			return Read().TryGetValue(key, out value) ? int.Parse(value) : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Dictionary<string, string> prefs = Read();
			prefs[key] = value.ToString();
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(FilePath, prefs.Select(pair => pair.Key + "=" + pair.Value));
		}
	}

	public static class Random
	{
		static System.Random s_random = new System.Random();

		/// <summary>
		/// A seed gives System.Random's sequence, not the one Unity's generator gives for that
		/// seed.
		/// </summary>
		public static void InitState(int seed)
		{
			s_random = new System.Random(seed);
		}

		public static int Range(int min, int max)
		{
			return s_random.Next(min, max);
		}
	}

	public static class Mathf
	{
		public static int Abs(int value)
		{
			return Math.Abs(value);
		}

		public static float Pow(float f, float p)
		{
			return (float)Math.Pow(f, p);
		}
	}

	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero
		{
			get { return new Vector2(0, 0); }
		}

		public float sqrMagnitude
		{
			get { return x * x + y * y; }
		}

		public static float Distance(Vector2 a, Vector2 b)
		{
			return (float)Math.Sqrt((a - b).sqrMagnitude);
		}

		public static Vector2 operator -(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x - b.x, a.y - b.y);
		}

		public static implicit operator Vector2(Vector3 v)
		{
			return new Vector2(v.x, v.y);
		}

		public static implicit operator Vector3(Vector2 v)
		{
			return new Vector3(v.x, v.y, 0);
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero
		{
			get { return new Vector3(0, 0, 0); }
		}

		public static Vector3 one
		{
			get { return new Vector3(1, 1, 1); }
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator *(Vector3 a, float d)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a = 1)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white
		{
			get { return new Color(1, 1, 1); }
		}
	}

	public class ScriptableObject : Object
	{
	}

	public class TextAsset : Object
	{
	}

	public class Sprite : Object
	{
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Component
	{
		public AudioClip clip;

		public void Play()
		{
			Debug.Log("[sound] play " + clip.name);
		}

		public void Stop()
		{
			Debug.Log("[sound] stop " + clip.name);
		}

		public void PlayOneShot(AudioClip oneShot)
		{
			Debug.Log("[sound] " + oneShot.name);
		}
	}

	public class SpriteRenderer : Component
	{
		public Sprite sprite;
		public Color color = Color.white;
		public int sortingOrder;
	}

	/// <summary>
	/// An orthographic camera, centred on its position.
	/// </summary>
	public class Camera : MonoBehaviour
	{
		public float orthographicSize = 5;

		/// <summary>
		/// Returns the first active Camera whatever its tag, whereas Unity returns the first
		/// enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main
		{
			get { return Object.FindObjectOfType<Camera>(); }
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float unit = 2 * orthographicSize / Screen.height;
			return transform.position + new Vector3((position.x - Screen.width / 2f) * unit, (position.y - Screen.height / 2f) * unit, position.z);
		}
	}

	/// <summary>
	/// A screen-space overlay canvas: its position is in screen pixels.
	/// </summary>
	public class Canvas : MonoBehaviour
	{
		public Camera worldCamera { get; set; }
	}

	public static class RectTransformUtility
	{
		/// <summary>
		/// Ignores the camera, pivot, rotation and scale, and always returns true. Unity maps
		/// through the camera and returns false when the point misses the rectangle's plane.
		/// </summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = screenPoint - (Vector2)rect.position;
			return true;
		}
	}

	public class Collider2D : Component
	{
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = new Vector2(1, 1);
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }

		public static implicit operator bool(RaycastHit2D hit)
		{
			return !(hit.collider is null);
		}
	}

	public static class Physics2D
	{
		/// <summary>
		/// With a zero direction, as the game casts, a point test against each active box.
		/// </summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
		{
			// Box sizes are not multiplied by the object's scale and rotation is ignored, unlike
			// Unity's colliders. The first box in creation order wins.
			foreach(GameObject go in Engine.s_objects)
			{
				BoxCollider2D box = go.GetComponent<BoxCollider2D>();
				if(box is null || !go.activeInHierarchy)
					continue;
				Vector2 offset = origin - (Vector2)go.transform.position;
				if(Math.Abs(offset.x) <= box.size.x / 2 && Math.Abs(offset.y) <= box.size.y / 2)
					return new RaycastHit2D { collider = box };
			}
			return new RaycastHit2D();
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>
		/// Set by the host: builds the named scene's objects, as Unity does from a scene file.
		/// </summary>
		public static Action<string> builder;

		/// <summary>
		/// At the start of the next frame, destroys all not kept by DontDestroyOnLoad and builds
		/// the scene.
		/// </summary>
		public static void LoadScene(string sceneName)
		{
			Engine.s_nextScene = sceneName;
		}
	}
}
