/*
 * Tests for the play rules behind scene "main". Parsing and ranking set Main.s_stageData directly
 * and load the scene with PlayLines, while the collision tests go through the title screen with
 * Play and then hold or release keys frame by frame. The timer tests call Main's static timer
 * methods without loading any field. Stage text comes from Header, Stage, Field and Ground, which
 * are imported from MainTest.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MainTest;

// プレイ画面の元になる規則：ステージの解析、順位と自己ベスト、タイマー、当たり判定
public class MainRulesTest : GameTest
{
	private const string ResultPath = "GameResultUI/PanelGameResult/PanelGameResultWindow/TextGameResults";
	private const string ScoreKey = "velnotix_moroharun_score_test";

	private static FieldInfo FieldNamed(string name)
	{
		return Engine.AllObjects(false).Select(obj => obj.GetComponent<FieldInfo>()).First(field => field != null && field.fieldName == name);
	}

	[Fact]
	public void StageParserSkipsEmptyAndOverLongBlocksRestartsAtFieldAndDefaults()
	{
		// Going by the asserts: "空" has no rows and "長い" has a 2001-character row, and both are
		// dropped. "C" gets a width of 10 from its longest row, a height of 2, and the time
		// extension 20 because "abc" is not a number. "中断" is cut off by the next *FIELD. "D", the
		// last field, has a width of 14, the extension 7, and becomes the goal.
		string text = Header + "\n解析\n*FIELD\n空\n10\n\n*FIELD\n長い\n10\n" + new string('A', 2001) + "\nAAAA\n\n"
			+ "*FIELD\nC\nabc\n-----\n----------\n\n\n\n*FIELD\n中断\n5\nAAAA\n*FIELD\nD\n7\n------\nAAAAAAAAAAAAAA";
		PlayLines(text.Split('\n'));

		FieldInfo[] loaded = Engine.AllObjects(false).Where(obj => obj.name.StartsWith("GridFieldDyn")).Select(obj => obj.GetComponent<FieldInfo>()).ToArray();
		Assert.Equal(new[] { "C", "D" }, loaded.Select(field => field.fieldName));
		Assert.Equal((10, 2, 20, FieldInfo.eFieldID.Default), (loaded[0].fieldWidth, loaded[0].fieldHeight, loaded[0].fieldTimeExtension, loaded[0].fieldId));
		Assert.Equal((14, 7, FieldInfo.eFieldID.Goal), (loaded[1].fieldWidth, loaded[1].fieldTimeExtension, loaded[1].fieldId));
		// 5列目に地面が無ければ高さ 8 から始まる
		Assert.Equal(new Vector2(5 * 32, 8 * 32), Player.m_fieldStartPos);
	}

	[Fact]
	public void TextThatGivesNoFieldIsLoggedAndTheScenesOwnFieldIsUsed()
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		// Console output is captured to check the failure message, and it is put back in the
		// finally block so that a throwing load does not leave later tests writing into this
		// StringWriter.
		Console.SetOut(log);
		try
		{
			PlayLines(Header, "無し", "*FIELD", "空", "10", "");
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.Contains("Read stage data failed!", log.ToString());
		Assert.Equal("GridFieldTestCourse", Main.CurrentField.name);
		Assert.Equal(new Vector3(3, 3, 0), Player.transform.position);
	}

	// テストコースをゴールまで走らせ、結果の文章を返す
	private string GoalWith(long[] total, string[] fieldname, long[] fieldbest)
	{
		Main.s_stageScoreKey = ScoreKey;
		// The preset record is what the finished run gets ranked against; PlayLines(null) then
		// runs the test course up to the result window.
		Main.s_stageScoreData = new PlayerPrefsKey.ScoreData("") { total = total, fieldname = fieldname, fieldbest = fieldbest };
		PlayLines(null);
		WaitFor(() => Main.GameResultVisible);
		return Find<Text>(ResultPath).text;
	}

	private static long[] Totals(params long[] times)
	{
		// The result is padded to ten slots, and zero means an empty slot; Totals() gives ten
		// empty slots.
		long[] total = new long[10];
		times.CopyTo(total, 0);
		return total;
	}

	[Fact]
	public void RankingPlacesTheTimeAndReplacesFieldBestsOnlyOnANewBest()
	{
		string[] course = { Scenes.TestCourseName };
		long tenMinutes = TimeSpan.FromMinutes(10).Ticks, twentyMinutes = TimeSpan.FromMinutes(20).Ticks;

		// 最初の記録
		string result = GoalWith(Totals(), new string[0], new long[0]);
		Assert.EndsWith("ベストタイム更新！", result);
		Assert.Equal(course, Main.s_stageScoreData.fieldname);
		Assert.Equal(Main.s_stageScoreData.total[0], Main.s_stageScoreData.fieldbest[0]);
		Restart();
		// After Restart, statics are read back from the saved file, so a nonzero first total shows
		// that the first record was written to disk.
		Assert.NotEqual(0, PlayerPrefsKey.GetScoreData(ScoreKey).total[0]);

		// 速い記録は先頭に入り、残りは一つずつ下がる
		result = GoalWith(Totals(tenMinutes, twentyMinutes), course, new[] { tenMinutes });
		// The run takes far less than ten seconds, so its difference from the ten-minute best
		// falls between -09:50 and -10:00 and begins "-09:5".
		Assert.Contains("ベストタイム更新！\n\n更新タイム: -09:5", result);
		Assert.Equal(new[] { tenMinutes, twentyMinutes, 0 }, Main.s_stageScoreData.total.Skip(1).Take(3));
		Assert.NotEqual(tenMinutes, Main.s_stageScoreData.fieldbest[0]);

		// 同じか遅い記録は抜かず、区間ベストも変えない
		result = GoalWith(Totals(1000, 0), course, new long[] { 1000 });
		// A best of 1000 ticks is 0.1 ms, which no real run can beat, so the run ranks second and
		// the field best stays at 1000.
		Assert.Contains("\n2位にランクインしました！\n\nベストタイムとの差: +00:00.", result);
		Assert.Equal(1000, Main.s_stageScoreData.total[0]);
		Assert.Equal(new long[] { 1000 }, Main.s_stageScoreData.fieldbest);

		// 面の数が変わると記録は消えて最初から
		result = GoalWith(Totals(1000), new[] { "a", "b" }, new long[] { 1, 2 });
		Assert.EndsWith("ベストタイム更新！", result);
		Assert.Equal(course, Main.s_stageScoreData.fieldname);

		// 10位まで埋まっていて遅ければ入らず、保存もしない
		File.Delete("PersistentData/PlayerPrefs.json");
		Restart();
		result = GoalWith(Enumerable.Range(1, 10).Select(i => i * 1000L).ToArray(), course, new long[] { 1000 });
		Assert.DoesNotContain("位に", result);
		Assert.Contains("ベストタイムとの差: +", result);
		Assert.Equal("", PlayerPrefs.GetString(ScoreKey));
	}

	[Fact]
	public void TheTimerLeavesOutPausedTimeAndExtensionsMoveTheTimeOver()
	{
		// No scene is loaded here; the timer is driven only through Main's static methods.
		Main.StopTimer();
		Main.ResetTimer();
		Assert.Equal(TimeSpan.Zero, Main.GetTimerValue());
		Main.StartTimer();
		Thread.Sleep(30);
		Main.StopTimer();
		TimeSpan ran = Main.GetTimerValue();
		Assert.True(ran >= TimeSpan.FromMilliseconds(30));
		Thread.Sleep(50);
		Assert.Equal(ran, Main.GetTimerValue());
		Main.StartTimer();
		// Restarting continues from the paused value instead of from zero, so only about the time
		// of the call itself is added.
		Assert.True(Main.GetTimerValue() - ran < TimeSpan.FromMilliseconds(20));

		// 40 秒から：延長は止まっていても効く
		Main.StopTimer();
		Assert.False(Main.IsTimeOver());
		// With roughly 30 ms used out of 40 s, an extension of -40 leaves nothing, and adding 1
		// leaves about a second.
		Main.TimeExtension(-40);
		Assert.True(Main.IsTimeOver());
		Main.TimeExtension(1);
		Assert.False(Main.IsTimeOver());
	}

	[Fact]
	public void PauseRestartsTheTimerOnlyIfItWasRunning()
	{
		Main.StopTimer();
		Main.ResetTimer();
		Main.PauseGame = true;
		// Pausing and resuming while the timer is stopped must not start it, so the value stays
		// zero after the sleep.
		Main.PauseGame = false;
		Thread.Sleep(20);
		Assert.Equal(TimeSpan.Zero, Main.GetTimerValue());

		Main.StartTimer();
		Main.PauseGame = true;
		TimeSpan paused = Main.GetTimerValue();
		Thread.Sleep(20);
		Assert.Equal(paused, Main.GetTimerValue());
		Main.PauseGame = false;
		Thread.Sleep(20);
		Assert.True(Main.GetTimerValue() > paused);
	}

	[Fact]
	public void CeilingsAndWallsStopThePlayer()
	{
		// The ceiling rows cover only the first 20 columns, and '#' sits at index 30 of the three
		// wall rows, so a held jump has to peak between 4.5 and 5.5, under the ceiling.
		string ceiling = new string('A', 20) + new string('-', 20), wall = new string('-', 30) + "#---------";
		Play(Stage("衝突", Field("壁", 20, ceiling, ceiling, wall, wall, wall, Ground(40), Ground(40))));
		float top = 0;
		Run("hold Space");
		WaitFrames(30, () => top = Math.Max(top, Player.transform.position.y));
		Run("release Space");
		Assert.InRange(top, 4.5f, 5.5f);

		// The wait lasts until the player is past x 28 with no horizontal speed, and then 20 more
		// frames show that it stays just short of the wall cell.
		WaitFor(() => Player.transform.position.x > 28 && Player.m_v_float.x == 0);
		Run("wait 20");
		Assert.InRange(Player.transform.position.x, 29.4f, 29.7f);
		Assert.Equal(4f, Player.transform.position.y);
	}

	[Fact]
	public void DownDropsThroughAThinFloorButNotThroughAThickOne()
	{
		// The top row is one layer of ground with two empty rows below it, and the last two rows
		// form a floor two cells thick; holding Down takes the player from 7 down to 4, and 30
		// more frames do not take it lower.
		string ground = "AAAAA-" + new string('A', 34);
		Play(Stage("下抜け", Field("床", 20, Ground(40), new string('-', 40), new string('-', 40), ground, ground)));
		Run("wait 10");
		Assert.Equal(7f, Player.transform.position.y);

		Run("hold DownArrow", "wait 40");
		Assert.Equal(4f, Player.transform.position.y);
		Run("wait 30", "release DownArrow");
		Assert.Equal(4f, Player.transform.position.y);
	}
}
