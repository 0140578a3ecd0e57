/*
 * Base class for the xUnit tests. Each test runs in its own temporary working folder, and the
 * constructor resets engine and game statics through Restart before the test body runs. Tests
 * drive the game with text commands through Program.Execute (Run), advance frames with WaitFor or
 * WaitFrames, and reach objects through Find, Any and the reflection helpers GetStatic and
 * SetStatic. The working directory and these statics are shared by the whole process, so parallel
 * test runs are turned off for the assembly. Dispose restores the earlier directory and deletes
 * the folder along with anything the game saved into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// 各テストは空の作業フォルダで、開始プログラムと同じようにシーン "title" から始める
public abstract class GameTest : IDisposable
{
	private readonly string m_oldDirectory = Directory.GetCurrentDirectory();
	/// <summary>
	/// The Guid gives every test instance its own folder, so files saved by one test are never seen
	/// by another.
	/// </summary>
	protected readonly string Folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Directory.CreateDirectory(Folder);
		Directory.SetCurrentDirectory(Folder);
		// The folder becomes current before Restart, so any saved values that are read back come
		// from the empty folder and not from an earlier run.
		Restart();
	}

	// 新しく起動したときの状態に戻す（保存値はファイルから読み直す）
	protected static void Restart()
	{
		Engine.Reset();
		SetStatic(typeof(TitleScript), "s_authskip", false);
		SetStatic(typeof(FadeManager), "s_isFadeMode", false);
		((List<string[]>)GetStatic(typeof(TitleScript), "s_stageDataList")).Clear();
		((List<string>)GetStatic(typeof(TitleScript), "s_stageNameList")).Clear();
		SetStatic(typeof(Main), "s_pauseGame", false);
		SetStatic(typeof(Main), "s_pauseGame_lastTimerEnable", false);
		Main.s_stageFileName = "";
		Main.s_stageData = new string[0];
		Main.s_stageScoreKey = "";
		Main.s_stageScoreData = new PlayerPrefsKey.ScoreData("");
		Program.Paced = false;
	}

	public void Dispose()
	{
		Directory.SetCurrentDirectory(m_oldDirectory);
		// The old directory is restored first, so the folder is no longer the process's working
		// directory when it is deleted together with its contents.
		Directory.Delete(Folder, true);
	}

	protected static object GetStatic(Type type, string name)
	{
		// GetField gives null for a name that does not exist, so a renamed field fails here with a
		// NullReferenceException rather than being skipped silently.
		return type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
	}

	protected static void SetStatic(Type type, string name, object value)
	{
		type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
	}

	// 認証を通った後の状態（コード自身が認証成功時に設定する値）
	protected void StartBehindCheck()
	{
		SetStatic(typeof(TitleScript), "s_authskip", true);
		Program.Start();
	}

	// 開始プログラムの命令を順に実行し、show の出力を返す
	protected string Run(params string[] commands)
	{
		StringWriter output = new StringWriter();
		foreach (string command in commands)
		{
			Program.Execute(command, output);
		}
		return output.ToString();
	}

	// 条件が満たされるまでフレームを進める（Web やファイルの読み込みは別スレッドで進む）
	protected void WaitFor(Func<bool> condition, int maxFrames = 2000)
	{
		for (int frame = 0; !condition(); frame++)
		{
			// The check comes before each frame, so with the default of 2000 the test fails after
			// 2000 frames have passed without the condition becoming true.
			Assert.True(frame < maxFrames, "timed out");
			Run("wait 1");
			System.Threading.Thread.Sleep(1);
		}
	}

	// フレームを一つずつ進め、そのたびに each を呼ぶ
	protected void WaitFrames(int frames, Action each)
	{
		for (int i = 0; i < frames; i++)
		{
			Run("wait 1");
			each();
		}
	}

	// タイトルから「はじめから」でステージ選択画面へ
	protected void ToStageSelect()
	{
		Run("press Return", "wait 1", "click CanvasMain/PanelMainMenu/ButtonNewGame");
	}

	// タイトルでステージを選んでスタートし、シーン "main" の開幕が終わるまで進める（null はテストコース）
	protected void Play(string stageText = null, bool waitOpening = true)
	{
		StartBehindCheck();
		ToStageSelect();
		if (stageText != null)
		{
			Find<TitleScript>("TitleGameObject").PushStageData(stageText);
			Run("press UpArrow", "press UpArrow", "press UpArrow", "press Return");
		}
		Run("click CanvasMain/PanelStageSelect/ButtonStartGame");
		WaitFor(() => Engine.SceneName == "main");
		Run("wait 1");
		if (waitOpening)
		{
			WaitFor(() => Main.GamePhaseIndex == Main.eGamePhase.Field1);
		}
	}

	// 規則のテスト用：ステージの行をそのまま渡してシーン "main" を始める（null はテストコース）
	protected void PlayLines(params string[] stageData)
	{
		Main.s_stageData = stageData;
		Engine.LoadScene("main");
		Run("wait 1");
	}

	// 非アクティブなものも含めて名前で探す
	protected static GameObject Any(string name)
	{
		// First throws InvalidOperationException when no object has the name, unlike Find, which
		// gives default.
		return Engine.AllObjects(false).First(obj => obj.name == name);
	}

	protected static MainCharacterScript Player
	{
		get { return Main.MainCharacter; }
	}

	protected static T Find<T>(string path)
	{
		GameObject obj = GameObject.Find(path);
		// GameObject.Find only sees objects active in the hierarchy, so an inactive object also
		// yields default(T) here.
		return obj == null ? default(T) : obj.GetComponent<T>();
	}
}
