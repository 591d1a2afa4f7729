using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CertStore;
using nsoftware.InSP;
using SharePointStandIn;
using Xunit;

namespace InSP.Tests {
	// HTTPS jobs of the components against the stand-in's TLS front, and certificates loaded from stores.
	// Certs/ holds files made with openssl, ssh-keygen and keytool: server.pfx (CN=127.0.0.1, password "server");
	// client.pfx (CN=InSP Test Client, password "test"); client.pem (its certificate and RSA key), client.enc.pem (the same, the key encrypted with "pem"); client.pub.pem
	// and client.ssh.pub (its public key); certs.p7b (both certificates); client.jks (client.pfx, password "testtest");
	// keeper.p7b (CN=Marlow Keeper, O=Tidewater Labs, C=GB, issued by CN=Tidewater Root, O=Tidewater Labs, C=GB);
	// cross.p7b (CN=Cross A issued by CN=Cross B, and CN=Cross B issued by CN=Cross A).
	// Run alone: the handshakes and key work are heavy, and the store test writes the user's and machine's stores.
	[CollectionDefinition("ssl", DisableParallelization = true)]
	public class SslCollection {
	}

	[Collection("ssl")]
	public class SslTests : IDisposable {
		readonly SharePointServer server = new SharePointServer(SharePointServer.FreePort(), "alice", "secret");
		readonly Splist splist = new Splist();
		readonly ListsClient engine;
		readonly X509Certificate2 serverCert = new X509Certificate2(Cert("server.pfx"), "server");
		readonly List<string> status = new List<string>();

		public SslTests() {
			server.AuthMode = AuthMode.Basic;
			server.Start();
			// HTTPS is served beside the plain listener. The tests use HttpsUrl.
			server.StartTls(serverCert);
			server.CreateList("Tasks", "Priority:Number");
			server.AddItem("Tasks", "Title", "one", "Priority", "1");
			splist.URL = server.HttpsUrl;
			splist.User = "alice";
			splist.Password = "secret";
			splist.AuthScheme = SplistAuthSchemes.authBasic;
			splist.List = "Tasks";
			// Status messages are kept so a test can confirm the negotiation finished.
			splist.OnSSLStatus += (s, e) => status.Add(e.Message);
			engine = Engines.Of<ListsClient>(splist);
		}

		public void Dispose() {
			splist.Dispose();
			server.Dispose();
		}

		/// <summary>
		/// CallerFilePath is fixed at compile time, so Certs/ is found beside this source file
		/// rather than the build output. The source tree must be present at run time.
		/// </summary>
		static string Cert(string name, [CallerFilePath] string here = "") {
			return Path.Combine(Path.GetDirectoryName(here), "Certs", name);
		}

		[Fact]
		public void UntrustedServerCertificateIsRefusedWhenNothingAcceptsIt() {
			List<SplistSSLServerAuthenticationEventArgs> seen = new List<SplistSSLServerAuthenticationEventArgs>();
			splist.OnSSLServerAuthentication += (s, e) => seen.Add(e);
			// With neither a handler nor SSLAcceptServerCert accepting, the request fails with 270
			// and no items are loaded. The handler still runs, seeing Accept false and a status
			// other than "OK".
			CertException error = Assert.Throws<CertException>(() => engine.GetListItems());
			Assert.Equal(270, error.GetErrorCode());
			Assert.False(seen[0].Accept);
			Assert.NotEqual("OK", seen[0].Status);
			Assert.Empty(splist.Items);
		}

		[Fact]
		public void ServerAuthenticationHandlerAcceptsTheServerCertificate() {
			List<SplistSSLServerAuthenticationEventArgs> seen = new List<SplistSSLServerAuthenticationEventArgs>();
			// Setting Accept in the handler overrides the failed check.
			splist.OnSSLServerAuthentication += (s, e) => { seen.Add(e); e.Accept = true; };
			engine.GetListItems();
			Assert.Equal("one", engine.GetFieldValue(0, "ows_Title"));
			Assert.Equal("CN=127.0.0.1", seen[0].CertSubject);
			// CertEncoded is the base64 of the raw certificate bytes.
			Assert.Equal(Convert.ToBase64String(serverCert.RawData), seen[0].CertEncoded);
			Assert.Equal(serverCert.RawData, splist.SSLServerCert.EncodedB);
			Assert.Contains(status, m => m.StartsWith("TLS negotiation complete"));
		}

		[Fact]
		public void OtherComponentsHandTheServerCertificateToTheirHandler() {
			Spsite spsite = new Spsite();
			spsite.URL = server.HttpsUrl;
			spsite.User = "alice";
			spsite.Password = "secret";
			spsite.AuthScheme = SpsiteAuthSchemes.authBasic;
			List<string> subjects = new List<string>();
			spsite.OnSSLServerAuthentication += (s, e) => { subjects.Add(e.CertSubject); e.Accept = true; };
			Engines.Of<ListsSchemaClient>(spsite).GetWebCollection();
			Spview spview = new Spview();
			spview.URL = server.HttpsUrl;
			spview.User = "alice";
			spview.Password = "secret";
			spview.AuthScheme = SpviewAuthSchemes.authBasic;
			spview.List = "Tasks";
			spview.OnSSLServerAuthentication += (s, e) => { subjects.Add(e.CertSubject); e.Accept = true; };
			Engines.Of<ViewOperations>(spview).PrepareGetViewCollection();
			Assert.Equal(new[] { "CN=127.0.0.1", "CN=127.0.0.1" }, subjects);
		}

		[Fact]
		public void SSLAcceptServerCertAcceptsExactlyThatCertificate() {
			// Pins these exact bytes. Pinning any other certificate, here the client one, makes
			// the same server fail.
			splist.SSLAcceptServerCert = new Certificate(serverCert.RawData);
			engine.GetListItems();
			Assert.Equal("one", engine.GetFieldValue(0, "ows_Title"));
			splist.SSLAcceptServerCert = new Certificate(CertStoreTypes.cstPFXFile, Cert("client.pfx"), "test", "*");
			Assert.Throws<CertException>(() => engine.GetListItems());
		}

		[Fact]
		public void SSLCertIsSentWhenTheServerAsksForAClientCertificate() {
			// Even with the server certificate pinned, the handshake fails until a client
			// certificate is set.
			server.RequireClientCertificate = true;
			splist.SSLAcceptServerCert = new Certificate(serverCert.RawData);
			Assert.Throws<CertException>(() => engine.GetListItems());
			// The last argument selects by subject. A bare common name matches here, "CN=..."
			// matches at the next test, and "*" takes any.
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
			// Loading from a blob keeps the private key.
			Assert.True(blob.Unwrap().ToX509().HasPrivateKey);
		}

		[Fact]
		public void CertificateWithItsKeyFromAPemKeyFile() {
			// An unencrypted PEM key takes an empty password.
			Certificate pem = new Certificate(CertStoreTypes.cstPEMKeyFile, Cert("client.pem"), "", "*");
			Certificate pfx = new Certificate(CertStoreTypes.cstPFXFile, Cert("client.pfx"), "test", "*");
			Assert.Equal("CN=InSP Test Client", pem.Subject);
			Assert.Equal(pfx.EncodedB, pem.EncodedB);
			RSA key = (RSA)pem.Unwrap().ToX509().PrivateKey;
			// Equal private exponents prove both files hold the same key.
			Assert.Equal(((RSA)pfx.Unwrap().ToX509().PrivateKey).ExportParameters(true).D, key.ExportParameters(true).D);
		}

		[Fact]
		public void EncryptedPemKeyNeedsItsPassword() {
			Certificate pem = new Certificate(CertStoreTypes.cstPEMKeyFile, Cert("client.enc.pem"), "pem", "*");
			RSA key = (RSA)pem.Unwrap().ToX509().PrivateKey;
			Assert.Equal(((RSA)new Certificate(CertStoreTypes.cstPEMKeyFile, Cert("client.pem"), "", "*").Unwrap().ToX509().PrivateKey).ExportParameters(true).D,
				key.ExportParameters(true).D);
			// A wrong password fails in the constructor, not at first use.
			Assert.Throws<InSPException>(() => new Certificate(CertStoreTypes.cstPEMKeyFile, Cert("client.enc.pem"), "wrong", "*"));
		}

		[Fact]
		public void PublicKeyFromAPublicKeyFile() {
			Certificate key = new Certificate(CertStoreTypes.cstPublicKeyFile, Cert("client.pub.pem"), "", "*");
			// For a public key file, EncodedB holds the trimmed PEM text rather than DER.
			Assert.Equal(File.ReadAllText(Cert("client.pub.pem")).Trim(), Encoding.ASCII.GetString(key.EncodedB));
		}

		[Fact]
		public void PublicKeyFromAnSshPublicKeyFile() {
			// A public key line reads "type base64 comment", so field 1 is the key blob. Its
			// thumbprint is the SHA-1 of the decoded blob as lower-case, colon-separated hex, e.g.
			// "3f:a0:...".
			string blob = File.ReadAllText(Cert("client.ssh.pub")).Split(' ')[1].Trim();
			Certificate ssh = new Certificate(CertStoreTypes.cstSSHPublicKeyFile, Cert("client.ssh.pub"), "", "*");
			Assert.Equal(blob, Encoding.ASCII.GetString(ssh.EncodedB));
			using (SHA1 sha1 = SHA1.Create())
				Assert.Equal(BitConverter.ToString(sha1.ComputeHash(Convert.FromBase64String(blob))).Replace('-', ':').ToLower(), ssh.Unwrap().GetThumbprint());
		}

		[Fact]
		public void CertificateFromAP7bFileBySubject() {
			Certificate p7b = new Certificate(CertStoreTypes.cstP7BFile, Cert("certs.p7b"), "", "127.0.0.1");
			Assert.Equal("CN=127.0.0.1", p7b.Subject);
			Assert.Equal(serverCert.RawData, p7b.EncodedB);
		}

		[Fact]
		public void CertificateFromBytesReadsAsFromAStore() {
			Certificate stored = new Certificate(CertStoreTypes.cstP7BFile, Cert("keeper.p7b"), "", "*");
			// Loading from bytes must give the same subject, issuer and thumbprint as loading from
			// the store.
			Certificate bytes = new Certificate(stored.EncodedB);
			Assert.Equal("CN=Marlow Keeper, O=Tidewater Labs, C=GB", stored.Subject);
			Assert.Equal(stored.Subject, bytes.Subject);
			Assert.Equal("CN=Tidewater Root, O=Tidewater Labs, C=GB", bytes.Unwrap().GetIssuer());
			Assert.Equal(stored.Unwrap().GetIssuer(), bytes.Unwrap().GetIssuer());
			Assert.Equal(stored.Unwrap().GetThumbprint(), bytes.Unwrap().GetThumbprint());
			Assert.Equal(stored.EncodedB, new Certificate(CertStoreTypes.cstP7BFile, Cert("keeper.p7b"), "", bytes.Subject).EncodedB);
		}

		[Fact]
		public void ChainOfCrossIssuedCertificatesEndsWhereItWouldRepeat() {
			CertStoreReader reader = new CertStoreReader(null, null);
			reader.SetStoreType((int)CertStoreTypes.cstP7BFile);
			// For file store types, SetData takes the file path as UTF-8 bytes.
			reader.SetData(Encoding.UTF8.GetBytes(Cert("cross.p7b")));
			// The two certificates issue each other. The chain lists each once and stops instead
			// of looping.
			CertificateData[] chain = reader.CreateStore().GetCertificateChain("");
			Assert.Equal(new[] { "CN=Cross B", "CN=Cross A" }, Array.ConvertAll(chain, c => c.GetSubject()));
		}

		[Fact]
		public void CertificateFromTheUserAndMachineStores() {
			X509Certificate2 client = new X509Certificate2(File.ReadAllBytes(Cert("client.pfx")), "test");
			foreach (StoreLocation location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine }) {
				// Writes to the real user and machine stores. The finally block removes the
				// certificate even when the assertion fails.
				X509Store store = new X509Store("InSPTests", location);
				store.Open(OpenFlags.ReadWrite);
				store.Add(new X509Certificate2(client.RawData));
				try {
					CertStoreTypes type = location == StoreLocation.CurrentUser ? CertStoreTypes.cstUser : CertStoreTypes.cstMachine;
					Certificate found = new Certificate(type, "InSPTests", "", "InSP Test Client");
					Assert.Equal(client.RawData, found.EncodedB);
				} finally {
					store.Remove(client);
					store.Close();
				}
			}
		}

		[Fact]
		public void WrongPfxPasswordAndJksStoreAreRefused() {
			Assert.Throws<InSPException>(() => new Certificate(CertStoreTypes.cstPFXFile, Cert("client.pfx"), "wrong", "*"));
			// JKS is refused with this exact message, even with the correct password.
			InSPException jks = Assert.Throws<InSPException>(() => new Certificate(CertStoreTypes.cstJKSFile, Cert("client.jks"), "testtest", "*"));
			Assert.Equal("Store type not supported.", jks.Message);
		}
	}
}
