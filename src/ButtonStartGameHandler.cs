using UnityEngine;

/// <summary>
/// Start button on the title screen; fades out into the "main" scene.
/// </summary>
public class ButtonStartGameHandler : MonoBehaviour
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
    }

    //--------------------------------------------
    // Updates this instance.
    // Update is called once per frame
    //--------------------------------------------
    void Update()
    {
    }

    //--------------------------------------------
    // Called when clicked.
    //--------------------------------------------
    public void OnClick()
    {
        // フェードモードなら何もしない。
        if(FadeManager.IsFadeMode)
        {
            // Ignores clicks during a fade, so repeated clicks cannot start a second fade or play
            // the sound again.
            return;
        }

        // プレイSE再生
        if (m_titleScript != null)
        {
            m_titleScript.PlayButtonSE();
        }

        FadeManager.FadeOut("main");
    }
}
