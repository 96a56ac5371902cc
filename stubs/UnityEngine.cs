// Stand-in for the Unity engine: the members the level's scripts call, and Engine, a small frame loop in place of Unity's player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static int frameCount;
		public static object sceneAsked;

		public static void Clear()
		{
			objects.Clear();
			sceneAsked = null;
		}

		public static void Start()
		{
			Send("Awake");
			Send("Start");
		}

		public static void Run(float seconds)
		{
			for (int frame = Mathf.RoundToInt(seconds / 0.02f); frame > 0 && sceneAsked == null; frame--)
			{
				frameCount++;
				Time.deltaTime = 0.02f * Time.timeScale;
				Time.time += Time.deltaTime;
				Send("FixedUpdate");
				Send("Update");
				foreach (MonoBehaviour behaviour in Object.FindObjectsOfType(typeof(MonoBehaviour))) behaviour.RunDue();
				Send("LateUpdate");
				foreach (Rigidbody body in Object.FindObjectsOfType(typeof(Rigidbody)))
					body.transform.position += body.velocity * Time.deltaTime;
			}
		}

		static void Send(string message)
		{
			foreach (MonoBehaviour behaviour in Object.FindObjectsOfType(typeof(MonoBehaviour)))
				if (behaviour.enabled) behaviour.GetType().GetMethod(message, MonoBehaviour.anyInstance, null, Type.EmptyTypes, null)?.Invoke(behaviour, null);
		}
	}

	public class Object
	{
		public string name;

		/// <summary>
		/// Unlike Unity, Instantiate here calls no Awake or Start on the copy.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject copy = Copy((GameObject)original);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}

		static GameObject Copy(GameObject original)
		{
			GameObject copy = new GameObject(original.name);
			copy.transform.position = original.transform.position;
			copy.transform.rotation = original.transform.rotation;
			foreach (Component component in original.components)
				if (!(component is Transform)) copy.components.Add(component.CopyTo(copy));
			foreach (Transform child in original.transform) Copy(child.gameObject).transform.parent = copy.transform;
			return copy;
		}

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectsOfType(type).FirstOrDefault();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return Engine.objects.ToArray().SelectMany(o => o.components).Where(type.IsInstanceOfType).ToArray();
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		public Transform transform;

		public GameObject(string name)
		{
			this.name = name;
			Engine.objects.Add(this);
			transform = AddComponent<Transform>();
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public T AddComponent<T>() where T : Component, new()
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			return component;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		internal virtual Component CopyTo(GameObject owner)
		{
			Component copy = (Component)MemberwiseClone();
			copy.gameObject = owner;
			return copy;
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal const BindingFlags anyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		class Routine
		{
			public IEnumerator body;
			public string name;
			public int frame;
			public float resumeAt;
		}

		List<Routine> routines = new List<Routine>();
		List<KeyValuePair<string, float>> invokes = new List<KeyValuePair<string, float>>();

		/// <summary>
		/// Returns nothing in this stub, unlike Unity, which returns a Coroutine.
		/// </summary>
		public void StartCoroutine(IEnumerator routine)
		{
			Begin(new Routine { body = routine });
		}

		public void StartCoroutine(string methodName)
		{
			Begin(new Routine { body = (IEnumerator)Call(methodName), name = methodName });
		}

		public void StopCoroutine(string methodName)
		{
			routines.RemoveAll(r => r.name == methodName);
		}

		public void Invoke(string methodName, float time)
		{
			invokes.Add(new KeyValuePair<string, float>(methodName, Time.time + time));
		}

		void Begin(Routine routine)
		{
			routines.Add(routine);
			Resume(routine);
		}

		void Resume(Routine routine)
		{
			if (!routine.body.MoveNext())
			{
				routines.Remove(routine);
				return;
			}
			WaitForSeconds wait = routine.body.Current as WaitForSeconds;
			routine.frame = Engine.frameCount;
			routine.resumeAt = Time.time + (wait == null ? 0 : wait.seconds);
		}

		internal void RunDue()
		{
			foreach (KeyValuePair<string, float> due in invokes.Where(i => i.Value <= Time.time).ToList())
			{
				invokes.Remove(due);
				Call(due.Key);
			}
			foreach (Routine routine in routines.ToArray())
				if (routines.Contains(routine) && routine.frame < Engine.frameCount && routine.resumeAt <= Time.time) Resume(routine);
		}

		object Call(string methodName)
		{
			return GetType().GetMethod(methodName, anyInstance).Invoke(this, null);
		}

		internal override Component CopyTo(GameObject owner)
		{
			MonoBehaviour copy = (MonoBehaviour)base.CopyTo(owner);
			copy.routines = new List<Routine>();
			copy.invokes = new List<KeyValuePair<string, float>>();
			return copy;
		}
	}

	public class Transform : Component, IEnumerable
	{
		List<Transform> children = new List<Transform>();
		Transform parentTransform;
		/// <summary>
		/// Position and rotation here are plain fields, so children do not move with their parent,
		/// unlike in Unity.
		/// </summary>
		public Vector3 position;
		public Quaternion rotation;

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation.eulerAngles = value; }
		}

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
			}
		}

		public Transform FindChild(string name)
		{
			return children.Find(child => child.gameObject.name == name);
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToList().GetEnumerator();
		}
	}

	/// <summary>
	/// This stub has no gravity, mass or collisions, and Engine.Run only moves the object by its
	/// velocity; Unity's Rigidbody falls under gravity by default.
	/// </summary>
	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
	}

	public struct WheelFrictionCurve
	{
		public float stiffness;
	}

	public class WheelCollider : Component
	{
		public WheelFrictionCurve forwardFriction;
		public WheelFrictionCurve sidewaysFriction;
		/// <summary>
		/// Always grounded in this stub, whereas Unity reports actual contact with the ground.
		/// </summary>
		public bool isGrounded = true;
	}

	public class Mesh
	{
		Vector3[] points = new Vector3[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])points.Clone(); }
			set { points = (Vector3[])value.Clone(); }
		}
	}

	public class MeshFilter : Component
	{
		public Mesh mesh = new Mesh();
	}

	/// <summary>
	/// Plays nothing and has no members, unlike Unity's AudioSource.
	/// </summary>
	public class AudioSource : Behaviour { }

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
	}

	public struct Quaternion
	{
		public Vector3 eulerAngles;
	}

	public struct Color
	{
		public float r, g, b;

		public Color(float r, float g, float b)
		{
			this.r = r;
			this.g = g;
			this.b = b;
		}

		public static Color grey { get { return new Color(0.5f, 0.5f, 0.5f); } }
		public static Color white { get { return new Color(1, 1, 1); } }
	}

	public static class Mathf
	{
		public const float Deg2Rad = (float)Math.PI / 180;

		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static float Clamp(float value, float min, float max) { return Math.Clamp(value, min, max); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }

		public static float LerpAngle(float a, float b, float t)
		{
			float delta = ((b - a) % 360 + 540) % 360 - 180;
			return a + delta * Clamp(t, 0, 1);
		}
	}

	public static class Time
	{
		public static float time;
		public static float deltaTime;
		public static float timeScale = 1;
	}

	public static class Random
	{
		static System.Random generator = new System.Random();

		public static int Range(int min, int max) { return generator.Next(min, max); }
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Values live only in memory for the run, unlike Unity, which saves them to disk.
		/// </summary>
		static Dictionary<string, object> prefs = new Dictionary<string, object>();

		public static int GetInt(string key, int defaultValue = 0) { return prefs.TryGetValue(key, out object value) && value is int number ? number : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return prefs.TryGetValue(key, out object value) && value is string text ? text : defaultValue; }
		public static void SetInt(string key, int value) { prefs[key] = value; }
		public static void SetString(string key, string value) { prefs[key] = value; }
		public static void DeleteAll() { prefs.Clear(); }
	}

	public static class Application
	{
		public static int loadedLevel;

		/// <summary>
		/// Prints the address instead of opening it as Unity does.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("Browser opens " + url); }
		/// <summary>
		/// Only records the index for Program to act on, whereas Unity loads the scene itself.
		/// </summary>
		public static void LoadLevel(int index) { Engine.sceneAsked = index; }

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			Engine.sceneAsked = levelName;
			return new AsyncOperation();
		}
	}

	public class WWW
	{
		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
	}

	/// <summary>
	/// Has no members, so progress or completion can't be read, unlike Unity's AsyncOperation.
	/// </summary>
	public class AsyncOperation { }

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
}
