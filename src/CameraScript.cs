/*
 * Each frame fits an orthographic camera to a design area of scrWidth by scrHeight pixels,
 * converted to world units through Main.PPU. It follows the main character, clamped inside the
 * current field, and scrolls a background sprite with horizontal wrap-around. It sizes four panels
 * over the screen area outside the design rectangle and shows a fade panel from Main.FadeLevel.
 * Results go to static fields shared by every instance and read through LastCameraPosition,
 * LastScreenSize and ScreenScale. A change in screen size also resets the joystick origin and its
 * movement scale.
 */
using UnityEngine;
using System.Reflection;
using UnityStandardAssets.CrossPlatformInput;

public class CameraScript : MonoBehaviour {
	public Camera cam;
	public GameObject sprMainCharacter;
	public GameObject btnJump;
	public float scrWidth = Main.STD_SCREEN_WIDTH;
	public float scrHeight = Main.STD_SCREEN_HEIGHT;
	public GameObject ctlMobileJoystick;
	public GameObject sprBackground;
	public Vector2 BGND_scrollSpeed = new Vector2(0f,0f);
	public GameObject pnlTop;
	public GameObject pnlBottom;
	public GameObject pnlLeft;
	public GameObject pnlRight;
	public GameObject pnlFade;

	private Vector3 campos_base;
	private static Vector3 lastCameraPosition = new Vector3();
	/// <summary>
	/// Starts in pixels, but Update overwrites it in world units (scrWidth / Main.PPU), so reads
	/// before the first Update return a different scale.
	/// </summary>
	private static Vector2 lastScreenSize = new Vector2(Main.STD_SCREEN_WIDTH, Main.STD_SCREEN_HEIGHT);
	private static float fullScreenWidth = 0f;
	private static float fullScreenHeight = 0f;
	/// <summary>
	/// Design pixels per real screen pixel; panel sizes divide by it to get screen pixels.
	/// </summary>
	private static float screenscale = 1f;
	private static int oldScreenWidth = 0;
	private static int oldScreenHeight = 0;
	public static bool forceUpdateFlag = true;

	// Initialization

	// Use this for initialization
	void Start () {
	
	}

	// カメラビューの位置

	/// <summary>カメラビューの位置(取得のみ)</summary>
	public static Vector3 LastCameraPosition {
		get {
			return lastCameraPosition;
		}
	}

	// スクリーンの大きさ

	/// <summary>スクリーンの大きさ(取得のみ)</summary>
	public static Vector3 LastScreenSize {
		get {
			return lastScreenSize;
		}
	}
	
	// スクリーンの拡大率 : float(取得のみ)

	/// <summary>スクリーンの膨張率(取得のみ)</summary>
	public static float ScreenScale {
		get {
			return screenscale;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (cam == null) return;

		// Because this is set just before the test, the sizing block runs every frame, while the
		// size comparison still gates the joystick update.
		forceUpdateFlag = true;


		Vector3 campos;
		Vector2 bgpos;

		// アスペクト比
		float screenAspectRatio = (float)Screen.width / Screen.height;

		campos = transform.position;
		if (oldScreenWidth != Screen.width || oldScreenHeight != Screen.height || forceUpdateFlag) {
			// Example: a 1280x720 design on a 1024x768 screen (aspect 1.33 < 1.78) fits the width,
			// giving orthographicSize 480/PPU, fullScreenHeight 960 and screenscale 1.25.
			if (scrWidth / scrHeight > screenAspectRatio) {
				cam.orthographicSize = scrWidth / Main.PPU / screenAspectRatio / 2f;
				// Zero when scrWidth equals Main.STD_SCREEN_WIDTH; otherwise it centres the wider
				// or narrower design area.
				campos.x = ((scrWidth - Main.STD_SCREEN_WIDTH) / 2f) / Main.PPU;
				fullScreenWidth = scrWidth;
				fullScreenHeight = scrWidth / screenAspectRatio;
				screenscale = (scrWidth / Screen.width);
			} else {
				cam.orthographicSize = scrHeight / Main.PPU / 2f;
				campos.x = ((scrWidth - Main.STD_SCREEN_WIDTH) / 2f) / Main.PPU;
				fullScreenHeight = scrHeight;
				fullScreenWidth = scrHeight * screenAspectRatio;
				screenscale = (scrHeight / Screen.height);
			}
			campos.y = ((scrHeight - Main.STD_SCREEN_HEIGHT) / 2f) / Main.PPU;
			// Kept so that the character position can be added to this offset later in the frame.
			campos_base = campos;
			if (oldScreenWidth != Screen.width || oldScreenHeight != Screen.height) {
				// Any failure, such as a missing joystick object or component, is caught and
				// ignored, so scenes without a joystick still run.
				try {
					Joystick joystick = ctlMobileJoystick.GetComponentInChildren<Joystick>();
					joystick.UpdateOigin();
					// The inverse of screenscale, e.g. 1.25 gives 0.8.
					joystick.MovementScale = 1 / screenscale;
				} catch (System.Exception) {}
			}
		}
		oldScreenWidth = Screen.width;
		oldScreenHeight = Screen.height;

		Vector2 charpos;

		if (sprMainCharacter != null) {
			charpos = sprMainCharacter.transform.position;

			if (Main.CurrentField != null) {
				FieldInfo currentFieldInfo = Main.CurrentField.GetComponent<FieldInfo>();
				if (currentFieldInfo != null) {
					// Only this copy is clamped, not the character: it stays 10 units inside the
					// horizontal field edges and 7.5 inside the vertical ones, and a width or
					// height of 0 skips the upper limit on that axis.
					if (charpos.x < currentFieldInfo.fieldOffsetX + 10f)
						charpos.x = currentFieldInfo.fieldOffsetX + 10f;
					if (currentFieldInfo.fieldWidth != 0 && charpos.x > currentFieldInfo.fieldWidth + currentFieldInfo.fieldOffsetX - 10f)
						charpos.x = currentFieldInfo.fieldWidth + currentFieldInfo.fieldOffsetX - 10f;
					if (charpos.y < currentFieldInfo.fieldOffsetY + 7.5f)
						charpos.y = currentFieldInfo.fieldOffsetY + 7.5f;
					if (currentFieldInfo.fieldHeight != 0 && charpos.y > currentFieldInfo.fieldHeight + currentFieldInfo.fieldOffsetY - 7.5f)
						charpos.y = currentFieldInfo.fieldHeight + currentFieldInfo.fieldOffsetY - 7.5f;
				}
			}

			campos.x = campos_base.x + charpos.x;
			campos.y = campos_base.y + charpos.y;

			FieldInfo fieldInfo = Main.CurrentFieldInfo;
			if (fieldInfo != null) {
				// The current field's background replaces the inspector-assigned sprite whenever
				// field info exists.
				sprBackground = fieldInfo.background;
			}

			if (sprBackground != null) {
				SpriteRenderer sr = sprBackground.GetComponent<SpriteRenderer>();
				bgpos = sprBackground.transform.position;
				Bounds bounds = sr.bounds;
				Vector3 sz = bounds.size;

				// Offset opposite to the character's motion, scaled per axis; a speed of 0 keeps
				// the sprite fixed to the camera.
				bgpos.x = -charpos.x * BGND_scrollSpeed.x;
				bgpos.y = -charpos.y * BGND_scrollSpeed.y;

				// Wraps x into a period of half the sprite width, then into ±sz.x/4: with sz.x 40,
				// 13 gives 13/20=0.65, so 13, which exceeds 10 and becomes -7. Y is not wrapped.
				bgpos.x = (bgpos.x / (sz.x / 2f) - (int)(bgpos.x / (sz.x / 2f))) * (sz.x / 2f);
				if (bgpos.x > sz.x / 4f)
					bgpos.x -= (sz.x / 2f);
				if (bgpos.x < -sz.x / 4f)
					bgpos.x += (sz.x / 2f);
				// Adding the camera position keeps the wrapped offset relative to the view.
				bgpos.x += campos.x;
				bgpos.y += campos.y;

				sprBackground.transform.position = bgpos;
			}
		}

		RectTransform rect;
		Vector2 size;
		Vector3 pos;

		if (pnlRight != null) {
			rect = pnlRight.GetComponent<RectTransform>();
			size = rect.sizeDelta;
			// Side panels are as wide as the whole excess but start at the edge of the scrWidth-wide
			// area, so they reach past the screen edge. Sizes are in screen pixels.
			size.x = ((fullScreenWidth - scrWidth) / screenscale);
			size.y = scrHeight / screenscale;
			rect.sizeDelta = size;
			pos = rect.position;
			pos.x = size.x / 2 + (scrWidth + ((fullScreenWidth - scrWidth) / 2f)) / screenscale;
			pos.y = size.y / 2 + ((fullScreenHeight - scrHeight) / 2f) / screenscale;
			rect.position = pos;
		}

		if (pnlLeft != null) {
			rect = pnlLeft.GetComponent<RectTransform>();
			size = rect.sizeDelta;
			size.x = ((fullScreenWidth - scrWidth) / screenscale);
			size.y = scrHeight / screenscale;
			rect.sizeDelta = size;
			pos = rect.position;
			// Centred half a panel left of where the design area starts, so its right edge meets
			// that area.
			pos.x = -size.x / 2 + ((fullScreenWidth - scrWidth) / 2f) / screenscale;
			pos.y = size.y / 2 + ((fullScreenHeight - scrHeight) / 2f) / screenscale;
			rect.position = pos;
		}

		if (pnlTop != null) {
			rect = pnlTop.GetComponent<RectTransform>();
			size = rect.sizeDelta;
			size.x = scrWidth / screenscale;
			// In the 1024x768 example, (960-720)/1.25 gives 192 px, twice the 96 px margin above
			// and below the 576 px design area.
			size.y = ((fullScreenHeight - scrHeight) / screenscale);
			rect.sizeDelta = size;
			pos = rect.position;
			pos.x = size.x / 2 + ((fullScreenWidth - scrWidth) / 2f) / screenscale;
			pos.y = size.y / 2 + (scrHeight + ((fullScreenHeight - scrHeight) / 2f)) / screenscale;
			rect.position = pos;
		}

		if (pnlBottom != null) {
			rect = pnlBottom.GetComponent<RectTransform>();
			size = rect.sizeDelta;
			size.x = scrWidth / screenscale;
			size.y = ((fullScreenHeight - scrHeight) / screenscale);
			rect.sizeDelta = size;
			pos = rect.position;
			pos.x = size.x / 2 + ((fullScreenWidth - scrWidth) / 2f) / screenscale;
			// Mirrors the top panel, with its top edge on the bottom of the design area.
			pos.y = -size.y / 2 + ((fullScreenHeight - scrHeight) / 2f) / screenscale;
			rect.position = pos;
		}
		
		UnityEngine.UI.Image pnlimg;
		Color color;
		
		if (pnlFade != null) {
			// Shown only while FadeLevel is positive, with its alpha set to that level.
			if (Main.FadeLevel > 0f) {
				pnlimg = pnlFade.GetComponent<UnityEngine.UI.Image>();
				color = pnlimg.color;
				color.a = Main.FadeLevel;
				pnlimg.color = color;
				pnlFade.SetActive(true);
			} else {
				pnlFade.SetActive(false);
			}
		}

		// Moved only after every value above has been computed from campos.
		transform.position = campos;

		lastCameraPosition = campos;
		// Stored in world units, unlike the pixel fields above.
		lastScreenSize.x = scrWidth / Main.PPU;
		lastScreenSize.y = scrHeight / Main.PPU;
	}
}
