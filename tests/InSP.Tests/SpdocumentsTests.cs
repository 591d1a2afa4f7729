using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using CertStore;
using nsoftware.InSP;
using SharePointStandIn;
using Xunit;

namespace InSP.Tests {
	public class SpdocumentsTests : IDisposable {
		const string Library = "Shared Documents";
		readonly SharePointServer server = new SharePointServer(SharePointServer.FreePort(), "alice", "secret");
		readonly Spdocuments docs = new Spdocuments();
		readonly DocumentLibraryClient engine;
		readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		readonly List<SpdocumentsDocumentEventArgs> documents = new List<SpdocumentsDocumentEventArgs>();
		readonly List<SpdocumentsErrorEventArgs> errors = new List<SpdocumentsErrorEventArgs>();
		readonly List<string> transfers = new List<string>();
		int connected;

		public SpdocumentsTests() {
			server.Start();
			server.CreateLibrary(Library);
			Directory.CreateDirectory(dir);
			docs.URL = server.Url;
			docs.User = "alice";
			docs.Password = "secret";
			docs.DocumentLibrary = Library;
			docs.OnDocument += (s, e) => documents.Add(e);
			docs.OnError += (s, e) => errors.Add(e);
			docs.OnConnected += (s, e) => connected++;
			docs.OnStartTransfer += (s, e) => transfers.Add("start " + e.Direction);
			docs.OnTransfer += (s, e) => transfers.Add("transfer " + e.Direction + " " + e.BytesTransferred);
			docs.OnEndTransfer += (s, e) => transfers.Add("end " + e.Direction);
			engine = Engines.Of<DocumentLibraryClient>(docs);
		}

		public void Dispose() {
			docs.Dispose();
			server.Dispose();
			Directory.Delete(dir, true);
		}

		string LocalFile(string name, string text) {
			string path = Path.Combine(dir, name);
			File.WriteAllText(path, text);
			return path;
		}

		static byte[] Bytes(string text) {
			return Encoding.UTF8.GetBytes(text);
		}

		[Fact]
		public void PublicMethodsRefuseWithoutARuntimeLicence() {
			Assert.Throws<LicenseException>(() => docs.List());
			Assert.Empty(server.Operations);
		}

		[Fact]
		public void AddUploadsFromLocalFileAndFromAStream() {
			docs.LocalFile = LocalFile("a.txt", "first document");
			engine.PutDocument("a.txt");
			Assert.Equal(Bytes("first document"), server.GetDocument(Library, "a.txt"));
			Assert.True(connected > 0);
			int length = transfers.FindLastIndex(t => t.StartsWith("transfer 0"));
			Assert.True(transfers.IndexOf("start 0") >= 0 && transfers.IndexOf("start 0") < length && length < transfers.IndexOf("end 0"));

			docs.LocalFile = "";
			engine.SetUploadStream(new MemoryStream(Bytes("from a stream")));
			engine.PutDocument("b.txt");
			Assert.Equal(Bytes("from a stream"), server.GetDocument(Library, "b.txt"));
		}
	}
}
