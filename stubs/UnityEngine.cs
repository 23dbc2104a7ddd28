// Stand-in for the Unity engine (UnityEngine): only the members that the scripts in src/, the start
// and the tests call, as plain as lets the code run. Frame calls are played through
// GameObject.SendMessage; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class Object
	{
		private string m_name = string.Empty;
		internal bool m_destroyed;

		public virtual string name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		/// <summary>
		/// Only this conversion sees a destroyed object; == null stays false for it here, unlike
		/// Unity, whose == also treats a destroyed object as null.
		/// </summary>
		public static implicit operator bool(Object obj)
		{
			return obj != null && !obj.m_destroyed;
		}

		/// <summary>
		/// Destroy acts at once here, unlike Unity, which destroys at the end of the frame.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj == null)
				return;
			obj.m_destroyed = true;
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if (go != null)
				go.transform.parent = null;
			else if (component != null)
				component.gameObject.m_components.Remove(component);
		}

		/// <summary>
		/// An empty body: there are no scene loads here for an object to survive.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj)
		{
		}

		/// <summary>A deep copy of a GameObject with its children and components.</summary>
		public static Object Instantiate(Object original)
		{
			// Only a GameObject can be copied here, since any other Object fails the cast;
			// component fields are copied shallowly and no Awake runs, unlike Unity, which calls
			// Awake on the new active objects.
			return ((GameObject)original).Copy();
		}

		internal Object Clone()
		{
			return (Object)MemberwiseClone();
		}
	}

	public class GameObject : Object
	{
		internal List<Component> m_components = new List<Component>();
		private bool m_active = true;

		public GameObject(string name)
		{
			this.name = name;
			Transform transform = new Transform();
			transform.m_gameObject = this;
			m_components.Add(transform);
		}

		public Transform transform
		{
			get { return (Transform)m_components[0]; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return m_active; }
		}

		/// <summary>
		/// No OnEnable or OnDisable is sent here, unlike Unity.
		/// </summary>
		public void SetActive(bool value)
		{
			m_active = value;
		}

		/// <summary>Adds a new component and calls its Awake, as Unity does.</summary>
		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.m_gameObject = this;
			m_components.Add(component);
			component.Call("Awake");
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			foreach (Component component in m_components)
			{
				if (component is T)
					return (T)component;
			}
			return null;
		}

		/// <summary>The object's own components first, then its children depth first; inactive
		/// objects only when includeInactive is set.</summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			List<T> result = new List<T>();
			Collect(result, includeInactive);
			return result.ToArray();
		}

		private void Collect<T>(List<T> result, bool includeInactive) where T : Component
		{
			if (!m_active && !includeInactive)
				return;
			foreach (Component component in m_components)
			{
				if (component is T)
					result.Add((T)component);
			}
			foreach (Transform child in transform.m_children)
				child.gameObject.Collect(result, includeInactive);
		}

		/// <summary>Calls the named method, private ones too, on each component.</summary>
		public void SendMessage(string methodName)
		{
			// A component without the method is skipped silently here, while Unity by default logs
			// an error when no component receives the message.
			foreach (Component component in m_components.ToArray())
				component.Call(methodName);
		}

		internal GameObject Copy()
		{
			GameObject copy = new GameObject(name);
			copy.m_active = m_active;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localScale = transform.localScale;
			foreach (Component component in m_components)
			{
				if (component is Transform)
					continue;
				Component clone = (Component)component.Clone();
				clone.m_gameObject = copy;
				copy.m_components.Add(clone);
			}
			foreach (Transform child in transform.m_children)
				child.gameObject.Copy().transform.parent = copy.transform;
			return copy;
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

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public override string name
		{
			get { return m_gameObject.name; }
			set { m_gameObject.name = value; }
		}

		public T GetComponent<T>() where T : Component
		{
			return m_gameObject.GetComponent<T>();
		}

		internal void Call(string methodName)
		{
			MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (method != null)
				method.Invoke(this, null);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class Transform : Component
	{
		internal Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero;
		public Vector3 localScale = Vector3.one;

		/// <summary>Setting it keeps localPosition.</summary>
		public Transform parent
		{
			get { return m_parent; }
			// Unity's setter keeps the world position and changes localPosition; this one moves
			// the object along with its new parent.
			set
			{
				if (m_parent != null)
					m_parent.m_children.Remove(this);
				m_parent = value;
				if (value != null)
					value.m_children.Add(this);
			}
		}

		public Vector3 position
		{
			// Only positions are added up here; Unity also applies the parents' rotation and
			// scale.
			get { return m_parent == null ? localPosition : m_parent.position + localPosition; }
			set { localPosition = m_parent == null ? value : value - m_parent.position; }
		}

		public Transform FindChild(string name)
		{
			foreach (Transform child in m_children)
			{
				if (child.name == name)
					return child;
			}
			return null;
		}
	}

	public enum CameraClearFlags
	{
		Skybox = 1,
		Depth = 3,
	}

	public class Camera : Behaviour
	{
		public float depth;
		public int cullingMask = -1;
		public Color backgroundColor;
		public float orthographicSize = 5f;
		public bool orthographic;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool useOcclusionCulling = true;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
	}

	public class BoxCollider : Component
	{
		public Vector3 size = Vector3.one;
	}

	public class Renderer : Component
	{
		public Material material;
	}

	/// <summary>Keeps texture offsets by property name; a property exists once an offset is set.</summary>
	public class Material : Object
	{
		private Dictionary<string, Vector2> m_offsets = new Dictionary<string, Vector2>();

		public bool HasProperty(string propertyName)
		{
			return m_offsets.ContainsKey(propertyName);
		}

		public Vector2 GetTextureOffset(string propertyName)
		{
			Vector2 offset;
			m_offsets.TryGetValue(propertyName, out offset);
			return offset;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			m_offsets[propertyName] = offset;
		}
	}

	public class Texture : Object
	{
	}

	public class TextAsset : Object
	{
		public byte[] bytes;

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}
	}

	/// <summary>Loads from the Resources folder beside the program: a ".prefab" file is a GameObject
	/// written one object a line, indented two spaces under its parent, as "name : Component ...";
	/// any other file is a TextAsset.</summary>
	public static class Resources
	{
		public static Object Load(string path)
		{
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
			string[] files = Directory.GetFiles(folder, path + ".*");
			if (files.Length == 0)
				return null;
			if (files[0].EndsWith(".prefab"))
				return LoadPrefab(File.ReadAllLines(files[0]));
			TextAsset asset = new TextAsset();
			asset.name = path;
			asset.bytes = File.ReadAllBytes(files[0]);
			return asset;
		}

		private static GameObject LoadPrefab(string[] lines)
		{
			List<GameObject> stack = new List<GameObject>();
			foreach (string line in lines)
			{
				string row = line.Trim();
				if (row.Length == 0)
					continue;
				int depth = (line.Length - line.TrimStart().Length) / 2;
				string[] parts = row.Split(':');
				GameObject go = new GameObject(parts[0].Trim());
				if (parts.Length > 1)
				{
					foreach (string type in parts[1].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
						AddComponent(go, type);
				}
				stack.RemoveRange(depth, stack.Count - depth);
				if (depth > 0)
					go.transform.parent = stack[depth - 1].transform;
				stack.Add(go);
			}
			return stack[0];
		}

		private static void AddComponent(GameObject go, string typeName)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(typeName);
				if (type != null && type.IsSubclassOf(typeof(Component)))
				{
					Component component = (Component)Activator.CreateInstance(type);
					component.m_gameObject = go;
					go.m_components.Add(component);
					return;
				}
			}
			throw new Exception("Unknown component " + typeName);
		}
	}

	public enum RuntimePlatform
	{
		WindowsEditor = 7,
		Android = 11,
	}

	public static class Application
	{
		private static string ms_persistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
		private static string ms_streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

		/// <summary>
		/// This and the two paths below can be set here, though Unity's are read-only; the tests
		/// point them at fresh folders.
		/// </summary>
		public static RuntimePlatform platform = RuntimePlatform.WindowsEditor;

		/// <summary>Raised by Quit.</summary>
		public static event Action quitting;

		public static string persistentDataPath
		{
			get { Directory.CreateDirectory(ms_persistentDataPath); return ms_persistentDataPath; }
			set { ms_persistentDataPath = value; }
		}

		public static string streamingAssetsPath
		{
			get { Directory.CreateDirectory(ms_streamingAssetsPath); return ms_streamingAssetsPath; }
			set { ms_streamingAssetsPath = value; }
		}

		public static void Quit()
		{
			// Quit only raises quitting here and the program goes on running, whereas Unity closes
			// the player.
			if (quitting != null)
				quitting();
		}
	}

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;
	}

	public static class Time
	{
		/// <summary>
		/// Fixed values, where Unity measures each frame.
		/// </summary>
		public static float deltaTime = 1f / 60f;
		public static float fixedDeltaTime = 0.02f;
	}

	public static class Mathf
	{
		public static float Abs(float f)
		{
			return Math.Abs(f);
		}
	}

	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero
		{
			get { return new Vector3(0f, 0f, 0f); }
		}

		public static Vector3 one
		{
			get { return new Vector3(1f, 1f, 1f); }
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}
	}

	public struct Vector4
	{
		public static Vector4 zero
		{
			get { return new Vector4(); }
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white
		{
			get { return new Color(1f, 1f, 1f, 1f); }
		}

		public static Color grey
		{
			get { return new Color(0.5f, 0.5f, 0.5f, 1f); }
		}
	}

	/// <summary>Writes to the console.</summary>
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}
	}

	/// <summary>Real HTTP through System.Net.Http: a GET for a url, a POST for a url and a form.
	/// error is set on a failure or an answer that is not 2xx.</summary>
	public class WWW
	{
		private static HttpClient ms_client = new HttpClient();
		private Task m_task;
		private byte[] m_bytes;
		private string m_error;

		public WWW(string url)
		{
			m_task = Send(new HttpRequestMessage(HttpMethod.Get, url));
		}

		public WWW(string url, WWWForm form)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
			request.Content = form.m_content;
			m_task = Send(request);
		}

		private async Task Send(HttpRequestMessage request)
		{
			try
			{
				HttpResponseMessage response = await ms_client.SendAsync(request);
				m_bytes = await response.Content.ReadAsByteArrayAsync();
				if (!response.IsSuccessStatusCode)
					m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception ex)
			{
				m_error = ex.Message;
			}
		}

		public bool isDone
		{
			get { return m_task.IsCompleted; }
		}

		public string error
		{
			get { return m_error; }
		}

		public byte[] bytes
		{
			get { return m_bytes; }
		}
	}

	/// <summary>Sent as multipart/form-data.</summary>
	public class WWWForm
	{
		internal MultipartFormDataContent m_content = new MultipartFormDataContent();

		public void AddField(string fieldName, string value)
		{
			m_content.Add(new StringContent(value), fieldName);
		}

		public void AddBinaryData(string fieldName, byte[] contents)
		{
			m_content.Add(new ByteArrayContent(contents), fieldName, fieldName + ".dat");
		}
	}

	/// <summary>Stands for Unity's Java bridge and the device's Java classes in one: every Call and
	/// CallStatic is logged and kept in calls; a typed call is answered from answers, keyed
	/// "class.method", and throws when it has no answer, as a failing Java call would.</summary>
	public class AndroidJavaObject
	{
		public static List<string> calls = new List<string>();
		public static Dictionary<string, object> answers = new Dictionary<string, object>();
		private string m_className;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_className = className;
		}

		public void Call(string methodName, params object[] args)
		{
			Record("Call", methodName, args);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Record("CallStatic", methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			string key = Record("CallStatic", methodName, args);
			object answer;
			if (!answers.TryGetValue(key, out answer))
				throw new Exception("Java call failed: " + key);
			return (T)answer;
		}

		private string Record(string kind, string methodName, object[] args)
		{
			string key = m_className + "." + methodName;
			string call = kind + " " + key + "(" + string.Join(", ", args) + ")";
			Console.WriteLine("AndroidJavaObject: " + call);
			calls.Add(call);
			return key;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute
	{
	}
}
