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
	/// Four items are seeded. "launch" appears in three titles, matched without regard to case.
	/// </summary>
	public class SpsearchTests : IDisposable {
		readonly SharePointServer server = new SharePointServer(SharePointServer.FreePort(), "alice", "secret");
		readonly Spsearch spsearch = new Spsearch();
		readonly SharePointQueryEx engine;

		public SpsearchTests() {
			server.Start();
			server.CreateList("Projects", "Owner", "Budget:Number");
			server.AddItem("Projects", "Title", "Alpha launch plan", "Owner", "Ann", "Budget", "300");
			server.AddItem("Projects", "Title", "Beta launch review", "Owner", "Bob", "Budget", "100");
			server.AddItem("Projects", "Title", "Gamma budget", "Owner", "Cy", "Budget", "200");
			server.AddItem("Projects", "Title", "Launch retrospective", "Owner", "Ann", "Budget", "50");
			spsearch.URL = server.Url;
			spsearch.User = "alice";
			spsearch.Password = "secret";
			engine = Engines.Of<SharePointQueryEx>(spsearch);
		}

		public void Dispose() {
			spsearch.Dispose();
			server.Dispose();
		}

		[Fact]
		public void PublicMethodsRefuseWithoutARuntimeLicence() {
			Assert.Throws<LicenseException>(() => spsearch.Search("launch"));
		}

		[Fact]
		public void KeywordSearchFillsTheResults() {
			engine.ExecuteQuery("launch");
			Assert.Equal(3, spsearch.ResultCount);
			Assert.Equal(3, spsearch.TotalResults);
			Assert.Equal(0, spsearch.ResultIndex);
			Assert.Equal("Alpha launch plan", spsearch.ResultProperties.First(p => p.Name == "Title").Value);
			// Index 1 is the second result, the item with ID 2, so Path points at its display
			// form.
			Assert.Equal(server.Url + "Lists/Projects/DispForm.aspx?ID=2", engine.GetPropertyValue(1, "Path"));
			spsearch.ResultIndex = 2;
			Assert.Equal("Launch retrospective", spsearch.ResultProperties.First(p => p.Name == "Title").Value);
			Assert.Equal("alice", spsearch.ResultProperties.First(p => p.Name == "Author").Value);

			// The field restriction and the exclusion together leave only Alpha.
			engine.ExecuteQuery("launch Owner:Ann -retrospective");
			Assert.Equal(1, spsearch.ResultCount);
			Assert.Equal("Alpha launch plan", engine.GetPropertyValue(0, "Title"));
			engine.ExecuteQuery("nothing");
			Assert.Equal(0, spsearch.ResultCount);
			// No matches also empties ResultProperties.
			Assert.Empty(spsearch.ResultProperties);
		}

		[Fact]
		public void RangeStartAndRangeCountPageTheResults() {
			// RangeStart is 1-based, so 2 skips Alpha. TotalResults still counts all 3.
			spsearch.RangeStart = 2;
			spsearch.RangeCount = 2;
			engine.ExecuteQuery("launch");
			Assert.Equal(2, spsearch.ResultCount);
			Assert.Equal(3, spsearch.TotalResults);
			Assert.Equal("Beta launch review", engine.GetPropertyValue(0, "Title"));
			Assert.Equal("Launch retrospective", engine.GetPropertyValue(1, "Title"));
		}

		[Fact]
		public void ResetKeepsTheDefaultRangeCount() {
			engine.ExecuteQuery("launch");
			string[] before = Enumerable.Range(0, spsearch.ResultCount).Select(i => engine.GetPropertyValue(i, "Title")).ToArray();
			engine.Reset();
			// Reset restores RangeCount to 10, which covers all three results again.
			Assert.Equal(10, spsearch.RangeCount);
			engine.ExecuteQuery("launch");
			Assert.Equal(before, Enumerable.Range(0, spsearch.ResultCount).Select(i => engine.GetPropertyValue(i, "Title")));
		}

		[Fact]
		public void PropertiesChooseTheColumnsAndTheOrder() {
			// The sort is Owner ascending, then Budget descending. Ann's Alpha (300) comes before
			// her retrospective (50), and Bob comes last.
			spsearch.Properties.Add(new SPProperty { Name = "Owner", SortBy = TSortBies.sbAscending });
			spsearch.Properties.Add(new SPProperty { Name = "Budget", SortBy = TSortBies.sbDescending });
			spsearch.Properties.Add(new SPProperty { Name = "Title" });
			engine.ExecuteQuery("launch");
			Assert.Equal(new[] { "Owner", "Budget", "Title" }, spsearch.ResultProperties.Select(p => p.Name));
			SPPropertyList copy = (SPPropertyList)spsearch.Properties.Clone();
			copy[0].Name = "Author";
			Assert.Equal("Owner", spsearch.Properties[0].Name);
			Assert.Equal(0, copy.IndexOf(copy[0]));
			Assert.Equal(new[] { "Alpha launch plan", "Launch retrospective", "Beta launch review" },
				Enumerable.Range(0, 3).Select(i => engine.GetPropertyValue(i, "Title")));
		}

		[Fact]
		public void SqlFullTextSearchEvaluatesTheWhereClause() {
			spsearch.SearchType = SpsearchSearchTypes.stMSSQLFT;
			// Alpha (300) and Beta (100) pass the filter, and ascending order puts Beta first.
			engine.ExecuteQuery("SELECT Title, Budget FROM SCOPE() WHERE CONTAINS('launch') AND Budget >= 100 ORDER BY Budget ASC");
			Assert.Equal(2, spsearch.ResultCount);
			Assert.Equal(new[] { "Title", "Budget" }, spsearch.ResultProperties.Select(p => p.Name));
			Assert.Equal("Beta launch review", engine.GetPropertyValue(0, "Title"));
			Assert.Equal("300", engine.GetPropertyValue(1, "Budget"));

			// FREETEXT matches Alpha and Gamma, and LIKE 'C%' matches Cy's Gamma again, so there
			// are 2 results. The next query matches Beta (100) and the retrospective (50), and
			// needs the & escaped.
			engine.ExecuteQuery("SELECT Title FROM SCOPE() WHERE FREETEXT(Title, 'gamma plan') OR Owner LIKE 'C%'");
			Assert.Equal(2, spsearch.ResultCount);
			engine.ExecuteQuery("SELECT Title FROM SCOPE() WHERE Budget < 150 AND Owner <> 'Cy & Co'");
			Assert.Equal(2, spsearch.ResultCount);

			CertException e = Assert.Throws<CertException>(() => engine.ExecuteQuery("SELECT Title FROM SCOPE() WHERE"));
			Assert.Equal(909, e.GetErrorCode());
			Assert.Contains("malformed", e.GetErrorMessage());
		}

		[Fact]
		public void EachSharePointVersionUsesItsSearchService() {
			spsearch.SharePointVersion = SpsearchSharePointVersions.spvWSS2007;
			engine.ExecuteQuery("budget");
			Assert.Equal(1, spsearch.ResultCount);
			// 2007 and 2010 answer from services in different namespaces.
			Assert.Contains("<QueryExResponse xmlns=\"http://microsoft.com/webservices/SharePoint/QueryService\">", engine.GetResult());

			spsearch.SharePointVersion = SpsearchSharePointVersions.spvSharePointServer2010;
			((IConfigSource)engine).Config("EnableSpellCheck=1");
			engine.ExecuteQuery("budget");
			Assert.Equal(1, spsearch.ResultCount);
			Assert.Contains("<QueryExResponse xmlns=\"http://microsoft.com/webservices/OfficeServer/QueryService\">", engine.GetResult());
			// The query packet goes inside the envelope as escaped text.
			Assert.Contains("&lt;EnableSpellcheck&gt;suggest&lt;/EnableSpellcheck&gt;", server.LastRequest);
		}

		[Fact]
		public void GetStatusAsksTheSearchService() {
			engine.ExecuteQuery("launch");
			Assert.Equal("ONLINE", engine.BuildStatusQuery());
			Assert.DoesNotContain("QueryEx", server.LastRequest);
			spsearch.SharePointVersion = SpsearchSharePointVersions.spvSharePointServer2010;
			Assert.Equal("ONLINE", engine.BuildStatusQuery());
			// The status calls send no QueryEx, so the server records one query and two status
			// calls.
			Assert.Equal(new[] { "QueryEx", "Status", "Status" }, server.Operations);
		}

		[Fact]
		public void OutOfRangeIndexAndSettingsOfOtherVersionsAreRefused() {
			engine.ExecuteQuery("launch");
			// Through the property, the failure is wrapped with the code on the inner exception.
			// The engine throws it directly.
			InSPSpsearchException e = Assert.Throws<InSPSpsearchException>(() => spsearch.ResultIndex = 3);
			Assert.Equal(912, ((CertException)e.InnerException).GetErrorCode());
			Assert.Equal(912, Assert.Throws<CertException>(() => engine.GetPropertyValue(3, "Title")).GetErrorCode());
			// Budget is not among the default result properties.
			Assert.Equal(909, Assert.Throws<CertException>(() => engine.GetPropertyValue(0, "Budget")).GetErrorCode());

			CertException c = Assert.Throws<CertException>(() => ((IConfigSource)engine).Config("EnableSpellCheck=1"));
			Assert.Equal(909, c.GetErrorCode());
			Assert.Equal(909, Assert.Throws<CertException>(() => ((IConfigSource)engine).Config("IncludeSpecialTermResults=true")).GetErrorCode());
		}
	}
}
