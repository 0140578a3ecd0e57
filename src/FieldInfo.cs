using UnityEngine;

/// <summary>
/// Describes one stage: linked stages, child layers, bounds and settings. CameraScript clamps to
/// the offsets plus fieldWidth and fieldHeight, where zero means no upper limit.
/// </summary>
public class FieldInfo : MonoBehaviour {

	public GameObject   nextField;				// 次のフィールドオブジェクト
	public GameObject   beforeField;			// 前のフィールドオブジェクト
	public eFieldID     fieldId;                // フィールド種別(ID)
    public int          nextFieldJumpOfsX;      // 次のフィールドジャンプオフセットX
    public int          nextFieldJumpOfsY;      // 次のフィールドジャンプオフセットY
    public int          beforeFieldJumpOfsX;    // 戻るフィールドジャンプオフセットX
    public int          beforeFieldJumpOfsY;    // 戻るフィールドジャンプオフセットY
	
	// フィールドオブジェクトへの参照
	public GameObject tilemapFGND;				// 前面タイルマップ
	public GameObject tilemap;					// タイルマップ
	public GameObject tilemapBGND;				// 背景タイルマップ	
	public GameObject background;				// 背景	
	public GameObject enemies;					// 敵・オブジェクト用親オブジェクト

	// フィールドサイズ
	public int fieldWidth;
	public int fieldHeight;
	public int fieldOffsetX;
	public int fieldOffsetY;

	// フィールド名
	public string fieldName = "";

	// フィールド残り時間補正値
	public int fieldTimeExtension = 20;

	// フィールド遷移位置自動調整フラグ
	public bool useNextFieldAutoOffset = true;
	public bool useBeforeFieldAutoOffset = true;

	// フィールド内オブジェクト参照設定メソッド
	public void FindObjects() {
		// Looks up direct children by exact name; a missing child leaves that field's current
		// value unchanged.
		Transform objTrans;
		
		// 前面タイルマップ <TilemapFGND>
		objTrans = this.transform.Find("TilemapFGND");
		if (objTrans != null) {
			tilemapFGND = objTrans.gameObject;
		}
		
		// タイルマップ <Tilemap>
		objTrans = this.transform.Find("Tilemap");
		if (objTrans != null) {
			tilemap = objTrans.gameObject;
		}

		// 背景タイルマップ <TilemapBGND>
		objTrans = this.transform.Find("TilemapBGND");
		if (objTrans != null) {
			tilemapBGND = objTrans.gameObject;
		}

		// 背景 <Background>
		objTrans = this.transform.Find("Background");
		if (objTrans != null) {
			background = objTrans.gameObject;
		}

		// 敵・オブジェクト <Enemies>
		objTrans = this.transform.Find("Enemies");
		if (objTrans != null) {
			enemies = objTrans.gameObject;
		}
	}

	// フィールドID列挙型
	public enum eFieldID {
		Default = 0,
		GoGyou = 1,
		CountStop = 2,
		Goal = 3,
	}
	
	// Initialization

	// Use this for initialization
	void Start () {
		// Found children replace references set in the inspector.
		FindObjects();
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
