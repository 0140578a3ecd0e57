/*
 * OK button of the shared message box. It plays the button sound, hides the box canvas and passes
 * OK to the callback stored in MessageBox.s_msgBoxCallback. It is ignored during a fade or without
 * TitleScript.
 */
using UnityEngine;

// ボタンハンドラ
public class ButtonMsgBoxOKHandler : MonoBehaviour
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
	}

	// ボタン押下
	public void OnClick()
	{
		if (FadeManager.IsFadeMode)
		{
			return;
		}

		if (m_titleScript != null)
		{
			m_titleScript.PlayButtonSE();
			MessageBox.s_objcvsMsgBox.SetActive(false);
			if (MessageBox.s_msgBoxCallback != null)
			{
				MessageBox.s_msgBoxCallback(MessageBox.MessageBoxResult.OK);
			}
		}
	}
}
