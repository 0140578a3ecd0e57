/*
 * Provides one shared message box built from scene objects. Start finds the canvas, labels and
 * buttons by hierarchy path and hides the canvas. Static Show then fills in the title and body,
 * stores the callback, shows the canvas and focuses Cancel. Because all of this state is static,
 * Show and Visible rely on some MessageBox's Start having run in the loaded scene. Only one
 * callback is held at a time, so a second Show replaces the first one's callback.
 */
using UnityEngine;
using UnityEngine.UI;


// メッセージボックスのコードビハインド
public class MessageBox : MonoBehaviour
{
	// メッセージボックスの結果
	public enum MessageBoxResult
	{
		OK,
		Cancel
	}

	// メッセージボックスが閉じられる時のコールバック
	public delegate void MessageBoxResultCallback(MessageBoxResult result);

	public static GameObject s_objcvsMsgBox;            // メッセージボックス
	private static GameObject s_objlblMsgBoxTitle;      // メッセージボックスのタイトル行のラベル
	private static GameObject s_objlblMsgBoxMsg;        // メッセージボックスの本文のラベル
	private static GameObject s_objbtnMsgBox_OK;		// メッセージボックスの［OK］ボタン
	private static GameObject s_objbtnMsgBox_Cancel;    //メッセージボックスの［キャンセル］ボタン
	private static   MessageBox      s_msgbox_instance; // メッセージボックスのインスタンス
	public  static   MessageBoxResultCallback s_msgBoxCallback; // メッセージボックスが閉じるときのコールバック

	// メッセージボックスが表示中かどうか
	public static bool Visible {
		get {
			return s_objcvsMsgBox.activeSelf;
		}
	}

	// メッセージボックスを表示する
	public static void Show(string text, string caption, MessageBoxResultCallback callback) {
		// メッセージボックスのタイトル
		if (s_objlblMsgBoxTitle != null) {
			s_objlblMsgBoxTitle.GetComponent<Text>().text = caption;
		}

		// メッセージボックスの本文
		if (s_objlblMsgBoxMsg != null) {
			s_objlblMsgBoxMsg.GetComponent<Text>().text = text;
		}

		// メッセージボックスが閉じられたときのコールバック
		s_msgBoxCallback = callback;

		// メッセージボックスを表示
		if (s_objcvsMsgBox != null) {
			s_objcvsMsgBox.SetActive(true);
		}

		// ［キャンセル］ボタンにフォーカスを当てる
		if(s_objbtnMsgBox_Cancel != null)
		{
			s_objbtnMsgBox_Cancel.GetComponent<Button>().Select();
		}
	}

	// 初期化
	private void Start() {
		// These lookups run while the canvas is still active, because GameObject.Find returns only
		// active objects; hiding the canvas afterwards keeps the stored references usable.
		s_objcvsMsgBox = GameObject.Find("CanvasMsgBox");
		s_objlblMsgBoxTitle = GameObject.Find("CanvasMsgBox/PanelMsgBox/TextTitle");
		s_objlblMsgBoxMsg = GameObject.Find("CanvasMsgBox/PanelMsgBox/TextMsg");
		s_objbtnMsgBox_OK = GameObject.Find("CanvasMsgBox/PanelMsgBox/ButtonOK");
		s_objbtnMsgBox_Cancel = GameObject.Find("CanvasMsgBox/PanelMsgBox/ButtonCancel");
		if (s_objcvsMsgBox != null) {
			s_msgbox_instance = s_objcvsMsgBox.GetComponent<MessageBox>();
			s_objcvsMsgBox.SetActive(false);
		}
	}

	// 毎フレームの処理
	private void Update() {
	}
}
