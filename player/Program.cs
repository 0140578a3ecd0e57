/*
 * Runs the game headless: Start registers the scene builders and builds "title" at once, then Main
 * passes each standard-input line to Execute until it returns false or input ends. Commands set
 * keys or the mouse through Engine and advance time only through Frame; Show prints the active
 * scene's texts, focus, sprites and sounds.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// ゲームの起動：エンジンの代わりに "title" を読み込み、標準入力の命令でフレームを進める。
//   wait N / press KEY / hold KEY / release KEY / click PATH / slide PATH VALUE / background / show / quit
public static class Program
{
	// 実時間で 1 秒 60 フレームに合わせる（ゲームのタイマーは時計を読む）
	public static bool Paced = true;
	private static readonly Stopwatch s_clock = Stopwatch.StartNew();
	private static long s_nextFrameTicks;

	public static int Main()
	{
		Start();
		string line;
		while ((line = Console.ReadLine()) != null && Execute(line, Console.Out))
		{
		}
		return 0;
	}

	public static void Start()
	{
		Scenes.Register();
		Engine.LoadScene("title");
	}

	private static void Frame()
	{
		Engine.Step();
		if (Paced)
		{
			// Each deadline is one sixtieth of a second after the later of the previous deadline
			// and now. After a slow frame or a long gap between commands, the next frame waits a
			// full interval instead of several frames running back to back to catch up.
			s_nextFrameTicks = Math.Max(s_nextFrameTicks, s_clock.ElapsedTicks) + Stopwatch.Frequency / 60;
			while (s_clock.ElapsedTicks < s_nextFrameTicks)
			{
				Thread.Sleep(1);
			}
		}
	}

	// 1行の命令を実行する。終わるときは false
	public static bool Execute(string line, TextWriter output)
	{
		// Splitting into at most two words lets the argument keep its inner spaces: "slide A B
		// 0.5" gives "slide" and "A B 0.5". A blank line gives no words and does nothing.
		string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		string argument = words.Length > 1 ? words[1] : "";
		switch (words.Length == 0 ? "" : words[0])
		{
		case "":
			break;
		case "wait":
			for (int i = int.Parse(argument); i > 0 && !Engine.QuitRequested; i--)
			{
				Frame();
			}
			break;
		// The key is down for exactly one frame, so GetKeyDown sees it in that frame, and the key
		// is up again before the next command.
		case "press":
			Engine.SetKey(Enum.Parse<KeyCode>(argument), true);
			Frame();
			Engine.SetKey(Enum.Parse<KeyCode>(argument), false);
			break;
		case "hold":
			Engine.SetKey(Enum.Parse<KeyCode>(argument), true);
			break;
		case "release":
			Engine.SetKey(Enum.Parse<KeyCode>(argument), false);
			break;
		case "click":
			Engine.SetMouseButton(true);
			EventSystem.Click(GameObject.Find(argument));
			Frame();
			Engine.SetMouseButton(false);
			break;
		case "slide":
			// The value is the text after the last space, so the path may hold spaces; the
			// invariant culture makes "0.5" parse the same in every locale.
			int split = argument.LastIndexOf(' ');
			EventSystem.Slide(GameObject.Find(argument.Substring(0, split)), float.Parse(argument.Substring(split + 1), CultureInfo.InvariantCulture));
			Frame();
			break;
		case "background":
			// No frame runs between the two calls, so each running behaviour gets
			// OnApplicationPause(true) and then OnApplicationPause(false) at once.
			Engine.PauseApplication(true);
			Engine.PauseApplication(false);
			break;
		case "show":
			Show(output);
			break;
		case "quit":
			return false;
		default:
			output.WriteLine("unknown command: " + line);
			break;
		}
		return !Engine.QuitRequested;
	}

	private static string PathOf(GameObject obj)
	{
		return obj.transform.parent == null ? obj.name : PathOf(obj.transform.parent.gameObject) + "/" + obj.name;
	}

	private static string ColorName(Color color)
	{
		if (color.r == 1 && color.g == 0 && color.b == 0)
		{
			return " (red)";
		}
		if (color.r == 0 && color.g == 0 && color.b == 1)
		{
			return " (blue)";
		}
		return color.r == 0.8f && color.g == 0.5f && color.b == 0 ? " (orange)" : "";
	}

	// 画面の内容：シーン名、表示中の文字、フォーカス、スプライトの位置、鳴っている曲と前回から鳴った効果音
	public static void Show(TextWriter output)
	{
		output.WriteLine("scene: " + Engine.SceneName);
		foreach (GameObject obj in Engine.AllObjects(true))
		{
			foreach (Text text in obj.GetComponents<Text>())
			{
				output.WriteLine(PathOf(obj) + ": " + text.text.Replace("\n", "\n    ") + ColorName(text.color));
			}
		}
		GameObject focused = EventSystem.current.currentSelectedGameObject;
		output.WriteLine("focus: " + (focused != null && focused.activeInHierarchy ? PathOf(focused) : "-"));
		foreach (GameObject obj in Engine.AllObjects(true))
		{
			SpriteRenderer sprite = obj.GetComponent<SpriteRenderer>();
			if (sprite != null)
			{
				output.WriteLine("sprite " + PathOf(obj) + ": " + obj.transform.position + (sprite.enabled ? "" : " (hidden)"));
			}
		}
		output.WriteLine("playing: " + string.Join(", ", Engine.AllObjects(true).SelectMany(obj => obj.GetComponents<AudioSource>()).Where(source => source.isPlaying).Select(source => source.clip.name)));
		output.WriteLine("played: " + string.Join(", ", Engine.TakePlayedClips()));
	}
}
