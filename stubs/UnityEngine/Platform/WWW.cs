// Stand-in for the Unity engine's WWW: file:// read from disk, http(s) to this machine (127.0.0.1, localhost) over real sockets (engine API used by src/; not the engine's code).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { UseProxy = false });

		readonly string m_url;
		byte[] m_bytes = new byte[0];
		string m_error;
		volatile bool m_done;
		Task m_task;
		bool m_bundleRead;
		AssetBundle m_bundle;

		public WWW(string url) : this(url, null, null)
		{
		}

		// With post data the request is a POST, otherwise a GET.
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_url = url;
			Uri uri;
			if (url.StartsWith("file://"))
			{
				string path = url.Substring("file://".Length);
				if (File.Exists(path))
				{
					m_bytes = File.ReadAllBytes(path);
				}
				else
				{
					m_error = "Couldn't open file " + path;
				}
				m_done = true;
			}
			else if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !uri.IsLoopback)
			{
				m_error = "Cannot resolve destination host";
				m_done = true;
			}
			else if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				m_error = "Cannot connect to destination host";
				m_done = true;
			}
			else
			{
				m_task = Task.Run(() => Send(postData, headers));
			}
		}

		async Task Send(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, m_url);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
				{
					foreach (KeyValuePair<string, string> header in headers)
					{
						if (request.Content != null && header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
						{
							request.Content.Headers.Remove(header.Key);
							request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
						}
						else
						{
							request.Headers.TryAddWithoutValidation(header.Key, header.Value);
						}
					}
				}
				HttpResponseMessage response = await s_client.SendAsync(request);
				m_bytes = await response.Content.ReadAsByteArrayAsync();
				if (!response.IsSuccessStatusCode)
				{
					m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception)
			{
				m_error = "Cannot connect to destination host";
			}
			m_done = true;
		}

		// The simulated clock runs far ahead of real time, so a frame that asks waits for the answer (up to 10 s).
		public override bool keepWaiting
		{
			get
			{
				if (!m_done)
				{
					m_task.Wait(TimeSpan.FromSeconds(10));
				}
				return !m_done;
			}
		}

		// Null while there is no error.
		public string error
		{
			get { return m_done ? m_error : null; }
		}

		public string text
		{
			get { return m_done ? Encoding.UTF8.GetString(m_bytes) : ""; }
		}

		// Read once from the downloaded data, as the engine does.
		public AssetBundle assetBundle
		{
			get
			{
				if (m_done && !m_bundleRead)
				{
					m_bundleRead = true;
					m_bundle = m_error == null ? AssetBundle.FromBytes(m_bytes, m_url) : null;
				}
				return m_bundle;
			}
		}

		// Textures are blank placeholders: a PNG only gives the texture its size.
		public void LoadImageIntoTexture(Texture2D texture)
		{
			if (m_bytes.Length >= 24 && m_bytes[1] == 'P' && m_bytes[2] == 'N' && m_bytes[3] == 'G')
			{
				texture.width = m_bytes[16] << 24 | m_bytes[17] << 16 | m_bytes[18] << 8 | m_bytes[19];
				texture.height = m_bytes[20] << 24 | m_bytes[21] << 16 | m_bytes[22] << 8 | m_bytes[23];
			}
		}
	}
}
