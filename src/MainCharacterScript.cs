/*
 * Drives one side-scrolling character, player or not, in two stages: Update turns keyboard and
 * cross-platform buttons, or a follow rule for non-player characters, into command flags, and
 * FixedUpdate uses those flags for acceleration, gravity, tile collision, animation, combat and
 * screen switching. Position and velocity are kept in pixel units in m_pos_float and m_v_float,
 * and the transform is rewritten from them every fixed step, so code that moves the character
 * should change m_pos_float. CheckCollision probes the tilemap of Main.CurrentField at the
 * position predicted for the next step and corrects velocity, position and the ground and wall
 * flags that the next Update reads. Only the instance equal to Main.MainCharacter tests enemy
 * contact and talking, and drives the fade-out, field switch and fade-in through Main. Every
 * sprite change goes through SpriteIndex, which reloads the sprite sheet and picks a sprite by its
 * numeric suffix.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Tilemaps;
using UnityEngine.SceneManagement;
using UnityStandardAssets.CrossPlatformInput;
using static Message;

public class MainCharacterScript : MonoBehaviour {

	public enum eJumpMode {
		Normal = 0,
		Fall = 1,
	}

	/// <summary>
	/// Index into the AudioSource array collected in Start; each play call first checks that the
	/// array is long enough for its index, so a character with fewer sources plays only the
	/// lower-numbered sounds.
	/// </summary>
	public enum eSoundID {
		Jump = 0,
		Attack = 1,
		Hit = 2,
		Damage = 3,
	}

	/// <summary>
	/// UpdateSprite looks up the sprite named spriteBaseName, an underscore and this number, so
	/// renumbering changes which image is shown. Animation code adds a frame offset to the _0 or _1
	/// member of a group, so each group must stay contiguous.
	/// </summary>
	public enum eSpriteIndex {
		STAND_LEFT = 0,
		STAND_RIGHT = 1,
		EYE_LEFT = 2,
		EYE_RIGHT = 3,

		WALK_LEFT_0 = 4,
		WALK_LEFT_1 = 5,
		WALK_LEFT_2 = 6,
		WALK_LEFT_3 = 7,
		WALK_RIGHT_0 = 8,
		WALK_RIGHT_1 = 9,
		WALK_RIGHT_2 = 10,
		WALK_RIGHT_3 = 11,

		RUN_LEFT_0 = 12,
		RUN_LEFT_1 = 13,
		RUN_LEFT_2 = 14,
		RUN_LEFT_3 = 15,
		RUN_RIGHT_0 = 16,
		RUN_RIGHT_1 = 17,
		RUN_RIGHT_2 = 18,
		RUN_RIGHT_3 = 19,

		JUMP_S_LEFT_0 = 20,
		JUMP_S_LEFT_1 = 21,
		JUMP_S_LEFT_2 = 22,
		JUMP_S_LEFT_3 = 23,
		JUMP_S_LEFT_4 = 24,
		JUMP_S_LEFT_5 = 25,
		JUMP_S_RIGHT_0 = 26,
		JUMP_S_RIGHT_1 = 27,
		JUMP_S_RIGHT_2 = 28,
		JUMP_S_RIGHT_3 = 29,
		JUMP_S_RIGHT_4 = 30,
		JUMP_S_RIGHT_5 = 31,

		JUMP_LEFT_0 = 32,
		JUMP_LEFT_1 = 33,
		JUMP_LEFT_2 = 34,
		JUMP_LEFT_3 = 35,
		JUMP_LEFT_4 = 36,
		JUMP_LEFT_5 = 37,
		JUMP_RIGHT_0 = 38,
		JUMP_RIGHT_1 = 39,
		JUMP_RIGHT_2 = 40,
		JUMP_RIGHT_3 = 41,
		JUMP_RIGHT_4 = 42,
		JUMP_RIGHT_5 = 43,

		ATTACK_LEFT_0 = 44,
		ATTACK_LEFT_1 = 45,
		ATTACK_LEFT_2 = 46,
		ATTACK_LEFT_3 = 47,
		ATTACK_LEFT_4 = 48,
		ATTACK_RIGHT_0 = 49,
		ATTACK_RIGHT_1 = 50,
		ATTACK_RIGHT_2 = 51,
		ATTACK_RIGHT_3 = 52,
		ATTACK_RIGHT_4 = 53,

		TALK = 54,
		WINK_LEFT = 55,
		WINK_RIGHT = 56,

		DAMAGE_LEFT = 57,
		DAMAGE_RIGHT = 58,
	}

	/// <summary>
	/// Counted in fixed steps: after movement stops, the first walk pose is held for 50 steps
	/// before the standing and blinking poses take over.
	/// </summary>
	private const int STANDCOUNTER_BASE = 50;      // 待機時のポーズ変更のインターバル

	/// <summary>
	/// Animation position advances by the commanded speed each step, so at walking speed 1.0 a
	/// frame lasts 10 steps and a four-frame cycle 40; at running speed 1.6 with interval 12 a
	/// frame lasts 7.5 steps.
	/// </summary>
	private const float CHANGESPRITE_INTERVAL_WALK = 10.0f;      // 歩行時のポーズ変更のインターバル
	private const float CHANGESPRITE_INTERVAL_RUN = 12.0f;       // ランニング時のポーズ変更のインターバル
	/// <summary>
	/// Jump and attack intervals are whole steps because the animation position rises by exactly
	/// one per step in those states.
	/// </summary>
	private const float CHANGESPRITE_WAIT_JUMP = 6.0f;          // ジャンプ時のポーズ変更待ちのインターバル
	private const float CHANGESPRITE_WAIT_ATTACK = 3.0f;          // アタック時のポーズ変更待ちのインターバル

	/// <summary>
	/// Speeds are in velocity units that FixedUpdate multiplies by VELOCITY_MUL, so walking moves 5
	/// pixels and running 8 pixels per fixed step.
	/// </summary>
	private const float WALK_SPEED = 1.0f;                      // 歩行速度
	private const float RUN_SPEED = 1.6f;                       // ランニング速度
	/// <summary>
	/// Ground acceleration toward a nonzero target: going from 1.0 to 1.6 takes 15 steps.
	/// </summary>
	private const float RUN_SPEED_ACC = 0.04f;                  // ランニング加速度
	/// <summary>
	/// Used when the target speed is zero or the velocity opposes it, scaled by SPEED_DEC_MUL;
	/// stopping from 1.6 takes six steps (1.3, 1.0, 0.7, 0.4, 0.1, then clamped to 0).
	/// </summary>
	private const float RUN_SPEED_DEC = 0.3f;                   // ランニング減速度
	private const float RUN_SPEED_THRESHOLD = 1.1f;             // ランニングモードにする最低速度（X方向）

	/// <summary>
	/// Window for the repeated-press run detection in Update; FixedUpdate counts it down only while
	/// the ground speed target is zero.
	/// </summary>
	private const int RUNMODE_COUNTER_MAX = 8;				// ランニングモードチャタリング防止用カウンタ

	private const float JUMP_SPEED_ACC = 0.6f;                  // ジャンプ初速度の上乗せ速度（Y方向）
	private const float JUMP_SPEED_ACC_X = 0.04f;               // 落下中のX方向操作の加速度（X方向）
	/// <summary>
	/// The take-off step adds one boost and sets the counter to 6, and each held step after that
	/// adds another until it reaches 0, so a full hold gives 7 boosts of 0.6 and a short tap gives
	/// a lower jump.
	/// </summary>
	private const int JUMP_SPEED_ACC_COUNTER_MAX = 6;           // ジャンプキー押しっぱなし継続フレーム数

	/// <summary>
	/// Velocity times this value is the pixel displacement per fixed step, both in the position
	/// update and in the look-ahead rectangle of CheckCollision.
	/// </summary>
	private const float VELOCITY_MUL = 5.0f;                    // 速度の汎用調整値
	/// <summary>
	/// FixedUpdate caps the resulting fall speed at -6, which is 30 pixels per step.
	/// </summary>
	private const float GRAVITY_ACC_Y = 0.2f;                   // Y方向の重力加速度

	/// <summary>
	/// Invulnerability steps given to a character struck by an attack; touching an enemy gives the
	/// player 60 instead.
	/// </summary>
	private const int DAMAGECOUNTER_DEFAULT = 30;               // キャラクタ同士の衝突無敵時間デフォルト

	/// <summary>
	/// Also the folder name under Resources/img/char and the prefix of every sprite name, e.g.
	/// mao_8 for WALK_RIGHT_0.
	/// </summary>
	public string spriteBaseName = "mao";                       // 表示スプライトのベース名
	/// <summary>
	/// When true, Start sets m_pos_float to the transform position multiplied by Main.PPU.
	/// </summary>
	public bool setDefaultPositionFromTransform = true;         // Transformに記載の座標を初期座標にする

	/// <summary>
	/// Decremented only while positive; once it is 0, the object is deactivated when the damage
	/// counter runs out. The default -1 is never decremented, so such a character is never removed
	/// this way.
	/// </summary>
	public int life = -1;

	/// <summary>
	/// Scales ground deceleration: 0.2 while attacking on the ground so the character slides to a
	/// stop, 0.5 while attacking in the air, and 1.0 on any step without an attack.
	/// </summary>
	float SPEED_DEC_MUL = 1.0f;
	/// <summary>
	/// Target for the follow behaviour in Update; only x is recalculated and used.
	/// </summary>
	public Vector2 m_pos_autotarget = new Vector2(0, 0);			// 自動ターゲット座標
	/// <summary>
	/// Makes a non-player character follow the main character; the follow branch also sets
	/// m_pos_autotarget_enable, which keeps it running afterwards.
	/// </summary>
	public bool m_autoMoveEnemy = false;							// 自動操作による移動対象とする
	public bool m_pos_autotarget_enable = false;					// 自動ターゲット設定
	/// <summary>
	/// Set inside the 16-pixel dead zone once both velocity components round to 0; cleared whenever
	/// the follower still has to move or brake.
	/// </summary>
	public bool m_pos_autotarget_finished = false;					// 自動ターゲット到達済み

	/// <summary>
	/// The transform gets this value truncated to whole pixels and divided by Main.PPU.
	/// </summary>
	public Vector2 m_pos_float = new Vector2(0, 0);             // キャラクタＯ座標（ドット単位／小数で処理）
	public Vector2 m_v_float = new Vector2(0, 0);               // キャラクタＯ速度（ドット単位／小数で処理）
	/// <summary>
	/// Added to the velocity each physics step after the ground speed approach.
	/// </summary>
	public Vector2 m_a_float = new Vector2(0, -GRAVITY_ACC_Y);  // キャラクタＯ加速度（ドット単位／小数で処理）

	/// <summary>
	/// Restore point after falling off the field; updated on each field switch to the point where
	/// the character entered.
	/// </summary>
	public Vector2 m_fieldStartPos = new Vector2(0, 0);         // この画面開始時の座標

	/// <summary>
	/// Also selects left or right sprites and the knockback and attack directions; anything not
	/// positive is treated as left.
	/// </summary>
	public int m_lastDirection = +1;					// 最後に移動した方向（+1=右／-1=左）

	/// <summary>
	/// While true, FixedUpdate skips physics and only copies m_pos_float to the transform.
	/// </summary>
	public bool LocalPauseUpdateCharacterPosition // ローカルの更新停止フラグ
	{
		get;
		set;
	}


	public int LastDirection
	{
		get { return m_lastDirection; }
	}

	/// <summary>
	/// True when the transform lies outside the last camera rectangle widened by one world unit on
	/// each side; with camera x 10 and width 16 the accepted x range is 1 to 19. Off-screen
	/// characters are frozen and excluded from talk, contact and attack tests.
	/// </summary>
	public bool OutOfScreen	// 画面外にキャラクタが存在する
	{
		get
		{
			Vector2 v;
			
			v = gameObject.transform.position;

			Vector3 cameraPos;
			cameraPos = CameraScript.LastCameraPosition;
			Vector2 size = CameraScript.LastScreenSize;

			if( (cameraPos.x - size.x / 2 - 1 <= v.x) && (v.x <= cameraPos.x + size.x / 2 + 1 ) )
			{
				if( (cameraPos.y - size.y / 2 - 1 <= v.y) && (v.y <= cameraPos.y + size.y / 2 + 1 ) )
				{
					return false;
				}
			}
			return true;
		}
	}

	// Use this for initialization
	void Start () {

		// Cached before any sprite change; UpdateSprite does nothing while sr is null.
		sr = GetComponent<SpriteRenderer>();

		if( setDefaultPositionFromTransform )
		{
			Vector2 v;
			v = gameObject.transform.position;
			m_pos_float.x = v.x * Main.PPU; 
			m_pos_float.y = v.y * Main.PPU;
			gameObject.transform.position = v;
		}

		// Component order defines the sound indices in eSoundID.
		m_audioSources = GetComponents<AudioSource>();

		// Looked up by name once; if the objects are absent at Start the fields stay null.
		objMenuButton = GameObject.Find( "ButtonMenu" );
		objCanvasMenu = GameObject.Find( "CanvasMenu" );

	}

	// Update is called once per frame
	void Update () {

		// Input is not sampled while paused or fading, so the command flags keep their last
		// values.
		if( Main.PauseGame )
		{
			return;
		}

		if( FadeManager.IsFadeMode )
		{
			return;
		}

		// コマンド入力

		bool checkCmdLeft = false;
		bool checkCmdRight = false;
		bool checkCmdUp = false;
		bool checkCmdDown = false;
		bool checkCmdRun = false;
		bool checkCmdJump = false;
		bool checkCmdAttack = false;
		float float_SpeedMulCheckCmd = 0.0f;

		// Only the controllable main character reads input; the following branch steers followers.
		if( ( this == Main.MainCharacter ) && ( controllable ) && ( !Main.DisableCharacterControl ) )
		{
			if( CrossPlatformInputManager.ButtonExists( "Jump" ) )
			{
				checkCmdJump |= CrossPlatformInputManager.GetButton( "Jump" );
			}
			// Fire1 acts as a second jump button.
			if( CrossPlatformInputManager.ButtonExists( "Fire1" ) )
			{
				checkCmdJump |= CrossPlatformInputManager.GetButton( "Fire1" );
			}
			if( CrossPlatformInputManager.ButtonExists( "Attack" ) )
			{
				checkCmdAttack |= CrossPlatformInputManager.GetButton( "Attack" );
			}
			if( CrossPlatformInputManager.ButtonExists( "Right" ) )
			{
				// Virtual direction buttons also set the run flag, and each assignment overwrites
				// it, so the last existing button among Right, Left and Down decides it before the
				// keyboard is merged in.
				checkCmdRight = checkCmdRun = CrossPlatformInputManager.GetButton( "Right" );
			}
			if( CrossPlatformInputManager.ButtonExists( "Left" ) )
			{
				checkCmdLeft = checkCmdRun = CrossPlatformInputManager.GetButton( "Left" );
			}
			if( CrossPlatformInputManager.ButtonExists( "Down" ) )
			{
				checkCmdDown = checkCmdRun = CrossPlatformInputManager.GetButton( "Down" );
			}

			float_SpeedMulCheckCmd = 0.0f;

			checkCmdLeft |= Input.GetKey( KeyCode.LeftArrow );
			checkCmdRight |= Input.GetKey( KeyCode.RightArrow );
			checkCmdUp |= Input.GetKey( KeyCode.UpArrow );
			checkCmdDown |= Input.GetKey( KeyCode.DownArrow );

			// On the keyboard running is the default; holding either Control key selects walking
			// unless a virtual button already chose running.
			checkCmdRun |= (!( Input.GetKey( KeyCode.LeftControl ) || Input.GetKey( KeyCode.RightControl ) ) );
			checkCmdJump |= Input.GetKey( KeyCode.Space );
			checkCmdAttack |= Input.GetKey( KeyCode.Z );

			// Right is forced on every frame, so the main character keeps moving right by itself.
			// Holding Left on the ground clears both directions and stops it; in the air Left
			// stays set and steers left.
			checkCmdRight = true;
			if( checkCmdLeft )
			{
				if( m_hitGround )
				{
					checkCmdLeft = false;
				}
				checkCmdRight = false;
			}
		}
		else if ( ( this != Main.MainCharacter ) && ( m_autoMoveEnemy ) || ( m_pos_autotarget_enable ) )
		{
			m_pos_autotarget_enable = true;
			// The target lies Main.PPU pixels behind the main character relative to its facing.
			m_pos_autotarget.x = Main.MainCharacter.m_pos_float.x - Main.PPU * Main.MainCharacter.m_lastDirection;

			// Compared as truncated pixels; an exact match goes straight to the stop branch below.
			if( ( int )m_pos_float.x != ( int )m_pos_autotarget.x )
			{
				// Beyond 128 pixels from the target the follower runs, between 16 and 128 it walks
				// with run detection cleared, and within 16 it stops. E.g. 200 pixels right of the
				// target it runs left; 50 pixels right it walks left.
				if( m_pos_float.x > m_pos_autotarget.x + 16 )
				{
					if( m_pos_float.x > m_pos_autotarget.x + 128 )
					{
						checkCmdRun = true;
					}
					else
					{
						checkCmdRun = false;
						m_runmode = false;
						m_runmodecounter = 0;
					}
					checkCmdLeft = true;
					m_pos_autotarget_finished = false;
				}
				else if( m_pos_float.x < m_pos_autotarget.x - 16 )
				{
					if( m_pos_float.x < m_pos_autotarget.x - 128 )
					{
						checkCmdRun = true;
					}
					else
					{
						checkCmdRun = false;
						m_runmode = false;
						m_runmodecounter = 0;
					}
					checkCmdRight = true;
					m_pos_autotarget_finished = false;
				}
				else
				{
					// Arrival also needs the velocity to round to zero, so the flag is set only
					// after the follower has braked.
					if( ( Mathf.Round( m_v_float.x ) == 0 ) && ( Mathf.Round( m_v_float.y ) == 0 ) )
					{
						m_pos_autotarget_finished = true;
					}
					else
					{
						m_pos_autotarget_finished = false;
					}

					checkCmdRight = false;
					checkCmdLeft = false;
					checkCmdRun = false;
					m_runmode = false;
					m_runmodecounter = 0;
				}
			}
			else
			{
				if( ( Mathf.Round( m_v_float.x ) == 0 ) && ( Mathf.Round( m_v_float.y ) == 0 ) )
				{
					m_pos_autotarget_finished = true;
				}
				else
				{
					m_pos_autotarget_finished = false;
				}

				checkCmdRight = false;
				checkCmdLeft = false;
				checkCmdRun = false;
				m_runmode = false;
				m_runmodecounter = 0;
			}
		}

		// Down replaces jump with the drop-through command that CheckCollision reads.
		if( checkCmdDown )
		{
			m_jumpcmd = false;
			m_fallcmd = true;
		}
		else
		{
			m_fallcmd = false;
			m_jumpcmd = checkCmdJump;
		}

		m_attackcmd = checkCmdAttack;

		// ランニングモード判定
		if( float_SpeedMulCheckCmd == 0.0f )
		{
			if( checkCmdLeft | checkCmdRight )
			{
				// Double-press detection: a press with the counter at 0 or 8 only arms it at 8;
				// after release FixedUpdate counts down while the target speed is zero, and a
				// press in the facing direction while it is between 1 and 7, or any press while
				// already faster than 1.1, turns run mode on.
				if( ( m_runmodecounter == 0 ) || ( m_runmodecounter == RUNMODE_COUNTER_MAX ) )
				{
					m_runmodecounter = RUNMODE_COUNTER_MAX;
				}
				else if( ( checkCmdLeft && m_lastDirection < 0 ) || ( checkCmdRight && m_lastDirection > 0 ) || (( m_v_float.x >= 0 ) ? m_v_float.x : -m_v_float.x) > RUN_SPEED_THRESHOLD )
				{
					m_runmode = true;
					m_runmodecounter = RUNMODE_COUNTER_MAX;
				}
				else
				{
					m_runmodecounter = RUNMODE_COUNTER_MAX;
				}
			}
			else
			{
				// Releasing both directions ends run mode at once; the counter keeps counting
				// down.
				m_runmode = false;
			}

			if( m_hitGround )
			{
				// Pushing into a wall in the facing direction cancels run mode.
				if( ( m_hitWall_left && m_lastDirection == -1 ) || ( m_hitWall_right && m_lastDirection == 1 ) )
				{
					m_runmode = false;
				}
			}

			if( m_runmode )
			{
				checkCmdRun = true;
			}
		}

		// On the ground the commands become a target speed for FixedUpdate; the wall flags come
		// from the previous CheckCollision, so walking into a wall gives a target of 0.
		if( m_hitGround )
		{
			if( !m_hitWall_left & checkCmdLeft )
			{
				if( float_SpeedMulCheckCmd != 0.0f )
				{
					m_speed = float_SpeedMulCheckCmd * RUN_SPEED;
				}
				else
				{
					m_speed = -( checkCmdRun ? RUN_SPEED : WALK_SPEED );
				}
			}
			else if( !m_hitWall_right & checkCmdRight )
			{
				if( float_SpeedMulCheckCmd != 0.0f )
				{
					m_speed = float_SpeedMulCheckCmd * RUN_SPEED;
				}
				else
				{
					m_speed = ( checkCmdRun ? RUN_SPEED : WALK_SPEED );
				}
			}
			else
			{
				m_speed = 0.0f;
			}
			// Talk is accepted only on the ground, and air steering is cleared there.
			m_talkcmd = checkCmdUp;
			m_jumpleft = m_jumpright = false;
		}
		else
		{
			// In the air no target speed is set; a steering flag is raised only while horizontal
			// speed in that direction is still below walking speed.
			if( ( checkCmdLeft ) && ( m_v_float.x > -WALK_SPEED ) )
			{
				m_jumpleft = true;
			}
			else if( ( checkCmdRight ) && ( m_v_float.x < WALK_SPEED ) )
			{
				m_jumpright = true;
			}
			else
			{
				m_jumpleft = m_jumpright = false;
			}
	
			// Facing changes in the air here; on the ground FixedUpdate sets it from the target
			// speed.
			if( checkCmdLeft )
			{
				m_lastDirection = -1;
			}
			else if( checkCmdRight )
			{
				m_lastDirection = 1;
			}
		}
	}

	void FixedUpdate() {

		if( Main.PauseGame )
		{
			return;
		}

		// Off-screen characters freeze completely, neither moving nor syncing their transform,
		// unless enableOutOfScreen is set.
		if( !enableOutOfScreen && OutOfScreen )
		{
			return;
		}

		// Air steering adds 0.04 per step toward walking speed and can pass it by at most one such
		// step.
		if( ( m_jumpleft ) && ( m_v_float.x > -WALK_SPEED ) )
		{
			m_v_float.x -= JUMP_SPEED_ACC_X;
		}
		else if( ( m_jumpright ) && ( m_v_float.x < WALK_SPEED ) )
		{
			m_v_float.x += JUMP_SPEED_ACC_X;
		}

		// When this test fails, the pixel position is only copied to the transform.
		if( !Main.PauseUpdateCharacterPosition && !LocalPauseUpdateCharacterPosition )
		{
			// 画面再初期化要求中ではない場合
			if( ( !requestSwitchToBeforeField ) && ( !requestSwitchToNextField ) && ( !requestResetCurrentField ) )
			{
				// 画面切り替え処理を行った場合は
				// 描画処理などは次のタイミングからはじめる
				if( !processSwitchToField )
				{
					// Animation timing is chosen each step: the run timing applies when |v.x|
					// exceeds 1.1 or while braking to turn during a run.
					int aniFrame = 0;
					bool checkRunMode = (Mathf.Abs( m_v_float.x ) > RUN_SPEED_THRESHOLD ) || m_runDirChange;
					float changesprite_interval = ( checkRunMode ? CHANGESPRITE_INTERVAL_RUN : CHANGESPRITE_INTERVAL_WALK);
					float changesprite_total = changesprite_interval * 4;

					// Counts down the run double-press window only while no speed is commanded,
					// i.e. after the direction key is released.
					if( ( m_runmodecounter > 0 ) && ( m_speed == 0 ) )
					{
						m_runmodecounter --;
					}

					// Attack starts on the rising edge of the button and not while one is playing,
					// so holding the button does not repeat it.
					if( ( m_attackcmd ) && ( !m_attackcmd_last ) && ( !m_attack ) )	// 攻撃モーション開始
					{
						m_attackcmd_last = true;
						m_attack = true;
						m_aniposition = 0;
						m_standCounter = STANDCOUNTER_BASE;

						// The attack sound is index 1, so it needs at least two audio sources.
						if( ( m_audioSources != null ) && ( m_audioSources.Length > 1 ) )
						{
							m_audioSources[ (int)eSoundID.Attack ].PlayOneShot( m_audioSources[ (int)eSoundID.Attack ].clip );
						}
					}
					else if( !m_attackcmd )		// 攻撃ボタンを離したらフラグ消去
					{
						m_attackcmd_last = false;
					}

					if( m_attack )	// 攻撃モーション
					{
						// Five frames of 3 steps: m_aniposition runs 1 to 14 showing frames 0 to
						// 4, and on step 15 it wraps to 0, the attack ends and frame 0 is shown
						// for that step.
						changesprite_interval = CHANGESPRITE_WAIT_ATTACK;
						changesprite_total = changesprite_interval * 5;
						m_aniposition ++;
						if( m_aniposition >= changesprite_total )
						{
							m_aniposition -= changesprite_total * Mathf.FloorToInt( m_aniposition / changesprite_total );
							m_attack = false;
						}
						aniFrame = Mathf.FloorToInt( m_aniposition / changesprite_interval );

						if( m_lastDirection <= 0 )
						{
							SpriteIndex = (eSpriteIndex)(( int )eSpriteIndex.ATTACK_LEFT_0 + aniFrame);
						}
						else
						{
							SpriteIndex = (eSpriteIndex)((int)eSpriteIndex.ATTACK_RIGHT_0 + aniFrame);
						}

						// Attacking on the ground drops the target speed, so velocity decays by
						// 0.3 × 0.2 = 0.06 per step.
						if( m_hitGround )
						{
							m_speed = 0.0f;
							SPEED_DEC_MUL = 0.2f;
						}
						else
						{
							SPEED_DEC_MUL = 0.5f;
						}


						// Hits are tested from the third step of the swing on, every step; a
						// struck enemy's damage counter blocks repeat hits until it expires.
						if( ( m_aniposition > 2 ) )
						{
							CheckAttack();
						}
						// Attacking replaces the damage pose.
						m_damageSprite = false;
					}
					else
					{
						SPEED_DEC_MUL = 1.0f;
						// 着地中のジャンプ動作
						if( m_jumpcmd )
						{
							// Take-off happens on the rising edge while grounded; after that only
							// the counter keeps adding lift while the button is held.
							if( ( m_hitGround && !m_jumpcmd_last ) || ( m_jumpcmdcounter > 0 ) )	// ジャンプ上昇開始
							{
								m_v_float.y += JUMP_SPEED_ACC;
								// On the take-off step this decrement is overwritten by the reset
								// just below.
								m_jumpcmdcounter --;
								if( m_hitGround && !m_jumpcmd_last )
								{
									m_jumpcmdcounter = JUMP_SPEED_ACC_COUNTER_MAX;

									// The jump sound is index 0 and needs at least one audio
									// source.
									if( ( m_audioSources != null ) && ( m_audioSources.Length > 0 ) )
									{
										m_audioSources[ (int)eSoundID.Jump ].PlayOneShot( m_audioSources[ (int)eSoundID.Jump ].clip );
									}
								}

								m_jumpcmd_last = true;
							}
							else
							{
								// Holding past the boost window, or pressing in the air, only
								// clears the counter, so lift cannot resume mid-air.
								m_jumpcmdcounter = 0;
							}
						}
						else
						{
							m_jumpcmdcounter = 0;
						}

						if( !m_jumpcmd )		// ジャンプボタンを離したらフラグ消去
						{
							m_jumpcmd_last = false;
						}

						if( m_hitGround )
						{
							// 着地中に通常の移動に移る場合
							if( m_speed != 0 )
							{
								// The walk cycle advances by the commanded speed, halved while run
								// speed is commanded but velocity has not yet passed 1.1, e.g. 1.6
								// / 2 = 0.8 per step on the 10-step walk interval.
								float speed_abs = ( m_speed >= 0) ? m_speed : -m_speed;
								// Velocity that is zero or opposite to the command restarts the
								// cycle at frame 0.
								if( ( ( m_v_float.x < 0 ) && ( m_speed < 0 ) ) || ( ( m_v_float.x > 0 ) && ( m_speed > 0 ) ) )
								{
									m_aniposition += speed_abs / ( ( !checkRunMode && (Mathf.Abs( m_speed ) >= RUN_SPEED ) ) ? 2 : 1 );
								}
								else
								{
									m_aniposition = 0;
								}

								if( m_aniposition >= changesprite_total )
								{
									m_aniposition -= changesprite_total * Mathf.FloorToInt( m_aniposition / changesprite_total );
								}
								// The shown frame is (aniFrame + 1) % 4, so the cycle starts on
								// the second pose and the _0 pose, also used as the stop pose,
								// comes last.
								aniFrame = Mathf.FloorToInt( m_aniposition / changesprite_interval );
	
								if( m_speed < 0 )
								{
									m_lastDirection = -1;

									if( checkRunMode )
									{
										SpriteIndex = (eSpriteIndex)( (int)eSpriteIndex.RUN_LEFT_0 + ( aniFrame + 1 ) % 4 );
									}
									else
									{
										SpriteIndex = (eSpriteIndex)( (int)eSpriteIndex.WALK_LEFT_0 + ( aniFrame + 1 ) % 4 );
									}
								}

								if( m_speed > 0 )
								{
									m_lastDirection = 1;

									if( checkRunMode )
									{
										SpriteIndex = (eSpriteIndex)( (int)eSpriteIndex.RUN_RIGHT_0 + ( aniFrame + 1 ) % 4 );
									}
									else
									{
										SpriteIndex = (eSpriteIndex)( (int)eSpriteIndex.WALK_RIGHT_0 + ( aniFrame + 1 ) % 4 );
									}
								}
								// Any movement restarts the 50-step hold before idle.
								m_standCounter = STANDCOUNTER_BASE;
							}
							else if( m_standCounter > 0 )
							{
								// Just stopped: the first walk pose is held while the stand
								// counter runs down.
								m_standCounter --;

								if( m_lastDirection <= 0 )
								{
									SpriteIndex = eSpriteIndex.WALK_LEFT_0;
								}
								else
								{
									SpriteIndex = eSpriteIndex.WALK_RIGHT_0;
								}
							}
							else
							{
								if( m_lastDirection <= 0 )
								{
									// Blink: when m_eyeCounter is 0, each step has a 2% chance to
									// set it to 68; the eye sprite shows while it is above 64,
									// i.e. for 4 steps, and the next 64 steps pass before another
									// chance.
									SpriteIndex = (m_eyeCounter > 64) ? eSpriteIndex.EYE_LEFT : eSpriteIndex.STAND_LEFT;
								}
								else
								{
									SpriteIndex = (m_eyeCounter > 64) ? eSpriteIndex.EYE_RIGHT : eSpriteIndex.STAND_RIGHT;
								}

								if( m_eyeCounter > 0 )
								{
									m_eyeCounter --;
								}
								else if( Random.value < 0.02 )
								{
									m_eyeCounter = 68;
								}
							}
	
							// Standing on ground ends the damage pose.
							m_damageSprite = false;
						}
						else	// 空中のジャンプ動作
						{
							// Air animation is skipped while the damage pose set by
							// CheckDamageCharacter is showing.
							if( !m_damageSprite )
							{

							// Two frames of 6 steps alternate; rising uses jump frames 1 and 2,
							// falling frames 3 and 4, and the _S set is used with no horizontal
							// velocity, or against a wall with no target speed.
							changesprite_interval = CHANGESPRITE_WAIT_JUMP;
							changesprite_total = changesprite_interval * 2;
							m_aniposition ++;
							if( m_aniposition >= changesprite_total )
							{
								m_aniposition -= changesprite_total * Mathf.FloorToInt( m_aniposition / changesprite_total );
							}
							aniFrame = Mathf.FloorToInt( m_aniposition / changesprite_interval );
	
							if( m_v_float.y > 0 )	// 上昇方向
							{
								// Against a wall in the facing direction the target speed, not the
								// velocity, chooses the set.
								if( ( m_hitWall_left && m_lastDirection == -1 ) || ( m_hitWall_right && m_lastDirection == 1 ) )
								{
									if( m_speed == 0 )	// 速度0を伴うジャンプ
									{
										SpriteIndex = (eSpriteIndex)((m_lastDirection <=0 ) ? ( int )eSpriteIndex.JUMP_S_LEFT_1 : ( int )eSpriteIndex.JUMP_S_RIGHT_1 ) + aniFrame;
									}
									else
									{
										SpriteIndex = (eSpriteIndex)((m_lastDirection <=0 ) ? ( int )eSpriteIndex.JUMP_LEFT_1 : ( int )eSpriteIndex.JUMP_RIGHT_1 ) + aniFrame;
									}
								}
								else if( m_v_float.x == 0 )	// 速度0を伴うジャンプ
								{
									SpriteIndex = (eSpriteIndex)((m_lastDirection <=0 ) ? ( int )eSpriteIndex.JUMP_S_LEFT_1 : ( int )eSpriteIndex.JUMP_S_RIGHT_1 ) + aniFrame;
								}
								else
								{
									SpriteIndex = (eSpriteIndex)((m_lastDirection <=0 ) ? ( int )eSpriteIndex.JUMP_LEFT_1 : ( int )eSpriteIndex.JUMP_RIGHT_1 ) + aniFrame;
								}
							}
							else						// 下降方向
							{
								if( ( m_hitWall_left && m_lastDirection == -1 ) || ( m_hitWall_right && m_lastDirection == 1 ) )
								{
									if( m_speed == 0 )	// 速度0を伴うジャンプ
									{
										SpriteIndex = (eSpriteIndex)((m_lastDirection <=0 ) ? ( int )eSpriteIndex.JUMP_S_LEFT_1 + 2 : ( int )eSpriteIndex.JUMP_S_RIGHT_1 + 2) + aniFrame;
									}
									else
									{
										SpriteIndex = (eSpriteIndex)((m_lastDirection <=0 ) ? ( int )eSpriteIndex.JUMP_LEFT_1 + 2 : ( int )eSpriteIndex.JUMP_RIGHT_1 + 2 )+ aniFrame;
									}
								}
								else if( m_v_float.x == 0 )	// 速度0を伴うジャンプ
								{
									SpriteIndex = (eSpriteIndex)((m_lastDirection <=0 ) ? ( int )eSpriteIndex.JUMP_S_LEFT_1 + 2 : ( int )eSpriteIndex.JUMP_S_RIGHT_1 + 2) + aniFrame;
								}
								else
								{
									SpriteIndex = (eSpriteIndex)((m_lastDirection <=0 ) ? ( int )eSpriteIndex.JUMP_LEFT_1 + 2 : ( int )eSpriteIndex.JUMP_RIGHT_1 + 2) + aniFrame;
								}
							}
							}
						}
					}

					// Moves m_v_float.x toward m_speed without overshooting.
					if( m_hitGround )
					{
						// cmd_run holds when the target is run speed; braking against such a
						// target sets m_runDirChange, which keeps run animation timing during the
						// turn.
						bool cmd_run = ( (Mathf.Abs( m_speed ) >= RUN_SPEED_THRESHOLD ) );
						if( m_v_float.x < m_speed )
						{
							if( m_speed == 0 )
							{
								m_v_float.x += RUN_SPEED_DEC * SPEED_DEC_MUL;
							}
							else
							{
								m_v_float.x += RUN_SPEED_ACC;
							}
							// 速度の向きと逆方向に移動中ならブレーキをかける
							if( ( m_v_float.x < 0) && ( m_speed > 0 ) )
							{
								// Reversing adds braking on top of the acceleration step, e.g. v.x
								// -1.0 toward +1.6 becomes -1.0 + 0.04 + 0.3 = -0.66.
								m_v_float.x += RUN_SPEED_DEC * SPEED_DEC_MUL;
								if( cmd_run )
								{
									m_runDirChange = true;
								}
							}
							// Clamped so the approach ends exactly on the target.
							if( m_v_float.x > m_speed )
							{
								m_v_float.x = m_speed;
							}
						}
						else if( m_v_float.x > m_speed )
						{
							if( m_speed == 0 )
							{
								m_v_float.x -= RUN_SPEED_DEC * SPEED_DEC_MUL;
							}
							else
							{
								m_v_float.x -= RUN_SPEED_ACC;
							}
							// 速度の向きと逆方向に移動中ならブレーキをかける
							if( (m_v_float.x > 0) && (m_speed < 0) )
							{
								m_v_float.x -= RUN_SPEED_DEC * SPEED_DEC_MUL;
								if( cmd_run )
								{
									m_runDirChange = true;
								}
							}
							if( m_v_float.x < m_speed )
							{
								m_v_float.x = m_speed;
							}
						}
						if( !cmd_run )
						{
							m_runDirChange = false;
						}
					}
	
					// 速度と加速度から速度と座標を算出
					m_v_float.x += m_a_float.x;
					m_v_float.y += m_a_float.y;
					// Terminal fall speed: 6 units, 30 pixels per step.
					if( m_v_float.y < -6 )
					{
						m_v_float.y = -6;
					}
	
					// 当たり判定
					CheckCollision();
	
					// 被ダメージ後の無敵時間の処理
					if( m_damageCounter > 0 )
					{
						// Blinks by hiding the sprite on odd counts.
						m_damageCounter --;
					
						sr.enabled = ( m_damageCounter & 1 ) == 0;
	
						if( m_hitGround )
						{
							m_damageSprite = false;
						}

						// A character whose life has reached 0 is deactivated when its
						// invulnerability ends, so the final hit still blinks first.
						if( ( m_damageCounter == 0 ) && ( life == 0 ) )
						{
							sr.gameObject.SetActive( false );
						}
					}
					else
					{
						// A character with zero life keeps whatever visibility it had.
						if( life != 0 )
						{
							sr.enabled = true;
						}
						m_damageSprite = false;
					}

					// キャラクタ同士の当たり判定
					if( this == Main.MainCharacter )
					{
						// Only the player is tested against enemies; enemies never test each
						// other.
						CheckDamage();
					}

					// キャラクタとの会話判定
					if( this == Main.MainCharacter )
					{
						if( m_talkcmd )
						{
							// Talk fires on the rising edge of Up; a successful talk stops the
							// character and shows the talk pose.
							if( !m_talkcmd_last && CheckTalk() )
							{
								m_v_float.x = 0;
								m_v_float.y = 0;
								SpriteIndex = eSpriteIndex.TALK;
							}
							m_talkcmd_last = true;
						}
						else
						{
							m_talkcmd_last = false;
						}
					}

					// Velocity units become pixels here; walking speed moves 5 pixels per step.
					m_pos_float.x += m_v_float.x * VELOCITY_MUL;
					m_pos_float.y += m_v_float.y * VELOCITY_MUL;

				}

				Vector2 v;
				v = gameObject.transform.position;

				// The pixel position is truncated toward zero before dividing by Main.PPU, while
				// m_pos_float keeps the fraction.
				v.x = (int)( m_pos_float.x ) / Main.PPU;
				v.y = (int)( m_pos_float.y ) / Main.PPU;
	
				gameObject.transform.position = v;

				// プレイヤーキャラクタのみ画面のスクロールに影響する
				if( this == Main.MainCharacter )
				{
					// 画面切り替え
					if( ( Main.CurrentField != null ) && ( objCamera != null ) )
					{
						CameraScript objScript = objCamera.GetComponent<CameraScript>();
						FieldInfo fieldScript = Main.CurrentField.GetComponent<FieldInfo>();
						if( ( fieldScript != null ) && ( objScript != null ) )
						{
							// プレイヤーキャラクタが画面の左に入ったら前の画面
							if( ( v.x <= fieldScript.fieldOffsetX - 2 ) && ( fieldScript.beforeField != null ) && ( fieldScript.fieldId != FieldInfo.eFieldID.Goal ) )
							{
								// Passing two world units beyond the field's left offset requests
								// the previous field, except on the goal field.
								requestSwitchToBeforeField = true;
							}

							// プレイヤーキャラクタが画面の右に入ったら次の画面
							if( ( fieldScript.fieldWidth != 0 ) && ( v.x >= fieldScript.fieldWidth + fieldScript.fieldOffsetX + 2 ) && ( fieldScript.nextField != null ) && ( fieldScript.fieldId != FieldInfo.eFieldID.Goal ) )
							{
								// Passing two units beyond the right edge requests the next field;
								// a fieldWidth of 0 disables this.
								requestSwitchToNextField = true;
							}

							// Once the fade-in after a switch has finished, physics resumes on the
							// next step.
							if( ( processSwitchToField ) && ( Main.FadeCompleted ) )
							{
								processSwitchToField = false;
							}
						}
					}
	
					// Falling below y = -10 requests a restart of the current field from
					// m_fieldStartPos.
					if( v.y < - 10 )
					{
						m_v_float.y = 0;
						v.y = -10;
						requestResetCurrentField = true;
					}
				}
				else if( v.y < - 10 )
				{
					// Other characters are held at y = -10 instead of being reset.
					m_v_float.y = 0;
					v.y = -10;
					gameObject.transform.position = v;
				}
			}
			else
			{
				// カレントフィールドに移行し、フェードインを行う
				if( ( Main.CurrentField != null ) && ( objCamera != null ) )
				{
					CameraScript objScript = objCamera.GetComponent<CameraScript>();
					FieldInfo fieldScript = Main.CurrentField.GetComponent<FieldInfo>();
					if( ( fieldScript != null ) && ( objScript != null ) )
					{
						// With a request pending, the screen fades out first, and nothing else
						// happens until Main.FadeCompleted reports the fade done.
						Main.TargetFadeLevel = 1.0f;

						// フェードアウト完了：次もしくは前の画面へ移行
						if( Main.FadeCompleted )
						{
							// A restart takes precedence over a pending field switch.
							if( requestResetCurrentField )
							{
								// 現在の画面の先頭を初期座標とする
								m_pos_float.x = m_fieldStartPos.x;
								m_pos_float.y = m_fieldStartPos.y;
					
								Vector2 v;
		
								v = gameObject.transform.position;
								v.x = (int)( m_pos_float.x ) / Main.PPU;
								v.y = (int)( m_pos_float.y ) / Main.PPU;
								gameObject.transform.position = v;
					
								// Treated as grounded at the restart point, with invulnerability
								// cleared and the stand pose shown.
								m_hitGround = true;
					
								// ダメージカウンタ解除
								m_damageCounter = 0;
								sr.enabled = true;
								if( m_lastDirection <= 0 )
								{
									SpriteIndex = (m_eyeCounter > 64) ? eSpriteIndex.EYE_LEFT : eSpriteIndex.STAND_LEFT;
								}
								else
								{
									SpriteIndex = (m_eyeCounter > 64) ? eSpriteIndex.EYE_RIGHT : eSpriteIndex.STAND_RIGHT;
								}
							}
							else
							{
								// カレントフィールドを移行
								if( requestSwitchToNextField )
								{
									Main.SwitchToNextField();
								}
								else if( requestSwitchToBeforeField )
								{
									Main.SwitchToBeforeField();
								}

								// The old field's FieldInfo supplies the entry offsets; the new
								// field's supplies the edges.
								FieldInfo beforeField = fieldScript;
								fieldScript = Main.CurrentField.GetComponent<FieldInfo>();
								if( fieldScript != null )
								{
									// 現在の画面の先頭を初期座標とする
									if( requestSwitchToNextField )
									{
										// Auto offset puts the character one unit inside the new
										// field's left offset; otherwise the old x is kept. The
										// jump offsets are added either way, less 16 × 3.6 = 57.6
										// pixels.
										if( beforeField.useNextFieldAutoOffset )
										{
											m_pos_float.x = (fieldScript.fieldOffsetX + 1) * Main.PPU;
										}
										m_pos_float.x += beforeField.nextFieldJumpOfsX - 16*3.6f;
										m_pos_float.y += beforeField.nextFieldJumpOfsY;
									}
									else if( requestSwitchToBeforeField )
									{
										// Mirror case: one unit inside the new field's right edge,
										// plus 57.6 pixels.
										if( beforeField.useBeforeFieldAutoOffset )
										{
											m_pos_float.x = (fieldScript.fieldWidth + fieldScript.fieldOffsetX - 1) * Main.PPU;
										}
										m_pos_float.x += beforeField.beforeFieldJumpOfsX + 16*3.6f;
										m_pos_float.y += beforeField.beforeFieldJumpOfsY;
									}

									// The entry point becomes the restart point for a later fall.
									m_fieldStartPos.x = m_pos_float.x;
									m_fieldStartPos.y = m_pos_float.y;
						
									Vector2 v;
			
									v = gameObject.transform.position;
									v.x = (int)( m_pos_float.x ) / Main.PPU;
									v.y = (int)( m_pos_float.y ) / Main.PPU;
									gameObject.transform.position = v;
								}
							}

							// All requests are cleared together, so a restart and a switch
							// requested in the same step resolve as the restart only.
							requestSwitchToNextField = false;
							requestSwitchToBeforeField = false;
							requestResetCurrentField = false;

							// 画面切替完了：描画可能
							processSwitchToField = true;

							// フェードイン開始
							Main.TargetFadeLevel = 0.0f;
						}
					}
				}
			}
		}
		else
		{
			// Positions written directly to m_pos_float while updates are paused still reach the
			// transform.
			Vector2 v;

			v = gameObject.transform.position;
			v.x = (int)( m_pos_float.x ) / Main.PPU;
			v.y = (int)( m_pos_float.y ) / Main.PPU;
			gameObject.transform.position = v;
		}
	}

	/// <summary>
	/// Resolves tile contact for the step about to be taken: the body rectangle is shifted by the
	/// coming displacement, sampled at six points, and velocity, pixel position and the ground and
	/// wall flags are corrected.
	/// </summary>
	void CheckCollision()
	{
		if( Main.CurrentField == null )
		{
			return;
		}

		FieldInfo fieldScript = Main.CurrentField.GetComponent<FieldInfo>();
		if( fieldScript == null )
		{
			return;
		}

		// Without a tilemap nothing changes, so the ground and wall flags keep their previous
		// values.
		GameObject map = fieldScript.tilemap;
		if( map != null )
		{
			int i;
			Collider2D collider2d = GetComponent<Collider2D>();
			Tilemap tilemap = map.GetComponent<Tilemap>();

			Vector2 currentPos = gameObject.transform.position;

			// x座標
			float _x = currentPos.x;

			// y座標
			float _y = currentPos.y;

			Rect objRect;

			// キャラクタオブジェクトのコライダからサイズを測定
			if( collider2d != null )
			{
				objRect = new Rect( collider2d.bounds.min.x, collider2d.bounds.min.y, collider2d.bounds.max.x - collider2d.bounds.min.x, collider2d.bounds.max.y - collider2d.bounds.min.y );
			}
			else
			{
				// Fallback box 0.8 units wide and 2 tall, with the position at its top centre.
				objRect = new Rect( _x - 1.0f * 0.4f, _y - 1.0f * 2, 1.0f * 0.8f, 1.0f * 2);
			}

			// 速度から仮移動後座標を推測
			objRect = new Rect( objRect.xMin + m_v_float.x * VELOCITY_MUL / Main.PPU, objRect.yMin + m_v_float.y * VELOCITY_MUL / Main.PPU, objRect.width, objRect.height);

			// Probes: 0 top-left, 1 top-right, 2 bottom-left, 3 bottom-right, 4 and 5 the left and
			// right edges 0.9 above the bottom.
			Vector3Int[] tilepos = new Vector3Int[]
			{
				tilemap.WorldToCell( new Vector2( objRect.xMin, objRect.yMax ) ),
				tilemap.WorldToCell( new Vector2( objRect.xMax, objRect.yMax ) ),
				tilemap.WorldToCell( new Vector2( objRect.xMin, objRect.yMin ) ),
				tilemap.WorldToCell( new Vector2( objRect.xMax, objRect.yMin ) ),
				tilemap.WorldToCell( new Vector2( objRect.xMin, objRect.yMin + 0.9f ) ),
				tilemap.WorldToCell( new Vector2( objRect.xMax, objRect.yMin + 0.9f ) ),
			};

			// Counts occupied probes to tell no contact, partial contact and full embedding apart.
			int hitTile = 0;
			Tile[] tile = new Tile[tilepos.Length];
			bool[] hitTilePos = new bool[tilepos.Length];
			for( i = 0 ; i < tilepos.Length ; i ++ )
			{
				tile[i] = tilemap.GetTile<Tile>( tilepos[i] );
				if(tile[i] != null)
				{
					hitTilePos[i] = true;
					hitTile ++;
				}
			}

			// 上下移動下が地面に接しているかのチェック
			// 座標２の上部と座標３の上部が空いていたら地面に接していない
			if ( ( !hitTilePos[2] ) && ( !hitTilePos[3] ) )
			{
				// Both bottom corners free means airborne.
				m_hitGround = false;
			}

			// 座標１または座標２にブロックがある場合上下移動を確認
			if( ( hitTile != 0 ) && ( hitTile != tilepos.Length ) )
			{
				// Only partial contact is resolved below; with all six probes inside tiles,
				// velocity and the wall flags are left as they were.
				m_hitGround = false;	// 安全のため念のため
				
				// ジャンプ下降中に四方がふさがれていた場合
				if (m_v_float.y <= 0)
				{
					// 1ステップ先の足元（下辺）をチェック
					if ( ( ( hitTilePos[2] ) && ( hitTilePos[3] ) ) ||
						(
						 ( ( !hitTilePos[0] ) && ( hitTilePos[2] ) ) ||
						 ( ( !hitTilePos[1] ) && ( hitTilePos[3] ) )
						) )
					{
						// Landing margin is the fall speed, but at least 0.1 units; a foot cell
						// that differs from the cell that far above it means the foot lies within
						// the margin below a cell boundary.
						float check_speed_y = m_v_float.y;
						if( check_speed_y > -0.1 )
						{
							check_speed_y = -0.1f;
						}
						Vector3Int p2_next = tilemap.WorldToCell( new Vector2( objRect.xMin, objRect.yMin - check_speed_y ) );
						Vector3Int p3_next = tilemap.WorldToCell( new Vector2( objRect.xMax, objRect.yMin - check_speed_y ) );

						// 着地する可能性がある場合
						if( p2_next != tilepos[2] )
						{
							// Lands when both feet are on tiles, or when each occupied foot cell
							// has free space just above it, so a foot buried in a wall does not
							// count.
							if (
								( ( hitTilePos[2] ) && ( hitTilePos[3] ) ) ||
								
								(
								 ( ( !hitTilePos[2] ) || ( tilemap.GetTile<Tile>( p2_next ) == null ) ) &&
								 ( ( !hitTilePos[3] ) || ( tilemap.GetTile<Tile>( p3_next ) == null ) )
								) )
							{
								// Drop-through looks one unit below the feet, inset 0.1 from each
								// side; with Down held and both cells empty the character falls
								// instead of landing, so only a platform with space beneath it can
								// be dropped through.
								p2_next = tilemap.WorldToCell( new Vector2( objRect.xMin + 0.1f, objRect.yMin - 1.0f ) );
								p3_next = tilemap.WorldToCell( new Vector2( objRect.xMax - 0.1f , objRect.yMin - 1.0f ) );

								if( (!m_fallcmd) || (tilemap.GetTile<Tile>(p2_next) != null) || ( tilemap.GetTile<Tile>(p3_next ) != null ) )
								{
									// 着地している
									if (m_v_float.y <= 0)
									{
										m_v_float.y = 0;
										// The snap height is the foot cell's world y plus 3 units,
										// in pixels.
										m_pos_float.y = ( tilemap.CellToWorld( tilepos[2] ).y + 3.0f ) * Main.PPU;
										m_hitGround = true;
									}
								}
								else if( m_fallcmd )
								{
									// Steps 9.6 pixels down past the platform and restarts the
									// idle count.
									m_pos_float.y -= 9.6f;
									m_hitGround = false;
									m_standCounter = 0;
								}
							}
						}
					}
				}

				// ジャンプ上昇中に天井にひっかかっていた場合
				if (m_v_float.y >= 0)
				{
					// 天井にひっかかっていたら上昇停止
					// 座標２及び座標３の上側にブロック箇所を見た場合
					if ( ( hitTilePos[0] && hitTilePos[1] ) ||
						(
						 ( ( !hitTilePos[2] ) && ( hitTilePos[0] ) ) ||
						 ( ( !hitTilePos[3] ) && ( hitTilePos[1] ) )
						) )
					{
						// Rising stops only if the cell one unit above a blocked top corner is
						// also occupied, so a tile one cell thick can be jumped through from
						// below.
						Vector3Int p2_next = tilemap.WorldToCell( new Vector2( objRect.xMin + 0.1f, objRect.yMax + 1.0f ) );
						Vector3Int p3_next = tilemap.WorldToCell( new Vector2( objRect.xMax - 0.1f, objRect.yMax + 1.0f ) );

						// 次に進む予定の場所にブロックアリか確認
						if (
							( hitTilePos[0] ? ( tilemap.GetTile<Tile>( p2_next ) != null ) : false ) ||
							( hitTilePos[1] ? ( tilemap.GetTile<Tile>( p3_next ) != null ) : false )
							)
						{
							// 上昇中なら上昇停止
							if ( m_v_float.y > 0 )
							{
								m_v_float.y = 0;
							}
						}
					}
				}

				// 左右移動
				// 左右移動してもキャラクタの足場が無ければ壁扱いにしない
				// (20160211追記：登り動作があるのでとりあえずスラローム対応だけしている)
				m_hitWall_left = m_hitWall_right = false;
				// A wall test needs a foot or head corner plus the mid-side probe on that side.
				if ( ( hitTilePos[2] && hitTilePos[4] ) ||
						(
						 ( hitTilePos[0] && hitTilePos[4] )
						)
					)
				{
					// 左方向
					// 次に進む予定の場所に空きがあるか確認
					if ( ( tilemap.GetTile<Tile>( tilemap.WorldToCell( new Vector2( objRect.xMin + 0.5f, objRect.yMin + 0.5f ) ) ) == null ) ||
						 ( tilemap.GetTile<Tile>( tilemap.WorldToCell( new Vector2( objRect.xMin + 0.5f, objRect.yMin + 1.5f ) ) ) == null ) )
					{
						// The edge must hold a tile that is part of a vertical stack, while the
						// cells 0.9 units inward must be empty or isolated, so two or more stacked
						// tiles block but a lone block does not.
						if (
							!IsThinFloorOrNone( tilemap, tilemap.WorldToCell( new Vector2( objRect.xMin, objRect.yMin + 1.5f ) ) ) ||
							!IsThinFloorOrNone( tilemap, tilemap.WorldToCell( new Vector2( objRect.xMin, objRect.yMin + 0.5f ) ) ) )
						{
							// 左壁チェック
							if (
								IsThinFloorOrNone( tilemap, tilemap.WorldToCell( new Vector2( objRect.xMin + 0.9f, objRect.yMin + 0.5f ) ) ) &&
								IsThinFloorOrNone( tilemap, tilemap.WorldToCell( new Vector2( objRect.xMin + 0.9f, objRect.yMin + 1.5f ) ) ) )
							{
								if ( m_v_float.x < 0 )
								{
									// Stops only leftward motion and snaps x to the cell's right
									// boundary plus half the body width minus 0.05 units.
									m_v_float.x = 0;
									// ブロックの座標補正値を算出
									// 左壁調整
									m_pos_float.x = ( tilemap.CellToWorld( tilepos[2] ).x + 1.0f + ( objRect.width / 2 ) - 0.05f ) * Main.PPU;
								}
					
								// Set even when not moving left; Update uses it to zero the target
								// speed and cancel run mode.
								m_hitWall_left = true;
							}
						}
					}
				}
				// Mirror of the left test using probes 3, 1 and 5 and offsets toward xMax.
				if ( ( hitTilePos[3] && hitTilePos[5] ) ||
						(
						 ( hitTilePos[1] && hitTilePos[5] )
						)
					)
				{
					// 右方向
					// 次に進む予定の場所に空きがあるか確認
					if ( ( tilemap.GetTile<Tile>( tilemap.WorldToCell( new Vector2( objRect.xMax - 0.5f, objRect.yMin + 0.5f ) ) ) == null ) ||
						 ( tilemap.GetTile<Tile>( tilemap.WorldToCell( new Vector2( objRect.xMax - 0.5f, objRect.yMin + 1.5f ) ) ) == null ) )
					{
						if (
							!IsThinFloorOrNone( tilemap, tilemap.WorldToCell( new Vector2( objRect.xMax, objRect.yMin + 1.5f ) ) ) ||
							!IsThinFloorOrNone( tilemap, tilemap.WorldToCell( new Vector2( objRect.xMax, objRect.yMin + 0.5f ) ) ) )
						{
							// 右壁チェック
							if (
								IsThinFloorOrNone( tilemap, tilemap.WorldToCell( new Vector2( objRect.xMax - 0.9f, objRect.yMin + 0.5f ) ) ) &&
								IsThinFloorOrNone( tilemap, tilemap.WorldToCell( new Vector2( objRect.xMax - 0.9f, objRect.yMin + 1.5f ) ) ) )
							{
								if ( m_v_float.x > 0 )
								{
									// Snaps to the cell's left boundary minus half the body width
									// plus 0.05 units.
									m_v_float.x = 0;
									// ブロックの座標補正値を算出
									// 右壁調整
									m_pos_float.x = ( tilemap.CellToWorld( tilepos[3] ).x - ( objRect.width / 2 ) + 0.05f ) * Main.PPU;
								}
					
								m_hitWall_right = true;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// True for an empty cell or a tile with no tile directly above or below it, i.e. an isolated
	/// tile one cell high.
	/// </summary>
	bool IsThinFloorOrNone(Tilemap tilemap, Vector3Int tilepos)
	{
		return ( tilemap.GetTile<Tile>( tilepos ) == null ) || ( ( tilemap.GetTile<Tile>( new Vector3Int( tilepos.x, tilepos.y - 1, tilepos.z ) ) == null ) && ( tilemap.GetTile<Tile>( new Vector3Int( tilepos.x, tilepos.y + 1, tilepos.z ) ) == null ) );
	}

	/// <summary>
	/// Tries the two named main characters first, then the map message for the cell half a unit
	/// below this character's position, and returns true as soon as one starts a message.
	/// </summary>
	bool CheckTalk() // キャラクタとの会話判定
	{
		if( Main.CurrentField == null )
		{
			return false;
		}

		FieldInfo fieldScript = Main.CurrentField.GetComponent<FieldInfo>();
		if( fieldScript == null )
		{
			return false;
		}

		if( CheckTalkCharacter( Main.MainCharacter_Mao ) )
		{
			return true;
		}

		if( CheckTalkCharacter( Main.MainCharacter_Otoya ) )
		{
			return true;
		}

		GameObject map = fieldScript.tilemap;
		SimpleMapMessage simpleMessage = Main.CurrentFieldSimpleMessage;
		if( ( map != null ) && ( simpleMessage != null ) )
		{
			Tilemap tilemap = map.GetComponent<Tilemap>();

			Vector2 currentPos = gameObject.transform.position;

			Vector3Int tilepos = tilemap.WorldToCell( new Vector2( currentPos.x, currentPos.y - 0.5f ) );
			// null means this cell has no message.
			string message = simpleMessage.GetSimpleMessageByTilePosition( tilepos );

			Debug.Log( string.Format("Tilepos: {0},{1}",tilepos.x,tilepos.y) );

			if( message != null )
			{
				Main.MessageUI.MessageWindowTitle = null;
				Main.MessageUI.MessageWindowFace = null;
				Main.MessageUI.SetMessagePanel( message );

				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Talking needs another character with a message that is active and on screen, within three
	/// quarters of this body's width and height; with a 0.8-unit-wide body the horizontal gap must
	/// be under 0.6.
	/// </summary>
	bool CheckTalkCharacter(MainCharacterScript charScript)	// キャラクタとの会話判定
	{
		if( ( charScript != null ) && ( charScript != this ) )
		{
			if( ( charScript.characterMessage != null ) && ( charScript.gameObject.activeSelf ) && ( !charScript.OutOfScreen ) )
			{
				Vector2 v1, v2;
		
				v1 = gameObject.transform.position;
				v2 = charScript.gameObject.transform.position;
		
				Rect objRect;
		
				Collider2D collider2d = GetComponent<Collider2D>();
		
				if( collider2d != null )
				{
					objRect = new Rect( collider2d.bounds.min.x, collider2d.bounds.min.y, collider2d.bounds.max.x - collider2d.bounds.min.x, collider2d.bounds.max.y - collider2d.bounds.min.y );
				}
				else
				{
					objRect = new Rect( v1.x - 1.0f * 0.4f, v1.y - 1.0f * 2, 1.0f * 0.8f, 1.0f * 2);
				}

				if( ( System.Math.Abs( v1.x - v2.x ) < ( objRect.xMax - objRect.xMin ) * 3 / 4 ) && ( System.Math.Abs( v1.y - v2.y ) < ( objRect.yMax - objRect.yMin ) * 3 / 4 ) )
				{
					// The message is queued and display started through Main.MessageUI.
					Main.MessageUI.MessageQueue.Enqueue( charScript.characterMessage );
					Main.MessageUI.BeginShowQueueMessage();

					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Tests every child of the field's enemies object and stops at the first contact, so there is
	/// at most one hit per step.
	/// </summary>
	bool CheckDamage()	// キャラクタ同士の当たり判定
	{
		if( Main.CurrentField == null )
		{
			return false;
		}

		FieldInfo fieldScript = Main.CurrentField.GetComponent<FieldInfo>();
		if( fieldScript == null )
		{
			return false;
		}

		if( fieldScript.enemies == null )
		{
			return false;
		}

		foreach( Transform child in fieldScript.enemies.transform )
		{
			if( CheckDamageCharacter( child.gameObject.GetComponent<MainCharacterScript>() ) )
			{
				return true;
			}
		}

		return false;
	}

	bool CheckDamageCharacter(MainCharacterScript charScript)	// キャラクタ同士の当たり判定
	{
		if( ( charScript != null ) && ( charScript != this ) && ( charScript.gameObject.activeSelf ) )
		{
			// No contact while either side is invulnerable or the enemy is off screen.
			if( ( m_damageCounter == 0 ) && ( charScript.m_damageCounter == 0 ) && ( !charScript.OutOfScreen ) )
			{
				Vector2 v1, v2;
		
				v1 = gameObject.transform.position;
				v2 = charScript.gameObject.transform.position;
		
				Rect objRect;
	
				Collider2D collider2d = GetComponent<Collider2D>();
		
				if( collider2d != null )
				{
					objRect = new Rect( collider2d.bounds.min.x, collider2d.bounds.min.y, collider2d.bounds.max.x - collider2d.bounds.min.x, collider2d.bounds.max.y - collider2d.bounds.min.y );
				}
				else
				{
					objRect = new Rect( v1.x - 1.0f * 0.4f, v1.y - 1.0f * 2, 1.0f * 0.8f, 1.0f * 2);
				}
	
				// Same overlap rule as talking: centre distance under three quarters of this
				// body's width and height.
				if( ( System.Math.Abs( v1.x - v2.x ) < ( objRect.xMax - objRect.xMin ) * 3 / 4 ) && ( System.Math.Abs( v1.y - v2.y ) < ( objRect.yMax - objRect.yMin ) * 3 / 4 ) )
				{
					Debug.Log( string.Format( "やられた！: {0},{1}", v2.x, v2.y ) );
		
					// 向き：右
					if( m_lastDirection >= 0 )
					{
						// 被ダメージ：左に吹き飛び
						m_v_float.x = -m_v_float.x;
						// Knockback goes against the facing: horizontal velocity is mirrored and
						// held to at least 1.5 away, e.g. facing right at 1.0 gives -1.0, raised
						// to -1.5; vertical speed becomes 1.5.
						if( m_v_float.x > -1.5f )
						{
							m_v_float.x = -1.5f;
						}
						m_v_float.y = 1.5f;
						
						SpriteIndex = eSpriteIndex.DAMAGE_RIGHT;
					}
					else	// 向き：左
					{
						// 被ダメージ：右に吹き飛び
						m_v_float.x = -m_v_float.x;
						if( m_v_float.x < 1.5f )
						{
							m_v_float.x = 1.5f;
						}
						m_v_float.y = 1.5f;
						
						SpriteIndex = eSpriteIndex.DAMAGE_LEFT;
					}

					// Life drops only while positive, so -1 means unlimited; only this character's
					// counter is then set to 60 invulnerable steps, not the enemy's.
					if( life > 0 )
					{
						life --;
					}
		
					// ダメージ時のスプライト
					m_damageSprite = true;
		
					// ダメージ時は撥ねる
					m_hitGround = false;
	
					// ダメージ：ダメージ大音量
					if( ( charScript.m_damageCounter == 0 ) && ( m_audioSources != null ) && ( m_audioSources.Length > 3 ) )
					{
						m_audioSources[ (int)eSoundID.Damage ].PlayOneShot( m_audioSources[ (int)eSoundID.Damage ].clip );
					}

					// 衝突で無敵状態を作る
					m_damageCounter = 60;
		
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Same enemy scan as CheckDamage, but each enemy is tested against this character's attack
	/// area.
	/// </summary>
	bool CheckAttack()	// キャラクタ同士の当たり判定
	{
		if( Main.CurrentField == null )
		{
			return false;
		}

		FieldInfo fieldScript = Main.CurrentField.GetComponent<FieldInfo>();
		if( fieldScript == null )
		{
			return false;
		}

		if( fieldScript.enemies == null )
		{
			return false;
		}

		foreach( Transform child in fieldScript.enemies.transform )
		{
			if( CheckAttackCharacter( child.gameObject.GetComponent<MainCharacterScript>() ) )
			{
				return true;
			}
		}

		return false;
	}

	bool CheckAttackCharacter(MainCharacterScript charScript)	// キャラクタ同士の当たり判定
	{
		if( ( charScript != null ) && ( charScript != this ) && ( charScript.gameObject.activeSelf ) )
		{
			if( ( charScript.m_damageCounter == 0 ) && ( !charScript.OutOfScreen ) )
			{
				// 剣の当たり判定計算
				Transform attack;
				attack = null;
				// The attack area is a child transform named AttackLeft or AttackRight, chosen by
				// facing; without it no hit is possible.
				if( m_lastDirection <= 0 )
				{
					attack = transform.Find("AttackLeft");
				}
				else
				{
					attack = transform.Find("AttackRight");
				}

				if( ( attack != null ) && ( attack.gameObject != null ) )
				{
					Vector2 v1, v2;
		
					v1 = attack.position;
					v2 = charScript.gameObject.transform.position;
		
					Rect objRect;
		
					Collider2D collider2d = attack.GetComponent<Collider2D>();
		
					if( collider2d != null )
					{
						objRect = new Rect( collider2d.bounds.min.x, collider2d.bounds.min.y, collider2d.bounds.max.x - collider2d.bounds.min.x, collider2d.bounds.max.y - collider2d.bounds.min.y );
					}
					else
					{
						objRect = new Rect( v1.x - 1.0f * 0.4f, v1.y - 1.0f * 2, 1.0f * 0.8f, 1.0f * 2);
					}

					// The horizontal centre comes from the area's rectangle and the vertical one
					// from its transform; overlap uses the full width and height here, not three
					// quarters.
					v1.x = ( objRect.xMax + objRect.xMin ) / 2;

					if( ( System.Math.Abs( v1.x - v2.x ) < ( objRect.xMax - objRect.xMin ) ) && ( System.Math.Abs( v1.y - v2.y ) < ( objRect.yMax - objRect.yMin ) ) )
					{
						// 向き：左
						if( m_lastDirection <= 0 )
						{
							// The target is pushed the way this character faces: unless it already
							// moves at least half as fast that way it takes this character's
							// velocity, then 2.0 more. E.g. attacker -1.6, target 0: 0 > -0.8, so
							// the target goes to -1.6, then -3.6.
							if( charScript.m_v_float.x > m_v_float.x / 2 )
							{
								charScript.m_v_float.x = m_v_float.x;
							}
							charScript.m_v_float.x -= 2.0f;
						}
						else	// 向き：右
						{
							if( charScript.m_v_float.x < m_v_float.x / 2 )
							{
								charScript.m_v_float.x = m_v_float.x;
							}
							charScript.m_v_float.x += 2.0f;
						}

						// Life drops only while positive; the target then gets
						// DAMAGECOUNTER_DEFAULT steps of invulnerability, which blocks further
						// hits from the same swing.
						if( charScript.life > 0 )
						{
							charScript.life --;
						}

						Debug.Log( string.Format( "攻撃！: {0},{1},{2}", v2.x, v2.y, charScript.life ) );
		
						// ダメージ：ヒット大音量
						if( ( charScript.m_damageCounter == 0 ) && ( m_audioSources != null ) && ( m_audioSources.Length > 2 ) )
						{
							m_audioSources[ (int)eSoundID.Hit ].PlayOneShot( m_audioSources[(int)eSoundID.Hit].clip );
						}

						// 攻撃で無敵状態を作る
						charScript.m_damageCounter = DAMAGECOUNTER_DEFAULT;

						return true;
					}
				}
			}
		}

		return false;
	}

	private SpriteRenderer sr;

	/// <summary>
	/// Starts true, so the first step counts as grounded until CheckCollision finds no floor.
	/// </summary>
	private bool m_hitGround = true;				// キャラクタＯは足場がある上に座っている場合真
	/// <summary>
	/// Both wall flags also start true, which makes the first ground target speed zero.
	/// </summary>
	private bool m_hitWall_left = true;				// キャラクタＯの左側に壁がある場合真
	private bool m_hitWall_right = true;				// キャラクタＯの右側に壁がある場合真

	private eSpriteIndex _spriteIndex = eSpriteIndex.STAND_RIGHT;
	/// <summary>
	/// The setter reloads the sprite right away, even when the same value is assigned again.
	/// </summary>
	public eSpriteIndex SpriteIndex
	{
		set
		{
			_spriteIndex = value;
			UpdateSprite();
		}

		get
		{
			return _spriteIndex;
		}
	}

	/// <summary>
	/// Fetches the renderer lazily for callers that run before Start and applies the current sprite
	/// index.
	/// </summary>
	public SpriteRenderer GetSpriteRenderer()
	{
		if( sr == null )
		{
			sr = GetComponent<SpriteRenderer>();
			UpdateSprite();
		}
		return sr;
	}
	private void UpdateSprite()
	{
		// Loads every sprite under img/char/ plus spriteBaseName on each call and picks the one
		// named base_number; with no match, or before the renderer is cached, the shown sprite
		// stays as it is.
		Sprite[] sprites = Resources.LoadAll<Sprite>("img/char/" + spriteBaseName);

		if( sprites == null )
		{
			return;
		}

		int check_index = (int)_spriteIndex;
		Sprite targetSprite = System.Array.Find( sprites, delegate( Sprite sprite ) {
			return sprite.name.Equals( spriteBaseName + "_" + check_index );
		} );

		if( ( targetSprite != null ) && ( sr != null ) )
		{
			sr.sprite = targetSprite;
		}
	}

	public GameObject objAttackLeft;
	public GameObject objAttackRight;

	/// <summary>
	/// Field switching needs it: the edge checks and the fade sequence are skipped while it is
	/// null.
	/// </summary>
	public GameObject objCamera;		// カメラオブジェクト

	private bool requestResetCurrentField;	// 現在の画面の再開始要求
	private bool requestSwitchToNextField;	// 画面切り替え中：次の画面への移行要求
	private bool requestSwitchToBeforeField;	// 画面切り替え中：前の画面への移行要求

	/// <summary>
	/// True from the end of a switch until the fade-in finishes; physics and animation are skipped
	/// meanwhile, but the transform still follows m_pos_float.
	/// </summary>
	private bool processSwitchToField;		// 画面切り替え中

	public GameObject objCanvasMenu;		// メニュー画面
	public GameObject objMenuButton;		// メニューボタン

	/// <summary>
	/// Input is read only when this is also Main.MainCharacter and Main.DisableCharacterControl is
	/// off.
	/// </summary>
	public bool controllable = false;			// 操作可能キャラクタ
	public bool enableOutOfScreen = false;		// 画面外演算継続

	private int m_standCounter = 0;					// 待機時のカウンタ

	/// <summary>
	/// Target ground velocity written by Update: ±1.0 walking, ±1.6 running, 0 to stop.
	/// </summary>
	private float m_speed;					// 移動命令（負が左、正が右）
	/// <summary>
	/// Shared by the walk, jump and attack animations and reset to 0 when an attack starts.
	/// </summary>
	private float m_aniposition;			// X操作中のアニメーション位置
	private bool m_jumpcmd = false;			// ジャンプ命令中：コントローラから毎フレーム参照
	private bool m_jumpcmd_last = false;	// ジャンプ命令中を低減する用
	private int m_jumpcmdcounter = 0;		// ジャンプキー押しっぱなし継続フレーム数
	private bool m_fallcmd = false;			// 下抜け命令あり：コントローラから毎フレーム参照
	private bool m_attack = false;			// 攻撃命令中
	private bool m_attackcmd = false;		// 攻撃命令：コントローラから毎フレーム参照
	private bool m_attackcmd_last = false;	// リトリガ防止用のフリップフロップ

	private bool m_runmode = false;			// ランニング命令中
	private int m_runmodecounter = 0;		// チャタリング防止用カウンタ

	private bool m_talkcmd = false;			// 話しかけ命令：コントローラから毎フレーム参照
	private bool m_talkcmd_last = false;	// 押しっぱなしで動作しないようにする

	private bool m_runDirChange = false;	// ランニングモード中に方向転換している

	private bool m_jumpleft = false;		// ジャンプ中左方向移動
	private bool m_jumpright = false;		// ジャンプ中右方向移動

	private int m_eyeCounter = 0;			// 瞬きカウンタ

	/// <summary>
	/// Steps of invulnerability left: 60 after enemy contact, DAMAGECOUNTER_DEFAULT after an attack
	/// hit, counted down in FixedUpdate.
	/// </summary>
	private int m_damageCounter = 0;			// ダメージカウンタ
	private bool m_damageSprite = false;	// 被ダメージ時の表示に変更中

	private AudioSource[] m_audioSources;	// 効果音

	/// <summary>
	/// Queued when the main character talks to this one; null makes this character silent.
	/// </summary>
	public MessageObject characterMessage;
}
