/*
 * Drives the play scene from stage text. Tests start play, then step frames with Run commands such
 * as press, hold, click, wait and show, or with WaitFor, and read the static state on Main, the
 * Player and scene objects. Stage, Field, Flat and Ground build that text in the loader's layout:
 * a header line, the stage name, then one *FIELD block per field. Main's statics, such as
 * CurrentFieldInfo, GamePhaseIndex, FadeLevel and the timer, carry the state that is checked from
 * one step to the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

// プレイ画面の仕事
public class MainTest : GameTest
{
	/// <summary>
	/// Must be the first line of every stage text. TitleTest shows that a file with a different
	/// first line is left out of the stage list.
	/// </summary>
	public const string Header = "MOROHARUN_STAGEFILE_v0.1";

	/// <summary>
	/// Field blocks are joined directly because each block from Field already ends in blank lines.
	/// For example, Stage("面", Flat("一", 20)) gives the header, then "面", then the single *FIELD
	/// block.
	/// </summary>
	public static string Stage(string name, params string[] fields)
	{
		return Header + "\n" + name + "\n" + string.Concat(fields);
	}

	// 行は上から。画面の高さ（15行）に満たない分は上に空行を足す
	public static string Field(string name, object time, params string[] rows)
	{
		// Sky rows are as wide as the first given row, and there are 15 minus the row count of
		// them, never fewer than zero. Flat's 3 rows get 12 sky rows, and 20 rows would get none.
		// An empty rows array throws at rows[0].
		string[] sky = Enumerable.Repeat(new string('-', rows[0].Length), Math.Max(0, 15 - rows.Length)).ToArray();
		// The block reads *FIELD, the name, the time, then the tile rows. The four newlines end
		// the last row and leave the background and foreground sections empty, as in the layout
		// LoadedStage spells out. Because time is an object, a non-number such as "x" can be
		// written too.
		return "*FIELD\n" + name + "\n" + time + "\n" + string.Join("\n", sky.Concat(rows)) + "\n\n\n\n";
	}

	/// <summary>
	/// 'A' is the floor character on the tile layer. The loading test checks it against the
	/// palette's floor tile.
	/// </summary>
	public static string Ground(int width)
	{
		return new string('A', width);
	}

	/// <summary>
	/// Gives one empty row over two floor rows, which Field pads to 15 rows. The time defaults to
	/// 20.
	/// </summary>
	public static string Flat(string name, int width, int time = 20)
	{
		return Field(name, time, new string('-', width), Ground(width), Ground(width));
	}

	/// <summary>
	/// Looks up a layer ("Tilemap", "TilemapBGND" or "TilemapFGND") as a direct child of the named
	/// field object.
	/// </summary>
	private static Tilemap TilemapOf(string field, string layer)
	{
		return Any(field).transform.Find(layer).GetComponent<Tilemap>();
	}

	private static Text TextAt(string path)
	{
		return Find<Text>(path);
	}

	/// <summary>
	/// DownArrow and Return move the choice one entry down. Five frames after Start, the fade is
	/// partway (alpha 0.1 to 0.9) and the title scene is still loaded. A second Start click during
	/// the fade plays no sound, which shows as an empty "played: " line.
	/// </summary>
	[Fact]
	public void StartFadesOutThenPlaysTheChosenStage()
	{
		StartBehindCheck();
		ToStageSelect();
		Run("press DownArrow", "press Return", "click CanvasMain/PanelStageSelect/ButtonStartGame", "wait 5");
		Assert.True(FadeManager.IsFadeMode);
		Image fade = Find<Image>("FadeManager");
		Assert.InRange(fade.color.a, 0.1f, 0.9f);
		Assert.Equal("title", Engine.SceneName);
		Run("show");
		Assert.Contains("played: \n", Run("click CanvasMain/PanelStageSelect/ButtonStartGame", "show"));

		WaitFor(() => Engine.SceneName == "main", 40);
		Run("wait 1");
		Assert.False(FadeManager.IsFadeMode);
		Assert.Equal("GridFieldDyn0", Main.CurrentField.name);
		Assert.Equal("スタート", Main.CurrentFieldInfo.fieldName);
	}

	/// <summary>
	/// Holds two raw field blocks. 一 has time 12, four tile rows of 10, 10, 12 and 8 characters,
	/// two background rows and one foreground row. 二 has the non-numeric time "x", two tile rows
	/// and a two-row background narrower than the field. S marks a standing enemy and M a moving
	/// one.
	/// </summary>
	private const string LoadedStage = Header + "\n読み込み\n*FIELD\n一\n12\n----------\n-------S--\nAAAAAAAAAAAA\nAAAAAAAA\n\n-W----------\nA#----------\n\n--+---------\n\n*FIELD\n二\nx\n----M-----\nAAAAAAAAAA\n\nWW\nAB\n";

	[Fact]
	public void AStageIsLoadedIntoChainedFieldsFromTextAndFromAFile()
	{
		Play(LoadedStage, false);
		Tilemap palette = TilemapOf("GridFieldBase", "Tilemap");
		FieldInfo first = Any("GridFieldDyn0").GetComponent<FieldInfo>();
		FieldInfo last = Any("GridFieldDyn1").GetComponent<FieldInfo>();
		Assert.Same(first, Main.CurrentFieldInfo);
		Assert.False(last.gameObject.activeSelf);
		// The width of 12 is the longest tile row (10, 10, 12, 8). The height of 4 is the tile row
		// count, since raw text is not padded to 15. The "x" time reads as 20, and the last field
		// gets the Goal id.
		Assert.Equal(("一", 12, 4, 12, FieldInfo.eFieldID.Default), (first.fieldName, first.fieldWidth, first.fieldHeight, first.fieldTimeExtension, first.fieldId));
		Assert.Equal(("二", 20, FieldInfo.eFieldID.Goal), (last.fieldName, last.fieldTimeExtension, last.fieldId));
		// The fields form a chain: the first points forward to the second, and the second points
		// back to the first.
		Assert.Same(last.gameObject, first.nextField);
		Assert.Same(first.gameObject, last.beforeField);

		// 下の行ほど y が小さく、左右に端の文字を5つずつ足す
		Tilemap tiles = TilemapOf("GridFieldDyn0", "Tilemap");
		// Palette cell (11,0) holds the floor tile that 'A' becomes on the tile layer.
		TileBase floor = palette.GetTile(new Vector3Int(11, 0, 0));
		// Worked example: row y=0 is the 8-character bottom row, so floor runs from x=-5 to 7, and
		// x=8 is empty even though the field is 12 wide. Row y=1 is 12 wide, so its padding
		// reaches x=11+5=16.
		Assert.Same(floor, tiles.GetTile(new Vector3Int(-5, 0, 0)));
		Assert.Same(floor, tiles.GetTile(new Vector3Int(7, 0, 0)));
		Assert.Null(tiles.GetTile(new Vector3Int(8, 0, 0)));
		Assert.Same(floor, tiles.GetTile(new Vector3Int(16, 1, 0)));
		// Row y=2 is "-------S--", and the enemy letter leaves no tile.
		Assert.Null(tiles.GetTile(new Vector3Int(7, 2, 0)));
		Tilemap background = TilemapOf("GridFieldDyn0", "TilemapBGND");
		// The top background row "-W..." is y=1 and "A#..." is y=0. Background letters map to
		// palette row 1: 'A' to (4,1), '#' to (1,1) and 'W' to (3,1). The foreground '+' maps to
		// (2,1).
		Assert.Same(palette.GetTile(new Vector3Int(4, 1, 0)), background.GetTile(new Vector3Int(0, 0, 0)));
		Assert.Same(palette.GetTile(new Vector3Int(1, 1, 0)), background.GetTile(new Vector3Int(1, 0, 0)));
		Assert.Same(palette.GetTile(new Vector3Int(3, 1, 0)), background.GetTile(new Vector3Int(1, 1, 0)));
		Assert.Same(palette.GetTile(new Vector3Int(2, 1, 0)), TilemapOf("GridFieldDyn0", "TilemapFGND").GetTile(new Vector3Int(2, 0, 0)));
		// 面より狭い背景も行ごとに同じ位置から並ぶ
		Tilemap narrow = TilemapOf("GridFieldDyn1", "TilemapBGND");
		// "AB" is y=0 and "WW" is y=1, so 'B' maps to palette (5,1). Nothing fills x=2 of a
		// two-character row.
		Assert.Same(palette.GetTile(new Vector3Int(5, 1, 0)), narrow.GetTile(new Vector3Int(1, 0, 0)));
		Assert.Same(palette.GetTile(new Vector3Int(3, 1, 0)), narrow.GetTile(new Vector3Int(1, 1, 0)));
		Assert.Null(narrow.GetTile(new Vector3Int(2, 1, 0)));

		// Positions in m_pos_float are in 32-per-tile units, so the S in column 7 sits at x=7*32.
		// Transforms are in tiles, as the player's start of (5*32, 4*32) against position (5,4,0)
		// shows.
		MainCharacterScript slime = Any("GridFieldDyn0").transform.Find("Enemies/EnemyPreload(Clone)").GetComponent<MainCharacterScript>();
		Assert.Equal(new Vector2(7 * 32, 4 * 32), slime.m_pos_float);
		Assert.False(slime.m_autoMoveEnemy);
		Assert.True(Any("GridFieldDyn1").transform.Find("Enemies/EnemyPreload(Clone)").GetComponent<MainCharacterScript>().m_autoMoveEnemy);
		Assert.Equal(new Vector2(5 * 32, 4 * 32), Player.m_fieldStartPos);
		Assert.Equal(new Vector3(5, 4, 0), Player.transform.position);

		// Setting s_stageFileName to a full path and calling PlayLines(null) loads the stage from
		// the file. s_stageData keeps the text's lines, so index 1 is the stage name after the
		// header.
		File.WriteAllText("file.txt", Stage("ファイル", Flat("ファイルの面", 20)));
		Main.s_stageFileName = Path.GetFullPath("file.txt");
		PlayLines(null);
		Assert.Equal("ファイルの面", Main.CurrentFieldInfo.fieldName);
		Assert.Equal("ファイル", Main.s_stageData[1]);
	}

	[Fact]
	public void TheOpeningFadesInAndTheTimerStartsWhenItEnds()
	{
		// With false, Play returns while the opening is still running: the phase is Opening2, the
		// screen is almost fully faded and the timer reads zero.
		Play(null, false);
		Assert.Equal(Main.eGamePhase.Opening2, Main.GamePhaseIndex);
		Assert.True(Main.FadeLevel > 0.9f);
		Assert.Equal(TimeSpan.Zero, Main.GetTimerValue());

		// Counts frames until Field1 while checking that the timer has not started. At normal
		// speed the opening takes 35 to 50 frames.
		int frames = 0;
		while (Main.GamePhaseIndex != Main.eGamePhase.Field1)
		{
			Assert.Equal(TimeSpan.Zero, Main.GetTimerValue());
			Run("wait 1");
			frames++;
		}
		Assert.InRange(frames, 35, 50);
		Assert.Equal(0f, Main.FadeLevel);
		// No frame is stepped during the sleep, yet the timer grows, so once Field1 begins it
		// follows real time rather than frames.
		Thread.Sleep(20);
		Assert.True(Main.GetTimerValue() > TimeSpan.Zero);
	}

	[Fact]
	public void ThePlayerRunsRightWalksWithControlJumpsHigherWhileHeldAndComesBackAfterFallingOut()
	{
		// Two empty rows sit over 70 columns of floor in an 80-wide field, so running right ends
		// with a fall through the gap past column 70.
		Play(Stage("走る", Field("長い", 20, new string('-', 80), new string('-', 80), Ground(70), Ground(70))));
		// Without input the player runs right and reaches speed 1.6. Holding LeftControl slows it
		// to 1.0.
		Run("wait 60");
		Assert.Equal(1.6f, Player.m_v_float.x, 3);
		Run("hold LeftControl", "wait 30");
		Assert.Equal(1.0f, Player.m_v_float.x, 3);
		Run("release LeftControl");

		float tapHeight = 0, holdHeight = 0;
		// A tapped jump peaks between 4.01 and 5, and a held jump between 8 and 9.5. WaitFrames
		// keeps the highest y seen over 40 frames.
		Run("press Space");
		WaitFrames(40, () => tapHeight = Math.Max(tapHeight, Player.transform.position.y));
		Run("hold Space");
		WaitFrames(40, () => holdHeight = Math.Max(holdHeight, Player.transform.position.y));
		Run("release Space");
		Assert.InRange(tapHeight, 4.01f, 5f);
		Assert.InRange(holdHeight, 8f, 9.5f);

		// 地面の切れ目から落ちると、フェードの後にこの面の開始位置へ戻る
		WaitFor(() => Player.transform.position.y < -5);
		// Both conditions are needed because y is above 0 again only after the respawn, and the
		// fade must also have finished.
		WaitFor(() => Player.transform.position.y > 0 && Main.FadeCompleted);
		Assert.Equal(new Vector3(5, 4, 0), Player.transform.position);
	}

	[Fact]
	public void FieldsSwitchAtTheEdgesWithSplitsExtensionsAndTheSplitAgainstTheBest()
	{
		// The fields have times 10, 7 and 5. The stored best gives each field 10 minutes, so the
		// split shown on reaching 二 is about ten minutes ahead: it starts with "-09:5" and is
		// orange.
		string stage = Stage("面", Flat("一", 20, 10), Flat("二", 20, 7), Flat("三", 20, 5));
		PlayerPrefsKey.ScoreData best = new PlayerPrefsKey.ScoreData("");
		best.total[0] = TimeSpan.FromMinutes(30).Ticks;
		best.fieldname = new[] { "一", "二", "三" };
		best.fieldbest = Enumerable.Repeat(TimeSpan.FromMinutes(10).Ticks, 3).ToArray();
		// The key comes from the stage name and its lines, so it must be built from the same text,
		// split on '\n', that Play loads.
		PlayerPrefsKey.SetScoreData(PlayerPrefsKey.GetScoreKey("面", stage.Split('\n')), best);
		Play(stage);

		WaitFor(() => Main.CurrentFieldInfo.fieldName == "二");
		Assert.Equal("一", Main.GetCheckpointTimeList().Single().name);
		Text info = TextAt("StatusUI/TextTimeInfo");
		Assert.StartsWith("-09:5", info.text);
		Assert.Equal(new Color(0.8f, 0.5f, 0), info.color);
		Thread.Sleep(20);
		Run("wait 2");
		// The range from 45 to 47 allows for the real time already passed.
		Assert.InRange(int.Parse(TextAt("StatusUI/TimeLeftText").text), 45, 47);

		// 左端からは前の面へ（跳んで左へ）
		WaitFor(() => Main.FadeCompleted);
		Run("hold LeftArrow");
		// While holding left, the loop tries up to ten full jumps (40 frames held, 10 to land) to
		// cross the left edge. It stops as soon as the field changes.
		for (int jump = 0; jump < 10 && Main.CurrentFieldInfo.fieldName == "二"; jump++)
		{
			Run("hold Space", "wait 40", "release Space", "wait 10");
		}
		Run("release LeftArrow");
		Assert.Equal("一", Main.CurrentFieldInfo.fieldName);
		// Going back records a split for 二 after the one for 一.
		Assert.Equal(new[] { "一", "二" }, Main.GetCheckpointTimeList().Select(split => split.name));
	}

	[Fact]
	public void EnemiesStandOrFollowKnockThePlayerBackAndVanishWhenAttackedToNoLife()
	{
		// M is at column 2, with S at 12 and 30. The clones are taken in that order as follower,
		// standing and target.
		string row = "--M---------S-----------------S---------";
		Play(Stage("敵", Field("敵の面", 20, new string('-', 40), row, Ground(40), Ground(40))));
		Transform enemies = Main.CurrentFieldInfo.enemies.transform;
		MainCharacterScript[] clones = enemies.Cast<Transform>().Where(child => child.name == "EnemyPreload(Clone)").Select(child => child.GetComponent<MainCharacterScript>()).ToArray();
		MainCharacterScript follower = clones[0], standing = clones[1], target = clones[2];
		float followerStart = follower.transform.position.x;

		// 触れると後ろへ飛ばされ、点滅する
		WaitFor(() => Player.m_v_float.x < 0);
		// Contact knocks the player left at 1.5 or faster. The blink shows as any frame in 20
		// where the sprite is disabled.
		Assert.True(Player.m_v_float.x <= -1.5f);
		bool blinked = false;
		WaitFrames(20, () => blinked |= !Player.GetComponent<SpriteRenderer>().enabled);
		Assert.True(blinked);
		Assert.Contains("damage", Run("show"));
		// The S enemy stays at column 12, while the M has moved right after the player.
		Assert.Equal(12f, standing.transform.position.x);
		Assert.True(follower.transform.position.x > followerStart);

		// Z で攻撃すると敵は飛ばされ、命が 0 になると消える
		WaitFor(() => target.transform.position.x - Player.transform.position.x < 2.2f);
		Run("press Z");
		WaitFor(() => target.life == 0, 10);
		Assert.True(target.m_v_float.x >= 2f);
		Assert.Contains("hit", Run("show"));
		WaitFor(() => !target.gameObject.activeSelf, 50);
	}

	[Fact]
	public void UpOnASignOpensTheMessageWindowAndReturnClosesIt()
	{
		// At the default stage's start, holding Up for 3 frames opens the sign's window. The
		// player does not move while the window is open.
		Play();
		Run("hold UpArrow", "wait 3", "release UpArrow");
		Assert.True(Main.MessageUI.MessageWindowVisible);
		Assert.Equal("この先、ゴール", TextAt("MessageUI/MessageWindow/TextMessage").text);
		float x = Player.transform.position.x;
		Run("wait 20");
		Assert.Equal(x, Player.transform.position.x);

		Run("press Return", "wait 20");
		Assert.False(Main.MessageUI.MessageWindowVisible);
		// GameObject.Find returns only active objects, so null means the window is no longer
		// active. The player then runs on.
		Assert.Null(GameObject.Find("MessageUI/MessageWindow"));
		Assert.True(Player.transform.position.x > x);
	}

	[Fact]
	public void TheTimerShowsTimeAndSecondsLeftInRedUnderTen()
	{
		Play();
		// The sleep plus two frames lets the real-time timer and its texts update. TIME shows
		// mm:ss and hundredths, and the start shows 39 seconds left.
		Thread.Sleep(20);
		Run("wait 2");
		Assert.Matches(@"^TIME 00:00\.\d\d$", TextAt("StatusUI/Text").text);
		Assert.Equal("39", TextAt("StatusUI/TimeLeftText").text);

		// Worked example: 39 - 35 = 4, which is under 10, so the text turns red. Adding 20 gives
		// 24, which is black again.
		Main.TimeExtension(-35);
		Thread.Sleep(20);
		Run("wait 2");
		Assert.Equal("4", TextAt("StatusUI/TimeLeftText").text);
		Assert.Equal(Color.red, TextAt("StatusUI/TimeLeftText").color);
		Main.TimeExtension(20);
		Thread.Sleep(20);
		Run("wait 2");
		Assert.Equal(Color.black, TextAt("StatusUI/TimeLeftText").color);
	}

	[Fact]
	public void TheGoalShowsTheResultSavesTheRecordAndTheStageSelectShowsIt()
	{
		// The default stage reaches its goal without input. On a fresh record the result adds the
		// new-best line, and focus lands on the back-to-title button.
		Play();
		WaitFor(() => Main.GameResultVisible);
		string result = TextAt("GameResultUI/PanelGameResult/PanelGameResultWindow/TextGameResults").text;
		Assert.Matches(@"^テストコース: 00:00\.\d\d\n\nTotal: 00:00\.\d\d\nベストタイム更新！$", result);
		Assert.Contains("focus: GameResultUI/PanelGameResult/ButtonResultBackTitle", Run("show"));

		Run("press Return", "wait 1");
		Assert.Equal("title", Engine.SceneName);
		ToStageSelect();
		Assert.Equal(" 1位　" + result.Split('\n')[2].Substring(7), TextAt("TextTimeRecords").text.Split('\n')[0]);
		Assert.True(Find<Button>("ButtonDeleteScore").interactable);
	}

	[Fact]
	public void TimeOverShowsTheSplitsAndTotalTimeOver()
	{
		// After reaching 二, cutting 100 seconds ends the time within one frame. The result lists
		// only the split of 一, shows Time Over as the total and has no Image, and the timer stays
		// stopped.
		Play(Stage("時間切れ", Flat("一", 20), Flat("二", 20)));
		WaitFor(() => Main.CurrentFieldInfo.fieldName == "二");
		Main.TimeExtension(-100);
		Run("wait 1");

		Assert.True(Main.GameResultVisible);
		Assert.Matches(@"^一: 00:00\.\d\d\n\nTotal: Time Over$", TextAt("GameResultUI/PanelGameResult/PanelGameResultWindow/TextGameResults").text);
		Assert.Null(GameObject.Find("GameResultUI/PanelGameResult/Image"));
		TimeSpan stopped = Main.GetTimerValue();
		Run("wait 5");
		Assert.Equal(stopped, Main.GetTimerValue());
	}

	[Fact]
	public void TheMenuPausesResumesRestartsAndGoesBackToTheTitle()
	{
		Play();
		// Escape pauses and focuses Resume. For 10 frames neither the player nor the timer moves.
		string shown = Run("press Escape", "show");
		Assert.Contains("focus: GameMenuUI/PanelGameMenu/ButtonResumeGame", shown);
		Assert.True(Main.PauseGame);
		float x = Player.transform.position.x;
		TimeSpan time = Main.GetTimerValue();
		Run("wait 10");
		Assert.Equal(x, Player.transform.position.x);
		Assert.Equal(time, Main.GetTimerValue());

		// Return activates the focused Resume button.
		Run("press Return", "wait 5");
		Assert.False(Main.GameMenuVisible);
		Assert.True(Player.transform.position.x > x);

		// The on-screen ButtonMenu also opens the menu, and Escape closes it and unpauses.
		Run("click ButtonMenu");
		Assert.True(Main.GameMenuVisible);
		Run("press Escape");
		Assert.False(Main.PauseGame);

		// Restart reloads the main scene into a new, unpaused opening. Going back to the title
		// then resets the timer to zero.
		Run("click ButtonMenu", "click GameMenuUI/PanelGameMenu/ButtonRestartGame");
		Assert.Equal("main", Engine.SceneName);
		Run("wait 1");
		Assert.Equal(Main.eGamePhase.Opening2, Main.GamePhaseIndex);
		Assert.False(Main.PauseGame);

		WaitFor(() => Main.GamePhaseIndex == Main.eGamePhase.Field1);
		Run("press Escape", "click GameMenuUI/PanelGameMenu/ButtonBackTitle");
		Assert.Equal("title", Engine.SceneName);
		Assert.Equal(TimeSpan.Zero, Main.GetTimerValue());
	}

	[Fact]
	public void GoingToTheBackgroundPausesWithTheMenu()
	{
		Play();
		// The "background" command makes the app lose focus, which opens the menu with Resume
		// focused.
		string shown = Run("background", "show");
		Assert.True(Main.PauseGame);
		Assert.True(Main.GameMenuVisible);
		Assert.Contains("focus: GameMenuUI/PanelGameMenu/ButtonResumeGame", shown);
	}

	[Fact]
	public void TheCameraFollowsInsideTheFieldWrapsTheBackgroundAndShowsTheFade()
	{
		// During the opening, the fade panel's alpha equals FadeLevel. One frame after Field1 the
		// panel is gone.
		Play(Stage("カメラ", Flat("広い", 60)), false);
		Image panel = Find<Image>("PanelFade");
		Assert.Equal(Main.FadeLevel, panel.color.a);
		WaitFor(() => Main.GamePhaseIndex == Main.eGamePhase.Field1);
		Run("wait 1");
		Assert.Null(GameObject.Find("PanelFade"));

		Transform cameraTransform = GameObject.Find("Main Camera").transform;
		Transform background = Main.CurrentFieldInfo.background.transform;
		float lastOffset = float.NaN;
		bool scrolled = false;
		// Until the player passes x=58, the camera x is the player's x clamped to 10..50 (10 in
		// from each edge of the 60-wide field), and y stays at 7.5. The background stays within 10
		// of the camera, and its offset must change at least once.
		while (Player.transform.position.x < 58)
		{
			Run("wait 1");
			Vector3 player = Player.transform.position;
			Assert.Equal(Math.Clamp(player.x, 10f, 50f), cameraTransform.position.x, 3);
			Assert.Equal(7.5f, cameraTransform.position.y);
			float offset = background.position.x - cameraTransform.position.x;
			Assert.InRange(offset, -10f, 10f);
			scrolled |= !float.IsNaN(lastOffset) && offset != lastOffset;
			lastOffset = offset;
		}
		Assert.True(scrolled);

		// 画面の大きさが変わると操作スティックを合わせ直し、余白の板は描く範囲の端に付く
		CameraScript cameraScript = cameraTransform.GetComponent<CameraScript>();
		Joystick joystick = new GameObject("MobileJoystick").AddComponent<Joystick>();
		cameraScript.ctlMobileJoystick = joystick.gameObject;
		cameraScript.scrWidth = 480;
		cameraScript.scrHeight = 360;
		cameraScript.pnlRight = new GameObject("PanelRight");
		cameraScript.pnlTop = new GameObject("PanelTop");
		// SetStatic writes Screen's static fields, so the next frame sees 320×240 against the
		// 480×360 reference. The joystick scale becomes 320/480 = 1/1.5, and the right and top
		// panels move to x=320 and y=240.
		SetStatic(typeof(Screen), "s_width", 320);
		SetStatic(typeof(Screen), "s_height", 240);
		Run("wait 1");
		Assert.Equal(1 / 1.5f, joystick.MovementScale, 4);
		Assert.Equal(320f, cameraScript.pnlRight.transform.position.x, 2);
		Assert.Equal(240f, cameraScript.pnlTop.transform.position.y, 2);
	}

	[Fact]
	public void TheGameSpeedOptionSetsTheTimeScaleInPlay()
	{
		// A slider value of 200 gives a time scale of 2, so the opening takes 15 to 25 frames
		// instead of the 35 to 50 at normal speed. Going back to the title restores a scale of 1.
		StartBehindCheck();
		Run("press Return", "wait 1", "click CanvasMain/PanelMainMenu/ButtonOption", "slide CanvasMain/PanelOption/SliderGameSpeed 200", "press Escape");
		Run("click CanvasMain/PanelMainMenu/ButtonNewGame", "click CanvasMain/PanelStageSelect/ButtonStartGame");
		WaitFor(() => Engine.SceneName == "main");
		Run("wait 1");
		Assert.Equal(2f, Time.timeScale);
		int frames = 0;
		for (; Main.GamePhaseIndex != Main.eGamePhase.Field1; frames++)
		{
			Run("wait 1");
		}
		Assert.InRange(frames, 15, 25);

		Run("press Escape", "click GameMenuUI/PanelGameMenu/ButtonBackTitle", "wait 1");
		Assert.Equal(1f, Time.timeScale);
	}
}
