using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Loads one text file from a URL on a coroutine run by the owner; check IsDone or listen to
/// OperationComplete, then read GetResult and HasError.
/// </summary>
public class WebTextLoader
{
    public event System.EventHandler OperationComplete;

    private MonoBehaviour m_owner;
    private string m_result = "";
    private bool m_hasError = false;
    private bool m_isDone = false;

    //--------------------------------------------
    // Initializes a new instance of the <see cref="WebTextLoader"/> class.
    //
    // 引数指定のコンストラクタ
    // Constructor with arguments
    //--------------------------------------------
    public WebTextLoader(MonoBehaviour owner)
    {
        // The owner runs the coroutine, so the load stops if the owner is disabled or destroyed
        // before it finishes.
        m_owner = owner;
    }

    //--------------------------------------------
    // Gets the has error.
    // 取得：エラー発生
    // Get: Error raised
    //--------------------------------------------
    public bool HasError
    {
        get
        {
            return m_hasError;
        }
    }

    //--------------------------------------------
    // Gets a value indicating whether this instance is done.
    // 取得：処理中
    // Get: processing...
    //--------------------------------------------
    public bool IsDone
    {
        get
        {
            return m_isDone;
        }
    }

    //--------------------------------------------
    // Gets the result.
    // 取得：結果
    // Get: Result
    //--------------------------------------------
    public string GetResult()
    {
        return m_result;
    }

    //--------------------------------------------
    // Loads the file.
    // Webからファイルを読み込む。
    // Read files from Web
    //--------------------------------------------
    public void LoadFile(string path)
    {
        LoadWebTest(path);
    }

    //--------------------------------------------
    // Loads the web test.
    // Webからのテキスト読込
    // Text reading from Web
    //--------------------------------------------
    private void LoadWebTest(string path)
    {
        // Returns right away; the result is ready only once IsDone is true.
        m_owner.StartCoroutine(LoadWebTestPart(path));
    }

    //--------------------------------------------
    // Loads the web test part.
    //--------------------------------------------
    private IEnumerator LoadWebTestPart(string path)
    {
        UnityWebRequest www = UnityWebRequest.Get(path);
        yield return www.SendWebRequest();
        // Only network errors are flagged; any other response keeps HasError false and its body is
        // stored as the result.
        if (www.isNetworkError)
        {
            m_hasError = true;
            Debug.Log(www.error);
        }
        else
        {
            // Trimmed so spaces and line breaks at either end are not part of the result.
            m_result = www.downloadHandler.text.Trim();
        }
        // Set before the event is raised, so handlers already see IsDone as true.
        m_isDone = true;

        //-------------------
        // イベント：完了
        // Event: Complete 
        //-------------------
        OperationComplete?.Invoke(this, new System.EventArgs());
    }
}
