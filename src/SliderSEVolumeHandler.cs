/*
 * Keeps the SE volume slider and the saved "seVolume" preference in step, and plays a sample
 * sound. Start loads and clamps the saved value the same way as the other option sliders.
 * OnValueChanged saves the value and applies it at once, but only in Option mode. During a mouse
 * drag no sound plays; OnPointerUp plays the button sound once when the pointer is released.
 * Changes made without the left mouse button held play the sound on each step.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SliderSEVolumeHandler : MonoBehaviour, IPointerUpHandler
{
    private GameObject m_titleGameObject = null;
    private TitleScript m_titleScript = null;
    /// <summary>
    /// Records the slider value at start and each time a sample sound is played.
    /// </summary>
    private float m_lastValue = 0;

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

        GameObject sliderSEVolumeGameObject = GameObject.Find("PanelOption/SliderSEVolume");
        if (sliderSEVolumeGameObject != null)
        {
            Slider slider = sliderSEVolumeGameObject.GetComponent<Slider>();
            if (slider != null)
            {
                float value = PlayerPrefs.GetFloat(PlayerPrefsKey.seVolume, 1.0f);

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

                // The chained assignment sets the slider and m_lastValue to the same clamped
                // value.
                m_lastValue = slider.value = value;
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
    // 値が変化した
    //--------------------------------------------
    public void OnValueChanged()
    {
        // オプション画面を表示中であれば対応する
        if ((m_titleScript != null) && (m_titleScript.GetTitleMode() == TitleScript.TitleMode.Option))
        {
            GameObject sliderSEVolumeGameObject = GameObject.Find("PanelOption/SliderSEVolume");
            if (sliderSEVolumeGameObject != null)
            {
                Slider slider = sliderSEVolumeGameObject.GetComponent<Slider>();
                if (slider != null)
                {
                    // The value is saved and applied on every change, including each step of a
                    // drag, so the volume follows the knob live.
                    PlayerPrefs.SetFloat(PlayerPrefsKey.seVolume, slider.value);

                    // SE音量をリアルタイムに反映させる。
                    m_titleScript.UpdateVolume();

                    // マウスを離した後の音は、OnPointerUp で鳴らす。
                    if (!Input.GetMouseButton(0))
                    {
                        // Examples: dragging with the left mouse button gives GetMouseButton(0)
                        // true, so each step is silent. Stepping with keys or a controller gives
                        // false, so each step plays the sound at the new volume.
                        m_titleScript.PlayButtonSE();
                        m_lastValue = slider.value;
                    }
                }
            }
        }
    }

    //--------------------------------------------
    // Raises the pointer up event.
    // ポインタアップイベント
    //--------------------------------------------
    public void OnPointerUp(PointerEventData eventData)
    {
        // Unlike OnValueChanged, this handler does not check for Option mode. A release plays the
        // sound whenever a TitleScript and the slider are found.
        if (m_titleScript != null)
        {
            GameObject sliderSEVolumeGameObject = GameObject.Find("PanelOption/SliderSEVolume");
            if (sliderSEVolumeGameObject != null)
            {
                Slider slider = sliderSEVolumeGameObject.GetComponent<Slider>();
                if (slider != null)
                {
                    m_titleScript.PlayButtonSE();

                    // After the sound plays on release, m_lastValue records the value that
                    // produced it.
                    m_lastValue = slider.value;
                }
            }
        }
    }
}
