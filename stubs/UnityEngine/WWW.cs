// Stand-in for Unity's WWW: a real HTTP GET (HttpClient, which honours http_proxy) that never holds
// up the frames.
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		static HttpClient client;
		Task<byte[]> request;

		public WWW(string url)
		{
			if (client == null)
				client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
			request = client.GetByteArrayAsync(url);
		}

		public bool isDone { get { return request.IsCompleted; } }

		public byte[] bytes
		{
			get { return isDone && !request.IsFaulted && !request.IsCanceled ? request.Result : new byte[0]; }
		}

		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

		/// <summary>
		/// The texture takes the PNG's size, read from its header.
		/// </summary>
		public void LoadImageIntoTexture(Texture2D texture)
		{
			byte[] b = bytes;
			if (b.Length < 24 || b[1] != 'P' || b[2] != 'N' || b[3] != 'G')
				return;
			texture.width = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
			texture.height = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
		}

		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
	}
}
