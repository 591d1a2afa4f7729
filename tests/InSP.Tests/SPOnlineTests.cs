using System;
using System.Collections.Generic;
using CertStore;
using nsoftware.InSP;
using SharePointStandIn;
using Xunit;

namespace InSP.Tests {
	// SharePoint Online sign-in (Config SPOnlineAuth), with the sign-in service pointed at a local stand-in.
	public class SPOnlineTests : IDisposable {
		readonly SharePointServer server = new SharePointServer(SharePointServer.FreePort(), "alice", "secret");
		readonly SignInService signIn = new SignInService(SharePointServer.FreePort(), "alice@example.com", "online-secret");
		readonly Splist splist = new Splist();
		readonly ListsClient engine;
		readonly List<string> titles = new List<string>();

		public SPOnlineTests() {
			// The server asks for no HTTP authentication. Access depends on the cookies the
			// sign-in service issues.
			server.AuthMode = AuthMode.None;
			server.SignIn = signIn;
			server.CreateList("Tasks");
			server.AddItem("Tasks", "Title", "one");
			server.Start();
			signIn.Start();
			splist.URL = server.Url;
			splist.User = "alice@example.com";
			splist.List = "Tasks";
			splist.OnItem += (s, e) => titles.Add(e.Title);
			engine = Engines.Of<ListsClient>(splist);
			((IConfigSource)engine).Config("SPOnlineAuth=true");
			((IConfigSource)engine).Config("SPOnlineSTSURL=" + signIn.Url);
		}

		public void Dispose() {
			splist.Dispose();
			signIn.Dispose();
			server.Dispose();
		}

		[Fact]
		public void SignedInCallsCarryTheSecurityCookies() {
			splist.Password = "online-secret";
			engine.GetListItems();
			Assert.Equal(new[] { "one" }, titles);
			string cookies = ((IConfigSource)engine).Config("SPOnlineSecurityCookies");
			// Either cookie order is accepted, each with a 32-digit lowercase hex value.
			Assert.Matches("^(FedAuth=[0-9a-f]{32};rtFa=[0-9a-f]{32}|rtFa=[0-9a-f]{32};FedAuth=[0-9a-f]{32})$", cookies);
		}

		[Fact]
		public void WrongPasswordGetsNoToken() {
			splist.Password = "wrong";
			CertException e = Assert.Throws<CertException>(() => engine.GetListItems());
			Assert.Equal(913, e.GetErrorCode());
			Assert.Contains("security cookies", e.GetErrorMessage());
			// The sign-in fails first, so no operation ever reaches the list server.
			Assert.Empty(server.Operations);
		}
	}
}
