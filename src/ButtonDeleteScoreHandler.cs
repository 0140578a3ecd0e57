/*
 * Title-screen button that erases the saved time record of the current stage, fired by a click or
 * by the Delete key. It does nothing during a fade, when no stage key is set, or while the button
 * is not interactable. It asks for confirmation through MessageBox. On OK it stores an empty
 * ScoreData under Main.s_stageScoreKey, saves PlayerPrefs and rebuilds the stage list; Cancel only
 * rebuilds the list.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonDeleteScoreHandler : MonoBehaviour
{
	private GameObject m_titleGameObject;
	private TitleScript m_titleScript;

	void Start()
	{
		m_titleGameObject = GameObject.Find("TitleGameObject");
		if (m_titleGameObject != null)
		{
			m_titleScript = m_titleGameObject.GetComponent<TitleScript>();
		}
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Delete))
		{
			OnClick();
		}
	}

	public void OnClick()
	{
		if (FadeManager.IsFadeMode)
		{
			return;
		}

		if (Main.s_stageScoreKey == "" || GetComponent<Button>().interactable == false)
		{
			return;
		}

		if (m_titleScript != null)
		{
			m_titleScript.PlayButtonSE();
		}

		MessageBox.Show("このステージのタイム記録を消去します。\nよろしいですか？", "記録消去", delegate (MessageBox.MessageBoxResult result)
		{
			switch (result)
			{
			case MessageBox.MessageBoxResult.OK:
				if (Main.s_stageScoreKey != "")
				{
					Main.s_stageScoreData = new PlayerPrefsKey.ScoreData("");
					PlayerPrefsKey.SetScoreData(Main.s_stageScoreKey, Main.s_stageScoreData);
					PlayerPrefs.Save();
					m_titleScript.UpdateStageDataListUI();
				}
				break;
			case MessageBox.MessageBoxResult.Cancel:
				m_titleScript.UpdateStageDataListUI();
				break;
			default:
				break;
			}
		});
	}
}
