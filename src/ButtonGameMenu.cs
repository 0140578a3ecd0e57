/*
 * Toggles the in-game menu on click, showing it and pausing the game when it is hidden, or hiding
 * it and resuming when it is shown.
 */
using UnityEngine;
using UnityEngine.UI;


// ボタン［ゲーム内メニュー］
public class ButtonGameMenu : MonoBehaviour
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
		if (Main.GameMenuVisible) {
			// ゲーム内メニューが表示中なら、ゲーム内メニューを非表示にしてゲームを再開する
			Main.HideGameMenu();
			Main.PauseGame = false;
		} else {
			// ゲーム内メニューが非表示中なら、ゲーム内メニューを表示してゲームを一時停止する
			Main.PauseGame = true;
			Main.ShowGameMenu();
			// 先頭ボタンにフォーカスを当てる
			GameObject objbtnResumeGame = GameObject.Find("GameMenuUI/PanelGameMenu/ButtonResumeGame");
			// The resume button is looked up by its hierarchy path at click time, and if it isn't
			// found no button gets focus.
			if (objbtnResumeGame != null)
			{
				objbtnResumeGame.GetComponent<Button>().Select();
			}
		}
	}
}
