using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using CertStore;
using nsoftware.InSP;
using SharePointStandIn;
using Xunit;

namespace InSP.Tests {
	// HTTPS jobs of the components against the stand-in's TLS front, and certificates loaded from stores.
	// Certs/ holds files made with openssl: server.pfx (CN=127.0.0.1, password "server"), client.pfx
	// (CN=InSP Test Client, password "test"), their PEM certificates and keys.
	public class SslTests : IDisposable {
		readonly SharePointServer server = new SharePointServer(SharePointServer.FreePort(), "alice", "secret");
		readonly Splist splist = new Splist();
		readonly ListsClient engine;
		readonly X509Certificate2 serverCert = new X509Certificate2(Cert("server.pfx"), "server");
		readonly List<string> status = new List<string>();

		public SslTests() {
			server.AuthMode = AuthMode.Basic;
			server.Start();
			server.StartTls(serverCert);
			server.CreateList("Tasks", "Priority:Number");
			server.AddItem("Tasks", "Title", "one", "Priority", "1");
			splist.URL = server.HttpsUrl;
			splist.User = "alice";
			splist.Password = "secret";
			splist.AuthScheme = SplistAuthSchemes.authBasic;
			splist.List = "Tasks";
			splist.OnSSLStatus += (s, e) => status.Add(e.Message);
			engine = Engines.Of<ListsClient>(splist);
		}

		public void Dispose() {
			splist.Dispose();
			server.Dispose();
		}

		static string Cert(string name, [CallerFilePath] string here = "") {
			return Path.Combine(Path.GetDirectoryName(here), "Certs", name);
		}

		[Fact]
		public void UntrustedServerCertificateIsRefusedWhenNothingAcceptsIt() {
			List<SplistSSLServerAuthenticationEventArgs> seen = new List<SplistSSLServerAuthenticationEventArgs>();
			splist.OnSSLServerAuthentication += (s, e) => seen.Add(e);
			CertException error = Assert.Throws<CertException>(() => engine.GetListItems());
			Assert.Equal(270, error.GetErrorCode());
			Assert.False(seen[0].Accept);
			Assert.NotEqual("OK", seen[0].Status);
			Assert.Empty(splist.Items);
		}

		[Fact]
		public void ServerAuthenticationHandlerAcceptsTheServerCertificate() {
			List<SplistSSLServerAuthenticationEventArgs> seen = new List<SplistSSLServerAuthenticationEventArgs>();
			splist.OnSSLServerAuthentication += (s, e) => { seen.Add(e); e.Accept = true; };
			engine.GetListItems();
			Assert.Equal("one", engine.GetFieldValue(0, "ows_Title"));
			Assert.Equal("CN=127.0.0.1", seen[0].CertSubject);
			Assert.Equal(Convert.ToBase64String(serverCert.RawData), seen[0].CertEncoded);
			Assert.Equal(serverCert.RawData, splist.SSLServerCert.EncodedB);
			Assert.Contains(status, m => m.StartsWith("TLS negotiation complete"));
		}

		[Fact]
		public void SSLAcceptServerCertAcceptsExactlyThatCertificate() {
			splist.SSLAcceptServerCert = new Certificate(serverCert.RawData);
			engine.GetListItems();
			Assert.Equal("one", engine.GetFieldValue(0, "ows_Title"));
			splist.SSLAcceptServerCert = new Certificate(CertStoreTypes.cstPFXFile, Cert("client.pfx"), "test", "*");
			Assert.Throws<CertException>(() => engine.GetListItems());
		}

		[Fact]
		public void SSLCertIsSentWhenTheServerAsksForAClientCertificate() {
			server.RequireClientCertificate = true;
			splist.SSLAcceptServerCert = new Certificate(serverCert.RawData);
			Assert.Throws<CertException>(() => engine.GetListItems());
			splist.SSLCert = new Certificate(CertStoreTypes.cstPFXFile, Cert("client.pfx"), "test", "InSP Test Client");
			engine.GetListItems();
			Assert.Equal("one", engine.GetFieldValue(0, "ows_Title"));
			Assert.Equal("CN=InSP Test Client", server.ClientCertificateSubject);
		}

		[Fact]
		public void CertificateFromPfxFileAndBlob() {
			Certificate file = new Certificate(CertStoreTypes.cstPFXFile, Cert("client.pfx"), "test", "CN=InSP Test Client");
			Certificate blob = new Certificate(CertStoreTypes.cstPFXBlob, File.ReadAllBytes(Cert("client.pfx")), "test", "*");
			Assert.Equal("CN=InSP Test Client", file.Subject);
			Assert.Equal(file.EncodedB, blob.EncodedB);
			Assert.True(blob.Unwrap().ToX509().HasPrivateKey);
		}

		[Fact]
		public void WrongPfxPasswordAndJksStoreAreRefused() {
			Assert.Throws<InSPException>(() => new Certificate(CertStoreTypes.cstPFXFile, Cert("client.pfx"), "wrong", "*"));
			InSPException jks = Assert.Throws<InSPException>(() => new Certificate(CertStoreTypes.cstJKSFile, Cert("client.pfx"), "test", "*"));
			Assert.Equal("Store type not supported.", jks.Message);
		}
	}
}
