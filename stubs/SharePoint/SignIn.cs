// Stand-in for a SharePoint server, used for tests: SharePoint Online's sign-in. SignInService stands in for the
// online security token service (a WS-Trust issue request in, a compact token out, only for its user and password);
// a SharePointServer given one answers _forms/default.aspx?wa=wsignin1.0, turning a token that service issued into
// the FedAuth and rtFa cookies, and refuses every other request that lacks them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace SharePointStandIn {
	public sealed class SignInService : IDisposable {
		private const string Soap12 = "http://www.w3.org/2003/05/soap-envelope";
		private const string Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
		private const string Trust = "http://schemas.xmlsoap.org/ws/2005/02/trust";
		private const string Addressing = "http://www.w3.org/2005/08/addressing";
		private const string EnvelopeStart = "<?xml version=\"1.0\" encoding=\"utf-8\"?><S:Envelope xmlns:S=\"" + Soap12 + "\" xmlns:wsse=\"" + Wsse
			+ "\" xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\" xmlns:wsa=\"" + Addressing + "\"><S:Body>";
		private readonly HttpListener listener = new HttpListener();
		private readonly string user, password;
		private readonly HashSet<string> issued = new HashSet<string>();
		private Thread thread;

		public SignInService(int port, string user, string password) {
			Port = port;
			this.user = user;
			this.password = password;
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public int Port { get; private set; }
		/// <summary>The token service's address, http://127.0.0.1:PORT/extSTS.srf .</summary>
		public string Url { get { return "http://127.0.0.1:" + Port + "/extSTS.srf"; } }

		public void Start() {
			listener.Start();
			thread = new Thread(() => {
				while (listener.IsListening) {
					try {
						Serve(listener.GetContext());
					} catch (Exception) {
					}
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		public void Dispose() {
			if (listener.IsListening) {
				listener.Stop();
			}
			listener.Close();
		}

		/// <summary>Whether the token (the compact "t=...&amp;p=" text) was issued here.</summary>
		internal bool Issued(string token) {
			lock (issued) return issued.Contains(token);
		}

		private void Serve(HttpListenerContext context) {
			MemoryStream body = new MemoryStream();
			context.Request.InputStream.CopyTo(body);
			int status = 200;
			string xml;
			try {
				XmlDocument doc = new XmlDocument();
				doc.Load(XmlReader.Create(new MemoryStream(body.ToArray()), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
				XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
				ns.AddNamespace("s", Soap12);
				ns.AddNamespace("o", Wsse);
				ns.AddNamespace("t", Trust);
				ns.AddNamespace("a", Addressing);
				XmlNode name = doc.SelectSingleNode("/s:Envelope/s:Header/o:Security/o:UsernameToken/o:Username", ns);
				XmlNode pass = doc.SelectSingleNode("/s:Envelope/s:Header/o:Security/o:UsernameToken/o:Password", ns);
				XmlNode address = doc.SelectSingleNode("/s:Envelope/s:Body/t:RequestSecurityToken/*[local-name()='AppliesTo']/a:EndpointReference/a:Address", ns);
				if (name == null || pass == null || address == null) {
					status = 500;
					xml = Fault("S:Sender", "wst:InvalidRequest", "Invalid STS request.");
				} else if (name.InnerText != user || pass.InnerText != password) {
					xml = Fault("S:Sender", "wst:FailedAuthentication", "Authentication Failure");
				} else {
					// Tokens issued here never expire and can be used any number of times, unlike
					// the online service's tokens, which expire.
					string token = "t=" + Convert.ToBase64String(Guid.NewGuid().ToByteArray()) + "&p=";
					lock (issued) issued.Add(token);
					xml = EnvelopeStart + "<wst:RequestSecurityTokenResponse xmlns:wst=\"" + Trust + "\" xmlns:wsp=\"http://schemas.xmlsoap.org/ws/2004/09/policy\">"
						+ "<wst:TokenType>urn:passport:compact</wst:TokenType><wsp:AppliesTo><wsa:EndpointReference><wsa:Address>" + SharePointServer.Escape(address.InnerText)
						+ "</wsa:Address></wsa:EndpointReference></wsp:AppliesTo><wst:RequestedSecurityToken><wsse:BinarySecurityToken Id=\"Compact0\">"
						+ SharePointServer.Escape(token) + "</wsse:BinarySecurityToken></wst:RequestedSecurityToken></wst:RequestSecurityTokenResponse></S:Body></S:Envelope>";
				}
			} catch (XmlException e) {
				status = 500;
				xml = Fault("S:Sender", "wst:InvalidRequest", e.Message);
			}
			byte[] bytes = new UTF8Encoding(false).GetBytes(xml);
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/soap+xml; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		private static string Fault(string code, string subcode, string reason) {
			return EnvelopeStart + "<S:Fault><S:Code><S:Value>" + code + "</S:Value><S:Subcode><S:Value xmlns:wst=\"" + Trust + "\">" + subcode
				+ "</S:Value></S:Subcode></S:Code><S:Reason><S:Text xml:lang=\"en-US\">" + SharePointServer.Escape(reason) + "</S:Text></S:Reason></S:Fault></S:Body></S:Envelope>";
		}
	}

	public sealed partial class SharePointServer {
		private readonly HashSet<string> sessions = new HashSet<string>();

		/// <summary>When set, the server signs users in as SharePoint Online does, with tokens from this service.</summary>
		public SignInService SignIn { get; set; }

		/// <summary>Null when the request may go on; otherwise the answer that refuses it or the sign-in form's answer.</summary>
		private Reply OnlineSignIn(HttpListenerRequest request, byte[] body) {
			if (SignIn == null) {
				return null;
			}
			if (request.HttpMethod == "POST" && request.Url.AbsolutePath.EndsWith("/_forms/default.aspx", StringComparison.OrdinalIgnoreCase)
				&& request.QueryString["wa"] == "wsignin1.0") {
				string token = Encoding.UTF8.GetString(body).Trim();
				if (!SignIn.Issued(token)) {
					return Forbidden();
				}
				Reply reply = new Reply { Status = 302, ContentType = "text/html", Body = new byte[0] };
				reply.Headers["Location"] = request.Url.GetLeftPart(UriPartial.Authority) + request.Url.AbsolutePath.Substring(0, request.Url.AbsolutePath.Length - "_forms/default.aspx".Length);
				string fedAuth = Guid.NewGuid().ToString("N");
				lock (sync) sessions.Add(fedAuth);
				reply.Cookies.Add("rtFa=" + Guid.NewGuid().ToString("N") + "; path=/; secure; HttpOnly");
				reply.Cookies.Add("FedAuth=" + fedAuth + "; path=/; secure; HttpOnly");
				return reply;
			}
			Cookie cookie = request.Cookies["FedAuth"];
			bool known;
			// FedAuth sessions also never expire here, while SharePoint Online's sign-in cookies
			// have a limited lifetime.
			lock (sync) known = cookie != null && sessions.Contains(cookie.Value) && request.Cookies["rtFa"] != null;
			return known ? null : Forbidden();
		}

		private static Reply Forbidden() {
			return new Reply { Status = 403, ContentType = "text/html", Body = Encoding.ASCII.GetBytes("<html><body>403 FORBIDDEN</body></html>") };
		}
	}
}
