// Stand-in relay for tests: a proxy and firewall on 127.0.0.1, not a real one. One port serves an HTTP proxy
// (requests with an absolute URI are forwarded, CONNECT opens a tunnel), a SOCKS4 and a SOCKS5 relay, told
// apart by the first byte a client sends. With a user set, the HTTP proxy checks Basic credentials and SOCKS5
// asks for the user and password.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RelayStandIn {
	public sealed class Relay : IDisposable {
		private readonly TcpListener listener;
		private readonly string user, password;
		private readonly object sync = new object();
		private readonly List<string> log = new List<string>();
		private readonly List<Socket> open = new List<Socket>();
		private Thread thread;

		/// <summary>A relay on 127.0.0.1:port (0 for any free port); with a user, clients must give it and the password.</summary>
		public Relay(int port, string user, string password) {
			listener = new TcpListener(IPAddress.Loopback, port);
			this.user = user;
			this.password = password ?? "";
		}

		/// <summary>The port listened on, once started.</summary>
		public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

		/// <summary>What was relayed or refused, in order: "SOCKS4 host:port", "SOCKS5 host:port", "CONNECT host:port", "POST http://...", a refusal starting "407 " or ending " refused".</summary>
		public IList<string> Log { get { lock (sync) return log.ToList(); } }

		public void Start() {
			listener.Start();
			thread = new Thread(Listen);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Dispose() {
			listener.Stop();
			lock (sync) {
				foreach (Socket socket in open.ToList()) {
					socket.Close();
				}
			}
			if (thread != null) {
				thread.Join(5000);
			}
		}

		private void Listen() {
			while (true) {
				Socket client;
				try {
					client = listener.AcceptSocket();
				} catch (Exception) {
					return;
				}
				Track(client);
				Thread serving = new Thread(Serve);
				serving.IsBackground = true;
				serving.Start(client);
			}
		}

		private void Serve(object state) {
			Socket client = (Socket)state;
			try {
				NetworkStream stream = new NetworkStream(client);
				int first = stream.ReadByte();
				if (first == 4) {
					Socks4(client, stream);
				} else if (first == 5) {
					Socks5(client, stream);
				} else if (first >= 0) {
					Http(client, stream, (char)first);
				}
			} catch (Exception) {
				// the client or the server went away, or sent what no relay understands
			} finally {
				Close(client);
			}
		}

		//SOCKS
		private void Socks4(Socket client, Stream stream) {
			byte[] head = Read(stream, 7); // command, port, IPv4 address; then the user id, ended by a zero
			while (Read(stream, 1)[0] != 0) {
			}
			int port = head[1] << 8 | head[2];
			string host = new IPAddress(head.Skip(3).ToArray()).ToString();
			Socket upstream = head[0] == 1 ? Connect(host, port) : null;
			Note("SOCKS4 " + host + ":" + port + (upstream == null ? " refused" : ""));
			stream.Write(new byte[] { 0, (byte)(upstream == null ? 91 : 90), head[1], head[2], head[3], head[4], head[5], head[6] }, 0, 8);
			if (upstream != null) {
				Pipe(client, upstream);
			}
		}

		private void Socks5(Socket client, Stream stream) {
			byte[] methods = Read(stream, Read(stream, 1)[0]);
			byte method = (byte)(user == null ? 0 : 2); // none, or user and password
			if (Array.IndexOf(methods, method) < 0) {
				Note("SOCKS5 without user and password refused");
				stream.Write(new byte[] { 5, 0xFF }, 0, 2);
				return;
			}
			stream.Write(new byte[] { 5, method }, 0, 2);
			if (method == 2) {
				Read(stream, 1); // version of the sub-negotiation
				string name = Text(Read(stream, Read(stream, 1)[0]));
				string secret = Text(Read(stream, Read(stream, 1)[0]));
				bool valid = name == user && secret == password;
				if (!valid) {
					Note("SOCKS5 user " + name + " refused");
				}
				stream.Write(new byte[] { 1, (byte)(valid ? 0 : 1) }, 0, 2);
				if (!valid) {
					return;
				}
			}
			byte[] request = Read(stream, 4); // version, command, reserved, address type
			string host = request[3] == 1 ? new IPAddress(Read(stream, 4)).ToString()
				: request[3] == 4 ? new IPAddress(Read(stream, 16)).ToString()
				: Text(Read(stream, Read(stream, 1)[0]));
			byte[] portBytes = Read(stream, 2);
			int port = portBytes[0] << 8 | portBytes[1];
			Socket upstream = request[1] == 1 ? Connect(host, port) : null;
			Note("SOCKS5 " + host + ":" + port + (upstream == null ? " refused" : ""));
			byte status = (byte)(request[1] != 1 ? 7 : upstream == null ? 5 : 0); // command not supported, connection refused
			stream.Write(new byte[] { 5, status, 0, 1, 0, 0, 0, 0, 0, 0 }, 0, 10);
			if (upstream != null) {
				Pipe(client, upstream);
			}
		}

		//HTTP proxy
		private void Http(Socket client, Stream stream, char first) {
			Socket upstream = null;
			string upstreamAt = null;
			try {
				for (string line = first + ReadLine(stream); line.Length > 0; line = ReadLine(stream)) {
					string[] parts = line.Split(' ');
					List<string> headers = ReadHeaders(stream);
					string method = parts[0], uri = parts.Length == 3 ? parts[1] : "";
					bool allowed = user == null || Header(headers, "Proxy-Authorization") == "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
					Note((allowed ? "" : "407 ") + method + " " + uri);
					if (!allowed) {
						if (method != "CONNECT") {
							CopyBody(stream, null, headers, false);
						}
						Write(stream, "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"relay\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
						return;
					}
					if (method == "CONNECT") {
						int colon = uri.LastIndexOf(':');
						Socket tunnel = colon > 0 ? Connect(uri.Substring(0, colon).Trim('[', ']'), int.Parse(uri.Substring(colon + 1))) : null;
						Write(stream, tunnel == null ? "HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\nConnection: close\r\n\r\n" : "HTTP/1.1 200 Connection established\r\n\r\n");
						if (tunnel != null) {
							Pipe(client, tunnel);
						}
						return;
					}
					Uri target;
					if (parts.Length != 3 || !Uri.TryCreate(uri, UriKind.Absolute, out target) || target.Scheme != "http") {
						Write(stream, "HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
						return;
					}
					// a client connection keeps its server connection while it asks the same server
					if (target.Authority != upstreamAt) {
						Close(upstream);
						upstreamAt = target.Authority;
						upstream = Connect(target.DnsSafeHost, target.Port);
						if (upstream == null) {
							Write(stream, "HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
							return;
						}
					}
					NetworkStream server = new NetworkStream(upstream);
					StringBuilder head = new StringBuilder(method + " " + target.PathAndQuery + " " + parts[2] + "\r\n");
					if (Header(headers, "Host") == null) {
						head.Append("Host: " + target.Authority + "\r\n");
					}
					foreach (string header in headers.Where(h => !h.StartsWith("Proxy-", StringComparison.OrdinalIgnoreCase))) {
						head.Append(header + "\r\n");
					}
					Write(server, head.Append("\r\n").ToString());
					CopyBody(stream, server, headers, false);
					string status = ReadLine(server);
					List<string> answer = ReadHeaders(server);
					Write(stream, status + "\r\n" + string.Concat(answer.Select(h => h + "\r\n")) + "\r\n");
					int code = int.Parse(status.Split(' ')[1]);
					bool untilClose = !(method == "HEAD" || code / 100 == 1 || code == 204 || code == 304) && CopyBody(server, stream, answer, true);
					if (untilClose || Has(headers, "Connection", "close") || Has(answer, "Connection", "close")) {
						return;
					}
				}
			} finally {
				Close(upstream);
			}
		}

		private static List<string> ReadHeaders(Stream stream) {
			List<string> headers = new List<string>();
			for (string line = ReadLine(stream); line.Length > 0; line = ReadLine(stream)) {
				headers.Add(line);
			}
			return headers;
		}

		private static string Header(List<string> headers, string name) {
			string found = headers.FirstOrDefault(h => h.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase));
			return found == null ? null : found.Substring(name.Length + 1).Trim();
		}

		private static bool Has(List<string> headers, string name, string token) {
			string value = Header(headers, name);
			return value != null && value.Split(',').Any(v => v.Trim().Equals(token, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Copies a message body (to null: drops it); true when it ran until the connection closed.</summary>
		private static bool CopyBody(Stream from, Stream to, List<string> headers, bool response) {
			if (Has(headers, "Transfer-Encoding", "chunked")) {
				long size;
				do {
					string line = ReadLine(from);
					Write(to, line + "\r\n");
					size = Convert.ToInt64(line.Split(';')[0].Trim(), 16);
					Copy(from, to, size > 0 ? size + 2 : 0); // the data and its CRLF
				} while (size > 0);
				string trailer;
				do {
					trailer = ReadLine(from);
					Write(to, trailer + "\r\n");
				} while (trailer.Length > 0);
				return false;
			}
			string length = Header(headers, "Content-Length");
			if (length != null || !response) {
				Copy(from, to, length == null ? 0 : long.Parse(length));
				return false;
			}
			Copy(from, to, -1);
			return true;
		}

		//bytes
		private static byte[] Read(Stream stream, int count) {
			byte[] data = new byte[count];
			for (int done = 0, n; done < count; done += n) {
				if ((n = stream.Read(data, done, count - done)) == 0) {
					throw new EndOfStreamException();
				}
			}
			return data;
		}

		/// <summary>One line without its CRLF; "" at the end of the stream.</summary>
		private static string ReadLine(Stream stream) {
			StringBuilder line = new StringBuilder();
			for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte()) {
				line.Append((char)b);
			}
			return line.ToString().TrimEnd('\r');
		}

		/// <summary>Copies count bytes, or all until the end of the stream when count is -1.</summary>
		private static void Copy(Stream from, Stream to, long count) {
			byte[] buffer = new byte[65536];
			while (count != 0) {
				int n = from.Read(buffer, 0, count < 0 ? buffer.Length : (int)Math.Min(buffer.Length, count));
				if (n == 0) {
					if (count < 0) {
						return;
					}
					throw new EndOfStreamException();
				}
				if (to != null) {
					to.Write(buffer, 0, n);
				}
				if (count > 0) {
					count -= n;
				}
			}
		}

		private static void Write(Stream stream, string text) {
			if (stream != null) {
				byte[] data = text.Select(c => (byte)c).ToArray();
				stream.Write(data, 0, data.Length);
			}
		}

		private static string Text(byte[] data) {
			return Encoding.UTF8.GetString(data);
		}

		//connections
		private void Note(string entry) {
			lock (sync) log.Add(entry);
		}

		private void Track(Socket socket) {
			lock (sync) open.Add(socket);
		}

		private void Close(Socket socket) {
			if (socket != null) {
				lock (sync) open.Remove(socket);
				socket.Close();
			}
		}

		/// <summary>Connects to host:port, or returns null when that fails.</summary>
		private Socket Connect(string host, int port) {
			try {
				TcpClient connection = new TcpClient(host, port);
				Track(connection.Client);
				return connection.Client;
			} catch (SocketException) {
				return null;
			}
		}

		/// <summary>Relays bytes both ways until both sides have finished.</summary>
		private void Pipe(Socket client, Socket upstream) {
			try {
				Thread back = new Thread(() => Forward(upstream, client));
				back.IsBackground = true;
				back.Start();
				Forward(client, upstream);
				back.Join();
			} finally {
				Close(upstream);
			}
		}

		private void Forward(Socket from, Socket to) {
			byte[] buffer = new byte[65536];
			try {
				for (int n; (n = from.Receive(buffer)) > 0; ) {
					to.Send(buffer, n, SocketFlags.None);
				}
				to.Shutdown(SocketShutdown.Send);
			} catch (Exception e) when (e is SocketException || e is ObjectDisposedException) {
				Close(from);
				Close(to);
			}
		}
	}
}
