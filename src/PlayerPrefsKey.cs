/*
 * Builds PlayerPrefs keys and stores per-stage score records. GetScoreKey forms a key from the
 * stage name and layout, GetScoreData parses the string stored under that key into a ScoreData,
 * and SetScoreData writes ScoreData.ToString back. The stored format is three newline-separated
 * lines of tab-separated values: totals, field names and field bests. Empty records and records
 * with an unparsable number fall back to SCORE_DEFAULTLENGTH zero totals and no fields.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

public static class PlayerPrefsKey {
    // スコアを保存するデータの初期化時の長さ
    private const int SCORE_DEFAULTLENGTH = 10;

    /*BGM音量*/ public const string bgmVolume = "velnotix_moroharun_bgm_volume";
    /*効果音音量*/ public const string seVolume = "velnotix_moroharun_se_volume";
    /*ゲーム速度*/ public const string gameSpeed = "velnotix_moroharun_game_speed";
    /*ゲームに最後にロードしたステージのインデックス*/ public const string lastStageIndex = "velnotix_moroharun_last_stage_index";
    /*スコア*/ public const string score = "velnotix_moroharun_score_";

    /// <summary>
    /// The key is the prefix, then the stage name in Base64, then "_" and either "default" or the
    /// MD5 of the stage layout. For example, name "A" with no layout gives
    /// "velnotix_moroharun_score_QQ==_default". A changed layout gets a separate record.
    /// </summary>
    public static string GetScoreKey(string stagename, string[] stagedata) {
        if (stagedata == null) {
            return score + Convert.ToBase64String(Encoding.UTF8.GetBytes(stagename)) + "_default";
        } else {
            string stagetext = "";
            for (int i = 0; i < stagedata.Length; i++) {
                // Each layout line is trimmed before joining, so changes only in leading or
                // trailing whitespace give the same hash and the same key.
                stagetext += stagedata[i].Trim();
            }
            return score + Convert.ToBase64String(Encoding.UTF8.GetBytes(stagename)) + "_" + GetMD5HashString(stagetext);
        }
    }

    /// <summary>
    /// Returns the MD5 of the UTF-8 bytes as 32 uppercase hex characters, two per byte from the X2
    /// format.
    /// </summary>
    private static string GetMD5HashString(string text) {
        byte[] textBytes = Encoding.UTF8.GetBytes(text);
        MD5CryptoServiceProvider cryptHandler = new MD5CryptoServiceProvider();
        byte[] hashBytes = cryptHandler.ComputeHash(textBytes); //バイト配列のハッシュ値を求める
        cryptHandler.Clear();

        StringBuilder result = new StringBuilder();

        foreach (Byte b in hashBytes) {
            result.Append(b.ToString("X2"));
        }

        return result.ToString();
    }

    public static ScoreData GetScoreData(string key) {
        // A missing key yields the empty string, which the ScoreData constructor turns into the
        // default record.
        string score = PlayerPrefs.GetString(key, "");
        return new ScoreData(score);
    }
    public static void SetScoreData(string key, ScoreData score) {
        PlayerPrefs.SetString(key, score.ToString());
    }

    /// <summary>
    /// total holds times in TimeSpan ticks, as GetScoreBoardText reads them; fieldname and
    /// fieldbest come from separate lines, and their lengths are not checked against each other.
    /// </summary>
    public struct ScoreData {
        public long[] total;
        public string[] fieldname;
        public long[] fieldbest;
        public ScoreData(string scoreString) {
            if (scoreString == null || scoreString.Length == 0) {
                // Default record: SCORE_DEFAULTLENGTH zero totals and no fields, so the scoreboard
                // shows the no-record text.
                total = new long[SCORE_DEFAULTLENGTH];
                fieldname = new string[0];
                fieldbest = new long[0];
                return;
            }
            string[] dataarray = scoreString.Split('\n');
            if (dataarray.Length < 2) {
                total = new long[SCORE_DEFAULTLENGTH];
                fieldname = new string[0];
                fieldbest = new long[0];
                return;
            } else {
                // Totals come from the first line, and one bad value discards the whole record,
                // e.g. "12\tx" becomes the default; an empty first line also fails, because it
                // splits into one empty string.
                string[] scoreTotalArray = dataarray[0].Split('\t');
                total = new long[scoreTotalArray.Length];
                for (int i = 0; i < scoreTotalArray.Length; i++) {
                    if (!long.TryParse(scoreTotalArray[i], out total[i])) {
                        total = new long[SCORE_DEFAULTLENGTH];
                        fieldname = new string[0];
                        fieldbest = new long[0];
                        return;
                    }
                }
                // An empty third line means no fields: bests are numbers, never empty, while a
                // lone empty name would look the same on the second line.
                string[] scorefieldname = dataarray[2].Length == 0 ? new string[0] : dataarray[1].Split('\t');
                fieldname = new string[scorefieldname.Length];
                for (int i = 0; i < scorefieldname.Length; i++) {
                    fieldname[i] = scorefieldname[i];
                }
                string[] scorefieldbest = dataarray[2].Length == 0 ? new string[0] : dataarray[2].Split('\t');
                fieldbest = new long[scorefieldbest.Length];
                for (int i = 0; i < scorefieldbest.Length; i++) {
                    if (!long.TryParse(scorefieldbest[i], out fieldbest[i])) {
                        total = new long[SCORE_DEFAULTLENGTH];
                        fieldname = new string[0];
                        fieldbest = new long[0];
                        return;
                    }
                }
                return;
            }
        }
        /// <summary>
        /// Writes the layout the constructor reads, with tabs between values and no trailing tab,
        /// and with tabs and newlines in names turned into spaces so they can't split a column or
        /// line. For example, totals {5, 0} with no fields give "5\t0\n\n", which reads back as two
        /// totals and no fields.
        /// </summary>
        public override string ToString() {
            string result = "";
            for (int i = 0; i < total.Length; i++) {
                result += total[i];
                if (i == total.Length - 1) { break; }
                result += "\t";
            }
            result += "\n";
            for (int i = 0; i < fieldname.Length; i++) {
                result += fieldname[i].Replace('\n', ' ').Replace('\t', ' ');
                if (i == fieldname.Length - 1) { break; }
                result += "\t";
            }
            result += "\n";
            for (int i = 0; i < fieldbest.Length; i++) {
                result += fieldbest[i];
                if (i == fieldbest.Length - 1) { break; }
                result += "\t";
            }
            return result;
        }
        /// <summary>
        /// Each total is listed as a rank with minutes:seconds.hundredths, or dashes if it is zero
        /// or less; hours are dropped because mm is only the minutes component. E.g. 12345000000
        /// ticks shows as 20:34.50. A record with no field names shows only the no-record text.
        /// </summary>
        public string GetScoreBoardText() {
            string result = "";
            if (fieldname.Length != 0) {
                for (int i = 0; i < total.Length; i++) {
                    if (total[i] > 0) {
                        result += string.Format("{0,2}位　{1:mm\\:ss\\.ff}\n", i + 1, new TimeSpan(total[i]));
                    } else {
                        result += string.Format("{0,2}位　--------\n", i + 1);
                    }
                }
            } else {
                result = "記録なし";
            }
            return result;
        }
    }
}
