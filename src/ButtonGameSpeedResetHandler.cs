/*
 * Option-panel button that resets the game speed setting: it stores 1.0 under the game speed key
 * and sets the SliderGameSpeed slider to 100. Nothing happens during a fade, when TitleScript was
 * not found at Start, or when the slider or its component is missing.
 */
using UnityEngine;
using UnityEngine.UI;

// ボタンハンドラ
public class ButtonGameSpeedResetHandler : MonoBehaviour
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
			GameObject slider = GameObject.Find("PanelOption/SliderGameSpeed");
			if (slider != null)
			{
				Slider val = slider.GetComponent<Slider>();
				if (val != null)
				{
					PlayerPrefs.SetFloat(PlayerPrefsKey.gameSpeed, 1.0f);
					val.value = 100;
				}
			}
		}
	}
}
