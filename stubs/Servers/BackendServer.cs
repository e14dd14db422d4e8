// Stand-in for the game's own servers, both behind one plain HTTP listener on 127.0.0.1: the backend
// (config BackendUrl, api 100) and the Amazon backend (config AmazonBackendUrl, api 101). Each request
// is kept, with its answer, for tests to read; the answers of the methods are in Backends.cs. Not the
// servers' code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace SynoRo.Servers
{
	public sealed partial class BackendServer : IDisposable
	{
		// The port of the URLs in the shipped AppConfig.
		public const int DefaultPort = 18080;

		readonly TcpListener m_listener;
		readonly List<Request> m_received = new List<Request>();

		// Port 0 takes any free port.
		public BackendServer(int port = DefaultPort)
		{
			m_listener = new TcpListener(IPAddress.Loopback, port);
			m_listener.Start();
			Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
			Task.Run(AcceptLoop);
		}

		public int Port { get; }

		public string BackendUrl
		{
			get { return "http://127.0.0.1:" + Port + "/backend"; }
		}

		public string AmazonBackendUrl
		{
			get { return "http://127.0.0.1:" + Port + "/amazon"; }
		}

		// Every request received, oldest first.
		public List<Request> Received
		{
			get
			{
				lock (m_received)
				{
					return new List<Request>(m_received);
				}
			}
		}

		// The last call of that method, or null.
		public Request LastCall(string method)
		{
			return Received.FindLast(r => r.Method == method);
		}

		// The server goes down: later calls cannot connect.
		public void Dispose()
		{
			m_listener.Stop();
		}

		async Task AcceptLoop()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = await m_listener.AcceptTcpClientAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => Serve(client));
			}
		}

		// One request a connection: HTTP/1.1 with a Content-Length body, answered with Connection: close.
		void Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					MemoryStream read = new MemoryStream();
					byte[] buffer = new byte[8192];
					int headerEnd;
					while ((headerEnd = IndexOf(read.GetBuffer(), (int)read.Length, "\r\n\r\n")) < 0)
					{
						int n = stream.Read(buffer, 0, buffer.Length);
						if (n == 0)
						{
							return;
						}
						read.Write(buffer, 0, n);
					}
					string[] lines = Encoding.ASCII.GetString(read.GetBuffer(), 0, headerEnd).Split("\r\n");
					Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					for (int i = 1; i < lines.Length; i++)
					{
						int colon = lines[i].IndexOf(':');
						headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
					}
					string length;
					int bodyLength = headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0;
					while (read.Length < headerEnd + 4 + bodyLength)
					{
						int n = stream.Read(buffer, 0, buffer.Length);
						if (n == 0)
						{
							return;
						}
						read.Write(buffer, 0, n);
					}
					string[] requestLine = lines[0].Split(' ');
					Request request = new Request(requestLine[0], requestLine[1], headers, Encoding.UTF8.GetString(read.GetBuffer(), headerEnd + 4, bodyLength));
					Answer(request);
					lock (m_received)
					{
						m_received.Add(request);
					}
					byte[] body = Encoding.UTF8.GetBytes(request.Response);
					byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + request.HttpStatus + " " + Reason(request.HttpStatus) + "\r\nContent-Type: application/json\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
					stream.Write(head, 0, head.Length);
					stream.Write(body, 0, body.Length);
				}
				catch (IOException)
				{
				}
			}
		}

		static int IndexOf(byte[] bytes, int count, string text)
		{
			for (int i = 0; i + text.Length <= count; i++)
			{
				int j = 0;
				while (j < text.Length && bytes[i + j] == text[j])
				{
					j++;
				}
				if (j == text.Length)
				{
					return i;
				}
			}
			return -1;
		}

		static string Reason(int status)
		{
			switch (status)
			{
				case 200: return "OK";
				case 400: return "Bad Request";
				case 403: return "Forbidden";
				case 404: return "Not Found";
				default: return "Method Not Allowed";
			}
		}
	}

	// One request as the server received it, and its answer.
	public sealed class Request
	{
		public readonly string HttpMethod;
		public readonly string Path;
		public readonly IReadOnlyDictionary<string, string> Headers;
		public readonly string Body;
		// The body as a JSON object, or null when it is not one.
		public readonly JsonObject Parameters;
		// "backend" or "amazon", the api version and the method, from the path /<service>/<version>/<method>.
		public readonly string Service;
		public readonly string ApiVersion;
		public readonly string Method;
		public int HttpStatus { get; internal set; }
		public string Response { get; internal set; }

		internal Request(string httpMethod, string path, IReadOnlyDictionary<string, string> headers, string body)
		{
			HttpMethod = httpMethod;
			Path = path;
			Headers = headers;
			Body = body;
			try
			{
				Parameters = JsonNode.Parse(body) as JsonObject;
			}
			catch (Exception)
			{
			}
			string[] parts = path.Split('/');
			if (parts.Length == 4)
			{
				Service = parts[1];
				ApiVersion = parts[2];
				Method = parts[3];
			}
		}
	}
}
