using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CertStore;
using nsoftware.InSP;
using SharePointStandIn;
using Xunit;

namespace InSP.Tests {
	/// <summary>
	/// Each test starts with a Tasks list of two items and the columns Priority and Notes, in Basic
	/// mode.
	/// </summary>
	public class SpsiteTests : IDisposable {
		readonly SharePointServer server = new SharePointServer(SharePointServer.FreePort(), "alice", "secret");
		readonly Spsite spsite = new Spsite();
		readonly ListsSchemaClient engine;
		readonly List<SpsiteColumnEventArgs> columns = new List<SpsiteColumnEventArgs>();
		readonly List<SpsiteContentTypeEventArgs> types = new List<SpsiteContentTypeEventArgs>();
		readonly List<SpsiteErrorEventArgs> errors = new List<SpsiteErrorEventArgs>();

		public SpsiteTests() {
			server.AuthMode = AuthMode.Basic;
			server.Start();
			server.CreateList("Tasks", "Priority:Number", "Notes");
			server.AddItem("Tasks", "Title", "one", "Priority", "1");
			server.AddItem("Tasks", "Title", "two", "Priority", "2");
			spsite.URL = server.Url;
			spsite.User = "alice";
			spsite.Password = "secret";
			spsite.AuthScheme = SpsiteAuthSchemes.authBasic;
			spsite.OnColumn += (s, e) => columns.Add(e);
			spsite.OnContentType += (s, e) => types.Add(e);
			spsite.OnError += (s, e) => errors.Add(e);
			engine = Engines.Of<ListsSchemaClient>(spsite);
		}

		public void Dispose() {
			spsite.Dispose();
			server.Dispose();
		}

		string Config(string setting) {
			return ((IConfigSource)engine).Config(setting);
		}

		/// <summary>
		/// Throws InvalidOperationException if Columns has no such name.
		/// </summary>
		SPColumn Column(string name) {
			return spsite.Columns.First(c => c.Name == name);
		}

		[Fact]
		public void PublicMethodsRefuseWithoutARuntimeLicence() {
			Assert.Throws<LicenseException>(() => spsite.ListLists());
		}

		[Fact]
		public void ListListsShowsHiddenListsOnlyWithIncludeHidden() {
			// The arguments are title, template, description and a hidden flag. The hidden list
			// appears only with IncludeHidden.
			server.AddList("Announcements", 104, "News", false);
			server.AddList("User Information List", 100, "", true);
			List<SpsiteListEventArgs> found = new List<SpsiteListEventArgs>();
			spsite.OnList += (s, e) => found.Add(e);
			engine.GetVisibleLists();
			Assert.Equal(new[] { "Tasks", "Announcements" }, found.ConvertAll(e => e.Title));
			Assert.Equal(2, found[0].ItemCount);
			Assert.Equal(104, found[1].ListType);
			// Template 104 has base type 0. A library (101) gets base type 1, as AddLists shows.
			Assert.Equal(0, found[1].ListBaseType);
			Assert.Equal("News", found[1].Description);
			Assert.Equal("/Lists/Announcements/AllItems.aspx", found[1].ViewURL);

			found.Clear();
			Config("IncludeHidden=true");
			engine.GetVisibleLists();
			Assert.Equal(new[] { "Tasks", "Announcements", "User Information List" }, found.ConvertAll(e => e.Title));
		}

		[Fact]
		public void ListLibrariesNamesEachLibraryFromItsViewUrl() {
			server.AddList("Shared Documents", 101, "Team files", false);
			server.AddList("Hidden Library", 101, "", true);
			List<string> names = new List<string>(), raw = new List<string>();
			List<SpsiteDocumentLibraryEventArgs> found = new List<SpsiteDocumentLibraryEventArgs>();
			// LibraryName and RawEntry hold values only while the event runs. They are empty once
			// the call returns.
			spsite.OnDocumentLibrary += (s, e) => {
				found.Add(e);
				names.Add(Config("LibraryName"));
				raw.Add(Config("RawEntry"));
			};
			engine.GetListCollection();
			Assert.Equal(new[] { "Shared Documents" }, found.ConvertAll(e => e.Title));
			Assert.Equal("Team files", found[0].Description);
			Assert.Equal(new[] { "Shared Documents" }, names);
			Assert.Contains("ServerTemplate=\"101\"", raw[0]);
			Assert.Equal("", Config("LibraryName"));
		}

		[Fact]
		public void ListSubSitesAndTemplates() {
			server.AddSubSite("team", "Team");
			server.AddSubSite("team/docs", "Docs");
			server.AddSubSite("projects", "Projects");
			List<SpsiteSubSiteEventArgs> sites = new List<SpsiteSubSiteEventArgs>();
			List<SpsiteTemplateEventArgs> templates = new List<SpsiteTemplateEventArgs>();
			spsite.OnSubSite += (s, e) => sites.Add(e);
			spsite.OnTemplate += (s, e) => templates.Add(e);
			engine.GetWebCollection();
			// Only direct subsites are listed. team/docs appears only when the URL points at
			// team/.
			Assert.Equal(new[] { "Team", "Projects" }, sites.ConvertAll(e => e.Title));
			Assert.Equal(server.Url + "team", sites[0].URL);

			sites.Clear();
			spsite.URL = server.Url + "team/";
			engine.GetWebCollection();
			Assert.Equal(new[] { server.Url + "team/docs" }, sites.ConvertAll(e => e.URL));

			engine.GetListTemplates();
			SpsiteTemplateEventArgs library = templates.Single(t => t.TemplateId == "101");
			Assert.Equal("doclib", library.Name);
			Assert.Equal("Document Library", library.DisplayName);
		}

		[Fact]
		public void AddListsUpdateAPropertyAndDeleteAList() {
			engine.AddListWithDescription("Issues", "Open issues", 100);
			engine.AddList("Reports", 101);
			IDictionary<string, string> issues = server.GetListProperties("Issues");
			Assert.Equal("Open issues", issues["Description"]);
			Assert.Equal("100", issues["ServerTemplate"]);
			Assert.Equal("1", server.GetListProperties("Reports")["BaseType"]);

			engine.UpdateListProperty("Issues", "Description", "Closed & open <issues>");
			Assert.Equal("Closed & open <issues>", server.GetListProperties("Issues")["Description"]);

			engine.DeleteList("Issues");
			// Deleting a list leaves the others in their original order.
			Assert.Equal(new[] { "Tasks", "Reports" }, server.GetListTitles());
		}

		[Fact]
		public void DescribeListFiresOnColumnAndFillsColumns() {
			engine.GetList("Tasks");
			Assert.Equal("2", Config("ListItemCount"));
			Assert.Equal(spsite.Columns.Count, columns.Count);
			SpsiteColumnEventArgs priority = columns.Single(c => c.Name == "Priority");
			Assert.Equal("Number", priority.ColumnType);
			// The Number column is stored under an internal name such as float1.
			Assert.Equal("float1", priority.ColumnName);
			Assert.True(Column("ID").PrimaryKey);
			Assert.True(Column("Title").FromBaseType);
			// Columns read from the server start with the update operation.
			Assert.Equal(ColumnUpdateOps.cmoUpdate, Column("Notes").UpdateOp);
			Assert.StartsWith("<Field ", Column("Notes").RawXML);
		}

		[Fact]
		public void RequiredAndHiddenColumnsReadTheirOwnFlags() {
			// This column is given only as RawXML. Its name, type, hidden flag and customization
			// properties are all read from it. Indexes are looked up by name because their
			// positions are not fixed.
			spsite.Columns.Add(new SPColumn { RawXML = "<Field Name=\"Secret\" Type=\"Text\" Hidden=\"TRUE\"><Customization><ArrayOfProperty>"
				+ "<Property><Name>SspId</Name><Value>s-1</Value></Property><Property><Name>TermSetId</Name><Value>t-2</Value></Property>"
				+ "</ArrayOfProperty></Customization></Field>" });
			engine.UpdateList("Tasks");
			engine.GetList("Tasks");
			List<SPColumn> list = spsite.Columns.ToList();
			int title = list.FindIndex(c => c.Name == "Title"), secret = list.FindIndex(c => c.Name == "Secret");
			Assert.True(columns.Single(c => c.Name == "Title").IsRequired);
			Assert.False(columns.Single(c => c.Name == "Secret").IsRequired);
			Assert.True(spsite.Columns[title].Required);
			Assert.False(spsite.Columns[title].Hidden);
			Assert.True(spsite.Columns[secret].Hidden);
			Assert.False(spsite.Columns[secret].Required);
			// Config returns the flags as "True" or "False".
			Assert.Equal("False", Config("ColumnHidden[" + title + "]"));
			Assert.Equal("True", Config("ColumnHidden[" + secret + "]"));
			Assert.Equal("s-1", Config("ListFields.SspId[" + secret + "]"));
			Assert.Equal("t-2", Config("ListFields.TermSetId[" + secret + "]"));
			SPColumnList copy = (SPColumnList)spsite.Columns.Clone();
			copy[title].DisplayName = "Heading";
			Assert.Equal("Title", spsite.Columns[title].DisplayName);
			Assert.Equal(title, copy.IndexOf(copy[title]));
		}

		[Fact]
		public void ListColumnsAreAddedUpdatedAndDeletedThroughColumns() {
			engine.GetList("Tasks");
			// The new column is added, Priority is renamed and Notes is dropped, all in one call.
			// Existing item values must survive.
			spsite.Columns.Add(new SPColumn("Estimate", "Estimate (days)", "Number"));
			Column("Priority").DisplayName = "Importance";
			Column("Notes").UpdateOp = ColumnUpdateOps.cmoDelete;
			engine.UpdateList("Tasks");
			Assert.Equal("Estimate (days)", server.GetField("Tasks", "Estimate")["DisplayName"]);
			Assert.Equal("Number", server.GetField("Tasks", "Estimate")["Type"]);
			Assert.Equal("Importance", server.GetField("Tasks", "Priority")["DisplayName"]);
			Assert.Null(server.GetField("Tasks", "Notes"));
			Assert.Equal("2", server.GetItem("Tasks", 2)["Priority"]);
		}

		[Fact]
		public void ColumnErrorsComeBackFromTheResults() {
			spsite.Columns.Add(new SPColumn("Size", "Size", "Bogus"));
			CertException e = Assert.Throws<CertException>(() => engine.UpdateList("Tasks"));
			Assert.Equal(909, e.GetErrorCode());
			// A failure reported in the results becomes 909 with the server's text.
			Assert.Contains("Field type Bogus is not installed properly", e.GetErrorMessage());

			spsite.Columns.Clear();
			spsite.Columns.Add(new SPColumn("Title", "Title"));
			spsite.Columns[0].UpdateOp = ColumnUpdateOps.cmoDelete;
			e = Assert.Throws<CertException>(() => engine.UpdateColumns());
			Assert.Contains("included in content types cannot be deleted", e.GetErrorMessage());
			// The refused delete leaves Title in place. A null list means the site.
			Assert.Contains("Title", server.GetFieldNames(null));
		}

		[Fact]
		public void SiteColumnsAreListedAndChanged() {
			engine.GetColumns();
			Assert.Contains(columns, c => c.Name == "DueDate" && c.DisplayName == "Due Date" && c.ColumnType == "DateTime");
			Assert.Equal(columns.Count, spsite.Columns.Count);

			spsite.Columns.Add(new SPColumn("Budget", "Budget", "Currency"));
			Column("DueDate").DisplayName = "Deadline";
			engine.UpdateColumns();
			Assert.Equal("Currency", server.GetField(null, "Budget")["Type"]);
			Assert.Equal("Deadline", server.GetField(null, "DueDate")["DisplayName"]);

			spsite.Columns.Clear();
			spsite.Columns.Add(new SPColumn("Budget", "Budget"));
			spsite.Columns[0].UpdateOp = ColumnUpdateOps.cmoDelete;
			engine.UpdateColumns();
			Assert.Null(server.GetField(null, "Budget"));
		}

		[Fact]
		public void SiteContentTypesAreListedDescribedCreatedUpdatedAndDeleted() {
			List<string> raw = new List<string>();
			spsite.OnContentType += (s, e) => raw.Add(Config("RawEntry"));
			engine.GetContentTypes();
			Assert.Contains(types, t => t.Id == "0x0108" && t.Name == "Task" && t.Group == "List Content Types");
			Assert.StartsWith("<ContentType ", raw[0]);

			types.Clear();
			engine.GetContentType("0x0108");
			Assert.Equal("Task", types.Single().Name);
			Assert.Contains(columns, c => c.Name == "Priority");
			Assert.Equal(columns.Count, spsite.Columns.Count);

			spsite.Columns.Clear();
			spsite.Columns.Add(new SPColumn("DueDate", "Due Date", "DateTime"));
			string id = engine.CreateContentType("Request", "0x01");
			// The new ID is built from the parent 0x01.
			Assert.StartsWith("0x0100", id);
			// Title comes from the parent, ahead of the given columns.
			Assert.Equal(new[] { "Title", "DueDate" }, server.GetContentTypeFields(null, "Request"));

			spsite.Columns[0].Name = "Priority";
			engine.UpdateContentType(id);
			// Update adds the listed column and keeps the ones already there.
			Assert.Equal(new[] { "Title", "DueDate", "Priority" }, server.GetContentTypeFields(null, "Request"));

			engine.DeleteContentType(id);
			Assert.DoesNotContain("Request", server.GetContentTypeNames(null));
		}

		[Fact]
		public void ListContentTypesAreListedDescribedAttachedUpdatedAndRemoved() {
			engine.GetListContentTypes("Tasks");
			Assert.Equal("Item", types.Single().Name);
			Assert.StartsWith("0x0100", types[0].Id);

			engine.ApplyContentTypeToList("0x0108", "Tasks");
			Assert.Equal(new[] { "Item", "Task" }, server.GetContentTypeNames("Tasks"));
			Assert.Contains("DueDate", server.GetFieldNames("Tasks"));

			types.Clear();
			engine.GetListContentTypes("Tasks");
			string task = types[1].Id;
			// The list's copy of Task gets an ID under 0x0108.
			Assert.StartsWith("0x010800", task);

			types.Clear();
			engine.GetListContentType("Tasks", task);
			Assert.Equal("Task", types.Single().Name);
			Assert.Contains(columns, c => c.Name == "DueDate" && c.ColumnName.StartsWith("datetime"));

			spsite.Columns.Clear();
			spsite.Columns.Add(new SPColumn("Notes", "Notes"));
			// GetListContentType and UpdateContentTypeInList take the list first.
			// ApplyContentTypeToList and DeleteContentTypeFromList take the ID first.
			engine.UpdateContentTypeInList("Tasks", task, false);
			Assert.Contains("Notes", server.GetContentTypeFields("Tasks", "Task"));

			engine.DeleteContentTypeFromList(task, "Tasks");
			Assert.Equal(new[] { "Item" }, server.GetContentTypeNames("Tasks"));
		}

		[Fact]
		public void RefusalsReachTheCaller() {
			CertException e = Assert.Throws<CertException>(() => engine.GetList("Missing"));
			Assert.Equal(909, e.GetErrorCode());
			Assert.Contains("soap:Server", e.GetErrorMessage());
			// A fault must fire no OnColumn.
			Assert.Empty(columns);

			spsite.OnColumn += (s, a) => { throw new InvalidOperationException("handler failed"); };
			e = Assert.Throws<CertException>(() => engine.GetList("Tasks"));
			Assert.Equal(-1, e.GetErrorCode());
			Assert.Equal(-1, errors[0].ErrorCode);
			Assert.Contains("handler failed", errors[0].Description);
		}
	}
}
