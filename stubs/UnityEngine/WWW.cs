// Stand-in for Unity's WWW: real HTTP (HttpClient) and file:// reads in the background, polled by the frame loop.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient http = new HttpClient();
		readonly Task<byte[]> task;
		AssetBundle bundle;

		public WWW(string url) : this(url, null) { }
		public WWW(string url, byte[] postData)
		{
			this.url = url;
			task = Task.Run(async () =>
			{
				if (url.StartsWith("file://")) return File.ReadAllBytes(new Uri(url).LocalPath);
				using (HttpResponseMessage r = postData == null ? await http.GetAsync(url) : await http.PostAsync(url, new ByteArrayContent(postData)))
				{
					r.EnsureSuccessStatusCode();
					return await r.Content.ReadAsByteArrayAsync();
				}
			});
		}

		public string url { get; private set; }
		public bool isDone { get { return task.IsCompleted; } }
		public string error { get { return task.IsFaulted ? task.Exception.GetBaseException().Message : null; } }
		public byte[] bytes { get { return task.IsCompletedSuccessfully ? task.Result : new byte[0]; } }
		/// <summary>
		/// Each read builds a new 1×1 texture named after the URL and ignores the downloaded bytes,
		/// unlike Unity, which decodes the image data.
		/// </summary>
		public Texture2D texture { get { return new Texture2D(1, 1) { name = Path.GetFileNameWithoutExtension(url) }; } }
		public AssetBundle assetBundle { get { return bundle ?? (bundle = new AssetBundle { name = Path.GetFileNameWithoutExtension(url) }); } }
		public void Dispose() { }
	}
}
