// Stand-in for the Unity engine's scripting API (UnityEngine), which no registry serves: only the
// members that src/ calls, plus what the frame loop in Engine.cs and the start program need.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private string _name;

		public virtual string name { get { return _name; } set { _name = value; } }

		/// <summary>
		/// Copies the object's GameObject with its components and children; the copy joins the scene.
		/// As in Unity, a component's constructor may not instantiate.
		/// </summary>
		public static Object Instantiate(Object original)
		{
			foreach (System.Diagnostics.StackFrame frame in new System.Diagnostics.StackTrace().GetFrames())
			{
				if (frame.GetMethod() is System.Reflection.ConstructorInfo && typeof(Component).IsAssignableFrom(frame.GetMethod().DeclaringType))
				{
					throw new InvalidOperationException("Instantiate is not allowed to be called from a MonoBehaviour constructor");
				}
			}
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			GameObject copy = source.Copy();
			Engine.Roots.Add(copy);
			if (original is GameObject)
			{
				return copy;
			}
			return copy.GetComponent(original.GetType());
		}

		internal Object Clone()
		{
			return (Object)MemberwiseClone();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// Setting enabled calls no OnEnable or OnDisable here, unlike Unity.
		/// </summary>
		public bool enabled { get; set; } = true;
		internal bool started;
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class Collider2D : Behaviour
	{
		/// <summary>
		/// The box around the object's position that overlaps other colliders.
		/// </summary>
		public Vector2 size;
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();

		public Transform transform { get; private set; }

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
		}

		public T GetComponent<T>()
		{
			foreach (Component component in components)
			{
				if (component is T found)
				{
					return found;
				}
			}
			return default(T);
		}

		internal Component GetComponent(Type type)
		{
			return components.Find(type.IsInstanceOfType);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			// Unlike Unity, adding a component calls no Awake; Start comes later, from Engine.
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		internal GameObject Copy()
		{
			// The copy keeps the source's name; Unity's Instantiate names it with "(Clone)"
			// appended.
			GameObject copy = new GameObject(name);
			copy.transform.position = transform.position;
			foreach (Component component in components)
			{
				if (component != transform)
				{
					Component clone = (Component)component.Clone();
					clone.gameObject = copy;
					copy.components.Add(clone);
				}
			}
			foreach (Transform child in transform.children)
			{
				child.gameObject.Copy().transform.parent = copy.transform;
			}
			return copy;
		}
	}

	public class Transform : Component
	{
		private Transform _parent;
		private Vector3 _localPosition;
		internal readonly List<Transform> children = new List<Transform>();

		/// <summary>
		/// World position; children keep their offset from the parent and move with it.
		/// </summary>
		public Vector3 position
		{
			// Only the parents' offsets are added, whereas Unity also applies their rotation and
			// scale.
			get
			{
				if (_parent == null)
				{
					return _localPosition;
				}
				Vector3 origin = _parent.position;
				return new Vector3(origin.x + _localPosition.x, origin.y + _localPosition.y, origin.z + _localPosition.z);
			}
			set
			{
				Vector3 origin = _parent == null ? Vector3.zero : _parent.position;
				_localPosition = new Vector3(value.x - origin.x, value.y - origin.y, value.z - origin.z);
			}
		}

		public Transform parent
		{
			get { return _parent; }
			set
			{
				Vector3 world = position;
				_parent?.children.Remove(this);
				_parent = value;
				_parent?.children.Add(this);
				position = world;
			}
		}

		public Transform FindChild(string name)
		{
			return children.Find(child => child.name == name);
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
		public static readonly Vector3 zero = new Vector3(0f, 0f, 0f);

		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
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

		public override bool Equals(object other)
		{
			return other is Color color && r == color.r && g == color.g && b == color.b && a == color.a;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(r, g, b, a);
		}
	}

	public enum KeyCode { A, D, E, W, Space, Escape }

	public static class Time
	{
		/// <summary>
		/// Derived from Engine.Frame, so it restarts at 0 on Engine.Begin, whereas Unity's counts
		/// from startup.
		/// </summary>
		public static float time { get { return (float)(Engine.Frame * 0.02); } }
		public static float fixedDeltaTime { get { return 0.02f; } }
	}

	/// <summary>
	/// Keys held by the start program; Engine.Step turns them into this frame's downs and ups.
	/// </summary>
	public static class Input
	{
		private static HashSet<KeyCode> _held = new HashSet<KeyCode>();
		private static HashSet<KeyCode> _now = new HashSet<KeyCode>();
		private static HashSet<KeyCode> _before = new HashSet<KeyCode>();

		public static void Hold(IEnumerable<KeyCode> keys)
		{
			_held = new HashSet<KeyCode>(keys);
		}

		internal static void NextFrame()
		{
			_before = _now;
			_now = new HashSet<KeyCode>(_held);
		}

		public static bool GetKey(KeyCode key)
		{
			return _now.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return _now.Contains(key) && !_before.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return !_now.Contains(key) && _before.Contains(key);
		}
	}

	public static class Mathf
	{
		public static float Abs(float value)
		{
			return Math.Abs(value);
		}
	}

	public static class Application
	{
		public static bool QuitRequested { get; internal set; }

		/// <summary>
		/// Scene n takes the current one's place when the frame ends.
		/// </summary>
		public static void LoadLevel(int index)
		{
			Engine.PendingScene = index;
		}

		public static void Quit()
		{
			// Only sets a flag that the start program polls; in Unity a built player quits.
			QuitRequested = true;
		}
	}
}
