/*
 * Checks rules that need no scene: the PlayerPrefs key and stored text form of score records, the
 * scoreboard text, and how a sign maps a tile position to its message. Each test builds its
 * objects directly and reads the results back.
 */
using System;
using UnityEngine;
using Xunit;

// 場面の要らない規則：記録のキーと保存形式、看板の範囲
public class RulesTest : GameTest
{
	/// <summary>
	/// The key is a fixed prefix, then the stage name in base64 ("A" gives "QQ=="), then "default"
	/// when no lines are given, or else the uppercase hex MD5 of the lines.
	/// </summary>
	[Fact]
	public void ScoreKeyIsNameInBase64AndDefaultOrLayoutHash()
	{
		Assert.Equal("velnotix_moroharun_score_QQ==_default", PlayerPrefsKey.GetScoreKey("A", null));
		// 各行は前後の空白を除いて区切りなしでつなげた MD5
		Assert.Equal("velnotix_moroharun_score_QQ==_900150983CD24FB0D6963F7D28E17F72", PlayerPrefsKey.GetScoreKey("A", new[] { " ab", "c " }));
		// Because the lines join with no separator, "ab"+"c" and "a"+"bc" both hash "abc" and give
		// the same key.
		Assert.Equal(PlayerPrefsKey.GetScoreKey("A", new[] { "ab", "c" }), PlayerPrefsKey.GetScoreKey("A", new[] { "a", "bc" }));
	}

	[Fact]
	public void ScoreDataIsWrittenAndReadBackAndABadNumberReadsAsEmpty()
	{
		PlayerPrefsKey.ScoreData score = new PlayerPrefsKey.ScoreData("");
		score.total[0] = 1234567;
		score.fieldname = new[] { "one\tfield", "two" };
		score.fieldbest = new long[] { 1000, 2000 };
		PlayerPrefsKey.SetScoreData("key", score);

		PlayerPrefsKey.ScoreData read = PlayerPrefsKey.GetScoreData("key");
		Assert.Equal(score.total, read.total);
		// A tab inside a field name comes back as a space.
		Assert.Equal(new[] { "one field", "two" }, read.fieldname);
		Assert.Equal(score.fieldbest, read.fieldbest);

		// 面の無い記録も合計はそのまま読み戻す
		score.fieldname = new string[0];
		score.fieldbest = new long[0];
		PlayerPrefsKey.SetScoreData("key", score);
		read = PlayerPrefsKey.GetScoreData("key");
		Assert.Equal(score.total, read.total);
		Assert.Empty(read.fieldname);
		Assert.Empty(read.fieldbest);

		// The malformed strings follow a three-line form of totals, names and bests. One
		// unparsable number, "x" in the totals or "5y" in the bests, makes the whole record read
		// as ten zero totals and no fields.
		foreach (string bad in new[] { "12\tx\nA\n5", "12\nA\n5y" })
		{
			PlayerPrefs.SetString("key", bad);
			read = PlayerPrefsKey.GetScoreData("key");
			Assert.Equal(new long[10], read.total);
			Assert.Empty(read.fieldname);
			Assert.Empty(read.fieldbest);
		}
	}

	[Fact]
	public void ScoreBoardTextShowsRanksAndEmptySlotsOnlyWithFieldNames()
	{
		PlayerPrefsKey.ScoreData score = new PlayerPrefsKey.ScoreData("");
		// 1 minute and 2.5 seconds shows as 01:02.50 (minutes, seconds, hundredths). Without field
		// names the board says 記録なし even though a total is set.
		score.total[0] = new TimeSpan(0, 0, 1, 2, 500).Ticks;
		Assert.Equal("記録なし", score.GetScoreBoardText());

		score.fieldname = new[] { "A" };
		// With names there are ten rank lines, with ranks padded to two places and empty slots
		// dashed. A trailing newline leaves lines[10] empty.
		string[] lines = score.GetScoreBoardText().Split('\n');
		Assert.Equal(" 1位　01:02.50", lines[0]);
		Assert.Equal(" 2位　--------", lines[1]);
		Assert.Equal("10位　--------", lines[9]);
		Assert.Equal("", lines[10]);
	}

	private static SimpleMapMessage Sign(params (int x, int y, int width, int height, string text)[] areas)
	{
		SimpleMapMessage sign = new GameObject("Sign").AddComponent<SimpleMapMessage>();
		foreach (var area in areas)
		{
			sign.messagePositionList.Add(new Vector2Int(area.x, area.y));
			sign.messageSizeList.Add(new Vector2Int(area.width, area.height));
			sign.messageList.Add(area.text);
		}
		return sign;
	}

	[Fact]
	public void SignAreaIsHalfOpenAndASizeBelowOneCountsAsOne()
	{
		// Worked example: (2,3,2,1) covers x 2..3 at y 3 only, and z is ignored. (8,8,0,-1) counts
		// as 1×1, so it covers (8,8) alone.
		SimpleMapMessage sign = Sign((2, 3, 2, 1, "a"), (8, 8, 0, -1, "b"));
		Assert.Equal("a", sign.GetSimpleMessageByTilePosition(new Vector3Int(3, 3, 7)));
		Assert.Null(sign.GetSimpleMessageByTilePosition(new Vector3Int(4, 3, 0)));
		Assert.Null(sign.GetSimpleMessageByTilePosition(new Vector3Int(2, 4, 0)));
		Assert.Null(sign.GetSimpleMessageByTilePosition(new Vector3Int(1, 3, 0)));
		Assert.Equal("b", sign.GetSimpleMessageByTilePosition(new Vector3Int(8, 8, 0)));
		Assert.Null(sign.GetSimpleMessageByTilePosition(new Vector3Int(9, 8, 0)));
		Assert.Null(sign.GetSimpleMessageByTilePosition(new Vector3Int(8, 9, 0)));
	}

	[Fact]
	public void SignFirstMatchWinsAndListsOfDifferentLengthsThrow()
	{
		SimpleMapMessage sign = Sign((0, 0, 5, 5, "first"), (1, 1, 1, 1, "second"));
		// Areas are checked in list order, so the outer area wins over the nested one.
		Assert.Equal("first", sign.GetSimpleMessageByTilePosition(new Vector3Int(1, 1, 0)));

		// Three texts against two positions and two sizes make the lookup throw a plain Exception.
		sign.messageList.Add("extra");
		Assert.Throws<Exception>(() => sign.GetSimpleMessageByTilePosition(new Vector3Int(1, 1, 0)));
	}
}
