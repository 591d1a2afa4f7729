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
	/// <summary>
	/// xUnit builds a new instance for every test, so each test gets its own server on a free port,
	/// its own component and its own temp folder. Dispose removes them all.
	/// </summary>
	public class SpdocumentsTests : IDisposable {
		const string Library = "Shared Documents";
		readonly SharePointServer server = new SharePointServer(SharePointServer.FreePort(), "alice", "secret");
		readonly Spdocuments docs = new Spdocuments();
		readonly DocumentLibraryClient engine;
		readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		readonly List<SpdocumentsDocumentEventArgs> documents = new List<SpdocumentsDocumentEventArgs>();
		readonly List<SpdocumentsErrorEventArgs> errors = new List<SpdocumentsErrorEventArgs>();
		readonly List<string> transfers = new List<string>();
		int connected, disconnected;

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
			docs.OnDisconnected += (s, e) => disconnected++;
			docs.OnStartTransfer += (s, e) => transfers.Add("start " + e.Direction);
			docs.OnTransfer += (s, e) => transfers.Add("transfer " + e.Direction + " " + e.BytesTransferred);
			docs.OnEndTransfer += (s, e) => transfers.Add("end " + e.Direction);
			// The tests drive the engine directly. The public methods throw LicenseException, as
			// the first test shows. All handlers are attached before this line.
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
			// No operation may reach the server, so the licence check has to run before any
			// request is built.
			Assert.Empty(server.Operations);
		}

		[Fact]
		public void AddUploadsFromLocalFileAndFromAStream() {
			docs.LocalFile = LocalFile("a.txt", "first document");
			engine.PutDocument("a.txt");
			Assert.Equal(Bytes("first document"), server.GetDocument(Library, "a.txt"));
			Assert.True(connected > 0 && disconnected > 0);
			// Direction 0 is the put here. There must be a start, then at least one progress
			// event, then the end, in that order.
			int lastTransfer = transfers.FindLastIndex(t => t.StartsWith("transfer 0"));
			Assert.True(transfers.IndexOf("start 0") >= 0 && transfers.IndexOf("start 0") < lastTransfer && lastTransfer < transfers.IndexOf("end 0"));

			// LocalFile is cleared so that the upload stream becomes the source.
			docs.LocalFile = "";
			engine.SetUploadStream(new MemoryStream(Bytes("from a stream")));
			engine.PutDocument("b.txt");
			Assert.Equal(Bytes("from a stream"), server.GetDocument(Library, "b.txt"));

			// Once LocalFile is set again, it wins over the stream used above.
			docs.LocalFile = LocalFile("c.txt", "after the stream");
			engine.PutDocument("c.txt");
			Assert.Equal(Bytes("after the stream"), server.GetDocument(Library, "c.txt"));

			docs.LocalFile = LocalFile("d.txt", "named after the file");
			// With an empty name, the document takes the local file's name, so d.txt here.
			engine.PutDocument("");
			Assert.Equal(Bytes("named after the file"), server.GetDocument(Library, "d.txt"));

			// After a failed put, the next request must not carry the previous file's content.
			docs.Password = "wrong";
			Assert.ThrowsAny<Exception>(() => engine.PutDocument("e.txt"));
			docs.Password = "secret";
			engine.CreateFolder("Later");
			Assert.DoesNotContain("named after the file", server.LastRequest);
		}

		[Fact]
		public void GetDownloadsToLocalFileAndToAStream() {
			server.AddDocument(Library, "a.txt", Bytes("version one"));
			// Adding the same name twice makes a second version, and a download returns the latest
			// one.
			server.AddDocument(Library, "a.txt", Bytes("version two"));
			string local = Path.Combine(dir, "copy.txt");
			docs.LocalFile = local;
			engine.UploadDocument("a.txt");
			Assert.Equal("version two", File.ReadAllText(local));
			Assert.Contains("start 1", transfers);
			Assert.Contains("end 1", transfers);

			docs.LocalFile = "";
			MemoryStream stream = new MemoryStream();
			engine.SetPostStream(stream);
			engine.UploadDocument("a.txt");
			Assert.Equal(Bytes("version two"), stream.ToArray());
		}

		[Fact]
		public void AddFolderCreatesAFolderThatTakesDocuments() {
			engine.CreateFolder("Reports");
			docs.LocalFile = LocalFile("r.txt", "report");
			engine.PutDocument("Reports/r.txt");
			// A folder is listed with a trailing slash, ahead of its contents.
			Assert.Equal(new[] { "Reports/", "Reports/r.txt" }, server.GetPaths(Library));
		}

		[Fact]
		public void CheckOutMarksTheDocument() {
			server.AddDocument(Library, "a.txt", Bytes("text"));
			engine.CheckOutDocument("a.txt");
			Assert.Equal("alice", server.GetCheckoutUser(Library, "a.txt"));
		}

		[Fact]
		public void CheckInWithACommentPublishesTheLocalFile() {
			server.AddDocument(Library, "a.txt", Bytes("text"));
			engine.CheckOutDocument("a.txt");
			docs.LocalFile = LocalFile("a.txt", "edited text");
			engine.CheckInDocument("a.txt", "fixed a typo");
			Assert.Equal(Bytes("edited text"), server.GetDocument(Library, "a.txt"));
			// The first version had no comment. Check-in adds the comment and clears the checkout
			// user to an empty string.
			Assert.Equal(new[] { "", "fixed a typo" }, server.GetVersionComments(Library, "a.txt"));
			Assert.Equal("", server.GetCheckoutUser(Library, "a.txt"));
		}

		[Fact]
		public void DiscardCheckoutDropsTheDraft() {
			server.AddDocument(Library, "a.txt", Bytes("text"));
			engine.CheckOutDocument("a.txt");
			docs.LocalFile = LocalFile("a.txt", "draft");
			engine.PutDocument("a.txt");
			engine.UndoCheckOut("a.txt");
			// Undoing the checkout also throws away the put made while the document was checked
			// out.
			Assert.Equal(Bytes("text"), server.GetDocument(Library, "a.txt"));
			Assert.Equal("", server.GetCheckoutUser(Library, "a.txt"));
		}

		[Fact]
		public void DeleteRemovesTheDocument() {
			server.AddDocument(Library, "a.txt", Bytes("text"));
			server.AddDocument(Library, "b.txt", Bytes("text"));
			engine.DeleteDocument("a.txt");
			Assert.Equal(new[] { "b.txt" }, server.GetPaths(Library));
		}

		[Fact]
		public void CopyPutsATwinInAnotherLibrary() {
			server.CreateLibrary("Archive");
			server.AddDocument(Library, "a.txt", Bytes("text"));
			engine.CopyDocument("a.txt", "Archive", "b.txt");
			Assert.Equal(Bytes("text"), server.GetDocument(Library, "a.txt"));
			Assert.Equal(Bytes("text"), server.GetDocument("Archive", "b.txt"));
		}

		[Fact]
		public void MoveTakesTheDocumentIntoAFolder() {
			server.AddDocument(Library, "Old/", null);
			server.AddDocument(Library, "a.txt", Bytes("text"));
			// The destination is library-qualified, unlike the bare name that MoveDocument takes
			// below.
			engine.RenameDocument("a.txt", Library + "/Old", "a.txt");
			Assert.Equal(new[] { "Old/", "Old/a.txt" }, server.GetPaths(Library));
		}

		[Fact]
		public void RenameRenamesInPlace() {
			server.AddDocument(Library, "a.txt", Bytes("text"));
			engine.MoveDocument("a.txt", "b.txt");
			Assert.Equal(new[] { "b.txt" }, server.GetPaths(Library));
			Assert.Equal(Bytes("text"), server.GetDocument(Library, "b.txt"));
		}

		[Fact]
		public void ListFiresOnDocumentPerEntryPageByPageAndInASubfolder() {
			server.AddDocument(Library, "Sub/", null);
			server.AddDocument(Library, "a.txt", Bytes("a"));
			server.AddDocument(Library, "b.txt", Bytes("b"));
			server.AddDocument(Library, "Sub/c.txt", Bytes("c"));
			engine.CheckOutDocument("b.txt");
			((IConfigSource)engine).Config("RowLimit=2");
			engine.LoadItems();
			Assert.Equal("2", ((IConfigSource)engine).Config("PagingId"));
			engine.LoadItems();
			Assert.Equal(new[] { "Sub", "a.txt", "b.txt" }, documents.ConvertAll(d => d.FileName));
			Assert.Equal("", ((IConfigSource)engine).Config("PagingId"));
			Assert.True(documents[0].IsFolder);
			Assert.False(documents[1].IsFolder);
			Assert.Equal(Library + "/a.txt", documents[1].FileReference);
			// b.txt was checked out above, so its entry names the checkout user.
			Assert.Equal("alice", documents[2].CheckedOutBy);
			Assert.Equal("alice", documents[2].Author);

			documents.Clear();
			((IConfigSource)engine).Config("Subfolder=" + Library + "/Sub");
			engine.LoadItems();
			Assert.Equal(new[] { "c.txt" }, documents.ConvertAll(d => d.FileName));
		}

		[Fact]
		public void GetIdReadsTheDocumentId() {
			server.AddDocument(Library, "a.txt", Bytes("a"));
			server.AddDocument(Library, "b.txt", Bytes("b"));
			Assert.Equal(server.GetDocumentId(Library, "b.txt"), engine.GetDocumentId("b.txt"));
		}

		[Fact]
		public void ListVersionsFillsVersionsAndFiresOnVersionAndGetTakesOneByItsURL() {
			List<SpdocumentsVersionEventArgs> versions = new List<SpdocumentsVersionEventArgs>();
			docs.OnVersion += (s, e) => versions.Add(e);
			server.AddDocument(Library, "a.txt", Bytes("one"), "first");
			server.AddDocument(Library, "a.txt", Bytes("three"), "second");
			engine.LoadVersions("a.txt");
			// Versions come newest first. The current version carries an "@" prefix.
			Assert.Equal(new[] { "@2.0", "1.0" }, versions.ConvertAll(v => v.Version));
			Assert.Equal(new[] { "second", "first" }, versions.ConvertAll(v => v.Comments));
			// The sizes are byte counts: "one" is 3 and "three" is 5.
			Assert.Equal(3, versions[1].Size);
			Assert.Equal("alice", versions[1].CreatedBy);
			Assert.Equal(2, docs.Versions.Count);
			Assert.Equal(versions[1].URL, docs.Versions[1].URL);
			Assert.Equal(5, docs.Versions[0].Size);
			// Clone copies the entries deeply, so an edit to the copy leaves the component's list
			// unchanged.
			SPVersionList copy = (SPVersionList)docs.Versions.Clone();
			copy[1].Comments = "edited";
			Assert.Equal("first", docs.Versions[1].Comments);
			Assert.Equal(1, copy.IndexOf(copy[1]));

			MemoryStream stream = new MemoryStream();
			engine.SetPostStream(stream);
			((IConfigSource)engine).Config("VersionURL=" + docs.Versions[1].URL);
			engine.UploadDocument("a.txt");
			Assert.Equal(Bytes("one"), stream.ToArray());
		}

		[Fact]
		public void MissingDocumentReachesTheExceptionAndADeliveryErrorReachesOnError() {
			CertException e = Assert.Throws<CertException>(() => engine.CheckOutDocument("missing.txt"));
			Assert.Equal(909, e.GetErrorCode());
			Assert.Contains("'Shared Documents/missing.txt' is invalid", e.GetErrorMessage());
			e = Assert.Throws<CertException>(() => engine.GetDocumentId("missing.txt"));
			Assert.Equal(909, e.GetErrorCode());
			Assert.Contains("Document ID", e.GetErrorMessage());
			docs.LocalFile = Path.Combine(dir, "missing.txt");
			e = Assert.Throws<CertException>(() => engine.UploadDocument("missing.txt"));
			Assert.Equal(151, e.GetErrorCode());
			Assert.Contains("404", e.GetErrorMessage());
			// A failed download must not leave a local file behind.
			Assert.False(File.Exists(docs.LocalFile));

			server.AddDocument(Library, "a.txt", Bytes("text"));
			docs.LocalFile = Path.Combine(dir, "no such folder", "a.txt");
			e = Assert.Throws<CertException>(() => engine.UploadDocument("a.txt"));
			Assert.Equal(303, e.GetErrorCode());
			// Only the local write failure reaches OnError. Assert.Single shows that the earlier
			// server refusals did not raise it.
			Assert.Equal(303, Assert.Single(errors).ErrorCode);
		}

		[Fact]
		public void HandlerErrorReachesOnErrorAndTheException() {
			server.AddDocument(Library, "a.txt", Bytes("text"));
			docs.OnDocument += (s, a) => { throw new InvalidOperationException("handler failed"); };
			// An exception from a handler surfaces as code -1. Its message is also passed to
			// OnError.
			CertException e = Assert.Throws<CertException>(() => engine.LoadItems());
			Assert.Equal(-1, e.GetErrorCode());
			Assert.Contains("handler failed", Assert.Single(errors).Description);
		}
	}
}
