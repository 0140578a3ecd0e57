// Stand-in for Unity's audio (AudioSource, AudioClip) and web requests (UnityEngine.Networking):
// requests read local files or go over System.Net.Http; sound output is a device, so clips are
// only named after their file; music keeps isPlaying and one-shot plays are recorded.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum AudioType
	{
		WAV,
		OGGVORBIS,
		MPEG,
	}

	public class AudioClip : Object
	{
		public AudioClip(string name)
		{
			this.name = name;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool isPlaying { get; private set; }

		public void Play()
		{
			// isPlaying turns true whenever a clip is set and never turns false again here,
			// whereas Unity clears it once a non-looping clip ends.
			isPlaying = clip != null;
		}

		public void PlayOneShot(AudioClip oneShot)
		{
			if (oneShot != null)
			{
				Engine.s_playedClips.Add(oneShot.name);
			}
		}
	}
}

namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal Task m_task;

		public override bool isDone
		{
			get { return m_task.IsCompleted; }
		}
	}

	public class DownloadHandler
	{
		public string text { get; internal set; }
	}

	public class DownloadHandlerAudioClip : DownloadHandler
	{
		internal AudioClip m_clip;

		public static AudioClip GetContent(UnityWebRequest www)
		{
			return ((DownloadHandlerAudioClip)www.downloadHandler).m_clip;
		}
	}

	public class UnityWebRequest : IDisposable
	{
		private static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		private readonly string m_url;

		public DownloadHandler downloadHandler { get; private set; }
		public bool isNetworkError { get; private set; }
		public string error { get; private set; }

		private UnityWebRequest(string url, DownloadHandler handler)
		{
			m_url = url;
			downloadHandler = handler;
		}

		public static UnityWebRequest Get(string url)
		{
			return new UnityWebRequest(url, new DownloadHandler());
		}

		internal static UnityWebRequest GetAudio(string url)
		{
			return new UnityWebRequest(url, new DownloadHandlerAudioClip());
		}

		// file:// や素のパスはファイルを読み、http/https は実際に要求する。失敗はすべてネットワークエラー
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			return new UnityWebRequestAsyncOperation { m_task = Task.Run(async () =>
			{
				try
				{
					bool web = m_url.StartsWith("http://") || m_url.StartsWith("https://");
					string path = m_url.StartsWith("file://") ? m_url.Substring(7) : m_url;
					// HTTP のエラー応答は通信エラーではなく、本文がそのまま結果になる
					downloadHandler.text = web ? await (await s_client.GetAsync(m_url)).Content.ReadAsStringAsync() : File.ReadAllText(path);
					if (downloadHandler is DownloadHandlerAudioClip audio)
					{
						// 名前はファイルのパス（作業フォルダからの相対）
						audio.m_clip = new AudioClip(web ? Path.GetFileName(path) : Path.GetRelativePath(Directory.GetCurrentDirectory(), path));
					}
				}
				catch (Exception e)
				{
					isNetworkError = true;
					error = e.Message;
				}
			}) };
		}

		[Obsolete("Use SendWebRequest")]
		public UnityWebRequestAsyncOperation Send()
		{
			return SendWebRequest();
		}

		// 読んだ文字列しか持たないので、放すものは無い
		public void Dispose()
		{
		}
	}

	public static class UnityWebRequestMultimedia
	{
		public static UnityWebRequest GetAudioClip(string url, AudioType audioType)
		{
			// audioType is ignored; Unity uses it to choose how to decode the download, while this
			// stub only names a clip after the file.
			return UnityWebRequest.GetAudio(url);
		}
	}
}
