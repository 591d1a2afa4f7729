// Stand-in for a SharePoint server, used for tests and examples: the HTTP listener, its routing and
// the public API that tests use to start and stop it (Lists.cs holds the state and its seeding API).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SharePointStandIn {
	/// <summary>How the server authenticates requests.</summary>
	public enum AuthMode { None, Basic, Digest, Ntlm, Negotiate }

	/// <summary>
	/// An in-memory stand-in for a SharePoint site: serves _vti_bin/Lists.asmx under any site path and
	/// the attachment URLs it hands out, on http://127.0.0.1:PORT/.
	/// </summary>
	public sealed partial class SharePointServer : IDisposable {
		private const string ListsPath = "_vti_bin/lists.asmx";
		private readonly HttpListener listener = new HttpListener();
		private readonly Authenticator auth;
		private readonly string user;
		private Thread thread;
		private AuthMode authMode;

		public SharePointServer(int port, string user, string password) {
			Port = port;
			auth = new Authenticator(user, password);
			this.user = user;
			AuthMode = AuthMode.Negotiate;
			listener.Prefixes.Add(Url);
		}

		public int Port { get; private set; }
		/// <summary>The site URL, http://127.0.0.1:PORT/ .</summary>
		public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }
		/// <summary>Negotiate (the default) offers and accepts both Negotiate and NTLM, as an integrated-authentication server does.</summary>
		public AuthMode AuthMode {
			get { return authMode; }
			set {
				authMode = value;
				auth.Reset();
			}
		}

		/// <summary>A TCP port that is free on 127.0.0.1 at the time of the call.</summary>
		public static int FreePort() {
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public void Start() {
			listener.Start();
			thread = new Thread(Listen);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop() {
			if (listener.IsListening) {
				listener.Stop();
			}
			if (thread != null) {
				thread.Join(5000);
				thread = null;
			}
		}

		public void Dispose() {
			Stop();
			listener.Close();
		}

		//serving
		private void Listen() {
			while (listener.IsListening) {
				HttpListenerContext context;
				try {
					context = listener.GetContext();
				} catch (Exception) {
					return;
				}
				ThreadPool.QueueUserWorkItem(Serve, context);
			}
		}

		private void Serve(object state) {
			HttpListenerContext context = (HttpListenerContext)state;
			HttpListenerRequest request = context.Request;
			try {
				byte[] body = ReadAll(request.InputStream);
				string[] challenges = auth.Check(request, AuthMode);
				if (challenges != null) {
					Send(context, 401, "text/html", Encoding.ASCII.GetBytes("<html><body>401 UNAUTHORIZED</body></html>"), challenges);
					return;
				}
				string path = request.Url.AbsolutePath;
				string site = request.Url.GetLeftPart(UriPartial.Authority);
				if (request.HttpMethod == "POST" && path.EndsWith("/" + ListsPath, StringComparison.OrdinalIgnoreCase)) {
					int status;
					string xml = HandleSoap(body, request.Headers["SOAPAction"], site + path.Substring(0, path.Length - ListsPath.Length), out status);
					Send(context, status, "text/xml; charset=utf-8", new UTF8Encoding(false).GetBytes(xml), null);
					return;
				}
				byte[] file = request.HttpMethod == "GET" ? AttachmentByPath(Uri.UnescapeDataString(path)) : null;
				if (file != null) {
					Send(context, 200, "application/octet-stream", file, null);
				} else {
					Send(context, 404, "text/html", Encoding.ASCII.GetBytes("<html><body>404 NOT FOUND</body></html>"), null);
				}
			} catch (Exception e) {
				try {
					Send(context, 500, "text/plain", Encoding.UTF8.GetBytes(e.ToString()), null);
				} catch (Exception) {
				}
			}
		}

		private static byte[] ReadAll(Stream input) {
			MemoryStream bytes = new MemoryStream();
			input.CopyTo(bytes);
			return bytes.ToArray();
		}

		private static void Send(HttpListenerContext context, int status, string contentType, byte[] body, string[] challenges) {
			HttpListenerResponse response = context.Response;
			response.StatusCode = status;
			response.ContentType = contentType;
			if (challenges != null) {
				foreach (string challenge in challenges) {
					response.AppendHeader("WWW-Authenticate", challenge);
				}
			}
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
		}
	}
}
