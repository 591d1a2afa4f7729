using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CertStore;
using nsoftware.InSP;
using SharePointStandIn;
using Xunit;

namespace InSP.Tests {
	/// <summary>
	/// Each test starts with a list of three items, IDs 1 to 3. The server runs in Basic mode, so
	/// AuthScheme has to match.
	/// </summary>
	public class SplistTests : IDisposable {
		readonly SharePointServer server = new SharePointServer(SharePointServer.FreePort(), "alice", "secret");
		readonly Splist splist = new Splist();
		readonly ListsClient engine;
		readonly List<SplistItemEventArgs> items = new List<SplistItemEventArgs>();
		readonly List<string> attachments = new List<string>();
		readonly List<SplistErrorEventArgs> errors = new List<SplistErrorEventArgs>();

		public SplistTests() {
			server.AuthMode = AuthMode.Basic;
			server.Start();
			server.CreateList("Tasks", "Priority:Number");
			server.AddItem("Tasks", "Title", "one", "Priority", "1");
			server.AddItem("Tasks", "Title", "two", "Priority", "2");
			server.AddItem("Tasks", "Title", "three", "Priority", "3");
			splist.URL = server.Url;
			splist.User = "alice";
			splist.Password = "secret";
			splist.AuthScheme = SplistAuthSchemes.authBasic;
			splist.List = "Tasks";
			splist.OnItem += (s, e) => items.Add(e);
			splist.OnAttachment += (s, e) => attachments.Add(e.URL);
			splist.OnError += (s, e) => errors.Add(e);
			engine = Engines.Of<ListsClient>(splist);
		}

		public void Dispose() {
			splist.Dispose();
			server.Dispose();
		}

		/// <summary>
		/// Takes name/value pairs, for example ("Title","x","Priority","1"), which gives 2 fields.
		/// FieldCount must be set first, and FieldIndex chooses which field the next two setters
		/// write. With an odd count, the last name is dropped.
		/// </summary>
		static SPItem Item(params string[] namesAndValues) {
			SPItem item = new SPItem();
			item.FieldCount = namesAndValues.Length / 2;
			for (int i = 0; i < item.FieldCount; i++) {
				item.FieldIndex = i;
				item.FieldName = namesAndValues[2 * i];
				item.FieldValue = namesAndValues[2 * i + 1];
			}
			return item;
		}

		[Fact]
		public void PublicMethodsRefuseWithoutARuntimeLicence() {
			Assert.Throws<LicenseException>(() => splist.ListItems());
			// The constructor that takes a key is refused as well.
			Assert.Throws<LicenseException>(() => new Splist("any-key"));
		}

		[Fact]
		public void ListItemsFiresOnItemAndFillsItems() {
			// The server and the component switch scheme together. A mismatch would fail before
			// any items arrive.
			server.AuthMode = AuthMode.Ntlm;
			splist.AuthScheme = SplistAuthSchemes.authNtlm;
			engine.GetListItems();
			Assert.Equal(new[] { "one", "two", "three" }, items.ConvertAll(e => e.Title));
			Assert.Equal("2", items[1].ItemId);
			Assert.Equal(3, splist.Items.Count);
			// Field names carry the ows_ prefix, and the index is zero-based.
			Assert.Equal("three", engine.GetFieldValue(2, "ows_Title"));
		}

		[Fact]
		public void ItemMarkerPagesThroughTheList() {
			((IConfigSource)engine).Config("RowLimit=2");
			engine.GetListItems();
			Assert.Equal(2, items.Count);
			Assert.NotEqual("", splist.ItemMarker);
			engine.GetListItems();
			Assert.Equal(new[] { "one", "two", "three" }, items.ConvertAll(e => e.Title));
			Assert.Equal("", splist.ItemMarker);
			Assert.Equal(2, items[2].ItemIndex);
			Assert.Equal("three", engine.GetFieldValue(items[2].ItemIndex, "ows_Title"));
		}

		[Fact]
		public void QueryFiltersTheItems() {
			splist.Query = "<Query><Where><Gt><FieldRef Name=\"Priority\"/><Value Type=\"Number\">1</Value></Gt></Where></Query>";
			engine.GetListItems();
			Assert.Equal(new[] { "two", "three" }, items.ConvertAll(e => e.Title));
		}

		[Fact]
		public void AddUpdateAndDeleteItems() {
			splist.Items.Add(Item("Title", "four", "Priority", "4"));
			engine.NewItem();
			// The new item gets ID 4, after the three seeded items.
			Assert.Equal("four", server.GetItem("Tasks", 4)["Title"]);
			Assert.Equal("four", items[0].Title);

			splist.Items.Clear();
			splist.Items.Add(Item("ID", "2", "Title", "deux"));
			// The & and <> must survive the round trip, so they have to be escaped in the request.
			splist.Items.Add(Item("ID", "3", "Title", "R&D <draft>"));
			engine.UpdateItem();
			Assert.Equal("deux", server.GetItem("Tasks", 2)["Title"]);
			Assert.Equal("R&D <draft>", server.GetItem("Tasks", 3)["Title"]);
			// Clone is deep: editing the copy leaves the original unchanged.
			SPItemList copy = (SPItemList)splist.Items.Clone();
			string value = splist.Items[0].FieldValue;
			copy[0].FieldValue = "zwei";
			Assert.Equal(value, splist.Items[0].FieldValue);
			Assert.True(copy.Remove(copy[0]));

			splist.Items.Clear();
			splist.Items.Add(Item("ID", "1"));
			engine.DeleteItem();
			Assert.Null(server.GetItem("Tasks", 1));
			// Four items minus the deleted one leaves 3.
			Assert.Equal(3, server.GetItems("Tasks").Count);
		}

		[Fact]
		public void AttachmentsAreAddedListedDownloadedAndDeleted() {
			string local = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
			byte[] data = new byte[3000];
			// The fixed seed makes the 3000 bytes the same on every run.
			new Random(7).NextBytes(data);
			File.WriteAllBytes(local, data);
			try {
				engine.AddAttachment("1", local);
				Assert.Equal(data, server.GetAttachment("Tasks", 1, Path.GetFileName(local)));

				engine.GetAttachments("1");
				Assert.Single(attachments);

				string copy = local + ".copy";
				splist.LocalFile = copy;
				engine.UploadFile(attachments[0]);
				Assert.Equal(data, File.ReadAllBytes(copy));
				File.Delete(copy);

				splist.LocalFile = "";
				MemoryStream stream = new MemoryStream();
				engine.SetPostStream(stream);
				engine.UploadFile(attachments[0]);
				Assert.Equal(data, stream.ToArray());

				engine.SetPostStream(null);
				engine.DeleteAttachment("1", attachments[0]);
				Assert.Empty(server.GetAttachmentNames("Tasks", 1));
			} finally {
				File.Delete(local);
			}
		}

		[Fact]
		public void ResponseAttributesAndCustomRequests() {
			engine.GetListItems();
			// The path leaves out the namespace prefixes, and @ selects an attribute.
			Assert.Equal("3", engine.ExtractResponse("/Envelope/Body/GetListItemsResponse/GetListItemsResult/listitems/data@ItemCount"));

			string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
				+ "<GetAttachmentCollection xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\"><listName>Tasks</listName><listItemID>1</listItemID></GetAttachmentCollection>"
				+ "</soap:Body></soap:Envelope>";
			// The header lines are separated by CRLF.
			string answer = engine.RunOperation(server.Url + "_vti_bin/Lists.asmx", envelope,
				"Content-Type: text/xml; charset=utf-8\r\nSOAPAction: \"http://schemas.microsoft.com/sharepoint/soap/GetAttachmentCollection\"");
			Assert.Contains("GetAttachmentCollectionResult", answer);
		}

		[Fact]
		public void ServerFaultReachesTheException() {
			splist.List = "Missing";
			CertException e = Assert.Throws<CertException>(() => engine.GetListItems());
			Assert.Equal(909, e.GetErrorCode());
			Assert.Contains("soap:Server", e.GetErrorMessage());
			// A fault must not fire OnItem for any part of the response.
			Assert.Empty(items);
		}

		[Fact]
		public void HandlerErrorReachesOnErrorAndTheException() {
			splist.OnItem += (s, a) => { throw new InvalidOperationException("handler failed"); };
			CertException e = Assert.Throws<CertException>(() => engine.GetListItems());
			Assert.Equal(-1, e.GetErrorCode());
			Assert.Equal(-1, errors[0].ErrorCode);
			Assert.Contains("handler failed", errors[0].Description);
		}

		[Fact]
		public void CallWithNoListSetIsRefusedBeforeAnyRequest() {
			splist.List = "";
			Assert.Throws<CertException>(() => engine.GetListItems());
			Assert.Empty(server.Operations);
		}

		[Fact]
		public void EventsAreDeliveredOnTheInvokeThroughThread() {
			int formThread = 0, eventThread = 0;
			Form form = null;
			ManualResetEvent ready = new ManualResetEvent(false);
			Thread ui = new Thread(() => {
				form = new Form();
				form.Shown += (s, e) => ready.Set();
				formThread = Thread.CurrentThread.ManagedThreadId;
				Application.Run(form);
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			Assert.True(ready.WaitOne(10000));
			splist.InvokeThrough = form;
			splist.OnItem += (s, e) => eventThread = Thread.CurrentThread.ManagedThreadId;
			engine.GetListItems();
			// Close has to run on the UI thread so that Application.Run returns and Join can
			// finish.
			form.Invoke(new MethodInvoker(form.Close));
			ui.Join();
			Assert.Equal(3, items.Count);
			Assert.Equal(formThread, eventThread);
		}
	}
}
