/*
 * Builds the objects of the "title" and "main" scenes in code; Register hands the two builders to
 * Engine, which calls one whenever that scene loads, so each load makes a new set of objects. Make
 * places each object under its parent. MakeButton and MakeSlider put a handler component of the
 * given type on the control's own object and wire one of its methods to the control's event.
 * Column links controls for up and down focus moves, and the clips, sprites and tiles are empty
 * assets that carry only a name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

// シーン "title" と "main" のオブジェクトを組み立てる（Unity のシーンファイルの代わり）。
// 絵と音は無いので、スプライト・クリップ・タイルは名前だけの空の仮素材。
public static class Scenes
{
	public const string TestCourseName = "テストコース";

	/// <summary>
	/// This must run before any scene loads, as Program.Start does: loading looks up the builder by
	/// name, and a name that was never registered throws from the dictionary.
	/// </summary>
	public static void Register()
	{
		Engine.RegisterScene("title", BuildTitle);
		Engine.RegisterScene("main", BuildMain);
	}

	/// <summary>
	/// With no parent the object becomes a root; the position is set after parenting, so x and y
	/// are relative to the parent, and z is always 0.
	/// </summary>
	private static GameObject Make(string name, GameObject parent = null, float x = 0, float y = 0)
	{
		GameObject obj = new GameObject(name);
		if (parent != null)
		{
			obj.transform.parent = parent.transform;
		}
		obj.transform.localPosition = new Vector3(x, y, 0);
		return obj;
	}

	private static Text MakeText(string name, GameObject parent, string text = "")
	{
		Text label = Make(name, parent).AddComponent<Text>();
		label.text = text;
		label.color = Color.black;
		return label;
	}

	/// <summary>
	/// The handler of type T sits on the button's own object, and onClick picks the method to call
	/// on it, so h =&gt; h.OnClick wires that instance's OnClick.
	/// </summary>
	private static Button MakeButton<T>(string name, GameObject parent, Func<T, UnityAction> onClick) where T : MonoBehaviour, new()
	{
		GameObject obj = Make(name, parent);
		Button button = obj.AddComponent<Button>();
		button.onClick.AddListener(onClick(obj.AddComponent<T>()));
		return button;
	}

	private static Slider MakeSlider<T>(string name, GameObject parent, float min, float max, float value, Func<T, UnityAction> onValueChanged) where T : MonoBehaviour, new()
	{
		GameObject obj = Make(name, parent);
		Slider slider = obj.AddComponent<Slider>();
		slider.minValue = min;
		slider.maxValue = max;
		slider.value = value;
		// The listener is added only after the initial value is set, and it drops the new value,
		// so the handler's method takes no argument.
		UnityAction handler = onValueChanged(obj.AddComponent<T>());
		slider.onValueChanged.AddListener(changed => handler());
		return slider;
	}

	// 上下に並んだ部品のフォーカス移動（シーン上の配置どおり）
	private static void Column(params Selectable[] column)
	{
		for (int i = 0; i < column.Length; i++)
		{
			// Navigation is a struct, so it is copied, changed and written back. The first control
			// gets no up target and the last gets no down target; with three buttons, for example,
			// the middle one goes up to the first and down to the third.
			Navigation navigation = column[i].navigation;
			navigation.selectOnUp = i > 0 ? column[i - 1] : null;
			navigation.selectOnDown = i + 1 < column.Length ? column[i + 1] : null;
			column[i].navigation = navigation;
		}
	}

	private static void AddSound(GameObject obj, string clipName)
	{
		AudioSource source = obj.AddComponent<AudioSource>();
		// A null name leaves the source without a clip; otherwise the clip carries only the name,
		// which Show prints when it plays.
		source.clip = clipName == null ? null : new AudioClip(clipName);
	}

	private static void BuildTitle()
	{
		GameObject titleObject = Make("TitleGameObject");
		titleObject.AddComponent<TitleScript>();
		AddSound(titleObject, "button");
		AddSound(titleObject, null);

		GameObject canvasMain = Make("CanvasMain");
		Make("DummyButton", canvasMain).AddComponent<Button>();
		Make("ImageAnyKey", canvasMain).AddComponent<Image>();

		GameObject panelMainMenu = Make("PanelMainMenu", canvasMain);
		Column(
			MakeButton<ButtonNewGameHandler>("ButtonNewGame", panelMainMenu, h => h.OnClick),
			MakeButton<ButtonOptionHandler>("ButtonOption", panelMainMenu, h => h.OnClick),
			MakeButton<ButtonExitHandler>("ButtonExit", panelMainMenu, h => h.OnClick));

		GameObject panelOption = Make("PanelOption", canvasMain);
		// Both volume sliders run from 0 to 1 and start at 1; game speed runs from 50 to 200 and
		// starts at 100.
		Column(
			MakeSlider<SliderSEVolumeHandler>("SliderSEVolume", panelOption, 0, 1, 1, h => h.OnValueChanged),
			MakeSlider<SliderBGMVolumeHandler>("SliderBGMVolume", panelOption, 0, 1, 1, h => h.OnValueChanged),
			MakeSlider<SliderGameSpeedHandler>("SliderGameSpeed", panelOption, 50, 200, 100, h => h.OnValueChanged),
			MakeButton<ButtonGameSpeedResetHandler>("ButtonGameSpeedReset", panelOption, h => h.OnClick),
			MakeButton<ButtonOptionCloseHandler>("ButtonClose", panelOption, h => h.OnClick));

		GameObject panelStageSelect = Make("PanelStageSelect", canvasMain);
		GameObject content = Make("Content", Make("Viewport", Make("ScrollView", panelStageSelect)));
		// The one stage button lies at
		// CanvasMain/PanelStageSelect/ScrollView/Viewport/Content/ButtonStageListBase, sized 300
		// by 35, with a child Text.
		Button stageButton = MakeButton<ButtonStageListHandler>("ButtonStageListBase", content, h => h.OnClick);
		stageButton.gameObject.AddComponent<Image>();
		stageButton.transform.sizeDelta = new Vector2(300, 35);
		MakeText("Text", stageButton.gameObject);
		MakeText("TextStageName", panelStageSelect);
		MakeText("TextTimeRecords", panelStageSelect);
		// This close button uses the same handler type as the option panel's close button.
		MakeButton<ButtonOptionCloseHandler>("ButtonClose", panelStageSelect, h => h.OnClick);
		MakeButton<ButtonStartGameHandler>("ButtonStartGame", panelStageSelect, h => h.OnClick);
		MakeButton<ButtonDeleteScoreHandler>("ButtonDeleteScore", panelStageSelect, h => h.OnClick);

		GameObject canvasClosed = Make("CanvasClosed");
		AddSound(canvasClosed, null);
		MakeText("TextClosedMsg", Make("PanelClosed", canvasClosed), "このアプリは公開を終了しました");

		GameObject canvasMsgBox = Make("CanvasMsgBox");
		canvasMsgBox.AddComponent<MessageBox>();
		GameObject panelMsgBox = Make("PanelMsgBox", canvasMsgBox);
		MakeText("TextTitle", panelMsgBox);
		MakeText("TextMsg", panelMsgBox);
		MakeButton<ButtonMsgBoxOKHandler>("ButtonOK", panelMsgBox, h => h.OnClick);
		MakeButton<ButtonMsgBoxCancelHandler>("ButtonCancel", panelMsgBox, h => h.OnClick);
	}

	private static MainCharacterScript MakeCharacter(string name, GameObject parent, string spriteName, float x, float y)
	{
		GameObject obj = Make(name, parent, x, y);
		MainCharacterScript character = obj.AddComponent<MainCharacterScript>();
		character.spriteBaseName = spriteName;
		// spriteBaseName and the sprite both take the given name, and the sprite is 1 by 2 in
		// size.
		obj.AddComponent<SpriteRenderer>().sprite = new Sprite(spriteName, new Vector2(1, 2));
		return character;
	}

	// フィールド1面分：タイルマップ3枚、背景、敵の親（中に敵の雛形）
	private static FieldInfo MakeField(string name)
	{
		GameObject obj = Make(name);
		FieldInfo field = obj.AddComponent<FieldInfo>();
		field.tilemap = Make("Tilemap", obj);
		field.tilemap.AddComponent<Tilemap>();
		field.tilemapBGND = Make("TilemapBGND", obj);
		field.tilemapBGND.AddComponent<Tilemap>();
		field.tilemapBGND.AddComponent<SimpleMapMessage>();
		field.tilemapFGND = Make("TilemapFGND", obj);
		field.tilemapFGND.AddComponent<Tilemap>();
		field.background = Make("Background", obj);
		field.background.AddComponent<SpriteRenderer>().sprite = new Sprite("background", new Vector2(40, 15));
		field.enemies = Make("Enemies", obj);
		// Each field holds one slime far off screen at (-1000, -1000) with life 1 under its
		// Enemies object.
		MakeCharacter("EnemyPreload", field.enemies, "slime", -1000, -1000).life = 1;
		return field;
	}

	private static void BuildMain()
	{
		GameObject gameMain = Make("GameMain");
		gameMain.AddComponent<Main>();
		AddSound(gameMain, null);

		GameObject cameraObject = Make("Main Camera");
		CameraScript cameraScript = cameraObject.AddComponent<CameraScript>();
		cameraScript.cam = cameraObject.AddComponent<Camera>();
		// 背景は半分の速さで流れる
		cameraScript.BGND_scrollSpeed = new Vector2(0.5f, 0);
		GameObject panelFade = Make("PanelFade");
		panelFade.AddComponent<Image>().color = Color.black;
		cameraScript.pnlFade = panelFade;

		MainCharacterScript mainCharacter = MakeCharacter("MainCharacter", null, "mao", 3, 3);
		mainCharacter.controllable = true;
		mainCharacter.enableOutOfScreen = true;
		mainCharacter.objCamera = cameraObject;
		// The start position is the character's tile position (3, 3) scaled by Main.PPU.
		mainCharacter.m_fieldStartPos = new Vector2(3 * Main.PPU, 3 * Main.PPU);
		foreach (string clipName in new[] { "jump", "attack", "hit", "damage" })
		{
			AddSound(mainCharacter.gameObject, clipName);
		}
		Make("AttackLeft", mainCharacter.gameObject, -1, 0);
		Make("AttackRight", mainCharacter.gameObject, 1, 0);
		cameraScript.sprMainCharacter = mainCharacter.gameObject;
		// This character is built like the main character, at (2, 3), but controllable is never
		// set and it gets no sounds.
		MakeCharacter("MainCharacter_Otoya", null, "otoya", 2, 3);

		// 雛形のフィールド：タイルマップの (n,0) と (n,1) が各文字のタイル
		FieldInfo gridFieldBase = MakeField("GridFieldBase");
		Tilemap palette = gridFieldBase.tilemap.GetComponent<Tilemap>();
		for (int n = 1; n <= 17; n++)
		{
			// Columns 1 to 7 get a block two tiles high holding the tiles named n,0 and n,1. For
			// columns 8 to 17 the block is one tile high, so only n,0 lies inside it.
			palette.SetTilesBlock(new BoundsInt(n, 0, 0, 1, n <= 7 ? 2 : 1, 1), new TileBase[] { new Tile { name = n + ",0" }, new Tile { name = n + ",1" } });
		}

		// テストコース：床と看板が一つずつのゴール
		FieldInfo testCourse = MakeField("GridFieldTestCourse");
		testCourse.fieldId = FieldInfo.eFieldID.Goal;
		testCourse.fieldName = TestCourseName;
		testCourse.fieldWidth = 20;
		TileBase[] floor = new TileBase[40];
		// Forty copies of the palette tile at (11, 0) form one row from x = -5 to x = 34 (-5 + 40
		// - 1).
		Array.Fill(floor, palette.GetTile(new Vector3Int(11, 0, 0)));
		testCourse.tilemap.GetComponent<Tilemap>().SetTilesBlock(new BoundsInt(-5, 0, 0, floor.Length, 1, 1), floor);
		SimpleMapMessage sign = testCourse.tilemapBGND.GetComponent<SimpleMapMessage>();
		// The three lists run in parallel: entry 0 of each gives the sign's position (2, 2), its
		// size of 3 by 1 and its text.
		sign.messagePositionList.Add(new Vector2Int(2, 2));
		sign.messageSizeList.Add(new Vector2Int(3, 1));
		sign.messageList.Add("この先、ゴール");
		// The test course starts inactive and is linked as the base field's nextField.
		testCourse.gameObject.SetActive(false);
		gridFieldBase.nextField = testCourse.gameObject;

		GameObject messageUI = Make("MessageUI");
		messageUI.AddComponent<Message>();
		GameObject messageWindow = Make("MessageWindow", messageUI);
		MakeText("TextTitle", messageWindow);
		MakeText("TextMessage", messageWindow);
		Make("ImageFace", messageWindow).AddComponent<Image>();

		MakeButton<ButtonGameMenu>("ButtonMenu", null, h => h.OnClick);

		GameObject panelGameMenu = Make("PanelGameMenu", Make("GameMenuUI"));
		Column(
			MakeButton<ButtonGameMenu>("ButtonResumeGame", panelGameMenu, h => h.OnClick),
			MakeButton<ButtonRestartGame>("ButtonRestartGame", panelGameMenu, h => h.OnClick),
			MakeButton<ButtonBackTitle>("ButtonBackTitle", panelGameMenu, h => h.OnClick));

		GameObject panelGameResult = Make("PanelGameResult", Make("GameResultUI"));
		Make("Image", panelGameResult).AddComponent<Image>();
		MakeText("TextGameResults", Make("PanelGameResultWindow", panelGameResult));
		MakeButton<ButtonBackTitle>("ButtonResultBackTitle", panelGameResult, h => h.OnClick);

		GameObject statusUI = Make("StatusUI");
		MakeText("Text", statusUI);
		MakeText("TimeLeftText", statusUI);
		MakeText("TextTimeInfo", statusUI);
	}
}
