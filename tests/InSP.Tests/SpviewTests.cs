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
	/// Each test gets its own server on a free port, holding a "Tasks" list with its default view
	/// plus the "By Priority" view. xUnit builds a new instance per test, so no server state
	/// carries over between tests.
	/// </summary>
	public class SpviewTests : IDisposable {
		readonly SharePointServer server = new SharePointServer(SharePointServer.FreePort(), "alice", "secret");
		readonly Spview spview = new Spview();
		readonly ViewOperations engine;
		readonly List<SpviewViewListEventArgs> listed = new List<SpviewViewListEventArgs>();
		readonly string byPriority;

		public SpviewTests() {
			server.AuthMode = AuthMode.Basic;
			server.Start();
			server.CreateList("Tasks", "Priority:Number");
			// Keep the id CreateView returns: the tests compare it with the ids the component
			// reports. The row limit of 10 and the two fields are what GetViewInfoReadsTheView
			// expects back.
			byPriority = server.CreateView("Tasks", "By Priority", "<OrderBy><FieldRef Name=\"Priority\" Ascending=\"FALSE\" /></OrderBy>", 10, false, "Title", "Priority");
			spview.URL = server.Url;
			spview.User = "alice";
			spview.Password = "secret";
			spview.AuthScheme = SpviewAuthSchemes.authBasic;
			spview.List = "Tasks";
			// Events are collected and checked after the call, so both their count and their order
			// are asserted.
			spview.OnViewList += (s, e) => listed.Add(e);
			// The public methods throw LicenseException without a runtime licence, so the tests
			// drive the engine behind the component instead.
			engine = Engines.Of<ViewOperations>(spview);
		}

		public void Dispose() {
			spview.Dispose();
			server.Dispose();
		}

		/// <summary>
		/// The server keeps the view id under "Name" and the title under "DisplayName". Returns
		/// null when no view has the id, which DeleteViewRemovesIt relies on.
		/// </summary>
		IDictionary<string, string> ServerView(string id) {
			return server.GetViews("Tasks").FirstOrDefault(v => v["Name"] == id);
		}

		[Fact]
		public void PublicMethodsRefuseWithoutARuntimeLicence() {
			Assert.Throws<LicenseException>(() => spview.ListViews());
			Assert.Throws<LicenseException>(() => new Spview("any-key"));
		}

		[Fact]
		public void ListViewsFiresOnViewListPerView() {
			server.AuthMode = AuthMode.Ntlm;
			spview.AuthScheme = SpviewAuthSchemes.authNtlm;
			engine.PrepareGetViewCollection();
			// The default "All Items" comes first, then the view made in setup.
			Assert.Equal(new[] { "All Items", "By Priority" }, listed.ConvertAll(e => e.ViewName));
			Assert.Equal(new[] { server.GetDefaultViewId("Tasks"), byPriority }, listed.ConvertAll(e => e.ViewId));
			Assert.Equal(new[] { true, false }, listed.ConvertAll(e => e.ViewIsDefault));
			Assert.Equal("HTML", listed[1].ViewType);
			// The URL is server-relative and built from the name without spaces: "By Priority"
			// gives "ByPriority.aspx".
			Assert.Equal("/Lists/Tasks/ByPriority.aspx", listed[1].ViewURL);
		}

		[Fact]
		public void GetViewInfoReadsTheView() {
			spview.ViewId = byPriority;
			engine.PrepareGetView();
			Assert.Equal(byPriority, spview.ViewId);
			Assert.Equal("By Priority", spview.ViewName);
			Assert.Equal("HTML", spview.ViewType);
			Assert.Equal("/Lists/Tasks/ByPriority.aspx", spview.ViewURL);
			Assert.False(spview.ViewIsDefault);
			// The stored query comes back wrapped in a Query element that may carry attributes, so
			// a pattern is used rather than equality.
			Assert.Matches("^<Query[ >].*<OrderBy><FieldRef Name=\"Priority\" Ascending=\"FALSE\" /></OrderBy></Query>$", spview.ViewQuery);
			Assert.Equal("Title,Priority", spview.ViewFields);
			// RowLimit has no property. It is read with Config("RowLimit") and set with
			// Config("RowLimit=5").
			Assert.Equal("10", ((IConfigSource)engine).Config("RowLimit"));
		}

		[Fact]
		public void AddViewFillsThePropertiesFromTheAnswer() {
			spview.ViewName = "Urgent";
			spview.ViewFields = "Title,Priority";
			// The test sends "Html" and reads back "HTML", showing the properties are refilled
			// from the server's answer rather than kept from the input.
			spview.ViewType = "Html";
			spview.ViewQuery = "<Query><Where><Gt><FieldRef Name=\"Priority\" /><Value Type=\"Number\">2</Value></Gt></Where></Query>";
			spview.ViewIsDefault = true;
			((IConfigSource)engine).Config("RowLimit=5");
			engine.PrepareAddView();
			IDictionary<string, string> added = ServerView(spview.ViewId);
			Assert.Equal("Urgent", added["DisplayName"]);
			Assert.Equal("TRUE", added["DefaultView"]);
			// Making the new view the default must clear the flag on "All Items".
			Assert.Equal("FALSE", ServerView(server.GetDefaultViewId("Tasks"))["DefaultView"]);
			Assert.Equal("Title,Priority", added["ViewFields"]);
			Assert.Equal("5", added["RowLimit"]);
			// The Query wrapper is stripped before storing, so the server holds only the inner
			// Where.
			Assert.Equal("<Where><Gt><FieldRef Name=\"Priority\" /><Value Type=\"Number\">2</Value></Gt></Where>", added["Query"]);
			Assert.Equal("/Lists/Tasks/Urgent.aspx", spview.ViewURL);
			Assert.Equal("HTML", spview.ViewType);
			Assert.True(spview.ViewIsDefault);
			Assert.Contains("<Gt>", spview.ViewQuery);
		}

		[Fact]
		public void UpdateViewChangesTheView() {
			spview.ViewId = byPriority;
			// Reading the view first loads its current query. The update leaves ViewQuery as
			// loaded, so the stored OrderBy survives.
			engine.PrepareGetView();
			spview.ViewName = "Most Urgent";
			spview.ViewFields = "Title";
			spview.ViewIsDefault = true;
			((IConfigSource)engine).Config("RowLimit=20");
			engine.PrepareUpdateView();
			IDictionary<string, string> updated = ServerView(byPriority);
			Assert.Equal("Most Urgent", updated["DisplayName"]);
			Assert.Equal("TRUE", updated["DefaultView"]);
			Assert.Equal("Title", updated["ViewFields"]);
			Assert.Equal("20", updated["RowLimit"]);
			Assert.Equal("<OrderBy><FieldRef Name=\"Priority\" Ascending=\"FALSE\" /></OrderBy>", updated["Query"]);
			Assert.Equal("Most Urgent", spview.ViewName);
			Assert.True(spview.ViewIsDefault);
			Assert.Equal("20", ((IConfigSource)engine).Config("RowLimit"));

			// An apostrophe and an ampersand must survive escaping in the request.
			spview.ViewName = "Ann's & Bob's";
			engine.PrepareUpdateView();
			Assert.Equal("Ann's & Bob's", ServerView(byPriority)["DisplayName"]);
		}

		[Fact]
		public void DeleteViewRemovesIt() {
			spview.ViewId = byPriority;
			engine.PrepareDeleteView();
			Assert.Null(ServerView(byPriority));
			// Only the default view is left.
			Assert.Single(server.GetViews("Tasks"));
		}

		[Fact]
		public void AddViewWithoutANameIsRefusedBeforeAnyRequest() {
			spview.ViewFields = "Title";
			spview.ViewType = "Html";
			// 901 is raised before anything is sent, which the empty Operations log confirms.
			CertException e = Assert.Throws<CertException>(() => engine.PrepareAddView());
			Assert.Equal(901, e.GetErrorCode());
			Assert.Empty(server.Operations);
		}
	}
}
