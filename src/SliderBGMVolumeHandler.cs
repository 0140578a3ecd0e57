/*
 * Keeps the BGM volume slider and the saved "bgmVolume" preference in step. Start reads the saved
 * value, defaulting to 1.0 when none exists, clamps it to the slider's range and shows it.
 * OnValueChanged writes the slider value back and asks TitleScript to apply the volume, but only
 * while the title screen is in Option mode. The slider is found by its hierarchy path each time it
 * is needed, not cached.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderBGMVolumeHandler : MonoBehaviour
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

        GameObject sliderBGMVolumeGameObject = GameObject.Find("PanelOption/SliderBGMVolume");
        if (sliderBGMVolumeGameObject != null)
        {
            Slider slider = sliderBGMVolumeGameObject.GetComponent<Slider>();
            if (slider != null)
            {
                // Clamping means a stored value outside the slider range cannot move the knob off
                // its track. With a 0 to 1 slider, a saved 1.5 becomes 1.0 and a saved -0.2
                // becomes 0.
                float value = PlayerPrefs.GetFloat(PlayerPrefsKey.bgmVolume, 1.0f);

                //-------------------------------
                // スライダー値を厳しく制限する
                //-------------------------------
                if (value<slider.minValue)
                {
                    value = slider.minValue;
                }
                if (value > slider.maxValue)
                {
                    value = slider.maxValue;
                }

                // Unity's Slider raises its value-changed event when this changes the value. The
                // Option-mode check in OnValueChanged then decides whether anything is saved.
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
            GameObject sliderBGMVolumeGameObject = GameObject.Find("PanelOption/SliderBGMVolume");
            if(sliderBGMVolumeGameObject!=null)
            {
                Slider slider = sliderBGMVolumeGameObject.GetComponent<Slider>();
                if(slider!=null)
                {
                    PlayerPrefs.SetFloat(PlayerPrefsKey.bgmVolume, slider.value);
                    // The preference is written before UpdateVolume is called.
                    m_titleScript.UpdateVolume();
                }
            }
        }
    }
}
