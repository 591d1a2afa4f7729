using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using CertStore;
using nsoftware.InSP;
using SharePointStandIn;
using Xunit;

namespace InSP.Tests {
	public class SpadminTests : IDisposable {
		readonly SharePointServer server = new SharePointServer(SharePointServer.FreePort(), "alice", "secret");
		readonly Spadmin spadmin = new Spadmin();
		readonly SiteDirectoryManager engine;
		readonly List<SpadminUserEventArgs> users = new List<SpadminUserEventArgs>();
		readonly List<SpadminGroupEventArgs> groups = new List<SpadminGroupEventArgs>();
		readonly List<SpadminRoleEventArgs> roles = new List<SpadminRoleEventArgs>();

		public SpadminTests() {
			server.AuthMode = AuthMode.Basic;
			server.Start();
			server.AddUser("bob", "Bob", "bob@example.com");
			server.AddUser("carol", "Carol", "carol@example.com");
			// Only carol holds a role on the web, which is why a web-level listing differs from
			// the site-collection one.
			server.Grant("Read", "carol");
			spadmin.URL = server.Url;
			spadmin.User = "alice";
			spadmin.Password = "secret";
			spadmin.AuthScheme = SpadminAuthSchemes.authBasic;
			spadmin.OnUser += (s, e) => users.Add(e);
			spadmin.OnGroup += (s, e) => groups.Add(e);
			spadmin.OnRole += (s, e) => roles.Add(e);
			engine = Engines.Of<SiteDirectoryManager>(spadmin);
		}

		public void Dispose() {
			spadmin.Dispose();
			server.Dispose();
		}

		[Fact]
		public void PublicMethodsRefuseWithoutARuntimeLicence() {
			// The public component refuses without a runtime licence, even when given a key. The
			// other tests therefore drive it through the engine from Engines.Of.
			Assert.Throws<LicenseException>(() => spadmin.ListUsers());
			Assert.Throws<LicenseException>(() => new Spadmin("any-key"));
		}

		[Fact]
		public void AddSiteCreatesTheSiteFromSiteInfoAndDeleteSiteRemovesIt() {
			string url = server.Url + "sites/team";
			spadmin.SiteInfo = new SPSiteInfo { URL = url, Title = "Team", Description = "The team's site", WebTemplate = TWebTemplates.wtBlogSite,
				OwnerLogin = "alice", OwnerName = "Alice", OwnerEmail = "alice@example.com" };
			engine.CreateSite();
			IDictionary<string, string> site = server.GetSite(url);
			Assert.Equal("Team", site["Title"]);
			Assert.Equal("The team's site", site["Description"]);
			// wtBlogSite is sent as the template name BLOG#0.
			Assert.Equal("BLOG#0", site["WebTemplate"]);
			Assert.Equal("alice", site["OwnerLogin"]);
			Assert.Equal("Alice", site["OwnerName"]);
			Assert.Equal("alice@example.com", site["OwnerEmail"]);
			engine.DeleteSite(url);
			Assert.Null(server.GetSite(url));
		}

		[Fact]
		public void AddSiteSendsTheCustomWebTemplateSettingForACustomSite() {
			string url = server.Url + "sites/custom";
			spadmin.SiteInfo = new SPSiteInfo { URL = url, WebTemplate = TWebTemplates.wtCustomSite, OwnerLogin = "alice" };
			// Without the CustomWebTemplate setting, a custom site fails with 909 and nothing is
			// created. Once the setting is given, its value is sent as is.
			Assert.Equal(909, Assert.Throws<CertException>(() => engine.CreateSite()).GetErrorCode());
			Assert.Null(server.GetSite(url));
			((IConfigSource)engine).Config("CustomWebTemplate=PROJECTSITE#0");
			engine.CreateSite();
			Assert.Equal("PROJECTSITE#0", server.GetSite(url)["WebTemplate"]);
		}

		[Fact]
		public void ListUsersListsTheSiteCollectionOrTheWeb() {
			engine.GetUserCollection();
			Assert.Equal(new[] { "alice", "bob", "carol" }, users.ConvertAll(e => e.LoginName));
			Assert.Equal("bob@example.com", users[1].Email);
			Assert.True(users[0].IsSiteAdmin);
			Assert.False(users[1].IsSiteAdmin);
			Assert.Equal(3, spadmin.Users.Count);
			Assert.Equal(server.GetUser("carol")["ID"], spadmin.Users[2].Id);
			// Clone copies the users, so renaming or removing entries in the copy leaves
			// spadmin.Users unchanged.
			SPUserList copy = (SPUserList)spadmin.Users.Clone();
			copy[1].Name = "Robert";
			Assert.NotEqual("Robert", spadmin.Users[1].Name);
			Assert.True(copy.Remove(copy[1]));
			Assert.Equal(new[] { "alice", "carol" }, copy.Select(u => u.LoginName));
			users.Clear();
			spadmin.SiteLevel = SpadminSiteLevels.slSite;
			engine.GetUserCollection();
			// At web level only alice and carol are listed. bob exists only in the site
			// collection.
			Assert.Equal(new[] { "alice", "carol" }, users.ConvertAll(e => e.LoginName));
		}

		[Fact]
		public void AnExceptionInAnEventHandlerComesOutOfTheListing() {
			List<SpadminErrorEventArgs> errors = new List<SpadminErrorEventArgs>();
			spadmin.OnError += (s, e) => errors.Add(e);
			spadmin.OnUser += (s, e) => { throw new InvalidOperationException("stop"); };
			CertException e1 = Assert.Throws<CertException>(() => engine.GetUserCollection());
			// Each handler exception goes to OnError and the listing carries on. All three users
			// are delivered before the error comes out with code -1 and the handler's message
			// after the prefix.
			Assert.Equal(-1, e1.GetErrorCode());
			Assert.Equal("External application error: stop", e1.Message);
			Assert.Equal(3, errors.Count);
			Assert.Equal(3, users.Count);
		}

		[Fact]
		public void UpdateUsersSendsEachUsersNameEmailAndNotes() {
			engine.GetUserCollection();
			SPUser bob = spadmin.Users[1];
			bob.Name = "Robert";
			bob.Email = "robert@example.com";
			bob.Notes = "Renamed";
			engine.UpdateUserInfo();
			Assert.Equal("Robert", server.GetUser("bob")["Name"]);
			Assert.Equal("robert@example.com", server.GetUser("bob")["Email"]);
			Assert.Equal("Renamed", server.GetUser("bob")["Notes"]);
			// carol is sent back unchanged, so her stored name stays as it was.
			Assert.Equal("Carol", server.GetUser("carol")["Name"]);
		}

		[Fact]
		public void DeleteUserRemovesTheUserFromTheWebOrTheSiteCollection() {
			spadmin.SiteLevel = SpadminSiteLevels.slSite;
			// At web level only carol's role on the web goes and the user stays. At
			// site-collection level the user itself is deleted.
			engine.RemoveUserFromSiteOrWeb("carol");
			Assert.NotNull(server.GetUser("carol"));
			Assert.DoesNotContain("carol", server.GetRoleHolders("Read"));
			spadmin.SiteLevel = SpadminSiteLevels.slSiteCollection;
			engine.RemoveUserFromSiteOrWeb("bob");
			Assert.Null(server.GetUser("bob"));
		}

		[Fact]
		public void UsersAreAddedToAGroupAndOneIsRemoved() {
			server.AddGroup("Members", "alice", "alice");
			// bob already exists and is given by login alone. dave does not exist, so his name,
			// email and notes create him.
			spadmin.Users.Add(new SPUser { LoginName = "bob" });
			spadmin.Users.Add(new SPUser { LoginName = "dave", Name = "Dave", Email = "dave@example.com", Notes = "New here" });
			engine.AddUsersToGroup("Members");
			Assert.Equal(new[] { "alice", "bob", "dave" }, server.GetGroupMembers("Members"));
			Assert.Equal("dave@example.com", server.GetUser("dave")["Email"]);
			engine.RemoveUserFromGroup("Members", "bob");
			Assert.Equal(new[] { "alice", "dave" }, server.GetGroupMembers("Members"));
		}

		[Fact]
		public void UsersAreAddedToARoleAndOneIsRemoved() {
			spadmin.Users.Add(new SPUser { LoginName = "bob" });
			spadmin.Users.Add(new SPUser { LoginName = "carol" });
			engine.AddUsersToRole("Contribute");
			Assert.Equal(new[] { "bob", "carol" }, server.GetRoleHolders("Contribute"));
			engine.RemoveUserFromRole("Contribute", "carol");
			Assert.Equal(new[] { "bob" }, server.GetRoleHolders("Contribute"));
		}

		[Fact]
		public void ListGroupsListsTheSiteCollectionsOrTheWebsOrAUsersGroups() {
			string members = server.AddGroup("Members", "alice", "bob").ToString();
			server.AddGroup("Visitors", "alice", "carol");
			server.Grant("Read", "Visitors");
			engine.GetGroupCollection();
			Assert.Equal(new[] { "Members", "Visitors" }, groups.ConvertAll(e => e.Name));
			Assert.Equal(members, groups[0].Id);
			Assert.Equal(2, spadmin.Groups.Count);
			Assert.Equal("Visitors", spadmin.Groups[1].Name);
			groups.Clear();
			spadmin.SiteLevel = SpadminSiteLevels.slSite;
			engine.GetGroupCollection();
			// At web level only Visitors is listed, the one group granted a role there.
			Assert.Equal(new[] { "Visitors" }, groups.ConvertAll(e => e.Name));
			groups.Clear();
			engine.GetGroupCollectionFromUser("bob");
			Assert.Equal(new[] { "Members" }, groups.ConvertAll(e => e.Name));
			Assert.Equal("Members", spadmin.Groups[0].Name);
		}

		[Fact]
		public void AddGroupsCreatesEachGroupWithItsOwnerAndDefaultUser() {
			spadmin.Groups.Add(new SPGroup { Name = "Editors", Description = "They edit", OwnerLogin = "alice", DefaultLogin = "bob" });
			// With otGroup the owner is looked up as a group, so OwnerID is the group's ID and
			// OwnerIsUser is False. Each DefaultLogin becomes the group's only member.
			spadmin.Groups.Add(new SPGroup { Name = "Owners", OwnerLogin = "Editors", OwnerType = TOwnerTypes.otGroup, DefaultLogin = "carol" });
			engine.AddGroups();
			Assert.Equal("They edit", server.GetGroup("Editors")["Description"]);
			Assert.Equal(server.GetUser("alice")["ID"], server.GetGroup("Editors")["OwnerID"]);
			Assert.Equal(new[] { "bob" }, server.GetGroupMembers("Editors"));
			Assert.Equal(server.GetGroup("Editors")["ID"], server.GetGroup("Owners")["OwnerID"]);
			Assert.Equal("False", server.GetGroup("Owners")["OwnerIsUser"]);
			Assert.Equal(new[] { "carol" }, server.GetGroupMembers("Owners"));
		}

		[Fact]
		public void AddGroupsReportsTheIndexOfTheEntryThatFails() {
			server.AddGroup("Members", "alice");
			foreach (string name in new[] { "Editors", "Members", "Readers" }) {
				spadmin.Groups.Add(new SPGroup { Name = name, OwnerLogin = "alice", DefaultLogin = "bob" });
			}
			CertException e = Assert.Throws<CertException>(() => engine.AddGroups());
			Assert.Equal(909, e.GetErrorCode());
			// Members already exists, so entry 1 fails. Adding stops there: Editors before it is
			// kept and Readers after it is never sent.
			Assert.StartsWith("Index: 1, Error: ", e.Message);
			Assert.EndsWith("(soap:Server)", e.Message);
			Assert.NotNull(server.GetGroup("Editors"));
			Assert.Null(server.GetGroup("Readers"));
		}

		[Fact]
		public void UpdateGroupsRenamesAGroup() {
			server.AddGroup("Members", "alice", "bob");
			engine.GetGroupCollection();
			SPGroup group = spadmin.Groups[0];
			// Name still identifies the existing group, and NewName gives its new name.
			group.NewName = "Team";
			group.Description = "The team";
			group.OwnerLogin = "bob";
			engine.UpdateGroupInfo();
			Assert.Null(server.GetGroup("Members"));
			Assert.Equal("The team", server.GetGroup("Team")["Description"]);
			Assert.Equal(server.GetUser("bob")["ID"], server.GetGroup("Team")["OwnerID"]);
			Assert.Equal(new[] { "bob" }, server.GetGroupMembers("Team"));
		}

		[Fact]
		public void DeleteGroupRemovesTheGroup() {
			server.AddGroup("Members", "alice", "bob");
			engine.RemoveGroup("Members");
			Assert.Null(server.GetGroup("Members"));
		}

		[Fact]
		public void GroupsAreAddedToARoleAndOneIsRemoved() {
			server.AddGroup("Members", "alice");
			server.AddGroup("Visitors", "alice");
			spadmin.Groups.Add(new SPGroup { Name = "Members" });
			spadmin.Groups.Add(new SPGroup { Name = "Visitors" });
			engine.AddGroupsToRole("Contribute");
			Assert.Equal(new[] { "Members", "Visitors" }, server.GetRoleHolders("Contribute"));
			engine.RemoveGroupFromRole("Contribute", "Visitors");
			Assert.Equal(new[] { "Members" }, server.GetRoleHolders("Contribute"));
		}

		[Fact]
		public void ListRolesListsTheSitesOrAUsersRoleDefinitions() {
			engine.GetRolesAndPermissions();
			Assert.Equal(new[] { "Full Control", "Design", "Contribute", "Read", "Limited Access" }, roles.ConvertAll(e => e.Name));
			// Full Control reports -1 as its permissions.
			Assert.Equal(-1, roles[0].Permissions);
			Assert.Equal("Administrator", roles[0].RoleType);
			Assert.Equal(long.Parse(server.GetRole("Read")["BasePermissions"]), roles[3].Permissions);
			Assert.Equal(server.GetRole("Read")["ID"], roles[3].Id);
			Assert.True(roles[4].Hidden);
			Assert.False(roles[3].Hidden);
			Assert.Equal(5, spadmin.Roles.Count);
			Assert.Equal("Reader", spadmin.Roles[3].RoleType);
			Assert.Equal(long.Parse(server.GetRole("Design")["BasePermissions"]), spadmin.Roles[1].Permissions);
			roles.Clear();
			engine.GetRoleCollectionFromUser("carol");
			Assert.Equal(new[] { "Read" }, roles.ConvertAll(e => e.Name));
			Assert.Equal("Read", spadmin.Roles[0].Name);
		}

		[Fact]
		public void AddRolesCreatesEachRoleDefinition() {
			// 0x1 | 0x200000 = 2097153, which the server stores as decimal text. A new role gets
			// the type None.
			spadmin.Roles.Add(new SPRole { Name = "Auditor", Description = "Views items and usage", Permissions = 0x1 | 0x200000 });
			spadmin.Roles.Add(new SPRole { Name = "Commenter", Description = "Adds items", Permissions = 0x3 });
			engine.AddRoleDefinitions();
			Assert.Equal("Views items and usage", server.GetRole("Auditor")["Description"]);
			Assert.Equal("2097153", server.GetRole("Auditor")["BasePermissions"]);
			Assert.Equal("None", server.GetRole("Auditor")["Type"]);
			Assert.Equal("3", server.GetRole("Commenter")["BasePermissions"]);
		}

		[Fact]
		public void UpdateRolesRenamesARoleAndSetsItsPermissions() {
			engine.GetRolesAndPermissions();
			SPRole contribute = spadmin.Roles[2];
			// Only Contribute is left in Roles, so only it is updated. The renamed role keeps its
			// Contributor type.
			spadmin.Roles.Clear();
			spadmin.Roles.Add(contribute);
			contribute.NewName = "Editor";
			contribute.Description = "Edits items";
			contribute.Permissions = 0x7;
			engine.UpdateRoleDefInfo();
			Assert.Null(server.GetRole("Contribute"));
			Assert.Equal("Edits items", server.GetRole("Editor")["Description"]);
			Assert.Equal("7", server.GetRole("Editor")["BasePermissions"]);
			Assert.Equal("Contributor", server.GetRole("Editor")["Type"]);
		}

		[Fact]
		public void DeleteRoleRemovesTheRoleDefinition() {
			engine.RemoveRole("Design");
			Assert.Null(server.GetRole("Design"));
			// Other role definitions are left in place.
			Assert.NotNull(server.GetRole("Read"));
		}
	}
}
