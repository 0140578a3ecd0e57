/*
 * Shows messages one at a time in the MessageWindow child: SetMessagePanel or
 * BeginShowQueueMessage opens the window. Space or Return in Update closes the current message and
 * raises OneMessageObjectCompleted, then either shows the next queued message or hides the window
 * and raises AllMessageObjectCompleted. A null current message means the window is closed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// メッセージウィンドウ（MessageUI に付ける）
public class Message : MonoBehaviour
{
	// 1件分のメッセージ
	public class MessageObject
	{
		public string title;
		public Sprite face;
		public string text;

		public MessageObject(string title, Sprite face, string text)
		{
			this.title = title;
			this.face = face;
			this.text = text;
		}
	}

	// 表示を終えたメッセージ
	public class MessageWindowEventArgs : EventArgs
	{
		public MessageObject messageObject;

		public MessageWindowEventArgs(MessageObject messageObject)
		{
			this.messageObject = messageObject;
		}
	}

	public delegate void MessageWindowEventHandler(object sender, MessageWindowEventArgs e);

	// 1件のメッセージを閉じたとき
	public event MessageWindowEventHandler OneMessageObjectCompleted;
	// キューが空になりウィンドウを閉じたとき
	public event EventHandler AllMessageObjectCompleted;

	public Queue<MessageObject> MessageQueue = new Queue<MessageObject>();

	// SetMessagePanel で使うタイトルと顔
	public string MessageWindowTitle;
	public Sprite MessageWindowFace;

	private MessageObject m_currentMessage;
	private GameObject m_objWindow;
	private Text m_txtTitle;
	private Text m_txtMessage;
	private Image m_imgFace;

	public bool MessageWindowVisible
	{
		get { return m_currentMessage != null; }
	}

	// 子オブジェクトを名前で探す
	private void FindObjects()
	{
		// Children are looked up only once, by these exact paths; ShowMessage also calls this, so
		// a message shown before Start still finds them.
		if (m_objWindow != null)
		{
			return;
		}
		m_objWindow = transform.Find("MessageWindow").gameObject;
		m_txtTitle = transform.Find("MessageWindow/TextTitle").GetComponent<Text>();
		m_txtMessage = transform.Find("MessageWindow/TextMessage").GetComponent<Text>();
		m_imgFace = transform.Find("MessageWindow/ImageFace").GetComponent<Image>();
	}

	void Start()
	{
		FindObjects();
		m_objWindow.SetActive(m_currentMessage != null);
	}

	// キューの次のメッセージを表示する
	public void BeginShowQueueMessage()
	{
		// This does nothing while a message is showing; the rest of the queue then advances
		// through Update.
		if (m_currentMessage == null && MessageQueue.Count > 0)
		{
			ShowMessage(MessageQueue.Dequeue());
		}
	}

	// 現在のタイトルと顔で1件のメッセージを表示する
	public void SetMessagePanel(string text)
	{
		// This replaces any message already showing without raising a completion event for it.
		ShowMessage(new MessageObject(MessageWindowTitle, MessageWindowFace, text));
	}

	private void ShowMessage(MessageObject message)
	{
		FindObjects();
		m_currentMessage = message;
		m_txtTitle.text = message.title ?? "";
		m_txtMessage.text = message.text ?? "";
		// The face image is shown only for a message that has a face.
		m_imgFace.gameObject.SetActive(message.face != null);
		m_objWindow.SetActive(true);
	}

	void Update()
	{
		// 表示中に Space か Return で閉じて次へ進む
		if (m_currentMessage == null || !(Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return)))
		{
			return;
		}
		MessageObject completed = m_currentMessage;
		// The current message is cleared before the event, so MessageWindowVisible is false inside
		// its handlers.
		m_currentMessage = null;
		if (OneMessageObjectCompleted != null)
		{
			OneMessageObjectCompleted(this, new MessageWindowEventArgs(completed));
		}
		if (MessageQueue.Count > 0)
		{
			ShowMessage(MessageQueue.Dequeue());
		}
		else
		{
			m_objWindow.SetActive(false);
			if (AllMessageObjectCompleted != null)
			{
				AllMessageObjectCompleted(this, new EventArgs());
			}
		}
	}
}
