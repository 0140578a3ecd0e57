/*
 * Keeps the game-speed slider and the saved "gameSpeed" preference in step, converting between a
 * stored multiplier and a slider in percent. Start reads the multiplier, defaulting to 1.0, scales
 * it by 100, clamps it to the slider's range and shows it. OnValueChanged divides by 100 and saves
 * the result, but only while the title screen is in Option mode. Unlike the volume sliders,
 * nothing else is notified of the change.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderGameSpeedHandler : MonoBehaviour
{
    private GameObject m_titleGameObject = null;
    private TitleScript m_titleScript = null;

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

        GameObject sliderGameSpeedGameObject = GameObject.Find("PanelOption/SliderGameSpeed");
        if (sliderGameSpeedGameObject != null)
        {
            Slider slider = sliderGameSpeedGameObject.GetComponent<Slider>();
            if (slider != null)
            {
                // Scaling examples: a saved 1.25 shows as 125, and a missing key shows as 100. On
                // a 50 to 200 slider, a saved 3.0 gives 300, which is clamped to 200.
                float value = PlayerPrefs.GetFloat(PlayerPrefsKey.gameSpeed, 1.0f) * 100.0f;

                //-------------------------------
                // スライダー値を厳しく制限する
                //-------------------------------
                if (value < slider.minValue)
                {
                    value = slider.minValue;
                }
                if (value > slider.maxValue)
                {
                    value = slider.maxValue;
                }

                slider.value = value;
            }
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
    // Values the changed.
    //--------------------------------------------
    public void OnValueChanged()
    {
        // オプション画面を表示中であれば対応する
        if ((m_titleScript != null) && (m_titleScript.GetTitleMode() == TitleScript.TitleMode.Option))
        {
            GameObject sliderGameSpeedGameObject = GameObject.Find("PanelOption/SliderGameSpeed");
            if (sliderGameSpeedGameObject != null)
            {
                Slider slider = sliderGameSpeedGameObject.GetComponent<Slider>();
                if (slider != null)
                {
                    // This reverses the scaling in Start, so a slider value of 150 is stored as
                    // 1.5, and the round trip keeps the value.
                    PlayerPrefs.SetFloat(PlayerPrefsKey.gameSpeed, slider.value / 100.0f);
                }
            }
        }
    }
}
