/*
 * Resolves a background-music file from a base name and loads it into an AudioSource, optionally
 * playing it. LoadFile searches several folders in turn, trying .wav, then .ogg, then .mp3 in
 * each. If a file is found, a coroutine hosted on the owner MonoBehaviour given to the constructor
 * loads it asynchronously. Otherwise LoadFile finishes at once. Either way each call resets
 * HasError and IsDone, sets IsDone to true when done, and then raises OperationComplete. The
 * autoplay flag and both status flags are instance fields, so a second LoadFile during a pending
 * load overwrites them.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class AudioFileLoader {
	private MonoBehaviour m_owner = null;
	private bool m_hasError = false;
	private bool m_isDone = false;
	/// <summary>
	/// Kept in a field because the coroutine reads it after LoadFile has already returned.
	/// </summary>
	private bool m_autoPlay = false;

	public AudioFileLoader(MonoBehaviour owner) {
		// MonoBehaviourをオーナー(依頼元)として保持しておく
		m_owner = owner;
	}

	public bool HasError {
		get { return m_hasError; }
	}

	public bool IsDone {
		get { return m_isDone; }
	}

	/// <summary>読み込みが終了した時のイベント</summary>
	public event EventHandler OperationComplete = null;

	public void LoadFile(AudioSource audioSource, string filename, bool autoPlay = false) {
		// Only the base name survives, so a folder or extension in filename is dropped;
		// "music/title.mp3" is searched as "title.wav" first.
		string shortname = Path.GetFileNameWithoutExtension(filename);
		m_autoPlay = autoPlay;

		m_hasError = false;
		m_isDone = false;

		// Each later check runs only while the current path is missing, so audioType always
		// matches the last path tried.
		string path = Path.Combine(Application.persistentDataPath, "BGM/" + shortname + ".wav");
		AudioType audioType = AudioType.WAV;
		if (!File.Exists(path)) {
			path = Path.Combine(Application.persistentDataPath, "BGM/" + shortname + ".ogg");
			audioType = AudioType.OGGVORBIS;
		}
		if (!File.Exists(path)) {
			path = Path.Combine(Application.persistentDataPath, "BGM/" + shortname + ".mp3");
			audioType = AudioType.MPEG;
		}

		if (!File.Exists(path)) {
			// Root used off Android, or when either Java call returns null.
			string externalpath = "/storage/emulated/0";
			// The Java classes exist only on Android; elsewhere creating one throws.
			if (Application.platform == RuntimePlatform.Android) {
				using (AndroidJavaClass envClass = new AndroidJavaClass("android.os.Environment")) {
					if (envClass != null) {
						using (AndroidJavaObject extStorage = envClass.CallStatic<AndroidJavaObject>("getExternalStorageDirectory")) {
							if (extStorage != null) {
								externalpath = extStorage.Call<string>("toString");
							}
						}
					}
				}
			}

			// Same three-extension search under a fixed package folder beneath the external
			// storage root.
			path = Path.Combine(externalpath, "Android/data/jp.velnotix.MOROHA_RUNGAME/files/BGM/" + shortname + ".wav");
			audioType = AudioType.WAV;
			if (!File.Exists(path)) {
				path = Path.Combine(externalpath, "Android/data/jp.velnotix.MOROHA_RUNGAME/files/BGM/" + shortname + ".ogg");
				audioType = AudioType.OGGVORBIS;
			}
			if (!File.Exists(path)) {
				path = Path.Combine(externalpath, "Android/data/jp.velnotix.MOROHA_RUNGAME/files/BGM/" + shortname + ".mp3");
				audioType = AudioType.MPEG;
			}
		}

		if (!File.Exists(path)) {
			// "../BGM" resolves to a BGM folder one level above Application.dataPath.
			path = Path.Combine(Application.dataPath, "../BGM/" + shortname + ".wav");
			audioType = AudioType.WAV;
		}
		if (!File.Exists(path)) {
			path = Path.Combine(Application.dataPath, "../BGM/" + shortname + ".ogg");
			audioType = AudioType.OGGVORBIS;
		}
		if (!File.Exists(path)) {
			path = Path.Combine(Application.dataPath, "../BGM/" + shortname + ".mp3");
			audioType = AudioType.MPEG;
		}

		if (File.Exists(path)) {
			LoadAndPlayAudioClip(audioSource, path, audioType);
		} else {
			// No file found: a clip already set is played, and with none the load has failed.
			if (audioSource.clip == null) {
				m_hasError = true;
			} else if (m_autoPlay) {
				audioSource.Play();
			}
			// Set before the event is raised so that listeners already see IsDone as true.
			m_isDone = true;

			// 読み込み終了では無いが、とりあえず終了した事にして処理を進める
			if (OperationComplete != null) {
				OperationComplete(this, new EventArgs());
			}
		}
	}

	/// <summary>音声ファイルを読み込んで再生</summary>
	/// <param name='audioSource'>音声の再生先クラス</param>
	/// <param name='path'>音声ファイルの入っているパス</param>
	/// <param name='audioType'>音声の種類（拡張子によって変わる）</param>
	private void LoadAndPlayAudioClip(AudioSource audioSource, string path, AudioType audioType) {
		// コルーチンを開始させる
		// （MonoBehaviourが無い場合はコルーチンが呼び出せない）
		m_owner.StartCoroutine(LoadAndPlayAudioClipPart(audioSource, path, audioType));
	}

	/// <summary>音声ファイルを非同期で読み込む</summary>
	/// <returns>IEnumerator interface</returns>
	/// <param name='audioSource'>音声の再生先クラス</param>
	/// <param name='path'>音声ファイルの入っているパス</param>
	/// <param name='audioType'>音声の種類（拡張子によって変わる）</param>
	private IEnumerator LoadAndPlayAudioClipPart(AudioSource audioSource, string path, AudioType audioType) {
		// ネットワークから取得する場合はhttp://
		// ローカルから取得する場合はfile://
		UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip((path.Substring(0,7)=="http://" || path.Substring(0,8)=="https://"? path : "file://" + path),audioType);
		// ダウンロードが終了するまで待機する
		yield return www.SendWebRequest();

		// Here only network failures set HasError. The event fires either way, so listeners must
		// check HasError.
		if (www.isNetworkError) {
			m_hasError = true;
			Debug.Log(www.error);
		} else {
			// 取得した音声を再生する（非同期なので再生中に読み込んでいる感じ）
			audioSource.clip = DownloadHandlerAudioClip.GetContent(www);
			if (m_autoPlay)
				audioSource.Play();
		}
		// The clip has already been taken from the handler, so the request can be released here.
		www.Dispose();

		// 読み込み終了
		m_isDone = true;

		// 外部クラスにイベント通知する
		if (OperationComplete != null) {
			// Raised after IsDone is set, on both the error and the success path.
			OperationComplete(this, new EventArgs());
		}
	}
}
