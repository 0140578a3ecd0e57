/*
 * Runs a tile-based stage game: it parses a text stage description into a chain of cloned tilemap
 * fields, places the player and enemies, then drives game phases, a stopwatch with a countdown
 * deadline, pause and menus, and a results screen with saved best times. Start loads the stage
 * from a file path or from lines held in a static field, shows only the field linked after the
 * template field, and looks up the UI objects. Update then advances the phases and detects field
 * changes to record checkpoints and extend the deadline. At time over or at the goal it builds the
 * result text and updates the score table. The timer is static state built on wall-clock DateTime
 * values and shared with other scripts through static methods; FixedUpdate steps the fade level
 * and refreshes the time display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Tilemaps;

/// <summary>
/// Scene controller whose state is mostly static, so other scripts read it through static members;
/// instance data serves only stage loading and per-frame field tracking.
/// </summary>
public class Main : MonoBehaviour
{
    /// <summary>
    /// Phases run in declaration order because Update advances with GamePhaseIndex++, so inserting
    /// a value changes which phase follows which. The number of values also sizes s_gameEventFlags.
    /// </summary>
    public enum eGamePhase
    {
        Opening1,
        Opening2,
        Field1,
        Goal,
    }

    /// <summary>
    /// The numeric value indexes GamePhaseMessage in SetMessageWindowByGameMessageId; ids outside
    /// the enum's range are ignored there.
    /// </summary>
    public enum eGameMessageId
    {
        Opening1,
        Opening2,
        Event_Nanoka,
    }

    /// <summary>
    /// Parser states for one *FIELD section, in the order the blocks appear in a stage file; the
    /// loader advances with phase++, so the order of values must match the file layout.
    /// </summary>
    enum eReadFieldPhase
    {
        FindBegin,
        ReadName,
        ReadTime,
        ReadFieldData,
        ReadBackgroundData,
        ReadForegroundData,
    }

    /// <summary>
    /// None is zero, so every character without an entry in enemyIndexTable reads as None.
    /// </summary>
    enum eEnemyIndex
    {
        None,
        Slime,
        MovingSlime,
    }

    public const int STD_SCREEN_WIDTH = 640;
    public const int STD_SCREEN_HEIGHT = 480;
    /// <summary>
    /// Pixels per tile: positions stored in m_pos_float and m_fieldStartPos are in pixels, so tile
    /// (5, 4) becomes (160, 128).
    /// </summary>
    public const float PPU = 32.0f;

    /// <summary>
    /// Current and target fade levels shared with other scripts; FixedUpdate moves FadeLevel toward
    /// TargetFadeLevel by CAMERA_FADE_SPEED per physics step.
    /// </summary>
    public static float FadeLevel = 1.0f;
    public static float TargetFadeLevel = 1.0f;
    /// <summary>
    /// True while an opening, event or result screen runs; it blocks player input through
    /// DisableCharacterControl and gates goal detection in Update.
    /// </summary>
    public static bool s_eventMode = true;

    /// <summary>
    /// Fields created by the last LoadStageFromText call, in the order their sections appear; after
    /// parsing they are linked into a next/before chain.
    /// </summary>
    private List<GameObject> m_fields = new List<GameObject>();

    private const float CAMERA_FADE_SPEED = 0.03f;
    /// <summary>
    /// Columns of padding added on each side of every tile row; it is also the tile column where
    /// the player is placed at the start.
    /// </summary>
    private const int FIELD_MARGIN = 5;

    private static MainCharacterScript s_mainCharacter_Mao;
    private static MainCharacterScript s_mainCharacter_Otoya;
    /// <summary>
    /// Maps a character code to a tile index in the template tilemap, per tile set: row 0 for the
    /// main layer, row 1 for the background and foreground layers. Zero means no tile.
    /// </summary>
    private int[,] tileIndexTable = new int[2, 256];
    /// <summary>
    /// Maps a character code to the enemy type it spawns; codes without an entry are None.
    /// </summary>
    private eEnemyIndex[] enemyIndexTable = new eEnemyIndex[256];
    public static bool FadeCompleted
    {
        // Exact equality works because FixedUpdate clamps FadeLevel to the target instead of
        // overshooting it.
        get => FadeLevel == TargetFadeLevel;
    }

    private static MainCharacterScript s_mainCharacter = null;
    /// <summary>
    /// Returns the selected character if set, otherwise the Mao field, which may still be null
    /// because this getter does not call InitializeMainCharacters.
    /// </summary>
    public static MainCharacterScript MainCharacter
    {
        get
        {
            if (s_mainCharacter == null) return s_mainCharacter_Mao; 
            return s_mainCharacter; 
        }
    }
    /// <summary>
    /// Lazy lookup: if the scene object was missing on an earlier call, the field stays null and
    /// every later access searches the scene again.
    /// </summary>
    public static MainCharacterScript MainCharacter_Mao
    {
        get
        {
            if (s_mainCharacter_Mao == null)
            {
                InitializeMainCharacters();
            }
            return s_mainCharacter_Mao;
        }
    }
    public static MainCharacterScript MainCharacter_Otoya
    {
        get
        {
            if (s_mainCharacter_Otoya == null)
            {
                InitializeMainCharacters();
            }
            return s_mainCharacter_Otoya;
        }
    }

    /// <summary>
    /// Finds both characters by scene object name; a missing object leaves its field as it was,
    /// while an object without the component sets the field to null.
    /// </summary>
    private static void InitializeMainCharacters()
    {
        GameObject obj;
        obj = GameObject.Find("MainCharacter");
        if (obj != null)
        {
            s_mainCharacter_Mao = obj.GetComponent<MainCharacterScript>();
        }
        obj = GameObject.Find("MainCharacter_Otoya");
        if (obj != null)
        {
            s_mainCharacter_Otoya = obj.GetComponent<MainCharacterScript>();
        }
    }

    /// <summary>
    /// Seconds allowed from a reset until time over; each field left for the first time adds its
    /// own extension through TimeExtension.
    /// </summary>
    static int s_timeOverSecond = 40;
    /// <summary>
    /// Remaining time last shown, in milliseconds, used to notice a crossing of the 10-second mark;
    /// it starts at 0, so the first value of 10 s or more sets the color to black.
    /// </summary>
    static double s_lasttimeleft = 0;
    /// <summary>
    /// Stopwatch state in wall-clock time. Elapsed time is pause time minus begin time while
    /// paused, or now minus begin time while running; remaining time is the deadline minus the same
    /// reference point.
    /// </summary>
    static DateTime s_timeoverTime = DateTime.Now;
    static DateTime s_beginTime = DateTime.Now;
    static DateTime s_pauseTime = DateTime.Now;
    /// <summary>
    /// Starts paused so elapsed time reads zero until StartTimer runs.
    /// </summary>
    static bool s_timerPaused = true;
    /// <summary>
    /// Cumulative elapsed time at each checkpoint, in push order; the result screen derives
    /// per-field splits from neighbouring entries.
    /// </summary>
    static List<CheckpointTime> s_checkpointTimeSpan = new List<CheckpointTime>();

    /// <summary>
    /// Elapsed value seen by the previous UpdateTimeUI call, and the time accumulated since the
    /// display last changed; both are cleared whenever the timer is stopped or reset.
    /// </summary>
    static TimeSpan s_lastTimeSpan = new TimeSpan();
    static TimeSpan s_tssum = new TimeSpan();

    static bool s_pauseGame = false;
    /// <summary>
    /// Whether the timer was running when PauseGame was set to true, so clearing the pause restarts
    /// it only in that case.
    /// </summary>
    static bool s_pauseGame_lastTimerEnable = false;

    static eGamePhase s_gamePhaseIndex = eGamePhase.Opening1;
    /// <summary>
    /// One integer flag per game phase, indexed by the phase's numeric value through GameEventFlag.
    /// </summary>
    static int[] s_gameEventFlags = new int[Enum.GetValues(typeof(eGamePhase)).Length];

    static GameObject currentField = null;

    /// <summary>
    /// Stage source chosen before the scene loads: Start prefers an existing file at
    /// s_stageFileName and otherwise parses the lines in s_stageData. The score key and data are
    /// read and written when the goal is reached.
    /// </summary>
    public static string s_stageFileName = "";
    public static string[] s_stageData = new string[0];
    public static string s_stageScoreKey = "";
    public static PlayerPrefsKey.ScoreData s_stageScoreData = new PlayerPrefsKey.ScoreData("");

    /// <summary>
    /// The field currently active; set in Start and moved along the chain by the switch methods
    /// below.
    /// </summary>
    public static GameObject CurrentField 
    {
        get
        { 
            return currentField;
        }
    }
    /// <summary>
    /// Null when no field is current; otherwise the FieldInfo component, which is itself null if
    /// the object has none.
    /// </summary>
    public static FieldInfo CurrentFieldInfo
    { 
        get 
        {
            if(currentField == null)
            {
                return null;
            }
            else
            {
                return currentField.GetComponent<FieldInfo>();
            }
        }
    }

    /// <summary>
    /// Reads the SimpleMapMessage attached to the current field's background tilemap; null when
    /// there is no field or no FieldInfo.
    /// </summary>
    public static SimpleMapMessage CurrentFieldSimpleMessage
    {
        get
        {
            if(currentField == null)
            {
                return null;
            }
            else
            {
                FieldInfo fieldInfo;
                fieldInfo = currentField.GetComponent<FieldInfo>();
                if(fieldInfo == null)
                {
                    return null;
                }
                else
                {
                    return fieldInfo.tilemapBGND.GetComponent<SimpleMapMessage>();
                }
            }
        }
    }

    /// <summary>
    /// Deactivates the current field and activates the one linked after it; at the end of the chain
    /// nothing changes. Update notices the new field on its next run by comparing it with the field
    /// it saw last.
    /// </summary>
    public static void SwitchToNextField()
    {
        if(currentField != null)
        {
            FieldInfo fieldInfo;
            fieldInfo = currentField.GetComponent<FieldInfo>();
            if(fieldInfo != null && fieldInfo.nextField)
            {
                currentField.SetActive(false);
                currentField = fieldInfo.nextField;
                currentField.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Mirror of SwitchToNextField along the beforeField link.
    /// </summary>
    public static void SwitchToBeforeField()
    {
        if (currentField != null)
        {
            FieldInfo fieldInfo;
            fieldInfo = currentField.GetComponent<FieldInfo>();
            if (fieldInfo != null && fieldInfo.beforeField)
            {
                currentField.SetActive(false);
                currentField = fieldInfo.beforeField;
                currentField.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Refreshes the elapsed and remaining time texts. The change in elapsed time since the
    /// previous call is accumulated, and the texts are rewritten only once more than 10 ms has
    /// built up or right after a stop or reset, when the sum is zero. The remaining-time text is
    /// rewritten only on those same calls, so it stays unchanged while the elapsed text object is
    /// missing.
    /// </summary>
    public static void UpdateTimeUI()
    {
        bool updateText = false;
        if (s_statusText != null)
        {
            TimeSpan timespan;
            if (s_timerPaused)
            {
                timespan = s_pauseTime - s_beginTime;
            }
            else
            {
                timespan = DateTime.Now - s_beginTime;
            }

            // A zero sum means a reset or stop happened since the last refresh, so the display is
            // forced to show the new value at once.
            if (s_tssum.Ticks == 0)
            {
                updateText = true;
            }
            s_tssum += timespan - s_lastTimeSpan;
            s_lastTimeSpan = timespan;
            if (s_tssum.TotalMilliseconds > 10)
            {
                updateText = true;
            }

            if (updateText)
            {
                // The mm:ss format drops hours, so an hour or more is shown as Time Over instead
                // of a wrapped minute count.
                if (timespan.Hours >= 1)
                {
                    s_statusText.text = "Time Over";
                }
                else
                {
                    // Example: 83.456 s elapsed prints TIME 01:23.45.
                    s_statusText.text = "TIME " + timespan.ToString(@"mm\:ss\.ff");
                }
                s_tssum = new TimeSpan();
            }
        }
        if (s_timeleftText != null)
        {
            TimeSpan timespan;
            if (s_timerPaused)
            {
                timespan = s_timeoverTime - s_pauseTime;
            }
            else
            {
                timespan = s_timeoverTime - DateTime.Now;
            }
            if (updateText)
            {
                string str = "";
                // A passed deadline shows 0 rather than a negative count.
                if(timespan.TotalMilliseconds < 0)
                {
                    str = "0";
                }
                else
                {
                    // Whole seconds, truncated: 9.9 s left shows 9.
                    str = ((int)timespan.TotalSeconds).ToString();
                }
                if (s_timeleftText.text != str)
                {
                    s_timeleftText.text = str;
                    // The color changes only when the remaining time crosses 10 s: going from 10.2
                    // s to 9.8 s turns it red, and a time extension back above 10 s turns it
                    // black.
                    if(timespan.TotalMilliseconds < 10000 && s_lasttimeleft >= 10000 
                        || timespan.TotalMilliseconds >= 10000 && s_lasttimeleft < 10000)
                    {
                        if (timespan.TotalMilliseconds < 10000)
                        {
                            s_timeleftText.color = Color.red;
                        }
                        else
                        {
                            s_timeleftText.color = Color.black;
                        }
                    }
                    s_lasttimeleft = timespan.TotalMilliseconds;
                }
            }
        }
    }

    //　計測時間の経過時間を取得する
    public static TimeSpan GetTimerValue()
    {
        // While paused, the frozen pause time stands in for now, so the value stays constant.
        if(s_timerPaused)
        {
            return s_pauseTime - s_beginTime;
        }
        return DateTime.Now - s_beginTime;
    }

    //　ストップウォッチを開始する
    public static void StartTimer()
    {
        // Moves begin and deadline forward by the time spent paused. Example: begin at t=0, paused
        // at t=5, started at t=8 gives begin at t=3, so elapsed resumes at 5 s, and the deadline
        // moves by the same 3 s.
        s_beginTime += DateTime.Now - s_pauseTime;
        s_timeoverTime += DateTime.Now - s_pauseTime;
        s_timerPaused = false;
    }

    //　ストップウォッチを中断する
    public static void StopTimer()
    {
        // Clearing the display accumulators makes the next UpdateTimeUI refresh immediately.
        s_tssum = new TimeSpan();
        s_lastTimeSpan = new TimeSpan();
        // Already stopped: the pause time stays, so the stopped interval is never counted.
        if (!s_timerPaused)
        {
            s_pauseTime = DateTime.Now;
        }
        s_timerPaused = true;
    }

    //　ストップウォッチを最初（0時0分0秒0ミリ秒）からカウントする
    public static void ResetTimer()
    {
        s_tssum = new TimeSpan();
        s_lastTimeSpan = new TimeSpan();
        // Begin and pause times are made equal so a paused timer reads zero elapsed; the deadline
        // is set s_timeOverSecond seconds after begin, and recorded checkpoints are dropped. The
        // paused flag is left as it is.
        s_pauseTime = s_beginTime = DateTime.Now;
        s_timeoverTime = s_beginTime.AddSeconds(s_timeOverSecond);
        s_checkpointTimeSpan.Clear();
    }

    //残り時間から、タイムオーバーか否かを判定する
    public static bool IsTimeOver()
    {
        // Uses the frozen pause time while paused, so a stopped timer cannot reach time over
        // unless its deadline had already passed.
        TimeSpan timeleft;
        if (s_timerPaused)
        {
            timeleft = s_timeoverTime - s_pauseTime;
        }
        else
        {
            timeleft = s_timeoverTime - DateTime.Now;
        }
        return timeleft.TotalMilliseconds < 0;
    }

    /// <summary>
    /// Moves the deadline only; elapsed time is unaffected, and a negative value shortens the
    /// allowance.
    /// </summary>
    public static void TimeExtension(int seconds)
    {
        s_timeoverTime = s_timeoverTime.AddSeconds(seconds);
    }
    
    /// <summary>
    /// Records the elapsed time under the current field's name; it needs a current field with a
    /// FieldInfo, since CurrentFieldInfo is dereferenced.
    /// </summary>
    public static void PushCheckpointTime()
    {
        TimeSpan timespan;
        if (s_timerPaused)
        {
            timespan = s_pauseTime - s_beginTime;
        }
        else
        {
            timespan = DateTime.Now - s_beginTime;
        }
        s_checkpointTimeSpan.Add(new CheckpointTime(CurrentFieldInfo.fieldName, timespan));
    }

    /// <summary>
    /// Same as the parameterless overload but with a caller-chosen label; Update uses it with the
    /// name of the field just left.
    /// </summary>
    public static void PushCheckpointTime(string checkpointName)
    {
        TimeSpan timespan;
        if (s_timerPaused)
        {
            timespan = s_pauseTime - s_beginTime;
        }
        else
        {
            timespan = DateTime.Now - s_beginTime;
        }
        s_checkpointTimeSpan.Add(new CheckpointTime(checkpointName, timespan));
    }

    /// <summary>
    /// A named cumulative elapsed time taken at a checkpoint.
    /// </summary>
    public struct CheckpointTime
    {
        public string name;
        public TimeSpan time;
        public override string ToString()
        {
            // As in the time display, an hour or more shows Time Over because the format hides
            // hours.
            if (time.Hours >= 1)
            {
                return string.Format("{0}: Time Over", name);
            }
            return string.Format("{0}: {1:mm\\:ss\\.ff}", name, time);
            
        }
        public CheckpointTime(string name,TimeSpan time)
        {
            this.name = name;
            this.time = time;
        }
    }

    /// <summary>
    /// Returns the stored list itself, not a copy, so the result screen's Insert of a zero entry
    /// also changes the checkpoints kept here.
    /// </summary>
    public static List<CheckpointTime> GetCheckpointTimeList()
    {
        return s_checkpointTimeSpan;
    }

    /// <summary>
    /// Menu and result UI objects found by path in Start; the methods below tolerate them being
    /// absent.
    /// </summary>
    private static GameObject s_objGameMenuUI;
    private static GameObject s_objGameResultUI;
    private static GameObject s_objGameResultUIMoroha;
    private static Text s_objGameResultUIText;

    public static Message MessageUI { get { return s_MessageUI; } }
    public static GameObject GameMenuUIGameObject { get { return s_objGameMenuUI; } }


    /// <summary>
    /// Inner arrays are indexed by the numeric value of eGameMessageId in
    /// SetMessageWindowByGameMessageId.
    /// </summary>
    public static Message.MessageObject[][] GamePhaseMessage = new Message.MessageObject[][]{
        new Message.MessageObject[]{   // Opening1
        }, 
        new Message.MessageObject[]{   // Opening2
        }, 
        new Message.MessageObject[]{ // Field1
        },
    };

    /// <summary>
    /// Shows the menu by activating its object; pausing is handled separately by the callers.
    /// </summary>
    public static void ShowGameMenu()
    {
        if (s_objGameMenuUI != null)
        {
            s_objGameMenuUI.SetActive(true);
        }
    }
    public static void HideGameMenu()
    {
        if (s_objGameMenuUI != null)
        {
            s_objGameMenuUI.SetActive(false);
        }
    }
    /// <summary>
    /// False when no menu object was found.
    /// </summary>
    public static bool GameMenuVisible
    {
        get 
        { 
            if (s_objGameMenuUI != null)
            {
                return s_objGameMenuUI.activeSelf;
            }
            return false;
        }
    }

    public static GameObject GameResultUIGameObject { get { return s_objGameResultUI; } }
    public static void ShowGameResult()
    {
        if (s_objGameResultUI != null)
        {
            s_objGameResultUI.SetActive(true);
        }
    }
    public static void HideGameResult()
    {
        if (s_objGameResultUI != null)
        {
            s_objGameResultUI.SetActive(false);
        }
    }
    public static bool GameResultVisible
    {
        get
        {
            if (s_objGameResultUI != null)
            {
                return s_objGameResultUI.activeSelf;
            }
            return false;
        }
    }

    public static Text GameResultUIText { get { return s_objGameResultUIText; } }

    /// <summary>
    /// Setting true stops a running timer and remembers that it was running; setting false restarts
    /// it only if it was. Setting true twice in a row records the timer as already stopped, so the
    /// following false leaves it stopped.
    /// </summary>
    public static bool PauseGame 
    { 
        get 
        {
            return s_pauseGame;
        }
        set
        {
            s_pauseGame = value;
            if(s_pauseGame)
            {
                s_pauseGame_lastTimerEnable = !s_timerPaused;
                if(!s_timerPaused)
                {
                    StopTimer();
                }
            }
            else
            {
                if(s_pauseGame_lastTimerEnable)
                {
                    StartTimer();
                }
            }
        }
    }

    /// <summary>
    /// Player input is ignored while a message window is open, during an event or while paused.
    /// </summary>
    public static bool DisableCharacterControl { get
        {
            if(
            (s_MessageUI != null && s_MessageUI.MessageWindowVisible)
            || s_eventMode
            || PauseGame
            )
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Unlike DisableCharacterControl this ignores event mode, so position updates continue during
    /// events and stop only for messages or pause.
    /// </summary>
    public static bool PauseUpdateCharacterPosition
    {
        get
        {
            return (s_MessageUI != null && s_MessageUI.MessageWindowVisible) || PauseGame;
        }
    }

    public static eGamePhase GamePhaseIndex
    {
        get { return s_gamePhaseIndex; }
        set { s_gamePhaseIndex = value; }
    }

    /// <summary>
    /// Reads or writes the flag of the current phase; a phase outside the enum range reads as -1
    /// and writes to it are dropped.
    /// </summary>
    public static int GameEventFlag
    {
        get
        {
            if (0 <= (int)s_gamePhaseIndex && (int)s_gamePhaseIndex < Enum.GetValues(typeof(eGamePhase)).Length)
            {
                return s_gameEventFlags[(int)s_gamePhaseIndex];
            }
            else
            {
                return -1;
            }
        }
        set
        {
            if (0 <= (int)s_gamePhaseIndex && (int)s_gamePhaseIndex < Enum.GetValues(typeof(eGamePhase)).Length)
                s_gameEventFlags[(int)s_gamePhaseIndex] = value;
        }
    }

    /// <summary>
    /// Applies the saved game speed, defaulting to 1; Update divides time extensions by this scale.
    /// </summary>
    public static void SetTimeScale()
    {
        Time.timeScale = PlayerPrefs.GetFloat(PlayerPrefsKey.gameSpeed, 1);
    }
    public static void ResetTimeScale()
    {
        Time.timeScale = 1;
    }

    /// <summary>
    /// Applies saved volumes, defaulting to 1: the music level to this object's AudioSource and the
    /// effects level to every AudioSource on the object named MainCharacter.
    /// </summary>
    public void UpdateVolume()
    {
        AudioSource audioSource = GetComponent<AudioSource>();
        if (audioSource != null)
        {
            audioSource.volume = PlayerPrefs.GetFloat(PlayerPrefsKey.bgmVolume, 1);
        }
        GameObject MainCharacterObject = GameObject.Find("MainCharacter");
        if (MainCharacterObject != null)
        {
            AudioSource[] components = MainCharacterObject.GetComponents<AudioSource>();
            if(components != null)
            {
                foreach(var component in components)
                {
                    component.volume = PlayerPrefs.GetFloat(PlayerPrefsKey.seVolume, 1);
                }
            }
        }
    }

    /// <summary>
    /// Queues every message for the id, in order, and starts showing the queue; it does nothing
    /// without a message UI or for an id outside the enum.
    /// </summary>
    public void SetMessageWindowByGameMessageId(eGameMessageId id)
    {
        if (s_MessageUI != null && 0 <= (int)id && (int)id < Enum.GetValues(typeof(eGameMessageId)).Length)
        {
            for(int i = 0; i < GamePhaseMessage[(int)id].Length; i++) 
            {
                s_MessageUI.MessageQueue.Enqueue(GamePhaseMessage[(int)id][i]);
            }
            s_MessageUI.BeginShowQueueMessage();
        }
    }

    private static Message s_MessageUI;

    static GameObject objMessageUI;
    /// <summary>
    /// Elapsed and remaining time texts written by UpdateTimeUI.
    /// </summary>
    private static Text s_statusText;
    private static Text s_timeleftText;

    /// <summary>
    /// Text showing the difference from the best run at each checkpoint.
    /// </summary>
    private GameObject m_objtxtTimeInfo;
    private Text m_txtTimeInfo;


    /// <summary>
    /// Returns to the first phase with all event flags cleared and the timer reset; both fade
    /// values are set equal, so FadeCompleted is true.
    /// </summary>
    public void ResetGame()
    {
        s_gamePhaseIndex = eGamePhase.Opening1;
        s_gameEventFlags = new int[Enum.GetValues(typeof(eGamePhase)).Length];
        ResetTimer();
        FadeLevel = 1.0f;
        TargetFadeLevel = 1.0f;
    }

    /// <summary>
    /// Keeps the lines in s_stageData as well as parsing them. Read errors propagate to the caller,
    /// and Start catches them.
    /// </summary>
    public void LoadStageFromFile(string filename)
    {
        s_stageData = File.ReadAllLines(filename);
        LoadStageFromText(s_stageData);
    }

    /// <summary>
    /// Fills the lookup tables; characters not listed stay 0 (no tile) or None (no enemy). The
    /// comments name what each tile shows.
    /// </summary>
    private void MakeTileIndexTable()
    {
        tileIndexTable[0, (int)'#'] = 1; // 壁
        tileIndexTable[0, (int)'W'] = 2; // 雲(小)
        tileIndexTable[0, (int)'='] = 3; // 雲(中)
        tileIndexTable[0, (int)'V'] = 4; // 雲(大1)
        tileIndexTable[0, (int)'X'] = 5; // 雲(大2)
        tileIndexTable[0, (int)'['] = 6; // 雲(大3)
        tileIndexTable[0, (int)']'] = 7; // 雲(大4)
        tileIndexTable[0, (int)'L'] = 8; // 雲(大5)
        tileIndexTable[0, (int)'_'] = 9; // 雲(大6)
        tileIndexTable[0, (int)'J'] = 10; // 五山の送り火

        tileIndexTable[0, (int)'A'] = 11; // 通常床
        tileIndexTable[0, (int)'B'] = 12; // 穴床
        tileIndexTable[0, (int)'C'] = 13; // 右床
        tileIndexTable[0, (int)'D'] = 14; // 左床
        tileIndexTable[0, (int)'E'] = 15; // 右斜め床
        tileIndexTable[0, (int)'F'] = 16; // 左斜め床
        tileIndexTable[0, (int)'G'] = 17; // 雲上棘

        tileIndexTable[1, (int)'#'] = 1; // 壁
        tileIndexTable[1, (int)'+'] = 2; // 惠方巻きの後ろ半分
        tileIndexTable[1, (int)'W'] = 3; // 雲(小)
        tileIndexTable[1, (int)'A'] = 4; // 房総半島
        tileIndexTable[1, (int)'B'] = 5; // 和歌山
        tileIndexTable[1, (int)'C'] = 6; // 千葉
        tileIndexTable[1, (int)'D'] = 7; // 横浜
        enemyIndexTable[(int)'S'] = eEnemyIndex.Slime;
        enemyIndexTable[(int)'M'] = eEnemyIndex.MovingSlime;

    }

    /// <summary>
    /// Builds the tile array for SetTilesBlock, row by row from bottom to top as stored in
    /// fieldData. Each row is upper-cased, padded with '-' to the field width, then widened by
    /// FIELD_MARGIN copies of its first and last character, so every row holds fieldWidth + 10
    /// entries. Characters map through tileIndexTable to a tile read from the template tilemap;
    /// unmapped ones give null. Returns null without the template or without data.
    /// </summary>
    private TileBase[] CreateTileBaseArrayFromData(FieldInfo fieldInfo, List<string> fieldData, int tileSetID = 0)
    {
        GameObject dummyFieldObject = GameObject.Find("GridFieldBase");
        if (dummyFieldObject == null) return null;
        FieldInfo dummyfieldInfo = dummyFieldObject.GetComponent<FieldInfo>();
        Tilemap dummyTilemap = dummyfieldInfo.tilemap.GetComponent<Tilemap>();

        if (fieldInfo == null || fieldData == null || fieldData.Count == 0) return null;

        List<TileBase> list = new List<TileBase>();
        for(int i = 0; i < fieldData.Count; i++)
        {
            string line = fieldData[i].ToUpper();
            if(line.Length < fieldInfo.fieldWidth)
            {
                line += new string('-', fieldInfo.fieldWidth - line.Length);
            }
            // ３つ並びのタイルにするため、行の一番左側の文字と一番右側の文字に
            // 5文字ずつ増やす
            char left = line[0];
            // Example with width 4: row A--# becomes AAAAAA--###### with 14 cells, five copies of
            // each edge character added.
            char right = line[line.Length - 1];
            line = new string(left, FIELD_MARGIN) + line + new string(right, FIELD_MARGIN);
            for (int j = 0; j < line.Length; j++)
            {
                // Codes of 256 or more fall outside the table and give an empty cell.
                if (line[j] < 256 && tileIndexTable[tileSetID, (int)line[j]] != 0)
                {
                    // The template tilemap serves as a palette: x is the tile index and y the tile
                    // set.
                    list.Add(dummyTilemap.GetTile(new Vector3Int(tileIndexTable[tileSetID, (int)line[j]], tileSetID, 0)));
                }
                else
                {
                    list.Add(null);
                }
            }
        }
        // Pads up to fieldHeight with empty rows of fieldWidth + 10 cells so the array fills the
        // target block.
        for(int i = fieldData.Count; i < fieldInfo.fieldHeight; i++)
        {
            for (int j = 0, num = fieldInfo.fieldWidth + 10; j < num; j++)
            {
                list.Add(null);
            }
        }

        return list.ToArray();
    }

    /// <summary>
    /// Spawns a clone of the enemy template for each S or M character, accepting lower case through
    /// upper-casing. Rows count from the bottom, as in the reversed buffer, and each clone is
    /// placed at tile (column, row + 2) with its pixel position set to that point times PPU; M also
    /// turns on automatic movement.
    /// </summary>
    private void CreateEnemiesFromData(GameObject baseEnemy, FieldInfo fieldInfo, List<string> fieldData)
    {
        for (int i = 0; i < fieldData.Count; i++)      // 行
        {
            string line = fieldData[i].ToUpper();
            if (line.Length < fieldInfo.fieldWidth)
            {
                line += new string('-', fieldInfo.fieldWidth - line.Length);
            }

            for (int j = 0; j < line.Length; j++)  // 文字位置
            {
                var ei = line[j] < 256 ? enemyIndexTable[(int)line[j]] : eEnemyIndex.None;
                GameObject obj = null;
                Vector3 pos;
                if ((ei == eEnemyIndex.Slime) || (ei == eEnemyIndex.MovingSlime))
                {
                    obj = GameObjectClone.Clone(baseEnemy);
                    pos = obj.transform.position;
                    pos.x = j;
                    pos.y = i + 2;
                    obj.transform.position = pos;
                }
                if(obj != null)
                {
                    MainCharacterScript cs = obj.GetComponent<MainCharacterScript>();
                    cs.m_pos_float.x = j * PPU;
                    cs.m_pos_float.y = (i + 2) * PPU;
                    if (cs != null && ei == eEnemyIndex.MovingSlime)
                    {
                        cs.m_autoMoveEnemy = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fields already left once during this run; only the first exit from a field records a
    /// checkpoint and extends the deadline. Cleared in Start.
    /// </summary>
    private List<FieldInfo> m_visitedField = new List<FieldInfo>();

    /// <summary>
    /// Parses stage lines and replaces the field chain. The first line must equal the format marker
    /// and the second holds the stage name; then come sections of a *FIELD line, a name line, a
    /// time line, and main, background and foreground tile rows, each block closed by an empty
    /// line. The template GridFieldBase is cloned per section. Afterwards the fields are linked in
    /// file order, the last becomes the goal, the template points to the first, and the main
    /// character moves to the start point.
    /// </summary>
    public void LoadStageFromText(string[] stageData)
    {
        GameObject originalFieldObject = GameObject.Find("GridFieldBase");
        if (originalFieldObject == null) return;
        FieldInfo originalFieldInfo = originalFieldObject.GetComponent<FieldInfo>();
        if (originalFieldInfo == null) return;
        originalFieldInfo.FindObjects();
        // An extra empty line is appended so the last block is closed even when the text has no
        // trailing blank line.
        string[] data = new string[stageData.Length + 1];
        for(int i = 0; i < stageData.Length; i++)
        {
            data[i] = stageData[i];
        }
        data[stageData.Length] = "";
        stageData = data;




        MakeTileIndexTable();

        // Without the marker on the first line nothing is parsed and the existing fields remain.
        if (stageData.Length > 1 && stageData[0] == "MOROHARUN_STAGEFILE_v0.1")
        {
            string stageName = stageData[1];
            int totalLength = stageData.Length;


            eReadFieldPhase phase = eReadFieldPhase.FindBegin;
            string fieldName = "";
            // Section time in seconds, used when the time line is not an integer.
            int fieldTime = 20; // デフォルト20秒
            int fieldWidth;
            int fieldHeight;
            // Fixed at FIELD_MARGIN: tile blocks start this many columns left of zero, so the
            // added margin lands on negative x and original column 0 lands on x = 0.
            int fieldOffsetX = FIELD_MARGIN;

            // Tile row of the start point in the first field; int.MaxValue means none was found,
            // which later falls back to row 8.
            int startLine = int.MaxValue;
            bool startFlag = false;

            List<string> fieldDataBuffer = new List<string>();
            m_fields.Clear();
            FieldInfo fieldInfo = null;

            for (int line = 2; line < totalLength; line++)
            {
                string currLine = stageData[line];

                // A *FIELD line restarts parsing from any phase, abandoning a partly read block.
                if(currLine == "*FIELD")
                {
                    phase = eReadFieldPhase.FindBegin;
                }

                switch (phase)
                {
                    case eReadFieldPhase.FindBegin:
                        if(currLine == "*FIELD")
                        {
                            phase = eReadFieldPhase.ReadName;
                            startFlag = false;
                            fieldDataBuffer.Clear();
                        }
                        break;

                    case eReadFieldPhase.ReadName:
                        // A name over 256 characters abandons the section.
                        if(currLine.Length > 256)
                        {
                            phase = eReadFieldPhase.FindBegin;
                            continue;
                        }
                        fieldName = currLine;
                        phase++; // -> eReadFieldPhase.ReadTime
                        break;

                    case eReadFieldPhase.ReadTime:
                        // TryParse sets 0 on failure, so the default is restored explicitly.
                        if(!Int32.TryParse(currLine, out fieldTime))
                        {
                            fieldTime = 20;
                        }
                        phase = eReadFieldPhase.ReadFieldData;
                        break;

                    case eReadFieldPhase.ReadFieldData:
                        // A line over 2000 characters or more than 2000 buffered rows abandons the
                        // section until the next *FIELD.
                        if (currLine.Length > 2000 || fieldDataBuffer.Count > 2000)
                        {
                            phase = eReadFieldPhase.FindBegin;
                            continue;
                        }
                        // An empty line ends the main block; an empty block abandons the section.
                        if (currLine.Length == 0)
                        {
                            if (fieldDataBuffer.Count == 0)
                            {
                                phase = eReadFieldPhase.FindBegin;
                                continue;
                            }

                            // Width is the longest row; shorter rows are padded with '-' when
                            // tiles are built.
                            fieldWidth = 0;

                            for (int i = 0; i < fieldDataBuffer.Count; i++)
                            {
                                if(fieldDataBuffer[i].Length > fieldWidth)
                                {
                                    fieldWidth = fieldDataBuffer[i].Length;
                                }
                            }

                            fieldHeight = fieldDataBuffer.Count;


                            // Each field is a clone of the template object, named by its position
                            // in the list, so the third becomes GridFieldDyn2.
                            GameObject newFieldObject = GameObjectClone.Clone(originalFieldObject);
                            newFieldObject.name = string.Format("GridFieldDyn{0}", m_fields.Count);
                            fieldInfo = newFieldObject.GetComponent<FieldInfo>();

                            // Parsed fields start as Default; after parsing, only the last one is
                            // changed to Goal.
                            fieldInfo.fieldId = FieldInfo.eFieldID.Default;
                            fieldInfo.fieldName = fieldName;
                            fieldInfo.fieldTimeExtension = fieldTime;
                            fieldInfo.fieldWidth = fieldWidth;
                            fieldInfo.fieldHeight = fieldHeight;
                            fieldInfo.useBeforeFieldAutoOffset = true;
                            fieldInfo.useNextFieldAutoOffset = true;
                            fieldInfo.fieldOffsetX = 0;
                            fieldInfo.fieldOffsetY = 0;
                            fieldInfo.FindObjects();
                            var tiles = CreateTileBaseArrayFromData(fieldInfo, fieldDataBuffer);
                            if (tiles != null)
                            {
                                Tilemap targetTilemap =
                                    fieldInfo.tilemap.GetComponent<Tilemap>();
                                if (targetTilemap != null)
                                {
                                    targetTilemap.ClearAllTiles();
                                    // The block spans fieldWidth + 10 columns from -FIELD_MARGIN,
                                    // matching each row built by CreateTileBaseArrayFromData, and
                                    // fieldHeight rows from y = 0 at the bottom.
                                    targetTilemap.SetTilesBlock(new BoundsInt(-fieldOffsetX, 0, 0, fieldWidth + 10, fieldHeight, 1), tiles);
                                }
                            }
                            // Enemies are cloned from a child named EnemyPreload under the field's
                            // enemies object; without that child the field gets no enemies.
                            Transform enemyPreloadTransform = fieldInfo.enemies.transform.Find("EnemyPreload");
                            if (enemyPreloadTransform != null)
                            {
                                CreateEnemiesFromData(enemyPreloadTransform.gameObject, fieldInfo, fieldDataBuffer);
                            }

                            m_fields.Add(newFieldObject);

                            // The start point is searched only in the first field: going up column
                            // FIELD_MARGIN from the bottom row, the first non-'-' cell marks
                            // ground and the first '-' above it gives startLine = row + 2.
                            // Example: rows A, A, then '-' at row 2 give startLine 4. Rows too
                            // short to reach that column are skipped.
                            if(startLine == int.MaxValue)
                            {
                                if(m_fields.Count == 1)
                                {
                                    for (int i = 0; i < fieldDataBuffer.Count; i++)
                                    {
                                        string targetLine = fieldDataBuffer[i];
                                        if (!startFlag && targetLine.Length > fieldOffsetX && (targetLine[fieldOffsetX] != '-'))
                                        {
                                            startFlag = true;
                                        }
                                        else if (startFlag && targetLine.Length > fieldOffsetX && (targetLine[fieldOffsetX] == '-'))
                                        {
                                            startLine = i + 2;
                                            break;
                                        }
                                    }
                                }
                            }

                            fieldDataBuffer.Clear();
                            startFlag = false;
                            phase++; // -> eReadFieldPhase.ReadBackgroundData
                            continue;
                        }
                        // Rows arrive top to bottom in the file, so inserting at the front stores
                        // them bottom first, matching tilemap y growing upward.
                        fieldDataBuffer.Insert(0, currLine);   // 先頭に挿入
                        break;

                    // Background rows use tile set 1; the block is at least as wide as the main
                    // layer.
                    case eReadFieldPhase.ReadBackgroundData:
                        if (currLine.Length > 2000 || fieldDataBuffer.Count > 2000)
                        {
                            phase = eReadFieldPhase.FindBegin;
                            continue;
                        }
                        if (currLine.Length == 0)
                        {
                            if (fieldDataBuffer.Count > 0)
                            {
                                fieldWidth = fieldInfo.fieldWidth;

                                for (int i = 0; i < fieldDataBuffer.Count; i++)
                                {
                                    if (fieldDataBuffer[i].Length > fieldWidth)
                                    {
                                        fieldWidth = fieldDataBuffer[i].Length;
                                    }
                                }

                                fieldHeight = fieldDataBuffer.Count;

                                var tiles = CreateTileBaseArrayFromData(fieldInfo, fieldDataBuffer, 1);
                                if (tiles != null)
                                {
                                    Tilemap targetTilemap =
                                        fieldInfo.tilemapBGND.GetComponent<Tilemap>();
                                    if (targetTilemap != null)
                                    {
                                        targetTilemap.ClearAllTiles();
                                        targetTilemap.SetTilesBlock(new BoundsInt(-fieldOffsetX, 0, 0, fieldWidth + 10, fieldHeight, 1), tiles);
                                    }
                                }
                                fieldDataBuffer.Clear();
                            }
                            else
                            {
                                // An empty background block yields no tile array, so the
                                // background tilemap is cleared instead of keeping the template's
                                // tiles.
                                var tiles = CreateTileBaseArrayFromData(fieldInfo, fieldDataBuffer);
                                if (tiles == null)
                                {
                                    Tilemap targetTilemap =
                                        fieldInfo.tilemapBGND.GetComponent<Tilemap>();
                                    if (targetTilemap != null) targetTilemap.ClearAllTiles();
                                }
                            }

                            phase++; // -> eReadFieldPhase.ReadForegroundData
                            continue;
                        }
                        fieldDataBuffer.Insert(0, currLine);   // 先頭に挿入
                        break;

                    // Foreground rows are read like the background rows, with tile set 1, into the
                    // foreground tilemap; their closing empty line ends the section.
                    case eReadFieldPhase.ReadForegroundData:
                        if (currLine.Length > 2000 || fieldDataBuffer.Count > 2000)
                        {
                            phase = eReadFieldPhase.FindBegin;
                            continue;
                        }
                        // An empty foreground section clears the foreground tilemap instead of
                        // leaving the template's tiles.
                        if (currLine.Length == 0)
                        {
                            if (fieldDataBuffer.Count > 0)
                            {
                                fieldWidth = fieldInfo.fieldWidth;

                                for (int i = 0; i < fieldDataBuffer.Count; i++)
                                {
                                    if (fieldDataBuffer[i].Length > fieldWidth)
                                    {
                                        fieldWidth = fieldDataBuffer[i].Length;
                                    }
                                }

                                fieldHeight = fieldDataBuffer.Count;

                                var tiles = CreateTileBaseArrayFromData(fieldInfo, fieldDataBuffer, 1);
                                if (tiles != null)
                                {
                                    Tilemap targetTilemap =
                                        fieldInfo.tilemapFGND.GetComponent<Tilemap>();
                                    if (targetTilemap != null)
                                    {
                                        targetTilemap.ClearAllTiles();
                                        targetTilemap.SetTilesBlock(new BoundsInt(-fieldOffsetX, 0, 0, fieldWidth + 10, fieldHeight, 1), tiles);
                                    }
                                }
                                fieldDataBuffer.Clear();
                            }
                            else
                            {
                                var tiles = CreateTileBaseArrayFromData(fieldInfo, fieldDataBuffer);
                                if (tiles == null)
                                {
                                    Tilemap targetTilemap =
                                        fieldInfo.tilemapFGND.GetComponent<Tilemap>();
                                    if (targetTilemap != null) targetTilemap.ClearAllTiles();
                                }
                            }

                            // The section is complete; the parser waits for the next *FIELD.
                            phase = eReadFieldPhase.FindBegin;
                            continue;
                        }
                        fieldDataBuffer.Insert(0, currLine);   // 先頭に挿入
                        break;
                }
            }

            // ステージ全てを読み込んだとき

            for (int i = 0; i < m_fields.Count - 1; i++)
            {
                // Links neighbours both ways, so three fields give 0 to 1 to 2 and back;
                // SwitchToNextField and SwitchToBeforeField follow these links.
                m_fields[i].GetComponent<FieldInfo>().nextField = m_fields[i+1];
                m_fields[i+1].GetComponent<FieldInfo>().beforeField = m_fields[i];
            }
            // The last field is the goal, where Update watches for the character passing the right
            // edge.
            m_fields[m_fields.Count - 1].GetComponent<FieldInfo>().fieldId = FieldInfo.eFieldID.Goal;

            // ゲームイベントで使っているフィールドは非表示にしておく。
            {
                // The template's earlier nextField leads to fields already in the scene; starting
                // from the fields on each side of it, they are deactivated by walking forward
                // through nextField and backward through beforeField.
                GameObject objFieldBefore = originalFieldInfo.nextField;
                if (objFieldBefore != null)
                {
                    List<GameObject> visited =
                        new List<GameObject>();
                    FieldInfo infoDyn = null;
                    FieldInfo infoDynNext = objFieldBefore.GetComponent<FieldInfo>();
                    GameObject objDyn = infoDynNext.nextField;

                    while (objDyn != null)
                    {
                        if (visited.Contains(objDyn))
                        {
                            break;
                        }
                        visited.Add(objDyn);
                        objDyn.SetActive(false);
                        infoDyn = objDyn.GetComponent<FieldInfo>();
                        if (infoDyn == null)
                        {
                            break;
                        }
                        // With no further link the same object is kept, and the visited check ends
                        // the loop on the next pass.
                        if (infoDyn.nextField)
                        {
                            objDyn = infoDyn.nextField;
                        }
                    }
                    objDyn = infoDynNext.beforeField;
                    while (objDyn != null)
                    {
                        if (visited.Contains(objDyn))
                        {
                            break;
                        }
                        visited.Add(objDyn);
                        objDyn.SetActive(false);
                        infoDyn = objDyn.GetComponent<FieldInfo>();
                        if (infoDyn == null)
                        {
                            break;
                        }
                        if (infoDyn.beforeField)
                        {
                            objDyn = infoDyn.beforeField;
                        }
                    }
                }
            }

            // Start reads this link to pick the first field to show.
            originalFieldInfo.nextField = m_fields[0];

            // 開始地点を設定して、主人公を再配置する。
            MainCharacterScript mc = MainCharacter.GetComponent<MainCharacterScript>();
            if (mc != null)
            {
                Vector3 pos = mc.transform.position;
                pos.x = fieldOffsetX;
                // Start row from the scan above, or row 8 when none was found; x is the start
                // column FIELD_MARGIN.
                pos.y = (startLine < int.MaxValue) ? startLine : 8;
                mc.transform.position = pos;
                // Pixel positions are tile positions times PPU, so row 4 gives 128.
                MainCharacter.m_fieldStartPos.x = MainCharacter.m_pos_float.x = pos.x * PPU;
                MainCharacter.m_fieldStartPos.y = MainCharacter.m_pos_float.y = pos.y * PPU;
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // Saved volume and speed are applied before the game state is reset.
        UpdateVolume();
        SetTimeScale();

        InitializeMainCharacters();
        // Stopping before ResetGame leaves the timer paused. ResetTimer then aligns begin and
        // pause, so elapsed time reads zero.
        StopTimer();
        ResetGame();

        // A failed load is only logged; the scene's existing field chain is then used as it is.
        try
        {
            // A file path takes precedence over lines already held in s_stageData.
            if (s_stageFileName.Length > 0 && File.Exists(s_stageFileName))
            {
                LoadStageFromFile(s_stageFileName);
            }
            else if (s_stageData != null && s_stageData.Length > 0)
            {
                LoadStageFromText(s_stageData);
            }
        }
        catch (Exception)
        {
            Debug.Log("Read stage data failed!");
        }

        currentField = GameObject.Find("GridFieldBase");     // メインとなるフィールドのオブジェクトを探す
        if(currentField == null)
        {
            return;
        }

        {
            // The template itself is hidden, and its nextField, which a successful load points at
            // the first parsed field, becomes current.
            FieldInfo info = currentField.GetComponent<FieldInfo>();
            if(info == null)
            {
                return;
            }
            currentField.SetActive(false);
            currentField = info.nextField;

            if(currentField != null)
            {
                {
                    // Every other field reachable from the new current one is hidden, so only it
                    // stays active; the visited list stops each walk at a loop or at the chain
                    // end.
                    List<GameObject> visited =
                        new List<GameObject>();
                    FieldInfo infoDyn = null;
                    FieldInfo infoDynNext = currentField.GetComponent<FieldInfo>();
                    GameObject objDyn = infoDynNext.nextField;

                    while (objDyn != null)
                    {
                        if (visited.Contains(objDyn))
                        {
                            break;
                        }
                        visited.Add(objDyn);
                        objDyn.SetActive(false);
                        infoDyn = objDyn.GetComponent<FieldInfo>();
                        if (infoDyn == null)
                        {
                            break;
                        }
                        if (infoDyn.nextField)
                        {
                            objDyn = infoDyn.nextField;
                        }
                    }
                    objDyn = infoDynNext.beforeField;
                    while (objDyn != null)
                    {
                        if (visited.Contains(objDyn))
                        {
                            break;
                        }
                        visited.Add(objDyn);
                        objDyn.SetActive(false);
                        infoDyn = objDyn.GetComponent<FieldInfo>();
                        if (infoDyn == null)
                        {
                            break;
                        }
                        if (infoDyn.beforeField)
                        {
                            objDyn = infoDyn.beforeField;
                        }
                    }
                }


                currentField.SetActive(true);
            }

        }

        // UI lookups by scene path; a missing object leaves the matching static unset.
        objMessageUI = GameObject.Find("MessageUI");
        if (objMessageUI != null)
        {
            s_MessageUI = objMessageUI.GetComponent<Message>();
        }

        s_objGameMenuUI = GameObject.Find("GameMenuUI");
        if (s_objGameMenuUI != null)
        {
            s_objGameMenuUI.SetActive(false);
        }

        s_objGameResultUI = GameObject.Find("GameResultUI");
        s_objGameResultUIMoroha = GameObject.Find("GameResultUI/PanelGameResult/Image");
        GameObject objTextGameResult = GameObject.Find("GameResultUI/PanelGameResult/PanelGameResultWindow/TextGameResults");
        if (objTextGameResult != null)
        {
            s_objGameResultUIText = objTextGameResult.GetComponent<Text>();
            if (s_objGameResultUIText != null)
            {
                s_objGameResultUIText.text = "マラソン開始";
            }
        }
        if (s_objGameResultUIMoroha != null)
        {
            s_objGameResultUIMoroha.SetActive(true);
        }
        if (s_objGameResultUI != null)
        {
            s_objGameResultUI.SetActive(false);
        }

        // タイマー
        s_statusText = GameObject.Find("StatusUI/Text").GetComponent<Text>();
        // The status texts must exist in the scene, since GetComponent is called on the lookup
        // result directly.
        s_timeleftText = GameObject.Find("StatusUI/TimeLeftText").GetComponent<Text>();

        m_objtxtTimeInfo = GameObject.Find("StatusUI/TextTimeInfo");
        m_txtTimeInfo = m_objtxtTimeInfo.GetComponent<Text>();

        // メッセージウィンドウの管理人にメッセージ表示終了を知らせるイベントを登録する
        s_MessageUI.OneMessageObjectCompleted += new Message.MessageWindowEventHandler(OneMessageObjectCompleted_handler);
        // Registers handlers for the end of each message object and of the whole queue; both
        // handlers have empty bodies.
        s_MessageUI.AllMessageObjectCompleted += new EventHandler(AllMessageObjectCompleted_handler);

        // Clearing the pause restarts the timer only if an earlier pause recorded it running;
        // Opening2 starts it after the fade.
        PauseGame = false;

        // BGM
        AudioSource aus = GetComponent<AudioSource>();
        if (aus != null)
        {
            // Loads the track named main onto this object's AudioSource.
            AudioFileLoader fileLoader = new AudioFileLoader(this);
            fileLoader.LoadFile(aus, "main", true);
        }
        // The timer is paused at zero here, and the cleared accumulator forces the first display.
        UpdateTimeUI();

        m_visitedField.Clear();
    }

    /// <summary>
    /// Runs the load as a coroutine on this object, so it stops if the object is destroyed or its
    /// GameObject is deactivated.
    /// </summary>
    public void LoadAndPlayAudioClip(AudioSource audioSource, string path, AudioType audioType)
    {
        StartCoroutine(LoadAndPlayAudioClipPart(audioSource, path, audioType));
    }

    IEnumerator LoadAndPlayAudioClipPart(AudioSource audioSource, string path, AudioType audioType)
    {
        var www = UnityWebRequestMultimedia.GetAudioClip("file://" + path, audioType);
        yield return www.Send();

        if (www.isNetworkError)
        {
            Debug.Log(www.error);
        }
        else
        {
            audioSource.clip = DownloadHandlerAudioClip.GetContent(www);
            audioSource.Play();
        }
        www.Dispose();
    }

    // メッセージウィンドウが一つのオブジェクト分のメッセージを表示終了し閉じたときに通知される
    private void OneMessageObjectCompleted_handler(object sender, Message.MessageWindowEventArgs e)
    {
    }

    // メッセージウィンドウがすべてのメッセージを表示終了し閉じたときに通知される
    private void AllMessageObjectCompleted_handler(object sender, EventArgs e)
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Escape toggles the menu and pause unless the result window is shown, and ends this
        // frame's update after the toggle; while results are shown the key does nothing here.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if(!GameResultVisible)
            {
                if (GameMenuVisible)
                {
                    HideGameMenu();
                    PauseGame = false;
                }
                else
                {
                    // Pause is set before the menu appears; the resume button gets focus so
                    // keyboard or pad input works on the menu at once.
                    PauseGame = true;
                    ShowGameMenu();

                    var objButtonResume = UnityEngine.GameObject.Find("GameMenuUI/PanelGameMenu/ButtonResumeGame");
                    if (objButtonResume != null)
                    {
                        objButtonResume.GetComponent<Button>().Select();
                    }
                }
                return;
            }
        }
        // While paused no phase, field or goal logic runs.
        if (PauseGame)
        {
            return;
        }
        eGamePhase phase = GamePhaseIndex;
        switch (phase)
        {
            // Opening1 only enters event mode and moves on, so Opening2 starts on the next frame.
            case eGamePhase.Opening1:
                s_eventMode = true;
                GamePhaseIndex++;
                break;
            case eGamePhase.Opening2:
                // Waits for any message window to close, then fades toward 0 and, once the fade
                // completes, enters Field1 and starts the clock.
                if (s_MessageUI.MessageWindowVisible == false)
                {
                    Main.TargetFadeLevel = 0;
                    if (Main.FadeCompleted)
                    {
                        GamePhaseIndex++;
                        StartTimer();
                    }
                }
                break;
            case eGamePhase.Field1:
                if (s_eventMode)
                {
                    s_eventMode = false;
                }
                
                // タイムオーバー
                if (IsTimeOver())
                {
                    // Time over is handled only if the result image object exists; unlike at the
                    // goal, the image is hidden here, and the timer stops.
                    if (s_objGameResultUIMoroha != null)
                    {
                        s_eventMode = true;
                        s_objGameResultUIMoroha.SetActive(false);
                        StopTimer();
                        ShowGameResult();
                        List<Main.CheckpointTime> times = GetCheckpointTimeList();
                        string text = "";
                        // Adds a zero entry in front of the stored list so each split is the
                        // difference from the previous entry. Example: checkpoints at 12 s and 30
                        // s print 00:12.00 and 00:18.00.
                        times.Insert(0, new CheckpointTime("", new TimeSpan(0)));
                        for (int i = 1; i < times.Count; i++)
                        {
                            text += string.Format("{0}: {1:mm\\:ss\\.ff}", times[i].name, times[i].time - times[i - 1].time) + "\n";
                        }
                        text += "\nTotal: Time Over";
                        if (GameResultUIText != null)
                        {
                            GameResultUIText.text = text;
                        }
                        // Goal has no case in the phase switch, so phase and time-over checks stop
                        // from the next frame.
                        GamePhaseIndex = eGamePhase.Goal;
                        
                        GameObject objButtonResultBackTitle =
                            UnityEngine.GameObject.Find("GameResultUI/PanelGameResult/ButtonResultBackTitle");
                        if (objButtonResultBackTitle != null)
                        {
                            objButtonResultBackTitle.GetComponent<Button>().Select();
                        }
                    }
                }
                break;
        }

        // A changed current field means the player moved to another field since the last frame; on
        // the first frame the previous info is null, so nothing is recorded.
        if (currentField != m_oldCurrentField_event)
        {
            if(m_oldCurrentFieldInfo_event != null)
            {
                // Only the first exit from a field counts: it records a checkpoint named after the
                // field left and extends the deadline by the new field's time.
                if (!m_visitedField.Contains(m_oldCurrentFieldInfo_event))
                {
                    m_visitedField.Add(m_oldCurrentFieldInfo_event);
                    PushCheckpointTime(m_oldCurrentFieldInfo_event.fieldName);
                    // The deadline runs on wall-clock time, so the extension is divided by the
                    // game speed and truncated: 20 s at speed 1.5 adds 13 s.
                    TimeExtension((int)(CurrentFieldInfo.fieldTimeExtension / Time.timeScale)); 
                    // The comparison with the best run happens only when a best total exists and
                    // the saved splits cover every checkpoint so far.
                    if (m_txtTimeInfo != null &&
                        s_stageScoreData.total[0] != 0 &&
                        s_stageScoreData.fieldbest.Length >= s_checkpointTimeSpan.Count)
                    {
                        // Sums the best splits for the same number of fields, giving the best
                        // cumulative time at this checkpoint; splits of 10 s and 15 s after two
                        // checkpoints give 25 s.
                        long bestTimeSpanSum = 0;
                        for (int i = 0; i < s_checkpointTimeSpan.Count; i++)
                        {
                            bestTimeSpanSum += s_stageScoreData.fieldbest[i];
                        }
                        TimeSpan bestTimeSpan = new TimeSpan(bestTimeSpanSum);
                        TimeSpan timeDiff = s_checkpointTimeSpan[s_checkpointTimeSpan.Count - 1].time - bestTimeSpan;
                        long tickDiff = timeDiff.Ticks;
                        // Slower than the best shows a blue plus difference, faster an orange
                        // minus difference, and equal shows zero in black.
                        if (tickDiff > 0)
                        {
                            m_txtTimeInfo.color = Color.blue;
                            m_txtTimeInfo.text = string.Format("+{0:mm\\:ss\\.ff}", new TimeSpan(tickDiff));
                        }
                        else if (tickDiff < 0)
                        {
                            m_txtTimeInfo.color = new Color(0.8f, 0.5f, 0);
                            m_txtTimeInfo.text = string.Format("-{0:mm\\:ss\\.ff}", new TimeSpan(-tickDiff));
                        }
                        else
                        {
                            m_txtTimeInfo.color = Color.black;
                            m_txtTimeInfo.text = "00:00.00";
                        }
                    }
                }
            }
            // The Otoya character is hidden on every field change; the getter finds it on first
            // use.
            MainCharacter_Otoya.gameObject.SetActive(false);
            switch (CurrentFieldInfo.fieldId)
            {
                case FieldInfo.eFieldID.Default:
                    break;

                case FieldInfo.eFieldID.GoGyou:


                    break;

                // A CountStop field stops the clock when it is entered.
                case FieldInfo.eFieldID.CountStop:
                    StopTimer();
                    break;
            }
        }
        else
        {
            switch (CurrentFieldInfo.fieldId)
            {
                case FieldInfo.eFieldID.GoGyou:

                    break;

                case FieldInfo.eFieldID.Goal:
                    if (s_eventMode == false)
                    {
                        // The goal is reached when the character's tile x passes the field width
                        // plus its offset plus one, beyond the last column; with width 20 and
                        // offset 0 that is x above 21 tiles, 672 pixels. Event mode blocks
                        // repeats.
                        if (MainCharacter.m_pos_float.x / PPU > (CurrentFieldInfo.fieldWidth + CurrentFieldInfo.fieldOffsetX + 1))
                        {
                            // イベント開始
                            StopTimer();
                            s_eventMode = true;
                            // Records the final split under the goal field's name; the
                            // previous-frame info is the current field at this point.
                            PushCheckpointTime(m_oldCurrentFieldInfo_event.fieldName);

                            // Unlike time over, the result image is shown.
                            s_objGameResultUIMoroha.SetActive(true);
                            ShowGameResult();
                            List<Main.CheckpointTime> times = GetCheckpointTimeList();
                            string text = "";
                            times.Insert(0, new CheckpointTime("", new TimeSpan(0)));
                            for (int i = 1; i < times.Count; i++)
                            {
                                text += string.Format("{0}: {1:mm\\:ss\\.ff}", times[i].name, times[i].time - times[i - 1].time) + "\n";
                            }

                            // The total is the stopped timer's elapsed time.
                            TimeSpan currTime = GetTimerValue();
                            if (currTime.Hours >= 1)
                            {
                                text += "\nTotal: Time Over";
                            }
                            else
                            {
                                text += string.Format("\nTotal: {0:mm\\:ss\\.ff}", currTime);

                                // Score handling needs at least one total slot in the saved data.
                                if (s_stageScoreData.total.Length > 0)
                                {
                                    bool saveNecessary = false;
                                    // A different number of fields means the saved records belong
                                    // to another layout, so totals, names and splits are replaced
                                    // with empty arrays of the right sizes; firstRecord then reads
                                    // 0.
                                    if(s_stageScoreData.fieldname.Length != times.Count - 1)
                                    {
                                        s_stageScoreData.total = new long[s_stageScoreData.total.Length];
                                        s_stageScoreData.fieldname = new string[times.Count - 1];
                                        s_stageScoreData.fieldbest = new long[times.Count - 1];

                                        for (int i = 0; i < s_stageScoreData.fieldname.Length; i++)
                                        {
                                            s_stageScoreData.fieldname[i] = times[i + 1].name;
                                        }
                                        saveNecessary = true;
                                    }
                                    // Totals are ticks, sorted fastest first, with 0 marking an
                                    // empty slot. The run goes into the first empty slot or ahead
                                    // of the first slower total, pushing later ones down and
                                    // dropping the last. Comparing in units of 1000 ticks (0.1 ms)
                                    // treats near-equal times as ties, which keep the older entry
                                    // ahead. Example: totals 50 s, 60 s, 70 s and a 55 s run give
                                    // 50 s, 55 s, 60 s with rank 1.
                                    long firstRecord = s_stageScoreData.total[0];
                                    int rank = 0;
                                    for (rank = 0; rank < s_stageScoreData.total.Length; rank++)
                                    {
                                        if (s_stageScoreData.total[rank] == 0)
                                        {
                                            s_stageScoreData.total[rank] = currTime.Ticks;
                                            break;
                                        }
                                        if (s_stageScoreData.total[rank] / 1000 > currTime.Ticks / 1000)
                                        {
                                            for (int i = s_stageScoreData.total.Length - 2; i >= rank; i--)
                                            {
                                                s_stageScoreData.total[i + 1] = s_stageScoreData.total[i];
                                            }
                                            s_stageScoreData.total[rank] = currTime.Ticks;
                                            break;
                                        }
                                    }
                                    // A rank equal to the length means the run did not place.
                                    if (rank < s_stageScoreData.total.Length)
                                    {
                                        saveNecessary = true;
                                        // A new best replaces every saved split with this run's
                                        // splits and reports how much faster it was than the
                                        // previous best.
                                        if (rank == 0)
                                        {
                                            text += "\nベストタイム更新！";
                                            for (int i = 0; i < s_stageScoreData.fieldbest.Length; i++)
                                            {
                                                s_stageScoreData.fieldbest[i] = (times[i + 1].time - times[i].time).Ticks;
                                                saveNecessary = true;
                                            }
                                            if (firstRecord != 0)
                                            {
                                                text += string.Format("\n\n更新タイム: -{0:mm\\:ss\\.ff}",
                                                    new TimeSpan(firstRecord - currTime.Ticks));
                                            }
                                        }
                                        else
                                        {
                                            // Reports the one-based place, so rank 1 prints 2位.
                                            text += "\n" + (rank + 1).ToString() + "位にランクインしました！";
                                            if (firstRecord != 0)
                                            {
                                                text += string.Format("\n\nベストタイムとの差: +{0:mm\\:ss\\.ff}",
                                                    new TimeSpan(currTime.Ticks - firstRecord));

                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (firstRecord != 0)
                                        {
                                            text += string.Format("\n\nベストタイムとの差: +{0:mm\\:ss\\.ff}",
                                                new TimeSpan(currTime.Ticks - firstRecord));
                                        }
                                    }
                                    // Writes the score data under the stage key and flushes
                                    // preferences to storage.
                                    if(saveNecessary)
                                    {
                                        PlayerPrefsKey.SetScoreData(
                                            s_stageScoreKey, s_stageScoreData);
                                        PlayerPrefs.Save();
                                    }
                                }
                            }
                            if (GameResultUIText != null)
                            {
                                GameResultUIText.text = text;
                            }
                            GamePhaseIndex = eGamePhase.Goal;

                            GameObject objButtonResultBackTitle =
                                UnityEngine.GameObject.Find("GameResultUI/PanelGameResult/ButtonResultBackTitle");
                            if (objButtonResultBackTitle != null)
                            {
                                objButtonResultBackTitle.GetComponent<Button>().Select();
                            }
                        }
                    }
                    break;
            }
        }

        // Remembered for the next frame's field-change check.
        m_oldCurrentField_event = currentField;
        m_oldCurrentFieldInfo_event = CurrentFieldInfo;
    }

    /// <summary>
    /// Field and field info seen at the end of the previous Update.
    /// </summary>
    FieldInfo m_oldCurrentFieldInfo_event = null;
    GameObject m_oldCurrentField_event = null;

    // Update internal physics clock (use this for stepped physics)
    void FixedUpdate()
    {
        // Moves FadeLevel one 0.03 step toward the target per physics step and clamps at the
        // target; going from 1 to 0 takes 34 steps.
        if(FadeLevel > TargetFadeLevel)
        {
            FadeLevel -= CAMERA_FADE_SPEED;
            if(FadeLevel < TargetFadeLevel)
            {
                FadeLevel = TargetFadeLevel;
            }
        }
        else if(FadeLevel < TargetFadeLevel)
        {
            FadeLevel += CAMERA_FADE_SPEED;
            if(FadeLevel > TargetFadeLevel)
            {
                FadeLevel = TargetFadeLevel;
            }
        }
        // The time display needs refreshing only while the clock runs.
        if(s_timerPaused == false)
        {
            UpdateTimeUI();
        }
    }

    // バックグラウンドへ移動したときの処理を行う
    void OnApplicationPause(bool pauseStatus)
    {
        // Going to the background opens the pause menu unless a menu or results are already shown;
        // returning to the foreground does not unpause.
        if(pauseStatus && !GameMenuVisible && !GameResultVisible)
        {
            PauseGame = true;
            ShowGameMenu();

            var objButtonResume = UnityEngine.GameObject.Find("GameMenuUI/PanelGameMenu/ButtonResumeGame");
            if (objButtonResume != null)
            {
                objButtonResume.GetComponent<Button>().Select();
            }
        }
    }
}
