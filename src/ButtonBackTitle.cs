/*
 * Returns to the title scene on click, then stops and resets the shared timer in Main.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ButtonBackTitle : MonoBehaviour
{
	// 初期化
	void Start()
	{
	}

	// 毎フレームの処理
	void Update()
	{
	}

	// ボタンクリック
	public void OnClick()
	{
		SceneManager.LoadScene("title");
		Main.StopTimer();
		Main.ResetTimer();
	}
}
