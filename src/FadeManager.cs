/*
 * Fades the screen to black and then loads a scene: FadeOut makes a black full-screen Image whose
 * Update raises its alpha over FADE_TIME seconds and loads the scene once it is fully opaque. The
 * static flag blocks another fade until then.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

// 画面をフェードアウトしてからシーンを切り替える
public class FadeManager : MonoBehaviour
{
	// フェードにかける時間（秒）
	private const float FADE_TIME = 0.5f;

	private static bool s_isFadeMode = false;
	private string m_sceneName;
	private Image m_image;
	private float m_alpha = 0.0f;

	// フェード中かどうか（フェード中は各ハンドラが入力を無視する）
	public static bool IsFadeMode
	{
		get { return s_isFadeMode; }
	}

	// フェードアウトを開始し、終わったらシーンを読み込む
	public static void FadeOut(string sceneName)
	{
		// フェード中に呼ばれても何もしない
		if (s_isFadeMode)
		{
			return;
		}
		s_isFadeMode = true;

		GameObject fadeObject = new GameObject("FadeManager");
		FadeManager fadeManager = fadeObject.AddComponent<FadeManager>();
		fadeManager.m_sceneName = sceneName;
		// 画面全体を覆う黒いイメージ
		fadeObject.transform.sizeDelta = new Vector2(Screen.width, Screen.height);
		fadeManager.m_image = fadeObject.AddComponent<Image>();
		fadeManager.m_image.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
	}

	void Update()
	{
		// Unscaled time ignores timeScale; at 1/60 s per frame, alpha gains about 0.033 and
		// reaches 1 after 30 frames.
		m_alpha += Time.unscaledDeltaTime / FADE_TIME;
		if (m_alpha > 1.0f)
		{
			m_alpha = 1.0f;
		}
		m_image.color = new Color(0.0f, 0.0f, 0.0f, m_alpha);

		if (m_alpha >= 1.0f && s_isFadeMode)
		{
			SceneManager.LoadScene(m_sceneName);
			s_isFadeMode = false;
		}
	}
}
