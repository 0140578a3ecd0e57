/*
 * Drives the title scene. Start hides the main canvas and every panel, then runs a chain of
 * asynchronous text checks: a local file, then an HTTPS request, then an HTTP request. From their
 * results it either shows the closed screen or calls StartGame, which builds the stage list and
 * reveals the main canvas. Stage data live in static lists that outlive scene reloads and are
 * filled from Resources, external folders and PushStageData. SwitchTitleMode shows the panel for
 * each TitleMode, and the button handler scripts call it together with PlayButtonSE and
 * UpdateStageDataListUI.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using UnityStandardAssets.CrossPlatformInput;
using System;
using System.Collections.Generic;

public class TitleScript : MonoBehaviour
{
	public enum TitleMode
	{
		Title,
		MainMenu,
		Option,
		StageSelect,
	};

	/// <summary>
	/// Only SwitchTitleMode writes this, and it does so after the panels have been switched.
	/// </summary>
	private TitleMode m_mode = TitleMode.Title;
	/// <summary>
	/// Update ignores all input while this is set. It is cleared when StartGame opens the menu or
	/// when the checks are skipped.
	/// </summary>
	private bool m_authmode = true;
	/// <summary>
	/// Set when the checks fail. StartGame then shows the closed panel instead of the menu, and
	/// Update stops handling input.
	/// </summary>
	public bool m_closedFlag = false;
	/// <summary>
	/// Copied from the HTTP loader's HasError when no local file exists; it makes StartGame replace
	/// the closed message with a network failure text.
	/// </summary>
	private bool m_netError = false;
	/// <summary>
	/// Records a key-down on the title screen so that the switch to the main menu happens on a
	/// later frame that has no new key-down.
	/// </summary>
	private bool m_anydownflag = false;
	/// <summary>
	/// Static, so it survives scene reloads. Once a remote check succeeds, later loads of the title
	/// scene skip the checks and start at once.
	/// </summary>
	private static bool s_authskip = false;
	public int m_lastDirection = 1;
	private GameObject m_panelMainMenu;
	private GameObject m_panelOption;
	private GameObject m_panelStageSelect;
	private GameObject m_imageAnyKey;
	private GameObject m_panelClosed;
	private GameObject m_canvasMain;

	private GameObject m_stageSelectContainer;
	private GameObject m_stageSelectButtonBase;
	private GameObject m_stageSelectStageName;
	private GameObject m_stageSelectButtonClose;
	private GameObject m_stageSelectButtonStartGame;
	/// <summary>
	/// Stage buttons cloned by UpdateStageDataListUI; each one's index matches its entry in
	/// s_stageNameList.
	/// </summary>
	private List<GameObject> m_stageListUIObject = new List<GameObject>();

	// 現在のタイトル画面のモードを取得
	public TitleMode GetTitleMode()
	{
		return m_mode;
	}

	// SE消音問題対応
	public void PlayButtonSE()
	{
		// Plays the first AudioSource's own clip as a one-shot, so repeated presses overlap
		// instead of restarting. Nothing plays when the object has no AudioSource.
		AudioSource[] audioSources = GetComponents<AudioSource>();
		if (audioSources != null && audioSources.Length >= 1)
		{
			audioSources[0].PlayOneShot(audioSources[0].clip);
		}
	}

	// UI反映
	public void UpdateVolume()
	{
		// The first AudioSource is treated as sound effects and the second as BGM; each reads its
		// volume from PlayerPrefs, defaulting to 1.0.
		AudioSource[] audioSources = GetComponents<AudioSource>();
		if (audioSources != null && audioSources.Length >= 1)
		{
			audioSources[0].volume = PlayerPrefs.GetFloat(PlayerPrefsKey.seVolume, 1.0f);
		}
		if (audioSources != null && audioSources.Length >= 2)
		{
			audioSources[1].volume = PlayerPrefs.GetFloat(PlayerPrefsKey.bgmVolume, 1.0f);
		}
		// The music source on CanvasClosed also follows the BGM volume. GameObject.Find only
		// returns active objects, so this step is skipped once that canvas has been deactivated.
		GameObject canvasClosed = GameObject.Find("CanvasClosed");
		if (canvasClosed != null)
		{
			canvasClosed.GetComponent<AudioSource>().volume = PlayerPrefs.GetFloat(PlayerPrefsKey.bgmVolume, 1.0f);
		}
	}

	/// <summary>
	/// Parallel lists: the entry at index i of s_stageDataList holds the lines of the stage named
	/// at index i of s_stageNameList. Being static, they keep their content across scene reloads.
	/// </summary>
	private static List<string[]> s_stageDataList = new List<string[]>();
	private static List<string> s_stageNameList = new List<string>();
	/// <summary>
	/// Index of the highlighted stage. Start restores it from PlayerPrefs, and the list code
	/// compares it against button indices.
	/// </summary>
	public static int s_lastSelectedStageIndex = 0;
	public static bool s_initialized = false;

	// リストに追加する
	private void AddStageData(string[] stageData)
	{
		// A file is accepted only when it has at least two lines, the first matches the format
		// header, and the second is a name not yet listed. The name and the whole line array are
		// then appended at the same index. A later file that reuses a name is dropped, so the
		// earliest source wins a clash.
		if (stageData.Length > 1)
		{
			if (stageData[0] == "MOROHARUN_STAGEFILE_v0.1")
			{
				if (!s_stageNameList.Contains(stageData[1]))
				{
					s_stageNameList.Add(stageData[1]);
					s_stageDataList.Add(stageData);
				}
			}
		}
	}

	// 追加ファイルを追加する
	private void LoadExternalStageFiles(string dirPath)
	{
		// A missing or unreadable folder ends the scan silently. Inside the folder, a file that
		// fails to read is skipped and the scan moves on to the next *.txt file.
		try
		{
			DirectoryInfo dir = new DirectoryInfo(dirPath);
			FileInfo[] info = dir.GetFiles("*.txt");
			for (int count = 0; count < info.Length; count++)
			{
				// 読めないファイルは飛ばして次へ
				try
				{
					string[] strData = File.ReadAllLines(info[count].FullName);
					AddStageData(strData);
				}
				catch (System.Exception)
				{
				}
			}
		}
		catch (System.Exception)
		{
		}
	}

	// 追加ステージをリストに掲載する
	public void InitStageDataList()
	{
		// Loads only while the list is empty, so later calls in the same run keep the existing
		// data. Sources are read in this order: bundled Resources/stage texts, the stage folder
		// beside the data folder, the Android storage folder, then the beside-data folder once
		// more.
		if (s_stageDataList.Count == 0)
		{
			try
			{
				// resources フォルダから一発でロードする
				TextAsset[] textAssetList = Resources.LoadAll<TextAsset>("stage");
				foreach (TextAsset stageFile in textAssetList)
				{
					if (stageFile != null)
					{
						// CRLF is turned into LF before splitting; otherwise each line would keep
						// a trailing carriage return and the header comparison would fail.
						string[] strData = stageFile.text.Replace("\r\n", "\n").Split('\n');
						AddStageData(strData);
					}
				}
			}
			catch (System.Exception)
			{
			}
			// Resolves to a stage folder in the parent of Application.dataPath.
			LoadExternalStageFiles(Path.Combine(Application.dataPath, "../stage"));

			// Android用のストレージのパス
			string externalpath = "/storage/emulated/0";

			// Java のクラスは Android にしか無い（ほかで作ると例外になる）
			if (Application.platform == RuntimePlatform.Android)
			{
				// Only on Android is the default root replaced by the path from
				// Environment.getExternalStorageDirectory(). The using blocks release the JNI
				// references.
				using (AndroidJavaClass os = new AndroidJavaClass("android.os.Environment"))
				{
					if (os != null)
					{
						using (var file = os.CallStatic<AndroidJavaObject>("getExternalStorageDirectory"))
						{
							if (file != null)
							{
								externalpath = file.Call<string>("toString");
							}
						}
					}
				}
			}
			// The app's files/stage folder under that root is scanned with the same rules as the
			// desktop folder.
			LoadExternalStageFiles(Path.Combine(externalpath, "Android/data/jp.velnotix.MOROHA_RUNGAME/files/stage"));

			try
			{
				// Scans the beside-data folder again with the same checks as AddStageData, so
				// names already listed are dropped. Here one unreadable file ends the rest of the
				// loop, because the try block wraps the whole loop.
				DirectoryInfo dir = new DirectoryInfo(Path.Combine(Application.dataPath, "../stage"));
				FileInfo[] info = dir.GetFiles("*.txt");
				for (int count = 0; count < info.Length; count++)
				{
					string[] strData = File.ReadAllLines(info[count].FullName);
					if (strData.Length > 1)
					{
						if (strData[0] == "MOROHARUN_STAGEFILE_v0.1")
						{
							if (!s_stageNameList.Contains(strData[1]))
							{
								s_stageNameList.Add(strData[1]);
								s_stageDataList.Add(strData);
							}
						}
					}
				}
			}
			catch (System.Exception)
			{
			}

			// The test course is placed first with null stage data, which shifts every loaded
			// stage up by one. Its button therefore gets index 0 and a null m_stageData.
			s_stageNameList.Insert(0, "テストコース");
			s_stageDataList.Insert(0, null);
		}
	}

	// 追加ステージをリストに掲載する
	public void PushStageData(string stageDataString)
	{
		// Applies the same header, length and duplicate-name checks as AddStageData to a text
		// block. Only an accepted block triggers a rebuild of the list; a malformed or duplicate
		// block changes nothing.
		stageDataString = stageDataString.Replace("\r\n", "\n");
		string[] strData = stageDataString.Split('\n');
		if (strData.Length > 1)
		{
			if (strData[0] == "MOROHARUN_STAGEFILE_v0.1")
			{
				if (!s_stageNameList.Contains(strData[1]))
				{
					s_stageNameList.Add(strData[1]);
					s_stageDataList.Add(strData);
					// UIに強制反映
					UpdateStageDataListUI();
				}
			}
		}
	}

	public void UpdateSelectedStageButton()
	{
		// The button at s_lastSelectedStageIndex is tinted light green and every other button is
		// set to white. An index outside the list leaves all of them white.
		Color col = new Color(0.5f, 1.0f, 0.5f, 1.0f);
		for (int count = 0; count < m_stageListUIObject.Count; count++)
		{
			Image img = m_stageListUIObject[count].GetComponent<Image>();
			if (img != null)
			{
				if (count == s_lastSelectedStageIndex)
				{
					img.color = col;
				}
				else
				{
					img.color = Color.white;
				}
			}
		}
	}

	// リストUIを更新する
	public void UpdateStageDataListUI()
	{
		// Destroy only takes effect at the end of the frame, so each old button is also
		// deactivated to hide it immediately.
		foreach (GameObject obj in m_stageListUIObject)
		{
			obj.SetActive(false);
			GameObject.Destroy(obj);
		}

		Button buttonClose = m_stageSelectButtonClose.GetComponent<Button>();
		Button buttonStartGame = m_stageSelectButtonStartGame.GetComponent<Button>();
		// Navigation chain order: the Close button, then one button per stage in list order, then
		// Start Game.
		List<Button> buttonList = new List<Button>();
		buttonList.Add(buttonClose);
		GameObject topObject = null;
		// Used as the row height for the content size when the list is empty; otherwise each
		// clone's real height overwrites it.
		float objHeight = 35.0f;

		m_stageListUIObject.Clear();
		for (int count=0; count < s_stageNameList.Count; count++)
		{
			GameObject buttonObj = GameObjectClone.Clone(m_stageSelectButtonBase);
			buttonObj.transform.Find("Text").GetComponent<Text>().text = s_stageNameList[count];
			ButtonStageListHandler buttonStageListHandler = buttonObj.GetComponent<ButtonStageListHandler>();
			buttonStageListHandler.m_stageName = s_stageNameList[count];
			buttonStageListHandler.m_stageData = s_stageDataList[count];
			buttonStageListHandler.m_stageDataIndex = count;

			RectTransform baseRect = m_stageSelectButtonBase.GetComponent<RectTransform>();
			RectTransform cloneRect = buttonObj.GetComponent<RectTransform>();
			cloneRect.sizeDelta = baseRect.sizeDelta;
			objHeight = cloneRect.rect.height;
			Vector2 position = cloneRect.anchoredPosition;
			// Each clone starts at the template's position and moves down by its own height times
			// its index. For example, with 35-unit rows the fourth stage (count 3) sits 105 units
			// below the first.
			position.y += -objHeight * count;
			cloneRect.anchoredPosition = position;

			buttonObj.SetActive(true);
			if (topObject == null)
			{
				topObject = buttonObj;
			}

			Button button = buttonObj.GetComponent<Button>();
			buttonList.Add(button);
			m_stageListUIObject.Add(buttonObj);
		}

		// スクロール領域を調整する
		{
			RectTransform rect = m_stageSelectContainer.GetComponent<RectTransform>();
			Vector2 size = rect.sizeDelta;
			// Sets the content height to row height times stage count (10 stages of 35 give 350),
			// so the scroll view can reach every row.
			size.y = objHeight * s_stageNameList.Count;
			rect.sizeDelta = size;
		}

		buttonList.Add(buttonStartGame);

		// Up and Down wrap around the chain, so Up from Close goes to Start Game and Down from
		// Start Game goes back to Close. On every entry, Right leads to Close and Left to Start
		// Game.
		for (int count=0; count<buttonList.Count; count++)
		{
			Navigation navigation = buttonList[count].navigation;
			if (count - 1 < 0)
			{
				navigation.selectOnUp = buttonList[buttonList.Count - 1];
			}
			else
			{
				navigation.selectOnUp = buttonList[count - 1];
			}
			if (count + 1 >= buttonList.Count)
			{
				navigation.selectOnDown = buttonList[0];
			}
			else
			{
				navigation.selectOnDown = buttonList[count + 1];
			}
			navigation.selectOnRight = buttonClose;
			navigation.selectOnLeft = buttonStartGame;
			buttonList[count].navigation = navigation;
		}

		// Selects the saved stage when its index is within the list; otherwise the first stage is
		// selected. The highlight colours are then refreshed.
		if (s_stageNameList.Count > 0)
		{
			if (s_lastSelectedStageIndex < m_stageListUIObject.Count)
			{
				m_stageListUIObject[s_lastSelectedStageIndex].GetComponent<ButtonStageListHandler>().ForceSelect();
				m_stageListUIObject[s_lastSelectedStageIndex].GetComponent<Button>().Select();
			}
			else
			{
				topObject.GetComponent<ButtonStageListHandler>().ForceSelect();
				topObject.GetComponent<Button>().Select();
			}
			UpdateSelectedStageButton();
		}
	}

	// タイトル画面モードを切り替え
	public void SwitchTitleMode (TitleMode titlemode)
	{
		// Each case shows exactly one of the any-key image, the main menu, the options and the
		// stage select, hiding the others, and then focuses that screen's first control. Missing
		// objects are skipped. Stage select instead rebuilds its list, which selects a stage
		// itself.
		GameObject selectedObject;
		switch (titlemode)
		{
		case TitleMode.Title:
			if (m_imageAnyKey != null)
			{
				m_imageAnyKey.SetActive(true);
			}
			if (m_panelMainMenu != null)
			{
				m_panelMainMenu.SetActive (false);
			}
			if (m_panelOption != null)
			{
				m_panelOption.SetActive (false);
			}
			if (m_panelStageSelect != null)
			{
				m_panelStageSelect.SetActive (false);
			}
			selectedObject = GameObject.Find("CanvasMain/DummyButton");
			if ( selectedObject != null )
			{
				selectedObject.GetComponent<Button>().Select();
			}
			break;
		case TitleMode.MainMenu:
			if (m_imageAnyKey != null)
			{
				m_imageAnyKey.SetActive(false);
			}
			if (m_panelMainMenu != null)
			{
				m_panelMainMenu.SetActive (true);
			}
			if (m_panelOption != null)
			{
				m_panelOption.SetActive (false);
			}
			if (m_panelStageSelect != null)
			{
				m_panelStageSelect.SetActive (false);
			}
			selectedObject = GameObject.Find ("CanvasMain/PanelMainMenu/ButtonNewGame");
			if (selectedObject != null)
			{
				selectedObject.GetComponent<Button>().Select();
			}
			break;
		case TitleMode.Option:
			if (m_imageAnyKey != null)
			{
				m_imageAnyKey.SetActive(false);
			}
			if (m_panelMainMenu != null)
			{
				m_panelMainMenu.SetActive(false);
			}
			if (m_panelOption != null)
			{
				m_panelOption.SetActive(true);
			}
			if (m_panelStageSelect != null)
			{
				m_panelStageSelect.SetActive(false);
			}
			selectedObject = GameObject.Find("CanvasMain/PanelOption/SliderSEVolume");
			if (selectedObject != null)
			{
				selectedObject.GetComponent<Slider>().Select();
			}
			break;
		case TitleMode.StageSelect:
			if (m_imageAnyKey != null)
			{
				m_imageAnyKey.SetActive(false);
			}
			if (m_panelMainMenu != null)
			{
				m_panelMainMenu.SetActive(false);
			}
			if (m_panelOption != null)
			{
				m_panelOption.SetActive(false);
			}
			if (m_panelStageSelect != null)
			{
				m_panelStageSelect.SetActive(true);
			}
			UpdateStageDataListUI();
			break;
		}
		m_mode = titlemode;
	}

	void Start()
	{
		s_initialized = true;
		Main.ResetTimeScale();

		// The saved index must be restored before any list build, so that UpdateStageDataListUI
		// can select it.
		s_lastSelectedStageIndex = PlayerPrefs.GetInt(PlayerPrefsKey.lastStageIndex, 0);

		// These lookups must run before the panels are deactivated below, because GameObject.Find
		// does not see inactive objects. The template button is hidden as soon as it is found, so
		// only its clones appear.
		m_stageSelectButtonBase = GameObject.Find("CanvasMain/PanelStageSelect/ScrollView/Viewport/Content/ButtonStageListBase");
		m_stageSelectButtonBase.SetActive(false);
		m_stageSelectContainer = GameObject.Find("CanvasMain/PanelStageSelect/ScrollView/Viewport/Content");
		m_stageSelectStageName = GameObject.Find("CanvasMain/PanelStageSelect/TextStageName");
		m_stageSelectButtonClose = GameObject.Find("CanvasMain/PanelStageSelect/ButtonClose");
		m_stageSelectButtonStartGame = GameObject.Find("CanvasMain/PanelStageSelect/ButtonStartGame");

		m_canvasMain = GameObject.Find("CanvasMain");

		m_panelClosed = GameObject.Find("PanelClosed");
		if (m_panelClosed != null)
		{
			m_panelClosed.SetActive(false);
		}
		m_panelMainMenu = GameObject.Find("PanelMainMenu");
		if (m_panelMainMenu != null)
		{
			m_panelMainMenu.SetActive(false);
		}
		m_panelOption = GameObject.Find("PanelOption");
		if (m_panelOption != null)
		{
			m_panelOption.SetActive(false);
		}
		m_panelStageSelect = GameObject.Find("PanelStageSelect");
		if (m_panelStageSelect != null)
		{
			m_panelStageSelect.SetActive(false);
		}
		m_imageAnyKey = GameObject.Find("ImageAnyKey");

		// The main canvas stays hidden until StartGame succeeds.
		if (m_canvasMain != null)
		{
			m_canvasMain.SetActive(false);
		}

		GameObject panelClosed = GameObject.Find ("CanvasClosed");

		// The checks run only when no earlier success in this process set s_authskip and the
		// closed canvas exists; otherwise the else branch starts the game at once.
		if ( !s_authskip && panelClosed != null )
		{
			// The local file is looked for in the data folder, then its parent, then next to the
			// persistent data folder. The last two fallbacks build the same path.
			string authPath = Path.Combine(Application.dataPath, "auth.txt");
			if ( !File.Exists(authPath) )
			{
				authPath = Path.Combine(Application.dataPath, "../auth.txt");
			}
			if (!File.Exists(authPath))
			{
				authPath = Path.Combine(Application.persistentDataPath, "../auth.txt");
			}
			if (!File.Exists(authPath))
			{
				authPath = Path.Combine(Application.persistentDataPath, "../auth.txt");
			}
			if ( File.Exists(authPath) )
			{
				// ローカルファイルの認証テキストを取得
				WebTextLoader texLoader = new WebTextLoader(this);
				// A matching local file starts the game but leaves s_authskip unset, so the check
				// runs again on the next title load. A mismatch falls back to HTTPS and then to
				// HTTP. Only the HTTP result can set the closed flag, and StartGame runs in every
				// branch.
				texLoader.OperationComplete += delegate(object sender, EventArgs e)
				{
					// ローカルファイルのチェックが成功した場合
					if (texLoader.GetResult() == "Equality before the Velnotix")
					{
						// ゲームを起動する
						StartGame();
					}
					else
					{
						// ネット認証データを取得
						{
							WebTextLoader webLoader = new WebTextLoader(this);
							webLoader.OperationComplete += delegate (object sender2, EventArgs e2)
							{
								// HTTPSでの承認が成功した場合
								if (webLoader.GetResult() == "Equality before the Velnotix, Copyright© 2003-, Velnotix Search Production Committee, All contents rights reserved.")
								{
									// 認証は成功したものとする
									s_authskip = true;
									// ゲームを起動する
									StartGame();
								}
								else
								{
									// HTTPでの承認処理
									{
										WebTextLoader webLoader2 = new WebTextLoader(this);
										webLoader2.OperationComplete += delegate (object sender3, EventArgs e3)
										{
											if (webLoader2.GetResult() == "Equality before the Velnotix, Copyright© 2003-, Velnotix Search Production Committee, All contents rights reserved.")
											{
												// 認証は成功したものとする
												s_authskip = true;
											}
											else
											{
												// In this branch m_netError stays false, so the
												// closed screen keeps its default message.
												m_closedFlag = true;
											}
											// ゲームを起動する
											StartGame();
										};
										webLoader2.LoadFile("http://velnotix.example/snshelp/velnotixAuth?id=1");
									}
								}
							};
							webLoader.LoadFile("https://velnotix.example/snshelp/velnotixAuth?id=1");
						}
					}
				};
				// StartGame is reached only from the completion handlers above; Start itself
				// continues on to UpdateVolume.
				texLoader.LoadFile(authPath);
			}
			else
			{
				// ネット認証データを取得
				WebTextLoader webLoader = new WebTextLoader(this);
				// Without a local file, an HTTPS match starts the game and sets s_authskip. A
				// mismatch without a load error closes at once. Only a load error falls back to
				// HTTP.
				webLoader.OperationComplete += delegate(object sender, EventArgs e)
				{
					// HTTPSでの承認が成功した場合
					if (webLoader.GetResult() == "Equality before the Velnotix, Copyright© 2003-, Velnotix Search Production Committee, All contents rights reserved.")
					{
						// 認証は成功したものとする
						s_authskip = true;
						// ゲームを起動する
						StartGame();
					}
					else
					{
						// 取得に失敗してる場合
						if (webLoader.HasError)
						{
							// HTTPでの承認処理
							{
								WebTextLoader webLoader2 = new WebTextLoader(this);
								webLoader2.OperationComplete += delegate(object sender2, EventArgs e2)
								{
									if (webLoader2.GetResult() == "Equality before the Velnotix, Copyright© 2003-, Velnotix Search Production Committee, All contents rights reserved.")
									{
										// 認証は成功したものとする
										s_authskip = true;
									}
									else
									{
										m_closedFlag = true;
										// A load error on the HTTP attempt makes StartGame show
										// the network failure text instead of the default message.
										m_netError = webLoader2.HasError;
									}
									// ゲームを起動する
									StartGame();
								};
								webLoader2.LoadFile("http://velnotix.example/snshelp/velnotixAuth?id=1");
							}
						}
						else
						{
							m_closedFlag = true;
							// ゲームを起動する
							StartGame();
						}
					}
				};
				webLoader.LoadFile("https://velnotix.example/snshelp/velnotixAuth?id=1");
			}
		}
		else
		{
			// Checks skipped: menu input is enabled right away and the game starts.
			m_authmode = false;
			// ゲームを起動する
			StartGame();
		}

		// ボリューム情報の反映
		UpdateVolume();
	}

	private void StartGame()
	{
		// Closed path: loads the "closed" audio onto CanvasClosed's source and shows PanelClosed.
		// m_authmode stays set, and m_closedFlag makes Update ignore input.
		if (m_closedFlag)
		{
			GameObject closedObject = GameObject.Find("CanvasClosed");
			if (closedObject != null)
			{
				AudioSource audio = closedObject.GetComponent<AudioSource>();
				if (audio != null)
				{
					AudioFileLoader audioLoader = new AudioFileLoader(this);
					audioLoader.LoadFile(audio, "closed", true);
				}
				m_panelClosed.SetActive(true);
				if (m_netError)
				{
					closedObject = GameObject.Find ("TextClosedMsg");
					if (closedObject != null)
					{
						Text text = closedObject.GetComponent<Text>();
						if (text != null)
						{
							// On a network error the message is replaced with a
							// reconnect-and-restart text at font size 24.
							text.fontSize = 24;
							text.text = "ネットワーク認証に失敗しました\nネットワークに接続してアプリを再起動してください";
						}
					}
				}
			}
		}
		else
		{
			// Success path: builds the stage data and buttons, hides the closed canvas, shows the
			// main canvas and loads the title music into the second AudioSource.
			InitStageDataList();
			UpdateStageDataListUI();
			GameObject panelClosed = GameObject.Find("CanvasClosed");
			if (panelClosed != null)
			{
				panelClosed.SetActive(false);
			}
			if (m_canvasMain != null)
			{
				m_canvasMain.SetActive(true);
			}

			AudioSource[] audioSources = GetComponents<AudioSource>();
			if (audioSources != null && audioSources.Length >= 2)
			{
				AudioFileLoader audioLoader = new AudioFileLoader(this);
				audioLoader.LoadFile(audioSources[1], "title", true);
			}
			// Cleared last, so Update starts handling menu input only once the menu is ready.
			m_authmode = false;
		}
	}

	void Update()
	{
		if (FadeManager.IsFadeMode)
		{
			return;
		}

		if (m_closedFlag)
		{
			return;
		}

		// 認証画面の間は操作不可能
		if ( m_authmode )
		{
			return;
		}

		bool keyright = false;
		bool keyup = false;
		bool keydown = false;
		bool keyleft = false;
		bool jump = false;
		bool attack = false;

		// ゲームパッドボタン設定があれば
		if (CrossPlatformInputManager.ButtonExists("Jump"))
		{
			jump = CrossPlatformInputManager.GetButton("Jump");
		}
		if (CrossPlatformInputManager.ButtonExists("Fire1"))
		{
			jump = CrossPlatformInputManager.GetButton("Fire1");
		}
		if (CrossPlatformInputManager.ButtonExists("Attack"))
		{
			attack = CrossPlatformInputManager.GetButton("Attack");
		}

		Input.GetKey(KeyCode.LeftArrow);
		// 右
		keyright |= Input.GetKey(KeyCode.RightArrow);
		// 上
		keyup |= Input.GetKey(KeyCode.UpArrow);
		// 下
		keydown |= Input.GetKey(KeyCode.DownArrow);
		keyleft |= !Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl);
		// 決定
		jump |= Input.GetKey(KeyCode.Space);
		// 攻撃
		attack |= Input.GetKey(KeyCode.Z);

		switch (m_mode)
		{
		// Title: a key-down only sets the flag, and the menu opens on the next frame without a
		// key-down, followed by the button sound. For example, a tap in frame N opens the menu in
		// frame N+1.
		case TitleMode.Title:
			// スマホ用
			if (Input.anyKeyDown)
			{
				m_anydownflag = true;
			}
			else if ( m_anydownflag )
			{
				SwitchTitleMode(TitleMode.MainMenu);
				AudioSource[] audioSources = GetComponents<AudioSource>();
				if (audioSources != null && audioSources.Length >= 1)
				{
					audioSources[0].PlayOneShot(audioSources[0].clip);
				}
				m_anydownflag = false;
			}
			break;
		case TitleMode.Option:
		case TitleMode.StageSelect:
			// Escape in the options or stage select saves PlayerPrefs, plays the sound and returns
			// to the main menu.
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				// While a message box is open, Escape is left to the box's own cancel handler,
				// which also listens for that key.
				if (MessageBox.Visible)
				{
					break;
				}
				if (FadeManager.IsFadeMode)
				{
					return;
				}
				PlayerPrefs.Save();
				PlayButtonSE();
				SwitchTitleMode(TitleMode.MainMenu);
			}
			break;
		}
	}
}
