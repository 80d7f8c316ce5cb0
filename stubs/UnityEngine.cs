// Stand-in for the Unity engine: only the members that the scripts call, and a frame step that starts new components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		/// <summary>
		/// Unlike Unity, which copies only serialized fields, this copies every field of each
		/// component as is, references included.
		/// </summary>
		public static GameObject Instantiate(GameObject original) {
			var copy = (GameObject)original.MemberwiseClone();
			copy.components = new List<Component>();
			foreach (var c in original.components) copy.Add((Component)c.MemberwiseClone());
			return copy;
		}
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		public string name;

		public GameObject(string name, params Type[] types) {
			this.name = name;
			if (!types.Any(typeof(Transform).IsAssignableFrom)) Add(new Transform());
			foreach (var type in types) Add((Component)Activator.CreateInstance(type));
		}

		internal void Add(Component c) {
			c.gameObject = this;
			components.Add(c);
			Frame.components.Add(c);
		}

		public Transform transform { get { return GetComponent<Transform>(); } }
		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
	}

	public class MonoBehaviour : Component {
		// Nothing here waits: the routine runs to its end at once, and an exception ends it and the scene.
		public void StartCoroutine(IEnumerator routine) {
			while (routine.MoveNext()) {
				if (routine.Current is CustomYieldInstruction wait && wait.keepWaiting) throw new InvalidOperationException("A yielded wait never ends here.");
			}
		}
	}

	public class Transform : Component {
		public Transform parent;
		public Vector3 localScale = Vector3.one;
		public void SetParent(Transform parent) { this.parent = parent; }
	}

	public class RectTransform : Transform {
		public Vector2 anchorMin, anchorMax, offsetMin, offsetMax;
	}

	public record struct Vector2(float x, float y);

	public record struct Vector3(float x, float y, float z) {
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
	}

	public class TextAsset : Object {
		public string text;
	}

	public static class Resources {
		public static T Load<T>(string path) where T : Object {
			var file = Directory.GetFiles(Application.dataPath + "/Resources", path + ".*").FirstOrDefault();
			return file == null ? null : (T)(Object)new TextAsset { text = File.ReadAllText(file) };
		}
	}

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine(message); }
	}

	public static class Application {
		public static string dataPath { get { return Path.GetFullPath("src"); } }
	}

	public class RequireComponent : Attribute {
		/// <summary>
		/// The attribute is ignored here; Unity adds the named component when the script is added.
		/// </summary>
		public RequireComponent(Type type) { }
	}

	public abstract class CustomYieldInstruction {
		public abstract bool keepWaiting { get; }
	}

	// Each frame starts, in the order added, the components not yet started, until none is left.
	public static class Frame {
		public static readonly List<Component> components = new List<Component>();
		static int started;

		/// <summary>
		/// Unlike Unity, no Awake, OnEnable or Update is ever called: only Start, once per
		/// component.
		/// </summary>
		public static void Step() {
			while (started < components.Count) {
				var c = components[started++];
				c.GetType().GetMethod("Start", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
			}
		}
	}
}

namespace UnityEngine.UI {
	class Graphic { }
}
