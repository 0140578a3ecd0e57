/*
 * Restarts play on click by loading the title scene, stopping and resetting Main's timer, then
 * loading the main scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ButtonRestartGame : MonoBehaviour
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
		SceneManager.LoadScene("main");
	}
}
