// Stand-in for a SharePoint server, used for tests and examples: its HTTPS front. A TCP listener on
// 127.0.0.1 takes each connection through SslStream with the given server certificate (optionally
// requiring a client certificate) and relays the decrypted bytes to the stand-in's HTTP listener.
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace SharePointStandIn {
	public sealed partial class SharePointServer {
		private TcpListener tlsListener;
		private X509Certificate2 tlsCertificate;

		/// <summary>Whether a TLS client must present a certificate; connections without one are refused.</summary>
		public bool RequireClientCertificate { get; set; }

		/// <summary>The subject of the certificate the last TLS client presented, or null.</summary>
		public string ClientCertificateSubject { get; private set; }

		public int HttpsPort { get; private set; }

		/// <summary>The site URL over TLS, https://127.0.0.1:HTTPSPORT/ .</summary>
		public string HttpsUrl { get { return "https://127.0.0.1:" + HttpsPort + "/"; } }

		/// <summary>Serves HTTPS on a free port with the given certificate (it must hold its private key).</summary>
		public void StartTls(X509Certificate2 certificate) {
			tlsCertificate = certificate;
			tlsListener = new TcpListener(IPAddress.Loopback, 0);
			tlsListener.Start();
			HttpsPort = ((IPEndPoint)tlsListener.LocalEndpoint).Port;
			Thread accept = new Thread(AcceptTls);
			accept.IsBackground = true;
			accept.Start();
		}

		private void StopTls() {
			if (tlsListener != null) {
				tlsListener.Stop();
				tlsListener = null;
			}
		}

		private void AcceptTls() {
			TcpListener tls = tlsListener;
			while (true) {
				TcpClient client;
				try {
					client = tls.AcceptTcpClient();
				} catch (Exception) {
					return;
				}
				ThreadPool.QueueUserWorkItem(RelayTls, client);
			}
		}

		private void RelayTls(object state) {
			TcpClient client = (TcpClient)state;
			TcpClient http = new TcpClient();
			try {
				SslStream ssl = new SslStream(client.GetStream(), false, (sender, certificate, chain, errors) => {
					ClientCertificateSubject = certificate != null ? certificate.Subject : null;
					return certificate != null || !RequireClientCertificate;
				});
				ssl.AuthenticateAsServer(tlsCertificate, RequireClientCertificate, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
				http.Connect(IPAddress.Loopback, Port);
				NetworkStream plain = http.GetStream();
				Thread back = new Thread(() => Pump(plain, ssl, client));
				back.IsBackground = true;
				back.Start();
				Pump(ssl, plain, http);
			} catch (Exception) {
				client.Close();
				http.Close();
			}
		}

		// copies until the source ends, then closes the side it wrote to
		private static void Pump(System.IO.Stream from, System.IO.Stream to, TcpClient toClient) {
			byte[] buffer = new byte[16384];
			try {
				int n;
				while ((n = from.Read(buffer, 0, buffer.Length)) > 0) {
					to.Write(buffer, 0, n);
					to.Flush();
				}
			} catch (Exception) {
			}
			toClient.Close();
		}
	}
}
