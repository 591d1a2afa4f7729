// Stand-in for a SharePoint server, used for tests and examples: the HTTP listener, its routing and
// the public API that tests use to start and stop it, and the SOAP envelope common to every web service.
// Each service file registers its operations and plain (non-SOAP) handlers from the constructor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace SharePointStandIn {
	/// <summary>How the server authenticates requests.</summary>
	public enum AuthMode { None, Basic, Digest, Ntlm, Negotiate }

	/// <summary>Answers one SOAP operation under the server's lock: the inner XML of its &lt;OpResult&gt;, or null for an empty response.</summary>
	internal delegate string SoapOperation(XmlElement method, string siteUrl);

	/// <summary>Answers a plain (non-SOAP) request under the server's lock, or returns null to pass it on.</summary>
	internal delegate Reply PlainHandler(HttpListenerRequest request, byte[] body, string path);

	internal sealed class Reply {
		public int Status = 200;
		public string ContentType = "application/octet-stream";
		public byte[] Body;
		public Dictionary<string, string> Headers = new Dictionary<string, string>();
		/// <summary>Set-Cookie values, one header each.</summary>
		public List<string> Cookies = new List<string>();
	}

	/// <summary>A web service: its operations' namespaces and handlers, by SOAP action (the namespace, ending in "/", and the operation's name).</summary>
	internal sealed class SoapService {
		public Dictionary<string, KeyValuePair<string, SoapOperation>> Actions = new Dictionary<string, KeyValuePair<string, SoapOperation>>();
	}

	/// <summary>A SOAP 1.1 fault (HTTP 500), or the error of one entry of a batch.</summary>
	internal sealed class SoapFault : Exception {
		public readonly string Code, ErrorString, ErrorCode;

		public SoapFault(string code, string faultString, string errorString, string errorCode) : base(faultString) {
			Code = code;
			ErrorString = errorString;
			ErrorCode = errorCode;
		}
		public static SoapFault Server(string errorString, string errorCode) {
			return new SoapFault("soap:Server", "Exception of type 'SoapServerException' was thrown.", errorString, errorCode);
		}
		public static SoapFault Client(string message) {
			return new SoapFault("soap:Client", message, message, null);
		}
	}

	/// <summary>
	/// An in-memory stand-in for a SharePoint site: serves its web services (_vti_bin/NAME.asmx) under any site
	/// path and the URLs it hands out, on http://127.0.0.1:PORT/.
	/// </summary>
	public sealed partial class SharePointServer : IDisposable {
		private const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";
		private const string EnvelopeNs = "http://schemas.xmlsoap.org/soap/envelope/";
		private const string EnvelopeStart = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + EnvelopeNs
			+ "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body>";
		private readonly object sync = new object();
		private readonly List<string> operations = new List<string>();
		private string lastRequest = "";
		private readonly Dictionary<string, SoapService> services = new Dictionary<string, SoapService>(StringComparer.OrdinalIgnoreCase);
		private readonly List<PlainHandler> plainHandlers = new List<PlainHandler>();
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
			RegisterLists();
			RegisterWorkflow();
			RegisterSearch();
			RegisterSite();
			RegisterDirectory();
			RegisterDocuments();
			RegisterViews();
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
			StopTls();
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

		/// <summary>The body of the last SOAP request received.</summary>
		public string LastRequest { get { lock (sync) return lastRequest; } }

		/// <summary>The names of the SOAP operations received, in order.</summary>
		public IList<string> Operations { get { lock (sync) return operations.ToList(); } }

		/// <summary>Registers an operation, in namespace ns, of the web service at a path under the site (e.g. "_vti_bin/lists.asmx").</summary>
		private void Soap(string service, string ns, string op, SoapOperation handler) {
			SoapService found;
			if (!services.TryGetValue(service, out found)) {
				services[service] = found = new SoapService();
			}
			found.Actions[Action(ns, op)] = new KeyValuePair<string, SoapOperation>(ns, handler);
		}

		private static string Action(string ns, string op) {
			return (ns.EndsWith("/") ? ns : ns + "/") + op;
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
				Reply reply = OnlineSignIn(request, body);
				if (reply != null) {
					Send(context, reply.Status, reply.ContentType, reply.Body, null, reply.Headers, reply.Cookies);
					return;
				}
				string path = request.Url.AbsolutePath;
				string site = request.Url.GetLeftPart(UriPartial.Authority);
				int bin = path.LastIndexOf("/_vti_", StringComparison.OrdinalIgnoreCase);
				SoapService service;
				if (request.HttpMethod == "POST" && bin >= 0 && services.TryGetValue(path.Substring(bin + 1), out service)) {
					int status;
					string xml = HandleSoap(body, request.Headers["SOAPAction"], site + path.Substring(0, bin + 1), service, out status);
					Send(context, status, "text/xml; charset=utf-8", new UTF8Encoding(false).GetBytes(xml), null);
					return;
				}
				lock (sync) {
					foreach (PlainHandler handler in plainHandlers) {
						if ((reply = handler(request, body, Uri.UnescapeDataString(path))) != null) {
							break;
						}
					}
				}
				if (reply != null) {
					Send(context, reply.Status, reply.ContentType, reply.Body, null, reply.Headers, reply.Cookies);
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

		private static void Send(HttpListenerContext context, int status, string contentType, byte[] body, string[] challenges, Dictionary<string, string> headers = null, List<string> cookies = null) {
			HttpListenerResponse response = context.Response;
			foreach (string cookie in cookies ?? new List<string>()) {
				response.AppendHeader("Set-Cookie", cookie);
			}
			if (headers != null) {
				foreach (KeyValuePair<string, string> header in headers) {
					response.AppendHeader(header.Key, header.Value);
				}
			}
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

		//SOAP
		/// <summary>Answers one SOAP request; siteUrl is the absolute site URL, ending in "/".</summary>
		private string HandleSoap(byte[] body, string soapAction, string siteUrl, SoapService service, out int status) {
			status = 200;
			try {
				XmlDocument doc = new XmlDocument();
				lock (sync) lastRequest = Encoding.UTF8.GetString(body);
				try {
					using (XmlReader reader = XmlReader.Create(new MemoryStream(body), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })) {
						doc.Load(reader);
					}
				} catch (XmlException e) {
					throw SoapFault.Client("Server was unable to read request. ---> There is an error in XML document (" + e.LineNumber + ", " + e.LinePosition + "). ---> " + e.Message);
				}
				SoapOperation handler;
				XmlElement method = Method(doc, soapAction, service, out handler);
				string op = method.LocalName;
				lock (sync) {
					operations.Add(op);
					string result = handler(method, siteUrl);
					string inner = result == null ? "" : "<" + op + "Result>" + result + "</" + op + "Result>";
					return EnvelopeStart + "<" + op + "Response xmlns=\"" + method.NamespaceURI + "\">" + inner + "</" + op + "Response></soap:Body></soap:Envelope>";
				}
			} catch (SoapFault fault) {
				status = 500;
				string code = fault.ErrorCode == null ? "" : "<errorcode xmlns=\"" + Ns + "\">" + fault.ErrorCode + "</errorcode>";
				return EnvelopeStart + "<soap:Fault><faultcode>" + fault.Code + "</faultcode><faultstring>" + Escape(fault.Message) + "</faultstring><detail><errorstring xmlns=\""
					+ Ns + "\">" + Escape(fault.ErrorString) + "</errorstring>" + code + "</detail></soap:Fault></soap:Body></soap:Envelope>";
			}
		}

		/// <summary>The operation element and its handler, named by the SOAPAction header or, without one, by the body.</summary>
		private static XmlElement Method(XmlDocument doc, string soapAction, SoapService service, out SoapOperation handler) {
			XmlElement envelope = doc.DocumentElement;
			if (envelope.LocalName != "Envelope" || envelope.NamespaceURI != EnvelopeNs) {
				throw new SoapFault("soap:VersionMismatch", "Possible SOAP version mismatch: Envelope namespace " + envelope.NamespaceURI + " was unexpected. Expecting " + EnvelopeNs + ".", "Possible SOAP version mismatch.", null);
			}
			XmlElement body = Elements(envelope).FirstOrDefault(e => e.LocalName == "Body" && e.NamespaceURI == EnvelopeNs);
			XmlElement method = body == null ? null : Elements(body).FirstOrDefault();
			string action = (soapAction ?? "").Trim().Trim('"');
			string key = action.Length > 0 ? action : method == null ? "" : Action(method.NamespaceURI, method.LocalName);
			KeyValuePair<string, SoapOperation> registered;
			if (!service.Actions.TryGetValue(key, out registered) || action.Length == 0 && method.NamespaceURI != registered.Key) {
				throw SoapFault.Client("Server did not recognize the value of HTTP Header SOAPAction: " + action + ".");
			}
			handler = registered.Value;
			if (method == null || method.NamespaceURI != registered.Key || Action(registered.Key, method.LocalName) != key) {
				string found = method == null ? "(no element)" : "<" + method.LocalName + " xmlns='" + method.NamespaceURI + "'>";
				throw SoapFault.Client("Server was unable to read request. ---> There is an error in XML document. ---> " + found + " was not expected.");
			}
			return method;
		}
	}
}
