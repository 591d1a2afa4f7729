using System;
using System.Collections.Generic;
using CertStore;
using nsoftware.InSP;
using RelayStandIn;
using SharePointStandIn;
using Xunit;

namespace InSP.Tests {
	// Splist's ListItems through the stand-in relay: the HTTP proxy (forwarding and CONNECT), a tunnel, SOCKS4 and SOCKS5.
	public class ProxyFirewallTests : IDisposable {
		readonly SharePointServer server = new SharePointServer(SharePointServer.FreePort(), "alice", "secret");
		readonly Relay relay = new Relay(0, "bob", "hunter2");
		readonly Splist splist = new Splist();
		readonly ListsClient engine;
		readonly List<string> titles = new List<string>();

		public ProxyFirewallTests() {
			server.AuthMode = AuthMode.Basic;
			server.Start();
			relay.Start();
			server.CreateList("Tasks");
			server.AddItem("Tasks", "Title", "one");
			server.AddItem("Tasks", "Title", "two");
			splist.URL = server.Url;
			splist.User = "alice";
			splist.Password = "secret";
			splist.AuthScheme = SplistAuthSchemes.authBasic;
			splist.List = "Tasks";
			// OnItem appends to one list that is never cleared, so each test can list successfully
			// only once before its titles assertion would fail.
			splist.OnItem += (s, e) => titles.Add(e.Title);
			engine = Engines.Of<ListsClient>(splist);
		}

		public void Dispose() {
			splist.Dispose();
			relay.Dispose();
			server.Dispose();
		}

		string Target { get { return "127.0.0.1:" + server.Port; } }

		/// <summary>
		/// Lists the items and checks that the relay logged the request in the form expected for
		/// this kind of hop.
		/// </summary>
		void ListThrough(string logged) {
			engine.GetListItems();
			Assert.Equal(new[] { "one", "two" }, titles);
			Assert.Contains(logged, relay.Log);
		}

		[Fact]
		public void ListItemsThroughTheHttpProxy() {
			// Only this test switches the server to NTLM, so the request has to pass both the
			// proxy's user and password and the server's NTLM sign-in.
			server.AuthMode = AuthMode.Ntlm;
			splist.AuthScheme = SplistAuthSchemes.authNtlm;
			splist.Proxy.Server = "127.0.0.1";
			splist.Proxy.Port = relay.Port;
			splist.Proxy.User = "bob";
			splist.Proxy.Password = "hunter2";
			ListThrough("POST http://" + Target + "/_vti_bin/Lists.asmx");

			// With a wrong proxy password the relay answers 407. Its last log entry must record
			// that refusal for the same forwarded request.
			splist.Proxy.Password = "wrong";
			CertException e = Assert.Throws<CertException>(() => engine.GetListItems());
			Assert.Contains("407", e.GetErrorMessage());
			Assert.Equal("407 POST http://" + Target + "/_vti_bin/Lists.asmx", relay.Log[relay.Log.Count - 1]);
		}

		[Fact]
		public void ListItemsThroughAConnectTunnelOfTheProxy() {
			splist.Proxy.Server = "127.0.0.1";
			splist.Proxy.Port = relay.Port;
			splist.Proxy.SSL = ProxySSLTypes.psTunnel;
			splist.Proxy.User = "bob";
			splist.Proxy.Password = "hunter2";
			ListThrough("CONNECT " + Target);

			splist.Proxy.Password = "wrong";
			CertException e = Assert.Throws<CertException>(() => engine.GetListItems());
			// A refused CONNECT surfaces as error 118, the same code a refused SOCKS5 login gives
			// below.
			Assert.Equal(118, e.GetErrorCode());
			Assert.Contains("407", e.GetErrorMessage());
			Assert.Equal("407 CONNECT " + Target, relay.Log[relay.Log.Count - 1]);
		}

		void Firewall(FirewallTypes type, string password) {
			splist.Firewall.FirewallType = type;
			splist.Firewall.Host = "127.0.0.1";
			splist.Firewall.Port = relay.Port;
			splist.Firewall.User = "bob";
			splist.Firewall.Password = password;
		}

		[Fact]
		public void ListItemsThroughATunnelFirewall() {
			Firewall(FirewallTypes.fwTunnel, "hunter2");
			ListThrough("CONNECT " + Target);
		}

		[Fact]
		public void ListItemsThroughASocks4Firewall() {
			// SOCKS4 carries only a user id, so no password is set.
			Firewall(FirewallTypes.fwSOCKS4, "");
			ListThrough("SOCKS4 " + Target);
		}

		[Fact]
		public void ListItemsThroughASocks5FirewallWithUserAndPassword() {
			Firewall(FirewallTypes.fwSOCKS5, "hunter2");
			ListThrough("SOCKS5 " + Target);

			splist.Firewall.Password = "wrong";
			CertException e = Assert.Throws<CertException>(() => engine.GetListItems());
			Assert.Equal(118, e.GetErrorCode());
			Assert.Equal("SOCKS5 user bob refused", relay.Log[relay.Log.Count - 1]);
		}
	}
}
