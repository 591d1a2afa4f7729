// Stand-in for a SharePoint server, used for tests and examples: the site administration web service
// (_vti_adm/Admin.asmx: CreateSite, DeleteSite) and the users and groups web service (_vti_bin/UserGroup.asmx)
// over in-memory sites, users, groups and role definitions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace SharePointStandIn {
	/// <summary>The permission bits of a role definition, named as SharePoint names them in BasePermissions.</summary>
	[Flags]
	internal enum SpBasePermissions : ulong {
		EmptyMask = 0x0,
		ViewListItems = 0x1,
		AddListItems = 0x2,
		EditListItems = 0x4,
		DeleteListItems = 0x8,
		ApproveItems = 0x10,
		OpenItems = 0x20,
		ViewVersions = 0x40,
		DeleteVersions = 0x80,
		CancelCheckout = 0x100,
		ManagePersonalViews = 0x200,
		ManageLists = 0x800,
		ViewFormPages = 0x1000,
		Open = 0x10000,
		ViewPages = 0x20000,
		AddAndCustomizePages = 0x40000,
		ApplyThemeAndBorder = 0x80000,
		ApplyStyleSheets = 0x100000,
		ViewUsageData = 0x200000,
		CreateSSCSite = 0x400000,
		ManageSubwebs = 0x800000,
		CreateGroups = 0x1000000,
		ManagePermissions = 0x2000000,
		BrowseDirectories = 0x4000000,
		BrowseUserInfo = 0x8000000,
		AddDelPrivateWebParts = 0x10000000,
		UpdatePersonalWebParts = 0x20000000,
		ManageWeb = 0x40000000,
		UseClientIntegration = 0x1000000000,
		UseRemoteAPIs = 0x2000000000,
		ManageAlerts = 0x4000000000,
		CreateAlerts = 0x8000000000,
		EditMyUserInfo = 0x10000000000,
		EnumeratePermissions = 0x4000000000000000,
		FullMask = 0x7FFFFFFFFFFFFFFF,
	}

	internal sealed class SpSite {
		public string Url, Title, Description, WebTemplate, OwnerLogin, OwnerName, OwnerEmail;
	}

	internal sealed class SpUser {
		public int Id;
		public string LoginName, Name, Email, Notes;
		public bool IsSiteAdmin;
	}

	internal sealed class SpGroup {
		public int Id;
		public string Name, Description;
		public int OwnerId;
		public bool OwnerIsUser;
		public List<SpUser> Members = new List<SpUser>();
	}

	internal sealed class SpRole {
		public int Id;
		public string Name, Description, Type = "None";
		public bool Hidden;
		public ulong Mask;
		public List<SpUser> Users = new List<SpUser>();
		public List<SpGroup> Groups = new List<SpGroup>();
	}

	public sealed partial class SharePointServer {
		private const string DirectoryNs = "http://schemas.microsoft.com/sharepoint/soap/directory/";
		private const string NoUser = "User cannot be found.";
		private const string NoGroup = "Group cannot be found.";
		private const string NoRole = "Value does not fall within the expected range.";
		private const string NameInUse = "The specified name is already in use.\n\nPlease try again with a new name.";
		private const string DirectoryError = "0x80131600";
		private readonly List<SpSite> sites = new List<SpSite>();
		private readonly List<SpUser> users = new List<SpUser>();
		private readonly List<SpGroup> groups = new List<SpGroup>();
		private readonly List<SpRole> roles = new List<SpRole>();
		private int nextPrincipalId = 1;
		private int nextRoleId = 1073741830;

		//seeding and reading state
		/// <summary>Adds a user to the site collection; returns its ID.</summary>
		public int AddUser(string loginName, string name, string email) {
			lock (sync) {
				if (FindUser(loginName) != null) {
					throw new ArgumentException("There is a user " + loginName + " already.");
				}
				return NewUser(loginName, name, email, "").Id;
			}
		}

		/// <summary>Adds a group owned by a user, with users (by login name) as its members; returns its ID.</summary>
		public int AddGroup(string name, string ownerLogin, params string[] members) {
			lock (sync) {
				if (FindGroup(name) != null || FindUser(name) != null) {
					throw new ArgumentException("There is a user or group " + name + " already.");
				}
				SpGroup group = new SpGroup { Id = nextPrincipalId++, Name = name, Description = "", OwnerIsUser = true };
				group.OwnerId = (FindUser(ownerLogin) ?? throw new ArgumentException("There is no user " + ownerLogin + ".")).Id;
				group.Members.AddRange(members.Select(m => FindUser(m) ?? throw new ArgumentException("There is no user " + m + ".")));
				groups.Add(group);
				return group.Id;
			}
		}

		/// <summary>Gives a user, or a group (by name), a role definition on the site.</summary>
		public void Grant(string role, string userOrGroup) {
			lock (sync) {
				SpRole found = FindRole(role) ?? throw new ArgumentException("There is no role " + role + ".");
				SpUser user = FindUser(userOrGroup);
				if (user != null) {
					found.Users.Add(user);
				} else {
					found.Groups.Add(FindGroup(userOrGroup) ?? throw new ArgumentException("There is no user or group " + userOrGroup + "."));
				}
			}
		}

		/// <summary>A copy of a site collection's settings (Url, Title, Description, WebTemplate, OwnerLogin, OwnerName, OwnerEmail), or null.</summary>
		public IDictionary<string, string> GetSite(string url) {
			lock (sync) {
				SpSite site = FindSite(url);
				return site == null ? null : new Dictionary<string, string> { { "Url", site.Url }, { "Title", site.Title }, { "Description", site.Description },
					{ "WebTemplate", site.WebTemplate }, { "OwnerLogin", site.OwnerLogin }, { "OwnerName", site.OwnerName }, { "OwnerEmail", site.OwnerEmail } };
			}
		}

		/// <summary>A copy of a user (ID, LoginName, Name, Email, Notes), or null.</summary>
		public IDictionary<string, string> GetUser(string loginName) {
			lock (sync) {
				SpUser user = FindUser(loginName);
				return user == null ? null : new Dictionary<string, string> { { "ID", user.Id.ToString() }, { "LoginName", user.LoginName }, { "Name", user.Name },
					{ "Email", user.Email }, { "Notes", user.Notes } };
			}
		}

		/// <summary>A copy of a group (ID, Name, Description, OwnerID, OwnerIsUser), or null.</summary>
		public IDictionary<string, string> GetGroup(string name) {
			lock (sync) {
				SpGroup group = FindGroup(name);
				return group == null ? null : new Dictionary<string, string> { { "ID", group.Id.ToString() }, { "Name", group.Name }, { "Description", group.Description },
					{ "OwnerID", group.OwnerId.ToString() }, { "OwnerIsUser", group.OwnerIsUser ? "True" : "False" } };
			}
		}

		/// <summary>A copy of a role definition (ID, Name, Description, Type, BasePermissions as a decimal mask), or null.</summary>
		public IDictionary<string, string> GetRole(string name) {
			lock (sync) {
				SpRole role = FindRole(name);
				return role == null ? null : new Dictionary<string, string> { { "ID", role.Id.ToString() }, { "Name", role.Name }, { "Description", role.Description },
					{ "Type", role.Type }, { "BasePermissions", role.Mask.ToString(CultureInfo.InvariantCulture) } };
			}
		}

		/// <summary>The login names of a group's members.</summary>
		public IList<string> GetGroupMembers(string group) {
			lock (sync) return (FindGroup(group) ?? throw new ArgumentException("There is no group " + group + ".")).Members.Select(u => u.LoginName).ToList();
		}

		/// <summary>The login names of the users and the names of the groups that hold a role definition.</summary>
		public IList<string> GetRoleHolders(string role) {
			lock (sync) {
				SpRole found = FindRole(role) ?? throw new ArgumentException("There is no role " + role + ".");
				return found.Users.Select(u => u.LoginName).Concat(found.Groups.Select(g => g.Name)).ToList();
			}
		}

		//SOAP
		private void RegisterDirectory() {
			// A new site collection holds the default role definitions and its owner, the server's user.
			const SpBasePermissions Limited = SpBasePermissions.ViewFormPages | SpBasePermissions.Open | SpBasePermissions.BrowseUserInfo | SpBasePermissions.UseClientIntegration
				| SpBasePermissions.UseRemoteAPIs;
			const SpBasePermissions Read = Limited | SpBasePermissions.ViewListItems | SpBasePermissions.OpenItems | SpBasePermissions.ViewVersions | SpBasePermissions.ViewPages
				| SpBasePermissions.CreateSSCSite | SpBasePermissions.CreateAlerts;
			const SpBasePermissions Contribute = Read | SpBasePermissions.AddListItems | SpBasePermissions.EditListItems | SpBasePermissions.DeleteListItems | SpBasePermissions.DeleteVersions
				| SpBasePermissions.ManagePersonalViews | SpBasePermissions.AddDelPrivateWebParts | SpBasePermissions.UpdatePersonalWebParts | SpBasePermissions.BrowseDirectories
				| SpBasePermissions.EditMyUserInfo;
			const SpBasePermissions Design = Contribute | SpBasePermissions.ApproveItems | SpBasePermissions.CancelCheckout | SpBasePermissions.ManageLists
				| SpBasePermissions.AddAndCustomizePages | SpBasePermissions.ApplyThemeAndBorder | SpBasePermissions.ApplyStyleSheets;
			roles.Add(new SpRole { Id = 1073741829, Name = "Full Control", Description = "Has full control.", Type = "Administrator", Mask = (ulong)SpBasePermissions.FullMask });
			roles.Add(new SpRole { Id = 1073741828, Name = "Design", Description = "Can view, add, update, delete, approve, and customize.", Type = "WebDesigner", Mask = (ulong)Design });
			roles.Add(new SpRole { Id = 1073741827, Name = "Contribute", Description = "Can view, add, update, and delete.", Type = "Contributor", Mask = (ulong)Contribute });
			roles.Add(new SpRole { Id = 1073741826, Name = "Read", Description = "Can view only.", Type = "Reader", Mask = (ulong)Read });
			roles.Add(new SpRole { Id = 1073741825, Name = "Limited Access", Description = "Can view specific lists, document libraries, list items, folders, or documents when given permissions.",
				Type = "Guest", Hidden = true, Mask = (ulong)Limited });
			SpUser owner = NewUser(user, user, "", "");
			owner.IsSiteAdmin = true;
			roles[0].Users.Add(owner);

			Soap("_vti_adm/admin.asmx", Ns, "CreateSite", (method, siteUrl) => CreateSite(method));
			Soap("_vti_adm/admin.asmx", Ns, "DeleteSite", (method, siteUrl) => {
				SpSite site = FindSite(Required(method, "Url")) ?? throw SoapFault.Server("The site " + Text(method, "Url") + " could not be found in the Web application.", "0x80070002");
				sites.Remove(site);
				return null;
			});

			DirectoryOp("GetUserCollectionFromSite", method => "<Users>" + string.Concat(users.Select(UserXml)) + "</Users>");
			DirectoryOp("GetUserCollectionFromWeb", method => "<Users>" + string.Concat(users.Where(InWeb).Select(UserXml)) + "</Users>");
			DirectoryOp("UpdateUserInfo", method => {
				SpUser found = UserOf(method, "userLoginName");
				found.Name = Text(method, "userName");
				found.Email = Text(method, "userEmail");
				found.Notes = Text(method, "userNotes");
				return null;
			});
			DirectoryOp("RemoveUserFromSite", method => {
				SpUser found = UserOf(method, "userLoginName");
				users.Remove(found);
				groups.ForEach(g => g.Members.Remove(found));
				roles.ForEach(r => r.Users.Remove(found));
				return null;
			});
			DirectoryOp("RemoveUserFromWeb", method => {
				SpUser found = UserOf(method, "userLoginName");
				roles.ForEach(r => r.Users.Remove(found));
				return null;
			});
			DirectoryOp("AddUserCollectionToGroup", method => {
				SpGroup group = GroupOf(method, "groupName");
				group.Members.AddRange(UsersInfo(method).Except(group.Members).ToList());
				return null;
			});
			DirectoryOp("AddUserCollectionToRole", method => {
				SpRole role = RoleOf(method, "roleName");
				role.Users.AddRange(UsersInfo(method).Except(role.Users).ToList());
				return null;
			});
			DirectoryOp("RemoveUserFromGroup", method => {
				SpGroup group = GroupOf(method, "groupName");
				group.Members.Remove(UserOf(method, "userLoginName"));
				return null;
			});
			DirectoryOp("RemoveUserFromRole", method => {
				SpRole role = RoleOf(method, "roleName");
				role.Users.Remove(UserOf(method, "userLoginName"));
				return null;
			});

			DirectoryOp("GetGroupCollectionFromSite", method => "<Groups>" + string.Concat(groups.Select(GroupXml)) + "</Groups>");
			DirectoryOp("GetGroupCollectionFromWeb", method => "<Groups>" + string.Concat(groups.Where(g => roles.Any(r => r.Groups.Contains(g))).Select(GroupXml)) + "</Groups>");
			DirectoryOp("GetGroupCollectionFromUser", method => {
				SpUser found = UserOf(method, "userLoginName");
				return "<Groups>" + string.Concat(groups.Where(g => g.Members.Contains(found)).Select(GroupXml)) + "</Groups>";
			});
			DirectoryOp("AddGroup", method => {
				string name = Required(method, "groupName");
				if (FindGroup(name) != null || FindUser(name) != null) {
					throw SoapFault.Server(NameInUse, DirectoryError);
				}
				SpGroup group = new SpGroup { Name = name, Description = Text(method, "description") };
				SetOwner(method, group);
				group.Members.Add(UserOf(method, "defaultUserLoginName"));
				group.Id = nextPrincipalId++;
				groups.Add(group);
				return null;
			});
			DirectoryOp("UpdateGroupInfo", method => {
				SpGroup group = GroupOf(method, "oldGroupName");
				string name = Required(method, "groupName");
				SpGroup other = FindGroup(name);
				if (other != null && other != group || FindUser(name) != null) {
					throw SoapFault.Server(NameInUse, DirectoryError);
				}
				SetOwner(method, group);
				group.Name = name;
				group.Description = Text(method, "description");
				return null;
			});
			DirectoryOp("RemoveGroup", method => {
				SpGroup group = GroupOf(method, "groupName");
				groups.Remove(group);
				roles.ForEach(r => r.Groups.Remove(group));
				return null;
			});
			DirectoryOp("AddGroupToRole", method => {
				SpRole role = RoleOf(method, "roleName");
				SpGroup group = GroupOf(method, "groupName");
				if (!role.Groups.Contains(group)) {
					role.Groups.Add(group);
				}
				return null;
			});
			DirectoryOp("RemoveGroupFromRole", method => {
				SpRole role = RoleOf(method, "roleName");
				role.Groups.Remove(GroupOf(method, "groupName"));
				return null;
			});

			DirectoryOp("GetRolesAndPermissionsForSite", method => "<Roles>" + string.Concat(roles.Select(RoleXml)) + "</Roles>");
			DirectoryOp("GetRoleCollectionFromUser", method => {
				SpUser found = UserOf(method, "userLoginName");
				return "<Roles>" + string.Concat(roles.Where(r => r.Users.Contains(found)).Select(RoleXml)) + "</Roles>";
			});
			DirectoryOp("AddRoleDef", method => {
				string name = Required(method, "roleName");
				if (FindRole(name) != null) {
					throw SoapFault.Server(NameInUse, DirectoryError);
				}
				roles.Add(new SpRole { Id = nextRoleId++, Name = name, Description = Text(method, "description"), Mask = Mask(method) });
				return null;
			});
			DirectoryOp("UpdateRoleDefInfo", method => {
				SpRole role = RoleOf(method, "oldRoleName");
				string name = Required(method, "roleName");
				SpRole other = FindRole(name);
				if (other != null && other != role) {
					throw SoapFault.Server(NameInUse, DirectoryError);
				}
				role.Mask = Mask(method);
				role.Name = name;
				role.Description = Text(method, "description");
				return null;
			});
			DirectoryOp("RemoveRole", method => {
				roles.Remove(RoleOf(method, "roleName"));
				return null;
			});
		}

		/// <summary>
		/// Registers a UserGroup.asmx operation. Its result, when it has one, is an element named after the
		/// operation in the directory namespace, around the collection the handler returns.
		/// </summary>
		private void DirectoryOp(string op, Func<XmlElement, string> handler) {
			Soap("_vti_bin/usergroup.asmx", DirectoryNs, op, (method, siteUrl) => {
				string result = handler(method);
				return result == null ? null : "<" + op + " xmlns=\"" + DirectoryNs + "\">" + result + "</" + op + ">";
			});
		}

		private string CreateSite(XmlElement method) {
			SpSite site = new SpSite { Url = Required(method, "Url").TrimEnd('/'), Title = Text(method, "Title"), Description = Text(method, "Description"),
				WebTemplate = Text(method, "WebTemplate"), OwnerLogin = Required(method, "OwnerLogin"), OwnerName = Text(method, "OwnerName"),
				OwnerEmail = Text(method, "OwnerEmail") };
			Uri url;
			if (!Uri.TryCreate(site.Url, UriKind.Absolute, out url)) {
				throw SoapFault.Server("Invalid URI: The format of the URI could not be determined.", "0x80131537");
			}
			// The Lcid is only checked to be an integer and is then dropped, whereas SharePoint
			// creates the site in that language.
			int lcid;
			if (!int.TryParse(Text(method, "Lcid"), out lcid)) {
				throw SoapFault.Client("Server was unable to read request. ---> There is an error in XML document. ---> Input string was not in a correct format.");
			}
			if (FindSite(site.Url) != null) {
				throw SoapFault.Server("Another site already exists at " + site.Url + ". Delete this site before attempting to create a new site with the same URL, choose a new URL, or create a new inclusion at the path you originally specified.", "0x80070050");
			}
			sites.Add(site);
			return Escape(site.Url);
		}

		private SpSite FindSite(string url) {
			return sites.FirstOrDefault(s => Same(s.Url, url.TrimEnd('/')));
		}

		private SpUser FindUser(string loginName) {
			return users.FirstOrDefault(u => Same(u.LoginName, loginName));
		}

		private SpGroup FindGroup(string name) {
			return groups.FirstOrDefault(g => Same(g.Name, name));
		}

		private SpRole FindRole(string name) {
			return roles.FirstOrDefault(r => Same(r.Name, name));
		}

		private SpUser NewUser(string loginName, string name, string email, string notes) {
			SpUser added = new SpUser { Id = nextPrincipalId++, LoginName = loginName, Name = name, Email = email, Notes = notes };
			users.Add(added);
			return added;
		}

		/// <summary>A user is in the web when it holds a role on it, itself or through a group.</summary>
		private bool InWeb(SpUser user) {
			return roles.Any(r => r.Users.Contains(user) || r.Groups.Any(g => g.Members.Contains(user)));
		}

		private SpUser UserOf(XmlElement method, string parameter) {
			return FindUser(Required(method, parameter)) ?? throw SoapFault.Server(NoUser, DirectoryError);
		}

		private SpGroup GroupOf(XmlElement method, string parameter) {
			return FindGroup(Required(method, parameter)) ?? throw SoapFault.Server(NoGroup, DirectoryError);
		}

		private SpRole RoleOf(XmlElement method, string parameter) {
			return FindRole(Required(method, parameter)) ?? throw SoapFault.Server(NoRole, "0x80070057");
		}

		/// <summary>The group's owner, a user's login name or a group's name as ownerType says.</summary>
		private void SetOwner(XmlElement method, SpGroup group) {
			string type = Required(method, "ownerType");
			if (Same(type, "user")) {
				group.OwnerId = UserOf(method, "ownerIdentifier").Id;
			} else if (Same(type, "group")) {
				string name = Required(method, "ownerIdentifier");
				group.OwnerId = Same(name, group.Name) ? group.Id : (FindGroup(name) ?? throw SoapFault.Server(NoGroup, DirectoryError)).Id;
			} else {
				throw SoapFault.Server("The owner type " + type + " is not valid.", DirectoryError);
			}
			group.OwnerIsUser = Same(type, "user");
		}

		/// <summary>The users of a usersInfoXml parameter (&lt;Users&gt;&lt;User LoginName Name Email Notes/&gt;...), added to the site collection when new.</summary>
		private List<SpUser> UsersInfo(XmlElement method) {
			XmlElement parameter = Parameter(method, "usersInfoXml");
			XmlElement list = parameter == null ? null : Elements(parameter).FirstOrDefault();
			if (list == null || list.LocalName != "Users") {
				throw SoapFault.Server("Parameter usersInfoXml is missing or invalid.", "0x82000000");
			}
			List<SpUser> found = new List<SpUser>();
			foreach (XmlElement info in Elements(list).Where(e => e.LocalName == "User")) {
				string login = info.GetAttribute("LoginName");
				if (login.Length == 0) {
					throw SoapFault.Server(NoUser, DirectoryError);
				}
				SpUser user = FindUser(login) ?? NewUser(login, info.GetAttribute("Name"), info.GetAttribute("Email"), info.GetAttribute("Notes"));
				if (!found.Contains(user)) {
					found.Add(user);
				}
			}
			return found;
		}

		/// <summary>The permissionMask parameter, an xsd:unsignedLong.</summary>
		private static ulong Mask(XmlElement method) {
			ulong mask;
			if (!ulong.TryParse(Text(method, "permissionMask"), NumberStyles.None, CultureInfo.InvariantCulture, out mask)) {
				throw SoapFault.Client("Server was unable to read request. ---> There is an error in XML document. ---> Input string was not in a correct format.");
			}
			return mask;
		}


		/// <summary>
		/// The Sid is built from a fixed prefix and 1000 plus the ID, and IsDomainGroup and Flags
		/// are fixed values. SharePoint instead reports the account's own security identifier and
		/// whether it is a domain group.
		/// </summary>
		private static string UserXml(SpUser user) {
			return "<User ID=\"" + user.Id + "\" Sid=\"S-1-5-21-2127521184-1604012920-1887927527-" + (1000 + user.Id) + "\" Name=\"" + Escape(user.Name) + "\" LoginName=\"" + Escape(user.LoginName)
				+ "\" Email=\"" + Escape(user.Email) + "\" Notes=\"" + Escape(user.Notes) + "\" IsSiteAdmin=\"" + (user.IsSiteAdmin ? "True" : "False") + "\" IsDomainGroup=\"False\" Flags=\"0\" />";
		}

		private static string GroupXml(SpGroup group) {
			return "<Group ID=\"" + group.Id + "\" Name=\"" + Escape(group.Name) + "\" Description=\"" + Escape(group.Description) + "\" OwnerID=\"" + group.OwnerId
				+ "\" OwnerIsUser=\"" + (group.OwnerIsUser ? "True" : "False") + "\" />";
		}

		private string RoleXml(SpRole role) {
			return "<Role ID=\"" + role.Id + "\" Name=\"" + Escape(role.Name) + "\" Description=\"" + Escape(role.Description) + "\" Order=\"" + (roles.IndexOf(role) + 1)
				+ "\" Hidden=\"" + (role.Hidden ? "True" : "False") + "\" Type=\"" + role.Type + "\" BasePermissions=\"" + ((SpBasePermissions)role.Mask).ToString() + "\" />";
		}
	}
}
