// Stand-in for the Unity player loop and its services (Time, Input, Application, Screen, Debug,
// SceneManager, PlayerPrefs, Resources): the start program registers scene builders, sets keys
// and steps frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<Transform> s_roots = new List<Transform>();
		internal static readonly List<Object> s_destroyQueue = new List<Object>();
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		private static readonly Dictionary<string, Action> s_sceneBuilders = new Dictionary<string, Action>();
		private static readonly List<string> s_sceneQueue = new List<string>();
		private static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
		private static double s_fixedTime;
		internal static bool s_mouseButton;
		internal static bool s_mouseDown;
		internal static readonly List<string> s_playedClips = new List<string>();

		internal static int FrameCount { get; private set; }
		public static string SceneName { get; private set; }
		public static bool QuitRequested { get; internal set; }

		public static void RegisterScene(string name, Action builder)
		{
			s_sceneBuilders[name] = builder;
		}

		// テスト用：オブジェクト・入力・時間・保存値のキャッシュを消す
		public static void Reset()
		{
			s_roots.Clear();
			s_destroyQueue.Clear();
			s_coroutines.Clear();
			s_sceneQueue.Clear();
			s_keys.Clear();
			s_keysDown.Clear();
			s_playedClips.Clear();
			s_mouseButton = s_mouseDown = false;
			s_fixedTime = 0;
			Time.timeScale = 1;
			Screen.s_width = 640;
			Screen.s_height = 480;
			QuitRequested = false;
			EventSystem.current.m_selected = null;
			EventSystem.current.m_pointer = null;
			PlayerPrefs.s_values = null;
		}

		// シーンをすぐに作り直す（開始時用）
		public static void LoadScene(string name)
		{
			SceneManager.LoadScene(name);
			LoadQueuedScenes();
		}

		public static void SetKey(KeyCode key, bool down)
		{
			if (down && s_keys.Add(key))
			{
				s_keysDown.Add(key);
			}
			else if (!down)
			{
				s_keys.Remove(key);
			}
		}

		public static void SetMouseButton(bool down)
		{
			s_mouseDown |= down && !s_mouseButton;
			s_mouseButton = down;
		}

		public static List<string> TakePlayedClips()
		{
			List<string> played = s_playedClips.ToList();
			s_playedClips.Clear();
			return played;
		}

		internal static IEnumerable<GameObject> Walk(GameObject root, bool activeOnly)
		{
			if (activeOnly && !root.activeSelf)
			{
				yield break;
			}
			yield return root;
			foreach (Transform child in root.transform.m_children.ToList())
			{
				foreach (GameObject obj in Walk(child.gameObject, activeOnly))
				{
					yield return obj;
				}
			}
		}

		public static IEnumerable<GameObject> AllObjects(bool activeOnly)
		{
			return s_roots.ToList().SelectMany(root => Walk(root.gameObject, activeOnly));
		}

		private static List<MonoBehaviour> Behaviours()
		{
			return AllObjects(true).SelectMany(obj => obj.GetComponents<MonoBehaviour>()).ToList();
		}

		private static bool Runs(MonoBehaviour behaviour)
		{
			return behaviour.IsAlive && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
		}

		// Unity と同じく、メッセージは名前で呼ぶ
		private static void Send(MonoBehaviour behaviour, string message, params object[] args)
		{
			MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method != null && method.GetParameters().Length == args.Length)
			{
				method.Invoke(behaviour, args);
			}
		}

		private static void Call(string message, params object[] args)
		{
			foreach (MonoBehaviour behaviour in Behaviours())
			{
				if (Runs(behaviour))
				{
					EnsureStarted(behaviour);
					Send(behaviour, message, args);
				}
			}
		}

		private static void EnsureStarted(MonoBehaviour behaviour)
		{
			if (!behaviour.m_started)
			{
				behaviour.m_started = true;
				Send(behaviour, "Awake");
				Send(behaviour, "Start");
			}
		}

		// 1フレーム：Start、FixedUpdate（0.02秒ごと）、UI入力、Update、コルーチン、破棄とシーン読み込み
		public static void Step()
		{
			FrameCount++;
			// Every frame counts as exactly 1/60 s in this stub, whatever real time has passed;
			// Unity measures the real frame time.
			Time.unscaledDeltaTime = 1f / 60f;
			Time.deltaTime = Time.unscaledDeltaTime * Time.timeScale;
			foreach (MonoBehaviour behaviour in Behaviours())
			{
				if (Runs(behaviour))
				{
					EnsureStarted(behaviour);
				}
			}
			for (s_fixedTime += Time.deltaTime; s_fixedTime >= Time.fixedDeltaTime - 1e-6; s_fixedTime -= Time.fixedDeltaTime)
			{
				Call("FixedUpdate");
			}
			EventSystem.current.Process();
			Call("Update");
			foreach (Coroutine coroutine in s_coroutines.ToList())
			{
				if (!coroutine.m_owner.IsAlive || (coroutine.m_resumeFrame < FrameCount && !Resume(coroutine)))
				{
					s_coroutines.Remove(coroutine);
				}
			}
			foreach (Object obj in s_destroyQueue.ToList())
			{
				DestroyNow(obj);
			}
			s_destroyQueue.Clear();
			LoadQueuedScenes();
			s_keysDown.Clear();
			s_mouseDown = false;
		}

		// 待ち中なら true のまま。終われば false
		internal static bool Resume(Coroutine coroutine)
		{
			if (coroutine.m_routine.Current is AsyncOperation operation && !operation.isDone)
			{
				return true;
			}
			coroutine.m_resumeFrame = FrameCount;
			return coroutine.m_routine.MoveNext();
		}

		public static void PauseApplication(bool paused)
		{
			Call("OnApplicationPause", paused);
		}

		private static void DestroyNow(Object obj)
		{
			if (obj is GameObject gameObject)
			{
				foreach (GameObject inner in Walk(gameObject, false))
				{
					inner.m_destroyed = true;
				}
				(gameObject.transform.m_parent == null ? s_roots : gameObject.transform.m_parent.m_children).Remove(gameObject.transform);
			}
			else if (obj is Component component)
			{
				component.m_destroyed = true;
				component.gameObject.m_components.Remove(component);
			}
		}

		internal static void QueueScene(string name)
		{
			s_sceneQueue.Add(name);
		}

		private static void LoadQueuedScenes()
		{
			foreach (string name in s_sceneQueue.ToList())
			{
				foreach (GameObject root in AllObjects(false).ToList())
				{
					root.m_destroyed = true;
				}
				s_roots.Clear();
				s_coroutines.Clear();
				EventSystem.current.m_selected = null;
				SceneName = name;
				s_sceneBuilders[name]();
			}
			s_sceneQueue.Clear();
		}

		internal static bool GetKey(KeyCode key)
		{
			return s_keys.Contains(key);
		}

		internal static bool GetKeyDown(KeyCode key)
		{
			return s_keysDown.Contains(key);
		}

		internal static bool AnyKeyDown
		{
			get { return s_keysDown.Count > 0 || s_mouseDown; }
		}
	}

	public static class Time
	{
		public static float timeScale = 1f;
		public static float deltaTime;
		public static float unscaledDeltaTime;
		public static float fixedDeltaTime = 0.02f;
	}

	/// <summary>
	/// Only these keys exist, numbered from 0; Unity's KeyCode has many more keys with other
	/// numbers (Return is 13 there).
	/// </summary>
	public enum KeyCode
	{
		None,
		Return,
		Escape,
		Space,
		Delete,
		UpArrow,
		DownArrow,
		RightArrow,
		LeftArrow,
		Z,
		LeftControl,
		RightControl,
	}

	public static class Input
	{
		public static bool GetKey(KeyCode key)
		{
			return Engine.GetKey(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return Engine.GetKeyDown(key);
		}

		public static bool anyKeyDown
		{
			get { return Engine.AnyKeyDown; }
		}

		public static bool GetMouseButton(int button)
		{
			// Only button 0 can be down in this stub; Unity also reports the right and middle
			// buttons.
			return button == 0 && Engine.s_mouseButton;
		}
	}

	public enum RuntimePlatform
	{
		LinuxPlayer,
		Android,
	}

	public static class Application
	{
		public static bool runInBackground = true;

		public static RuntimePlatform platform
		{
			// Always LinuxPlayer in this stub, unlike Unity, which reports the platform it runs
			// on.
			get { return RuntimePlatform.LinuxPlayer; }
		}

		/// <summary>
		/// Both paths sit under the current directory in this stub; Unity chooses them by platform.
		/// </summary>
		public static string dataPath
		{
			get { return Path.Combine(Directory.GetCurrentDirectory(), "Data"); }
		}

		public static string persistentDataPath
		{
			get { return Path.Combine(Directory.GetCurrentDirectory(), "PersistentData"); }
		}

		public static void Quit()
		{
			// Only sets a flag that the command loop checks; Unity's Quit ends the player.
			Engine.QuitRequested = true;
		}
	}

	public static class Screen
	{
		// ウィンドウの大きさ（テストでは変えられる）
		internal static int s_width = 640;
		internal static int s_height = 480;

		public static int width
		{
			get { return s_width; }
		}

		public static int height
		{
			get { return s_height; }
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			// Writes to standard output, mixed in with Show's lines; Unity writes to its player
			// log.
			Console.WriteLine(message);
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public virtual bool isDone
		{
			// Always true in this stub; in Unity it stays false until the operation finishes.
			get { return true; }
		}
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public static class Resources
	{
		// ビルド出力の Resources/<folder> の各ファイルを TextAsset として返す。画像などの素材は無い
		public static T[] LoadAll<T>(string folder) where T : Object
		{
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources", folder);
			// Only TextAsset loads here, from Resources next to the build output, and any other
			// type gives an empty array; Unity loads any asset type.
			if (typeof(T) != typeof(TextAsset) || !Directory.Exists(dir))
			{
				return new T[0];
			}
			return Directory.GetFiles(dir).OrderBy(file => file, StringComparer.Ordinal)
				.Select(file => (T)(Object)new TextAsset { name = Path.GetFileNameWithoutExtension(file), text = File.ReadAllText(file) })
				.ToArray();
		}
	}

	public static class PlayerPrefs
	{
		internal static Dictionary<string, JsonElement> s_values;

		private static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		private static Dictionary<string, JsonElement> Values
		{
			get
			{
				if (s_values == null)
				{
					s_values = File.Exists(FilePath)
						? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
						: new Dictionary<string, JsonElement>();
				}
				return s_values;
			}
		}

		private static void Set(string key, object value)
		{
			Values[key] = JsonSerializer.SerializeToElement(value);
		}

		public static void SetInt(string key, int value)
		{
			Set(key, value);
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, value);
		}

		public static void SetString(string key, string value)
		{
			Set(key, value);
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return Values.TryGetValue(key, out JsonElement value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out int result) ? result : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			return Values.TryGetValue(key, out JsonElement value) && value.ValueKind == JsonValueKind.Number ? value.GetSingle() : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Values.TryGetValue(key, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : defaultValue;
		}

		// 次回の起動時に読まれるファイルへ書き出す
		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		// フレームの終わりに読み込む
		public static void LoadScene(string sceneName)
		{
			Engine.QueueScene(sceneName);
		}
	}
}
