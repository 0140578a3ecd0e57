/*
 * Exercises the title scene: the licence check that can end on a closed panel, the any-key screen,
 * the stage list and its remembered choice, record deletion, options kept in PlayerPrefs,
 * quitting, and stages pushed as text. It also covers the search order for music files and the web
 * text loader. StageNames reads list labels from Run("show") output, WriteFile creates folders
 * before writing, and WriteRecordedStage writes a stage file plus a matching score. Licence tests
 * start with Program.Start, and most others use StartBehindCheck.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// タイトル画面の仕事と、その元になる規則
public class TitleTest : GameTest
{
	private const string Header = "MOROHARUN_STAGEFILE_v0.1";
	/// <summary>
	/// A one-field block named F, with time 20 and a single row of ten floor tiles.
	/// </summary>
	private const string Field = "*FIELD\nF\n20\nAAAAAAAAAA\n\n\n";

	private static string StageNames(string shown)
	{
		// Keeps the "show" lines for stage-list buttons and takes the text after the first ": ".
		// For example, ".../ButtonStageListBase(Clone)/Text: おまけ" gives おまけ. The labels are joined
		// with commas in list order.
		return string.Join(",", shown.Split('\n').Where(line => line.Contains("ButtonStageListBase(Clone)/Text: ")).Select(line => line.Substring(line.IndexOf(": ") + 2)));
	}

	private static string TextOf(string path)
	{
		return Find<Text>(path).text;
	}

	private static void WriteFile(string path, string text)
	{
		// File.WriteAllText needs the folder to exist, so the folder is created first.
		Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
		File.WriteAllText(path, text);
	}

	[Fact]
	public void WithoutLicenceTheClosedPanelShowsTheNetworkMessageAndPlaysTheClosedMusic()
	{
		// With no licence file, an empty closed.wav gives the closed panel music to play, and the
		// panel shows the network failure text.
		WriteFile("BGM/closed.wav", "");
		Program.Start();
		WaitFor(() => Find<AudioSource>("CanvasClosed").isPlaying);
		string shown = Run("press Return", "wait 2", "show");

		Assert.Contains("CanvasClosed/PanelClosed/TextClosedMsg: ネットワーク認証に失敗しました", shown);
		Assert.Contains("playing: BGM/closed.wav\n", shown);
		Assert.Null(GameObject.Find("CanvasMain"));
	}

	/// <summary>
	/// A refused licence text in either location gives the end-of-service message instead of the
	/// network one.
	/// </summary>
	[Theory]
	[InlineData("Data/auth.txt")]
	[InlineData("auth.txt")]
	public void AnAuthFileThatIsRefusedClosesWithoutTheNetworkMessage(string authPath)
	{
		WriteFile(authPath, "not the licence");
		Program.Start();
		WaitFor(() => GameObject.Find("CanvasMain") == null && GameObject.Find("PanelClosed") != null);

		Assert.Equal("このアプリは公開を終了しました", TextOf("PanelClosed/TextClosedMsg"));
	}

	[Fact]
	public void AnyKeyOpensTheMainMenuWithTheButtonSound()
	{
		StartBehindCheck();
		// Before any key, nothing has focus ("-"). Space focuses New Game, plays the button sound
		// and removes the any-key image.
		Assert.Contains("focus: -", Run("wait 1", "show"));

		string shown = Run("press Space", "wait 1", "show");
		Assert.Contains("focus: CanvasMain/PanelMainMenu/ButtonNewGame", shown);
		Assert.Contains("played: button", shown);
		Assert.Null(GameObject.Find("ImageAnyKey"));
	}

	private static string WriteRecordedStage()
	{
		// The key is built from the same file lines the title reads, so the record shows for おまけ,
		// and 12.34 s displays as 00:12.34. PlayerPrefs.Save keeps it across Restart.
		WriteFile("stage/extra.txt", Header + "\nおまけ\n" + Field);
		PlayerPrefsKey.ScoreData score = new PlayerPrefsKey.ScoreData("");
		score.total[0] = new TimeSpan(0, 0, 0, 12, 340).Ticks;
		score.fieldname = new[] { "F" };
		score.fieldbest = new[] { score.total[0] };
		string key = PlayerPrefsKey.GetScoreKey("おまけ", File.ReadAllLines("stage/extra.txt"));
		PlayerPrefsKey.SetScoreData(key, score);
		PlayerPrefs.Save();
		return key;
	}

	[Fact]
	public void TheStageListShowsTheChosenStageAndKeepsTheChoice()
	{
		WriteRecordedStage();
		StartBehindCheck();
		ToStageSelect();
		// The built-in stages come before the file stage. The first entry starts selected with no
		// record, so Delete is disabled.
		Assert.Equal("テストコース,ステージ1,おまけ", StageNames(Run("show")));
		Assert.Equal("テストコース", TextOf("TextStageName"));
		Assert.Equal("記録なし", TextOf("TextTimeRecords"));
		Assert.False(Find<Button>("ButtonDeleteScore").interactable);

		// Two Downs and a Return select おまけ, whose record enables Delete.
		Run("press DownArrow", "press DownArrow", "press Return");
		Assert.Equal("おまけ", TextOf("TextStageName"));
		Assert.StartsWith(" 1位　00:12.34\n 2位　--------", TextOf("TextTimeRecords"));
		Assert.True(Find<Button>("ButtonDeleteScore").interactable);

		// 選択中のステージをもう一度押すとスタートへ、上下は端で折り返す
		Assert.Contains("focus: CanvasMain/PanelStageSelect/ButtonStartGame", Run("press Return", "show"));
		Assert.Contains("focus: CanvasMain/PanelStageSelect/ButtonClose", Run("press DownArrow", "show"));
		Assert.Contains("focus: CanvasMain/PanelStageSelect/ButtonStartGame", Run("press UpArrow", "show"));
		Assert.Contains("focus: CanvasMain/PanelMainMenu/ButtonNewGame", Run("click CanvasMain/PanelStageSelect/ButtonClose", "show"));

		// After Restart, the choice is read back from PlayerPrefs.
		Restart();
		StartBehindCheck();
		ToStageSelect();
		Assert.Equal("おまけ", TextOf("TextStageName"));
	}

	[Fact]
	public void DeletingRecordsAsksFirstAndOkErasesAndSaves()
	{
		string key = WriteRecordedStage();
		// Index 2 preselects おまけ, the stage that has a record.
		PlayerPrefs.SetInt("velnotix_moroharun_last_stage_index", 2);
		StartBehindCheck();
		ToStageSelect();

		// Delete asks first, with Cancel focused. Escape keeps both the record and the stage
		// select.
		string shown = Run("press Delete", "wait 1", "show");
		Assert.Contains("CanvasMsgBox/PanelMsgBox/TextMsg: このステージのタイム記録を消去します。", shown);
		Assert.Contains("focus: CanvasMsgBox/PanelMsgBox/ButtonCancel", shown);
		Run("press Escape", "wait 1");
		Assert.Null(GameObject.Find("CanvasMsgBox"));
		Assert.StartsWith(" 1位　00:12.34", TextOf("TextTimeRecords"));
		Assert.NotNull(GameObject.Find("PanelStageSelect"));

		// OK erases the record at once, and Restart shows that the zero total was saved.
		Run("press Delete", "wait 1", "click CanvasMsgBox/PanelMsgBox/ButtonOK");
		Assert.Null(GameObject.Find("CanvasMsgBox"));
		Assert.Equal("記録なし", TextOf("TextTimeRecords"));
		Assert.False(Find<Button>("ButtonDeleteScore").interactable);
		Restart();
		Assert.Equal(0, PlayerPrefsKey.GetScoreData(key).total[0]);
	}

	[Fact]
	public void OptionsSaveApplyAndSoundTheirValues()
	{
		StartBehindCheck();
		Assert.Contains("focus: CanvasMain/PanelOption/SliderSEVolume", Run("press Return", "wait 1", "click CanvasMain/PanelMainMenu/ButtonOption", "wait 1", "show"));
		// sources[0] carries the effect volume and sources[1] the music volume.
		AudioSource[] sources = Find<TitleScript>("TitleGameObject").GetComponents<AudioSource>();

		// 効果音はマウスを離したときに一度だけ鳴る
		Assert.EndsWith("played: button\n", Run("slide CanvasMain/PanelOption/SliderSEVolume 0.5", "show"));
		Assert.Equal(0.5f, sources[0].volume);
		// RightArrow steps the SE slider by 0.1, from 0.5 to 0.6, and saves the value.
		Assert.EndsWith("played: button\n", Run("press RightArrow", "show"));
		Assert.Equal(0.6f, PlayerPrefs.GetFloat("velnotix_moroharun_se_volume"), 4);

		Run("slide CanvasMain/PanelOption/SliderBGMVolume 0.3");
		Assert.Equal(0.3f, sources[1].volume);
		// The speed slider is in percent: 150 saves 1.5, and the reset button puts back 100 and
		// saves 1.
		Run("slide CanvasMain/PanelOption/SliderGameSpeed 150");
		Assert.Equal(1.5f, PlayerPrefs.GetFloat("velnotix_moroharun_game_speed"));
		Run("click CanvasMain/PanelOption/ButtonGameSpeedReset");
		Assert.Equal(100f, Find<Slider>("SliderGameSpeed").value);
		Assert.Equal(1f, PlayerPrefs.GetFloat("velnotix_moroharun_game_speed"));

		Assert.Contains("focus: CanvasMain/PanelMainMenu/ButtonNewGame", Run("press Escape", "wait 1", "show"));
		// After Restart, the saved values still read back.
		Restart();
		Assert.Equal(0.6f, PlayerPrefs.GetFloat("velnotix_moroharun_se_volume"), 4);
		Assert.Equal(0.3f, PlayerPrefs.GetFloat("velnotix_moroharun_bgm_volume"));
		Assert.Equal(1f, PlayerPrefs.GetFloat("velnotix_moroharun_game_speed"));
	}

	[Fact]
	public void ExitAsksTheApplicationToQuit()
	{
		StartBehindCheck();
		Run("press Return", "wait 1");
		// Execute returns false for the exit click, and the engine records the quit request.
		Assert.False(Program.Execute("click CanvasMain/PanelMainMenu/ButtonExit", TextWriter.Null));
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void AStageGivenAsTextJoinsTheList()
	{
		StartBehindCheck();
		ToStageSelect();
		TitleScript title = Find<TitleScript>("TitleGameObject");
		// The same stage pushed as CRLF text and as LF text adds 追加 only once. A text with the
		// wrong first line is dropped.
		title.PushStageData(Header + "\r\n追加\r\n" + Field.Replace("\n", "\r\n"));
		title.PushStageData(Header + "\n追加\n" + Field);
		title.PushStageData("WRONG\n別\n" + Field);

		Assert.Equal("テストコース,ステージ1,追加", StageNames(Run("show")));
	}

	[Fact]
	public void TheTitleMusicIsFoundByNameAndPlayedOnceLoaded()
	{
		// An empty ogg in the persistent BGM folder is found by name and played, and show names
		// its path.
		WriteFile("PersistentData/BGM/title.ogg", "");
		StartBehindCheck();
		AudioSource music = Find<TitleScript>("TitleGameObject").GetComponents<AudioSource>()[1];
		WaitFor(() => music.isPlaying);

		Assert.Contains("playing: PersistentData/BGM/title.ogg\n", Run("show"));

		// 見つからず、鳴らす曲も無いときは、失敗として読み込みを終える
		AudioFileLoader missing = new AudioFileLoader(Find<TitleScript>("TitleGameObject"));
		bool completed = false;
		missing.OperationComplete += (sender, e) => completed = missing.IsDone;
		missing.LoadFile(new GameObject("Silent").AddComponent<AudioSource>(), "none", true);
		// completed is already true right after LoadFile, so the event fired with IsDone set
		// before the call returned. HasError marks the failure.
		Assert.True(completed);
		Assert.True(missing.HasError);
	}

	[Fact]
	public void StageFilesWithAWrongHeaderOrARepeatedNameAreLeftOut()
	{
		// Left out are a v0.2 header, the name ステージ1 that a built-in stage already uses, and a
		// file holding only the header. c.txt, with a new name, is kept.
		WriteFile("stage/a.txt", "MOROHARUN_STAGEFILE_v0.2\n古い\n" + Field);
		WriteFile("stage/b.txt", Header + "\nステージ1\n" + Field);
		WriteFile("stage/c.txt", Header + "\n追加\n" + Field);
		WriteFile("stage/d.txt", Header);
		StartBehindCheck();
		ToStageSelect();

		Assert.Equal("テストコース,ステージ1,追加", StageNames(Run("show")));
	}

	[Fact]
	public void ARememberedStagePastTheEndOfTheListFallsBackToTheTop()
	{
		// An index past the end of the list selects the first stage, and 0 is saved back.
		PlayerPrefs.SetInt("velnotix_moroharun_last_stage_index", 99);
		StartBehindCheck();
		ToStageSelect();

		Assert.Equal("テストコース", TextOf("TextStageName"));
		Assert.Equal(0, PlayerPrefs.GetInt("velnotix_moroharun_last_stage_index"));
	}

	// .wav、.ogg、.mp3 の順、永続フォルダが先、データフォルダの隣が後
	[Theory]
	[InlineData("PersistentData/BGM/title.wav", "PersistentData/BGM/title.ogg,PersistentData/BGM/title.mp3,BGM/title.wav")]
	[InlineData("PersistentData/BGM/title.ogg", "PersistentData/BGM/title.mp3,BGM/title.wav")]
	[InlineData("PersistentData/BGM/title.mp3", "BGM/title.wav")]
	[InlineData("BGM/title.ogg", "BGM/title.mp3")]
	public void MusicIsSearchedByExtensionThenFolder(string expected, string others)
	{
		// Each row writes the lower-priority files plus the expected one. For example, persistent
		// title.wav beats persistent .ogg and .mp3 and BGM/title.wav, and without persistent files
		// BGM/title.ogg beats BGM/title.mp3. The clip is named by its path.
		foreach (string path in others.Split(',').Append(expected))
		{
			WriteFile(path, "");
		}
		StartBehindCheck();
		AudioSource music = Find<TitleScript>("TitleGameObject").GetComponents<AudioSource>()[1];
		WaitFor(() => music.isPlaying);

		Assert.Equal(expected, music.clip.name);
	}

	[Fact]
	public void WebTextLoaderTrimsTheTextAndFlagsAnUnreachableHost()
	{
		int port;
		// Binding to port 0 picks a free loopback port, which is released again so that
		// HttpListener can take it.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		string url = "http://127.0.0.1:" + port + "/text";
		HttpListener server = new HttpListener();
		server.Prefixes.Add("http://127.0.0.1:" + port + "/");
		server.Start();
		// Serves one request with a 404 and a body padded by spaces and line breaks, then closes
		// it.
		Task.Run(async () =>
		{
			HttpListenerContext context = await server.GetContextAsync();
			// HTTP のエラー応答は通信エラーではない
			context.Response.StatusCode = 404;
			byte[] body = Encoding.UTF8.GetBytes(" \r\n served text \n");
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		});
		MonoBehaviour owner = new GameObject("Owner").AddComponent<Background>();

		WebTextLoader served = new WebTextLoader(owner);
		served.LoadFile(url);
		WaitFor(() => served.IsDone);
		server.Stop();
		// The body comes back trimmed, and the 404 status does not set HasError.
		Assert.Equal("served text", served.GetResult());
		Assert.False(served.HasError);

		// With the server stopped, the second load fails: HasError is set, the result is empty,
		// and the completion event still fires.
		WebTextLoader unreachable = new WebTextLoader(owner);
		bool completed = false;
		unreachable.OperationComplete += (sender, e) => completed = unreachable.IsDone;
		unreachable.LoadFile(url);
		WaitFor(() => completed);
		Assert.True(unreachable.HasError);
		Assert.Equal("", unreachable.GetResult());
	}
}
