// Stand-in for the Unity engine's player loop and scene loading: one frame per fixed step of
// 0.02 s, calling the scripts' private methods by name as Unity does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>
		/// Builds the root objects of scene n; set by the program that plays Unity's part.
		/// </summary>
		public static Func<int, List<GameObject>> SceneBuilder;
		public static List<GameObject> Roots = new List<GameObject>();
		public static int Frame { get; private set; }
		public static int Scene { get; private set; }
		internal static int PendingScene = -1;

		/// <summary>
		/// Starts over at frame 0 with scene n loaded.
		/// </summary>
		public static void Begin(int scene)
		{
			Frame = 0;
			PendingScene = -1;
			Application.QuitRequested = false;
			Input.Hold(new KeyCode[0]);
			Input.NextFrame();
			Input.NextFrame();
			Load(scene);
		}

		/// <summary>
		/// Every object in the scene, each parent before its children.
		/// </summary>
		public static List<GameObject> Objects()
		{
			List<GameObject> all = new List<GameObject>();
			foreach (GameObject root in Roots.ToArray())
			{
				if (root.transform.parent == null)
				{
					AddTree(root.transform, all);
				}
			}
			return all;
		}

		/// <summary>
		/// Runs one frame: Start where due, FixedUpdate, the triggers of overlapping colliders,
		/// Update, then LateUpdate, where animators and tweens advance.
		/// </summary>
		public static void Step()
		{
			Frame++;
			Input.NextFrame();
			StartAll();
			Call("FixedUpdate");
			List<Collider2D> colliders = new List<Collider2D>();
			foreach (GameObject gameObject in Objects())
			{
				Collider2D collider = gameObject.GetComponent<Collider2D>();
				if (collider != null && collider.enabled)
				{
					colliders.Add(collider);
				}
			}
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					if (Overlap(colliders[i], colliders[j]))
					{
						Send(colliders[i].gameObject, "OnTriggerStay2D", colliders[j]);
						Send(colliders[j].gameObject, "OnTriggerStay2D", colliders[i]);
					}
				}
			}
			Call("Update");
			Call("LateUpdate");
		}

		/// <summary>
		/// Ends the frame: a scene asked for by Application.LoadLevel takes the current one's place.
		/// </summary>
		public static bool EndFrame()
		{
			if (PendingScene < 0)
			{
				return false;
			}
			int scene = PendingScene;
			PendingScene = -1;
			Load(scene);
			return true;
		}

		/// <summary>
		/// Calls the named method, with its arguments, on every behaviour of the object that has it.
		/// </summary>
		public static void Send(GameObject gameObject, string method, params object[] arguments)
		{
			foreach (Component component in gameObject.components.ToArray())
			{
				Method(component.GetType(), method)?.Invoke(component, arguments);
			}
		}

		private static void Load(int scene)
		{
			Scene = scene;
			Roots = SceneBuilder(scene);
			StartAll();
		}

		private static void AddTree(Transform transform, List<GameObject> all)
		{
			all.Add(transform.gameObject);
			foreach (Transform child in transform.children.ToArray())
			{
				AddTree(child, all);
			}
		}

		private static void StartAll()
		{
			foreach (Behaviour behaviour in Behaviours())
			{
				Started(behaviour);
			}
		}

		private static void Call(string method)
		{
			foreach (Behaviour behaviour in Behaviours())
			{
				// One disabled earlier in this pass is skipped; one enabled during this frame
				// starts before its first step.
				if (behaviour.enabled)
				{
					Started(behaviour);
					Method(behaviour.GetType(), method)?.Invoke(behaviour, null);
				}
			}
		}

		private static void Started(Behaviour behaviour)
		{
			if (!behaviour.started)
			{
				behaviour.started = true;
				Method(behaviour.GetType(), "Start")?.Invoke(behaviour, null);
			}
		}

		private static List<Behaviour> Behaviours()
		{
			List<Behaviour> behaviours = new List<Behaviour>();
			foreach (GameObject gameObject in Objects())
			{
				foreach (Component component in gameObject.components.ToArray())
				{
					if (component is Behaviour behaviour && behaviour.enabled)
					{
						behaviours.Add(behaviour);
					}
				}
			}
			return behaviours;
		}

		private static bool Overlap(Collider2D first, Collider2D second)
		{
			Vector3 a = first.transform.position;
			Vector3 b = second.transform.position;
			return Math.Abs(a.x - b.x) < (first.size.x + second.size.x) / 2f &&
				Math.Abs(a.y - b.y) < (first.size.y + second.size.y) / 2f;
		}

		private static MethodInfo Method(Type type, string name)
		{
			MethodInfo method;
			if (!_methods.TryGetValue((type, name), out method))
			{
				method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				_methods[(type, name)] = method;
			}
			return method;
		}
	}
}
