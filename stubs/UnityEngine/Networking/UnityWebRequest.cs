// Stand-in for UnityEngine.Networking: web requests that read file:// URLs (and plain paths) and decode audio and images; http(s) fails as on a machine offline.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

		public string url { get; }
		public DownloadHandler downloadHandler { get; }
		public Result result { get; private set; }
		public string error { get; private set; }
		public bool isDone { get; private set; }
		public bool isNetworkError => result == Result.ConnectionError;
		public bool isHttpError => result == Result.ProtocolError;

		public UnityWebRequest(string url, DownloadHandler handler) { this.url = url; downloadHandler = handler; }

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, new DownloadHandler());

		// The work is done at once: the returned operation is already complete.
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			var op = new UnityWebRequestAsyncOperation();
			if (!isDone)
			{
				Uri uri = Uri.TryCreate(url, UriKind.Absolute, out Uri u) ? u : new Uri(Path.GetFullPath(url));
				if (!uri.IsFile) Fail(Result.ConnectionError, "Cannot connect to destination host");
				else if (!File.Exists(uri.LocalPath)) Fail(Result.ConnectionError, "Cannot connect to destination host: no file " + uri.LocalPath);
				else
				{
					byte[] data = File.ReadAllBytes(uri.LocalPath);
					error = downloadHandler?.Receive(data, Path.GetFileNameWithoutExtension(uri.LocalPath));
					result = error == null ? Result.Success : Result.DataProcessingError;
				}
				isDone = true;
			}
			op.Complete();
			return op;
		}

		void Fail(Result r, string message) { result = r; error = message; }

		public void Abort()
		{
			if (!isDone) { Fail(Result.ConnectionError, "Request aborted"); isDone = true; }
		}

		public void Dispose() { }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		// The request completes within SendWebRequest; a handler added after completion runs at once, as Unity does for late handlers.
		public new event Action<AsyncOperation> completed
		{
			add { if (isDone) value(this); else base.completed += value; }
			remove => base.completed -= value;
		}
	}

	public class DownloadHandler : IDisposable
	{
		public byte[] data { get; private set; }
		public string text => data == null ? "" : Encoding.UTF8.GetString(data);

		// Takes the bytes received; returns an error message when they cannot be processed.
		internal virtual string Receive(byte[] bytes, string name) { data = bytes; return null; }

		public void Dispose() { }
	}

	public class DownloadHandlerAudioClip : DownloadHandler
	{
		public AudioClip audioClip { get; private set; }
		public bool streamAudio { get; set; }

		public DownloadHandlerAudioClip(string url, AudioType audioType) { }

		// Undecodable bytes give an empty clip (length 0), as Unity does.
		internal override string Receive(byte[] bytes, string name)
		{
			base.Receive(bytes, name);
			audioClip = AudioDecoder.Decode(bytes, name);
			if (audioClip != null) return null;
			audioClip = AudioClip.Create(name, 0, 1, 44100, false);
			return "Failed to decode audio " + name;
		}

		public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
	}

	public class DownloadHandlerTexture : DownloadHandler
	{
		Texture2D texture;

		internal override string Receive(byte[] bytes, string name)
		{
			base.Receive(bytes, name);
			var tex = new Texture2D(2, 2) { name = name };
			if (!tex.LoadImage(bytes)) return "Failed to decode image " + name;
			texture = tex;
			return null;
		}

		public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
	}

	public static class UnityWebRequestMultimedia
	{
		public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, new DownloadHandlerAudioClip(uri, audioType));
	}

	public static class UnityWebRequestTexture
	{
		public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, new DownloadHandlerTexture());
	}
}
