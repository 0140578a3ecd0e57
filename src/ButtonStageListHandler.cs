/*
 * Lets a stage-list button make its stage the current one and show that stage's saved scores.
 * Start caches the TitleScript from "TitleGameObject" and the delete-score Button. ForceSelect
 * repeats either lookup that came back null, so it does not depend on Start having run.
 * ForceSelect copies the stage data and a score key into Main's static fields, loads the score
 * record, refreshes the stage-name text, score text and delete button, and stores the index in
 * TitleScript.s_lastSelectedStageIndex and PlayerPrefs. OnClick plays the button sound, moves
 * focus to the start button on a repeat click, then calls ForceSelect.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonStageListHandler : MonoBehaviour
{
    private GameObject m_titleGameObject = null;
    private TitleScript m_titleScript = null;
    private GameObject m_btnDeleteScoreGameObject = null;
    /// <summary>
    /// Stays null if the delete button is not found; every use below is guarded, so a scene without
    /// it still works.
    /// </summary>
    private Button m_btnDeleteScore = null;

    //--------------------------------------------
    // Initializes this instance.
    // Start is called before the first frame update
    //--------------------------------------------
    void Start()
    {
        m_titleGameObject = GameObject.Find("TitleGameObject");
        if (m_titleGameObject != null)
        {
            m_titleScript = m_titleGameObject.GetComponent<TitleScript>();
        }
        m_btnDeleteScoreGameObject = GameObject.Find("CanvasMain/PanelStageSelect/ButtonDeleteScore");
        if (m_btnDeleteScoreGameObject != null)
        {
            m_btnDeleteScore = m_btnDeleteScoreGameObject.GetComponent<Button>();
        }
    }

    //--------------------------------------------
    // Updates this instance.
    // Update is called once per frame
    //--------------------------------------------
    void Update()
    {
    }

    //--------------------------------------------
    // Forces the select.
    // Forces the select.
    //--------------------------------------------
    public void ForceSelect()
    {
        // ステージ名表示用テキストオブジェクトを取得する。
        if(m_titleScript == null)
        {
            m_titleGameObject = GameObject.Find("TitleGameObject");
            if (m_titleGameObject != null)
            {
                m_titleScript = m_titleGameObject.GetComponent<TitleScript>();
            }
        }

        // Without a TitleScript nothing is selected at all: no Main statics are set, no text
        // changes and nothing is saved.
        if (m_titleScript != null)
        {
            // ステージファイル名
            Main.s_stageFileName = "";

            // ステージデータ設定。
            Main.s_stageData = m_stageData;

            // ステージデータキー設定。
            Main.s_stageScoreKey = PlayerPrefsKey.GetScoreKey(m_stageName, m_stageData);

            // ステージデータ取得。
            Main.s_stageScoreData = PlayerPrefsKey.GetScoreData(Main.s_stageScoreKey);

            // Both texts are optional; a missing object is skipped and the rest of the update
            // still runs.
            if (GameObject.Find("TextStageName") != null)
            {
                // ステージ名表示テキスト変更
                GameObject.Find("TextStageName").GetComponent<Text>().text = m_stageName;
            }

            if (GameObject.Find("TextTimeRecords") != null)
            {
                // スコアボードデータ表示テキスト変更
                GameObject.Find("TextTimeRecords").GetComponent<Text>().text = Main.s_stageScoreData.GetScoreBoardText();
            }

            if (m_btnDeleteScoreGameObject == null)
            {
                m_btnDeleteScoreGameObject = GameObject.Find("CanvasMain/PanelStageSelect/ButtonDeleteScore");
                if (m_btnDeleteScoreGameObject != null)
                {
                    m_btnDeleteScore = m_btnDeleteScoreGameObject.GetComponent<Button>();
                }
            }

            if (m_btnDeleteScore != null)
            {
                // The button is enabled only when the first total in the score record is nonzero.
                // For example, a total[0] of 0 disables it, while 3 enables it.
                m_btnDeleteScore.interactable = (0 != Main.s_stageScoreData.total[0]);
            }


            //--------------------------------
            // 前回終了時に選択したステージを更新
            //--------------------------------
            // 連続実行時に使用
            TitleScript.s_lastSelectedStageIndex = this.m_stageDataIndex;
            // 前回終了時選択ステージ名を保存する。
            PlayerPrefs.SetInt(PlayerPrefsKey.lastStageIndex, TitleScript.s_lastSelectedStageIndex);
            // Save writes the preference to disk now instead of waiting for a normal quit, so the
            // stored index is not lost if the app stops abruptly.
            PlayerPrefs.Save();

            //------------------------------------------
            // 画面更新
            //------------------------------------------
            m_titleScript.UpdateSelectedStageButton();
        }
    }

    //--------------------------------------------
    // Called when clicked.
    // クリックされたとき
    //--------------------------------------------
    public void OnClick()
    {
        // プレイSE再生
        if (m_titleScript != null)
        {
            // m_titleScript is not looked up again here. If Start failed to find it, no sound
            // plays, though ForceSelect below still tries the lookup.
            m_titleScript.PlayButtonSE();
        }

        // 選択中のボタンを再選択した場合。
        if (TitleScript.s_lastSelectedStageIndex == this.m_stageDataIndex)
        {
            // スタートボタンを再選択する。
            GameObject buttonStartGameObject = GameObject.Find("CanvasMain/PanelStageSelect/ButtonStartGame");
            // The check above runs before ForceSelect overwrites s_lastSelectedStageIndex, so it
            // compares against the previous selection. The first click on a stage selects it; a
            // second click moves focus to the start button.
            if(buttonStartGameObject!=null)
            {
                buttonStartGameObject.GetComponent<Button>().Select();
            }
        }

        // ステージ決定
        ForceSelect();
    }

    /// <summary>
    /// The three public fields are set from outside. m_stageDataIndex is both compared with and
    /// saved as the last selected stage.
    /// </summary>
    public string m_stageName = "";
    public string[] m_stageData;
    public int m_stageDataIndex;

}
