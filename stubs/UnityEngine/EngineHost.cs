// Stand-in for Unity's player loop: the scene list, frames (Start, FixedUpdate and physics, Update,
// coroutines and Invoke, LateUpdate, end of frame), scene loading and the input a host feeds in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal class PendingInvoke
		{
			public MonoBehaviour owner;
			public string method;
			public float due;
		}

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Object> pendingDestroy = new List<Object>();
		internal static List<PendingInvoke> invokes = new List<PendingInvoke>();
		internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
		internal static List<Touch> touches = new List<Touch>();
		internal static Vector3 tilt;

		static List<string> sceneNames = new List<string>();
		static Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		static string pendingScene;
		static AsyncOperation pendingOperation;

		/// <summary>
		/// Seconds of real time one frame stands for.
		/// </summary>
		public static float frameTime = 1f / 30f;

		/// <summary>
		/// Where Debug.Log, OpenURL and the stand-ins write; the host prints it, a test may collect it.
		/// </summary>
		public static Action<string> output = Console.WriteLine;

		public static bool quitting { get; private set; }

		/// <summary>
		/// Scenes are listed in build order: the first registered is index 0.
		/// </summary>
		public static void RegisterScene(string name, Action build)
		{
			if (!sceneBuilders.ContainsKey(name))
				sceneNames.Add(name);
			sceneBuilders[name] = build;
		}

		/// <summary>
		/// Loads a scene at once, as the player does for the first scene.
		/// </summary>
		public static void LoadScene(string name)
		{
			foreach (GameObject go in objects.ToArray())
				if (go.transform.parent == null)
					Object.DestroyImmediate(go);
			invokes.Clear();
			Physics.contacts.Clear();
			Application.loadedLevelName = name;
			Application.loadedLevel = sceneNames.IndexOf(name);
			sceneBuilders[name]();
		}

		internal static void RequestLoad(string name, AsyncOperation operation)
		{
			if (!sceneBuilders.ContainsKey(name))
			{
				Debug.LogError("Scene '" + name + "' is not in the build settings.");
				return;
			}
			pendingScene = name;
			pendingOperation = operation;
		}

		internal static string SceneName(int index) { return sceneNames[index]; }

		/// <summary>
		/// Marks an object and its children as an asset (a prefab): out of the scene, it gets no
		/// messages and is not found, but can be instantiated.
		/// </summary>
		public static GameObject MakePrefab(GameObject go)
		{
			go.isAsset = true;
			return go;
		}

		/// <summary>
		/// Clears every scene object, the time and the input, for a fresh run.
		/// </summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray())
				Object.DestroyImmediate(go);
			objects.Clear();
			pendingDestroy.Clear();
			invokes.Clear();
			Coroutines.all.Clear();
			Physics.contacts.Clear();
			keys.Clear();
			touches.Clear();
			tilt = Vector3.zero;
			pendingScene = null;
			quitting = false;
			Time.Reset();
		}

		public static void PressKey(KeyCode key) { keys.Add(key); }
		public static void SetTouches(params Touch[] list) { touches = list.ToList(); }
		public static void SetTilt(Vector3 acceleration) { tilt = acceleration; }

		internal static void Quit()
		{
			// A scene loaded but not yet started has nothing of its own to save.
			foreach (MonoBehaviour mb in Behaviours())
				if (mb.started)
					Messages.Send(mb, "OnApplicationQuit");
			quitting = true;
		}

		internal static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray())
				if (go.activeInHierarchy)
					foreach (Component c in go.components.ToArray())
						if (c is MonoBehaviour && ((MonoBehaviour)c).enabled)
							list.Add((MonoBehaviour)c);
			return list;
		}

		/// <summary>
		/// Runs frames until that much real time has passed, or the game quits.
		/// </summary>
		public static void Run(float seconds)
		{
			float end = Time.unscaledTime + seconds - frameTime * 0.5f;
			do
				Frame();
			while (Time.unscaledTime < end && !quitting);
		}

		public static void Frame()
		{
			if (quitting)
				return;
			Time.BeginFrame(frameTime);

			foreach (MonoBehaviour mb in Behaviours())
				if (!mb.started && mb.isActiveAndEnabled)
				{
					mb.started = true;
					object result = Messages.Send(mb, "Start");
					if (result is System.Collections.IEnumerator)
						mb.StartCoroutine((System.Collections.IEnumerator)result);
				}

			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-6f)
			{
				Time.BeginFixedStep();
				foreach (MonoBehaviour mb in Behaviours())
					if (mb.started)
						Messages.Send(mb, "FixedUpdate");
				Physics.Step(Time.fixedDeltaTime);
				Time.EndFixedStep();
			}

			foreach (MonoBehaviour mb in Behaviours())
				if (mb.started && mb.isActiveAndEnabled)
					Messages.Send(mb, "Update");

			foreach (PendingInvoke invoke in invokes.ToArray())
				if (invoke.due <= Time.time)
				{
					invokes.Remove(invoke);
					if (invoke.owner != null && invoke.owner.gameObject.activeInHierarchy)
						Messages.Send(invoke.owner, invoke.method);
				}

			Coroutines.Resume(false);

			foreach (MonoBehaviour mb in Behaviours())
				if (mb.started && mb.isActiveAndEnabled)
					Messages.Send(mb, "LateUpdate");

			Coroutines.Resume(true);

			foreach (Object o in pendingDestroy.ToArray())
				Object.DestroyImmediate(o);
			pendingDestroy.Clear();

			if (pendingScene != null)
			{
				string scene = pendingScene;
				AsyncOperation operation = pendingOperation;
				pendingScene = null;
				LoadScene(scene);
				if (operation != null)
					operation.isDone = true;
			}
			keys.Clear();
		}
	}

	/// <summary>
	/// Finds engine messages by name, private methods too, and logs what they throw.
	/// </summary>
	static class Messages
	{
		static Dictionary<string, MethodInfo> cache = new Dictionary<string, MethodInfo>();

		public static MethodInfo Find(Type type, string name)
		{
			string key = type.FullName + "." + name;
			MethodInfo m;
			if (!cache.TryGetValue(key, out m))
			{
				for (Type t = type; t != null && m == null; t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
				cache[key] = m;
			}
			return m;
		}

		public static object Send(MonoBehaviour target, string name, params object[] args)
		{
			MethodInfo m = Find(target.GetType(), name);
			if (m == null)
				return null;
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException.GetType().Name + ": " + e.InnerException.Message + " in " + target.GetType().Name + "." + name + "\n" + e.InnerException.StackTrace);
				return null;
			}
		}
	}

	public static class Time
	{
		static float scale = 1f;
		static float unscaledDelta = EngineHost.frameTime;
		static bool inFixedStep;

		public static float time { get; private set; }
		public static float fixedTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static int frameCount { get; private set; }
		public static float fixedDeltaTime { get { return 0.02f; } }
		public static float unscaledDeltaTime { get { return unscaledDelta; } }
		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : unscaledDelta * scale; } }

		public static float timeScale
		{
			get { return scale; }
			set { scale = Mathf.Max(0f, value); }
		}

		internal static void BeginFrame(float dt)
		{
			frameCount++;
			unscaledDelta = dt;
			unscaledTime += dt;
			time += dt * scale;
		}

		internal static void BeginFixedStep()
		{
			inFixedStep = true;
			fixedTime += fixedDeltaTime;
		}

		internal static void EndFixedStep() { inFixedStep = false; }

		internal static void Reset()
		{
			time = fixedTime = unscaledTime = 0f;
			frameCount = 0;
			scale = 1f;
			unscaledDelta = EngineHost.frameTime;
		}
	}

	public static class Application
	{
		public static string loadedLevelName { get; internal set; }
		public static int loadedLevel { get; internal set; }
		public static bool isEditor { get { return false; } }

		public static void LoadLevel(string name) { EngineHost.RequestLoad(name, null); }
		public static void LoadLevel(int index) { LoadLevel(EngineHost.SceneName(index)); }

		public static AsyncOperation LoadLevelAsync(string name)
		{
			AsyncOperation operation = new AsyncOperation();
			EngineHost.RequestLoad(name, operation);
			return operation;
		}

		public static void Quit() { EngineHost.Quit(); }

		public static void OpenURL(string url) { EngineHost.output("OpenURL: " + url); }
	}

	public static class Debug
	{
		public static void Log(object message) { EngineHost.output(message == null ? "Null" : message.ToString()); }
		public static void LogError(object message) { EngineHost.output("Error: " + message); }
	}

	public static class Screen
	{
		public static int width { get; internal set; }
		public static int height { get; internal set; }

		static Screen()
		{
			width = 1920;
			height = 1080;
		}
	}

	public enum KeyCode { Escape, UpArrow, DownArrow, LeftArrow, RightArrow }

	public enum TouchPhase { Moved }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>
	/// A key the host presses is down for that frame.
	/// </summary>
	public static class Input
	{
		public static bool GetKey(KeyCode key) { return EngineHost.keys.Contains(key); }
		public static int touchCount { get { return EngineHost.touches.Count; } }
		public static Touch GetTouch(int index) { return EngineHost.touches[index]; }
		public static Vector3 acceleration { get { return EngineHost.tilt; } }
	}
}
