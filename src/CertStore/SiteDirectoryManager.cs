/*
 * Manages sites, groups, roles and users on a remote site-administration service through SOAP
 * calls inherited from the base connection class. The Add and Update methods read the groups,
 * roles or users lists, which callers fill in advance. They send one request per item and report a
 * failure as error 909 with the item's index. The Get methods clear the matching list, call the
 * service, read each returned element through XPath into a new list entry, and raise an event per
 * entry to the owner when it implements IUserEvents. Each request starts with ResetState, then
 * builds the envelope, sets fields and calls either the directory service or the admin service.
 */
namespace CertStore {
using System;
using System.Security.Permissions;
using nsoftware.InSP;

		    
internal sealed class SiteDirectoryManager : IConnectionSettings2
{
	/// <summary>
	/// Source of every CreateSite field. SetSiteInfo must be called first, because CreateSite reads
	/// this object without a null check.
	/// </summary>
	private ColumnInfo siteInfo;
	/// <summary>
	/// 0 selects the Site form of the scoped operations (user removal, group and user listing). Any
	/// other value selects the Web form.
	/// </summary>
	private int scope;
	/// <summary>
	/// Holds ConnectionState entries. The Get methods clear and refill it, and the Add, AddToRole
	/// and Update group methods read it.
	/// </summary>
	private ObjectList groups = new ObjectList();
	private ObjectList roles = new ObjectList();
	private ObjectList users = new ObjectList();
	/// <summary>
	/// Set and read only through the CustomWebTemplate configuration in GetConfig. CreateSite sends
	/// it when the site position is 12.
	/// </summary>
	private TextBuilder customWebTemplate = new TextBuilder();
	
	internal IUserEvents EventSink = null;
    
	/// <summary>
	/// The owner becomes the event sink only when it implements IUserEvents. Otherwise every Raise
	/// and Fire method below does nothing.
	/// </summary>
	public SiteDirectoryManager(object owner, object context) : base(owner, context)
	{
		if (owner is IUserEvents) {
			EventSink = (IUserEvents) owner;
		}
		// A CertException from endpoint setup is caught so that construction still completes.
		try
		{
			base.InitializeEndpoints();
		}
		catch (CertException)
		{
		}
	}
	
	public int GetScope()
	{
		return scope;
	}

	public void SetScope(int value)
	{
		scope = value;
	}

	/// <summary>
	/// Returns the live list rather than a copy, so callers add entries here before AddGroups,
	/// AddGroupsToRole or UpdateGroupInfo.
	/// </summary>
	public ObjectList GetGroups()
	{
		return groups;
	}

	public ObjectList GetRoles()
	{
		return this.roles;
	}

	public ObjectList GetUsers()
	{
		return users;
	}

	public ColumnInfo GetSiteInfo()
	{
		return siteInfo;
	}

	public void SetSiteInfo(ColumnInfo value)
	{
		siteInfo = value;
	}

	/// <summary>
	/// Groups are checked and sent one at a time, so a bad entry at index 2 stops the loop after
	/// groups 0 and 1 were already sent. A group needs an auth cookie, a user name and a document
	/// path, which are sent as owner, default login and group name.
	/// </summary>
	public void AddGroups()
	{
		TextBuilder responsePath = new TextBuilder();
		TextBuilder check = new TextBuilder();
		for (int index = 0; index < groups.GetCount(); index++)
		{
			ConnectionState group = ((ConnectionState) (groups.GetItem(index)));
			check.SetText(group.GetAuthCookie());
			if (check.Length() == 0)
				throw new CertException(909, "The OwnerLogin provided is invalid.");
			check.SetText(group.GetUserName());
			if (check.Length() == 0)
				throw new CertException(909, "The DefaultLogin provided is invalid.");
			check.SetText(group.GetDocumentPath());
			if (check.Length() == 0)
				throw new CertException(909, "The group name provided is invalid.");
			base.ResetState();
			this.BuildSoapEnvelope("AddGroup", "directory/", responsePath);
			this.SetField("groupName", group.GetDocumentPath());
			this.SetField("ownerIdentifier", group.GetAuthCookie());
			// A status code of 0 sends the owner as a user. Any other value, for example 1, sends
			// it as a group.
			this.SetField("ownerType", group.GetStatusCode() == 0 ? "User" : "Group");
			this.SetField("defaultUserLoginName", group.GetUserName());
			this.SetField("description", group.GetServerUrl());
			// A service failure is rethrown as code 909 with the item's position. A failure on the
			// fourth group, for example, reads "Index: 3, Error: " followed by the original
			// message.
			try
			{
				base.CallService(this.userGroupService.GetText());
			}
			catch (CertException ex)
			{
				TextBuilder message = new TextBuilder();
				message.Append("Index: ");
				message.Append(index);
				message.Append(", Error: ");
				message.Append(ex.Message);
				throw new CertException(909, message.GetText());
			}
		}
		this.ThrowPendingError();
	}

	/// <summary>
	/// Sends one AddGroupToRole request per group, with the role name fixed and the group's
	/// document path as the group name. Its error text comes from GetErrorMessage rather than
	/// Message.
	/// </summary>
	public void AddGroupsToRole(string roleName)
	{
		TextBuilder responsePath = new TextBuilder();
		for (int index = 0; index < groups.GetCount(); index++)
		{
			ConnectionState group = ((ConnectionState) (groups.GetItem(index)));
			base.ResetState();
			this.BuildSoapEnvelope("AddGroupToRole", "directory/", responsePath);
			this.SetField("roleName", roleName);
			this.SetField("groupName", group.GetDocumentPath());
			try
			{
				base.CallService(this.userGroupService.GetText());
			}
			catch (CertException ex)
			{
				TextBuilder message = new TextBuilder();
				message.Append("Index: ");
				message.Append(index);
				message.Append(", Error: ");
				message.Append(ex.GetErrorMessage());
				throw new CertException(909, message.GetText());
			}
		}
		this.ThrowPendingError();
	}

	/// <summary>
	/// Each role's title becomes the role name, its item id the description, and its size the
	/// permission mask.
	/// </summary>
	public void AddRoleDefinitions()
	{
		TextBuilder responsePath = new TextBuilder();
		for (int index = 0; index < this.roles.GetCount(); index++)
		{
			ListItemRecord role = ((ListItemRecord) (this.roles.GetItem(index)));
			base.ResetState();
			this.BuildSoapEnvelope("AddRoleDef", "directory/", responsePath);
			this.SetField("roleName", role.GetTitle());
			this.SetField("description", role.GetItemId());
			// The mask is sent as decimal text. A role read with FullMask holds -1 and is sent as
			// "-1", and ViewListItems plus AddListItems is sent as "3".
			TextBuilder mask = new TextBuilder();
			mask.Append(role.GetSize());
			this.SetField("permissionMask", mask.GetText());
			try
			{
				base.CallService(this.userGroupService.GetText());
			}
			catch (CertException ex)
			{
				TextBuilder message = new TextBuilder();
				message.Append("Index: ");
				message.Append(index);
				message.Append(", Error: ");
				message.Append(ex.Message);
				throw new CertException(909, message.GetText());
			}
		}
		this.ThrowPendingError();
	}

	/// <summary>
	/// Creates the site through a different endpoint (BuildRequest and adminService) from the directory calls. Failures
	/// here are not rewrapped with an index.
	/// </summary>
	public void CreateSite()
	{
		// Uses BuildRequest and the admin service in place of the directory envelope used by the
		// group, role and user calls.
		TextBuilder responsePath = new TextBuilder();
		base.ResetState();
		this.BuildRequest("CreateSite", responsePath);
		this.SetField("Url", siteInfo.GetTitle());
		this.SetField("Title", siteInfo.GetDescription());
		this.SetField("Description", siteInfo.GetColumnName());
		// The locale id is always 1033, whatever the site settings hold.
		this.SetField("Lcid", "1033");
		// Positions 0 to 11 map to fixed template ids. A position outside 0 to 12 matches no case,
		// and the request goes out without a WebTemplate field.
		switch (siteInfo.GetPosition())
		{
		case 0: 
			this.SetField("WebTemplate", "STS#0");
			break;
		case 1: 
			this.SetField("WebTemplate", "STS#1");
			break;
		case 2: 
			this.SetField("WebTemplate", "STS#2");
			break;
		case 3: 
			this.SetField("WebTemplate", "MPS#0");
			break;
		case 4: 
			this.SetField("WebTemplate", "MPS#1");
			break;
		case 5: 
			this.SetField("WebTemplate", "MPS#2");
			break;
		case 6: 
			this.SetField("WebTemplate", "MPS#3");
			break;
		case 7: 
			this.SetField("WebTemplate", "MPS#4");
			break;
		case 8: 
			this.SetField("WebTemplate", "BLOG#0");
			break;
		case 9: 
			this.SetField("WebTemplate", "WIKI#0");
			break;
		case 10: 
			this.SetField("WebTemplate", "SGS#0");
			break;
		case 11: 
			this.SetField("WebTemplate", "SGS#1");
			break;
		case 12: 
			// Position 12 requires the CustomWebTemplate configuration to be non-empty, and throws
			// 909 before any call is made if it is empty.
			if (customWebTemplate.Length() > 0)
			{
				this.SetField("WebTemplate", customWebTemplate.GetText());
			}
			else
			{
				throw new CertException(909, "If CustomSite is specified, the custom site template must be set using the CustomWebTemplate configuration");
			}
			break;
		}
		this.SetField("OwnerLogin", siteInfo.GetDisplayName());
		this.SetField("OwnerName", siteInfo.GetGroup());
		this.SetField("OwnerEmail", siteInfo.GetColumnType());
		this.SetField("PortalUrl", "");
		this.SetField("PortalName", "");
		base.CallService(this.adminService.GetText());
	}

	/// <summary>
	/// Sends all users in a single request. An empty users list sends "&lt;Users
	/// xmlns=''&gt;&lt;/Users&gt;".
	/// </summary>
	public void AddUsersToGroup(string groupName)
	{
		TextBuilder responsePath = new TextBuilder();
		TextBuilder xml = new TextBuilder();
		xml.Append("<Users xmlns=''>");
		for (int index = 0; index < users.GetCount(); index++)
		{
			ColumnDetails user = ((ColumnDetails) (users.GetItem(index)));
			xml.Append("<User Name='");
			// SecurityElement.Escape replaces <, >, &, " and ' with entities, so a name such as
			// A&B is written as A&amp;B. This keeps the single-quoted attribute values intact.
			xml.Append(System.Security.SecurityElement.Escape(user.GetGroup()));
			xml.Append("'  LoginName='");
			xml.Append(System.Security.SecurityElement.Escape(user.GetDisplayName()));
			xml.Append("'  Email='");
			xml.Append(System.Security.SecurityElement.Escape(user.GetColumnName()));
			xml.Append("'  Notes='");
			xml.Append(System.Security.SecurityElement.Escape(user.GetDescription()));
			xml.Append("'/>");
		}
		xml.Append("</Users>");
		base.ResetState();
		this.BuildSoapEnvelope("AddUserCollectionToGroup", "directory/", responsePath);
		this.SetField("groupName", groupName);
		// The users XML is built by hand and handed to SetFieldRaw, unlike the plain values set
		// through SetField.
		this.SetFieldRaw("usersInfoXml", xml.GetText());
		base.CallService(this.userGroupService.GetText());
	}

	/// <summary>
	/// Builds the same users XML as AddUsersToGroup, but sends it under the role operation with a
	/// role name.
	/// </summary>
	public void AddUsersToRole(string roleName)
	{
		TextBuilder responsePath = new TextBuilder();
		TextBuilder xml = new TextBuilder();
		xml.Append("<Users xmlns=''>");
		for (int index = 0; index < users.GetCount(); index++)
		{
			ColumnDetails user = ((ColumnDetails) (users.GetItem(index)));
			xml.Append("<User Name='");
			xml.Append(System.Security.SecurityElement.Escape(user.GetGroup()));
			xml.Append("'  LoginName='");
			xml.Append(System.Security.SecurityElement.Escape(user.GetDisplayName()));
			xml.Append("'  Email='");
			xml.Append(System.Security.SecurityElement.Escape(user.GetColumnName()));
			xml.Append("'  Notes='");
			xml.Append(System.Security.SecurityElement.Escape(user.GetDescription()));
			xml.Append("'/>");
		}
		xml.Append("</Users>");
		base.ResetState();
		this.BuildSoapEnvelope("AddUserCollectionToRole", "directory/", responsePath);
		this.SetField("roleName", roleName);
		this.SetFieldRaw("usersInfoXml", xml.GetText());
		base.CallService(this.userGroupService.GetText());
	}

	/// <summary>
	/// The Remove and DeleteSite methods each send a single request. Service errors propagate
	/// unchanged, without the index wrapping used by the list loops.
	/// </summary>
	public void RemoveGroup(string groupName)
	{
		TextBuilder responsePath = new TextBuilder();
		base.ResetState();
		this.BuildSoapEnvelope("RemoveGroup", "directory/", responsePath);
		this.SetField("groupName", groupName);
		base.CallService(this.userGroupService.GetText());
	}

	public void RemoveGroupFromRole(string roleName, string groupName)
	{
		TextBuilder responsePath = new TextBuilder();
		base.ResetState();
		this.BuildSoapEnvelope("RemoveGroupFromRole", "directory/", responsePath);
		this.SetField("roleName", roleName);
		this.SetField("groupName", groupName);
		base.CallService(this.userGroupService.GetText());
	}

	public void RemoveRole(string roleName)
	{
		TextBuilder responsePath = new TextBuilder();
		base.ResetState();
		this.BuildSoapEnvelope("RemoveRole", "directory/", responsePath);
		this.SetField("roleName", roleName);
		base.CallService(this.userGroupService.GetText());
	}

	public void DeleteSite(string url)
	{
		TextBuilder responsePath = new TextBuilder();
		base.ResetState();
		this.BuildRequest("DeleteSite", responsePath);
		this.SetField("Url", url);
		base.CallService(this.adminService.GetText());
	}

	/// <summary>
	/// Scope 0 removes the user from the site. Any other scope removes the user from the web.
	/// </summary>
	public void RemoveUserFromSiteOrWeb(string userLoginName)
	{
		TextBuilder responsePath = new TextBuilder();
		string operation = scope == 0 ? "RemoveUserFromSite" : "RemoveUserFromWeb";
		base.ResetState();
		this.BuildSoapEnvelope(operation, "directory/", responsePath);
		this.SetField("userLoginName", userLoginName);
		base.CallService(this.userGroupService.GetText());
	}

	public void RemoveUserFromGroup(string groupName, string userLoginName)
	{
		TextBuilder responsePath = new TextBuilder();
		base.ResetState();
		this.BuildSoapEnvelope("RemoveUserFromGroup", "directory/", responsePath);
		this.SetField("groupName", groupName);
		this.SetField("userLoginName", userLoginName);
		base.CallService(this.userGroupService.GetText());
	}

	public void RemoveUserFromRole(string roleName, string userLoginName)
	{
		TextBuilder responsePath = new TextBuilder();
		base.ResetState();
		this.BuildSoapEnvelope("RemoveUserFromRole", "directory/", responsePath);
		this.SetField("roleName", roleName);
		this.SetField("userLoginName", userLoginName);
		base.CallService(this.userGroupService.GetText());
	}

	/// <summary>
	/// The list is cleared before the call, so if the call throws the groups list is left empty
	/// rather than holding stale entries.
	/// </summary>
	public void GetGroupCollection()
	{
		TextBuilder responsePath = new TextBuilder();
		TextBuilder xpath = new TextBuilder();
		string operation = scope == 0 ? "GetGroupCollectionFromSite" : "GetGroupCollectionFromWeb";
		base.ResetState();
		groups.Clear();
		this.BuildSoapEnvelope(operation, "directory/", responsePath);
		base.CallService(this.userGroupService.GetText());
		xpath.SetText(responsePath.GetText());
		xpath.Append("/");
		xpath.Append(operation);
		xpath.Append("/Groups");
		// Selecting the container first lets the parameterless GetXChildCount() return its child count. Each
		// child is then selected by position.
		this.SetXPath(xpath.GetText());
		for (int count = this.GetXChildCount(), index = 0; index < count; index++)
		{
			xpath.SetText(responsePath.GetText());
			xpath.Append("/");
			xpath.Append(operation);
			// XPath positions count from 1, so loop index 0 selects "/Groups/[1]".
			xpath.Append("/Groups/[");
			xpath.Append(index + 1);
			xpath.Append("]");
			this.SetXPath(xpath.GetText());
			// The new entry is added first and then fetched back with GetLast, which returns that
			// same object for filling in.
			ConnectionState newGroup = new ConnectionState();
			groups.Add(newGroup);
			ConnectionState group = ((ConnectionState) (groups.GetLast()));
			group.SetSiteName(base.GetValue("ID"));
			group.SetDocumentPath(base.GetValue("Name"));
			group.SetServerUrl(base.GetValue("Description"));
			// Group events carry the ID, Name and Description values read for this element, with
			// owner identifier and owner type left empty.
			this.RaiseGroupEvent(base.GetValue("Description"), base.GetValue("ID"), base.GetValue("Name"), "", "");
		}
		this.ThrowPendingError();
	}

	/// <summary>
	/// Fills the roles list with every role the service returns. Each role is stored as a
	/// ListItemRecord, and a role event is raised for each one.
	/// </summary>
	public void GetRolesAndPermissions()
	{
		TextBuilder responsePath = new TextBuilder();
		TextBuilder xpath = new TextBuilder();
		base.ResetState();
		this.roles.Clear();
		this.BuildSoapEnvelope("GetRolesAndPermissionsForSite", "directory/", responsePath);
		base.CallService(this.userGroupService.GetText());
		xpath.SetText(responsePath.GetText());
		xpath.Append("/GetRolesAndPermissionsForSite/Roles/");
		this.SetXPath(xpath.GetText());
		for (int count = this.GetXChildCount(), index = 0; index < count; index++)
		{
			xpath.SetText(responsePath.GetText());
			xpath.Append("/GetRolesAndPermissionsForSite/Roles/[");
			xpath.Append(index + 1);
			xpath.Append("]");
			this.SetXPath(xpath.GetText());
			ListItemRecord newRole = new ListItemRecord();
			this.roles.Add(newRole);
			ListItemRecord role = ((ListItemRecord) (this.roles.GetLast()));
			role.SetUrl(base.GetValue("ID"));
			role.SetTitle(base.GetValue("Name"));
			role.SetItemId(base.GetValue("Description"));
			// The Hidden value counts as true only when it equals "True" ignoring case. Any other
			// text, including empty, gives false.
			role.SetIsFolder(this.CompareIgnoreCase("True", base.GetValue("Hidden")) == 0);
			role.SetCreated(base.GetValue("Type"));
			// A BasePermissions value of "FullMask" is stored as -1. Any other value is parsed as
			// the permission names SharePoint sends (or a number) by ParsePermissions.
			role.SetSize(this.CompareIgnoreCase("FullMask", base.GetValue("BasePermissions")) == 0 ? -1 : ParsePermissions(base.GetValue("BasePermissions")));
			this.RaiseRoleEvent(role.GetItemId(), role.IsFolder(), role.GetUrl(), role.GetTitle(), role.GetSize(), role.GetCreated());
		}
		this.ThrowPendingError();
	}

	/// <summary>
	/// Fills users as ColumnDetails, mapping ID, Sid, Name, LoginName, Email and Notes onto its
	/// column-type, title, group, display-name, column-name and description fields.
	/// </summary>
	public void GetUserCollection()
	{
		TextBuilder responsePath = new TextBuilder();
		TextBuilder xpath = new TextBuilder();
		string operation = scope == 0 ? "GetUserCollectionFromSite" : "GetUserCollectionFromWeb";
		base.ResetState();
		users.Clear();
		this.BuildSoapEnvelope(operation, "directory/", responsePath);
		base.CallService(this.userGroupService.GetText());
		xpath.SetText(responsePath.GetText());
		xpath.Append("/");
		xpath.Append(operation);
		xpath.Append("/Users");
		this.SetXPath(xpath.GetText());
		for (int count = this.GetXChildCount(), index = 0; index < count; index++)
		{
			xpath.SetText(responsePath.GetText());
			xpath.Append("/");
			xpath.Append(operation);
			xpath.Append("/Users/[");
			xpath.Append(index + 1);
			xpath.Append("]");
			this.SetXPath(xpath.GetText());
			ColumnDetails newUser = new ColumnDetails();
			users.Add(newUser);
			ColumnDetails user = ((ColumnDetails) (users.GetLast()));
			user.SetColumnType(base.GetValue("ID"));
			user.SetTitle(base.GetValue("Sid"));
			user.SetGroup(base.GetValue("Name"));
			user.SetDisplayName(base.GetValue("LoginName"));
			user.SetColumnName(base.GetValue("Email"));
			user.SetDescription(base.GetValue("Notes"));
			// IsSiteAdmin is stored as Hidden and IsDomainGroup as Required. These same fields are
			// passed to RaiseUserEvent as its site-admin and domain-group arguments.
			user.SetHidden(this.CompareIgnoreCase("True", base.GetValue("IsSiteAdmin")) == 0);
			user.SetRequired(this.CompareIgnoreCase("True", base.GetValue("IsDomainGroup")) == 0);
			this.RaiseUserEvent(user.GetColumnName(), user.GetColumnType(), user.IsRequired(), user.IsHidden(), user.GetDisplayName(), user.GetGroup(), user.GetDescription(), user.GetTitle());
		}
		this.ThrowPendingError();
	}

	/// <summary>
	/// A group is found by its document path. A non-empty referer renames it, so DocumentPath
	/// "Team" with Referer "Staff" renames Team to Staff, while an empty referer keeps the name
	/// "Team".
	/// </summary>
	public void UpdateGroupInfo()
	{
		TextBuilder responsePath = new TextBuilder();
		for (int index = 0; index < groups.GetCount(); index++)
		{
			ConnectionState group = ((ConnectionState) (groups.GetItem(index)));
			base.ResetState();
			this.BuildSoapEnvelope("UpdateGroupInfo", "directory/", responsePath);
			this.SetField("oldGroupName", group.GetDocumentPath());
			this.SetField("groupName", this.LengthOf(group.GetReferer()) == 0 ? group.GetDocumentPath() : group.GetReferer());
			this.SetField("ownerIdentifier", group.GetAuthCookie());
			this.SetField("ownerType", group.GetStatusCode() == 0 ? "User" : "Group");
			this.SetField("description", group.GetServerUrl());
			try
			{
				base.CallService(this.userGroupService.GetText());
			}
			catch (CertException ex)
			{
				TextBuilder message = new TextBuilder();
				message.Append("Index: ");
				message.Append(index);
				message.Append(", Error: ");
				message.Append(ex.Message);
				throw new CertException(909, message.GetText());
			}
		}
		this.ThrowPendingError();
	}

	/// <summary>
	/// Works like UpdateGroupInfo for roles. The title names the existing role, a non-empty owner
	/// value becomes its new name, and the size is sent as the decimal mask.
	/// </summary>
	public void UpdateRoleDefInfo()
	{
		TextBuilder responsePath = new TextBuilder();
		for (int index = 0; index < this.roles.GetCount(); index++)
		{
			ListItemRecord role = ((ListItemRecord) (this.roles.GetItem(index)));
			base.ResetState();
			this.BuildSoapEnvelope("UpdateRoleDefInfo", "directory/", responsePath);
			this.SetField("oldRoleName", role.GetTitle());
			this.SetField("roleName", this.LengthOf(role.GetOwner()) == 0 ? role.GetTitle() : role.GetOwner());
			this.SetField("description", role.GetItemId());
			TextBuilder mask = new TextBuilder();
			mask.Append(role.GetSize());
			this.SetField("permissionMask", mask.GetText());
			try
			{
				base.CallService(this.userGroupService.GetText());
			}
			catch (CertException ex)
			{
				TextBuilder message = new TextBuilder();
				message.Append("Index: ");
				message.Append(index);
				message.Append(", Error: ");
				message.Append(ex.Message);
				throw new CertException(909, message.GetText());
			}
		}
		this.ThrowPendingError();
	}

	/// <summary>
	/// The login name (display name) identifies each user, and name, email and notes are
	/// overwritten. This call never renames a login.
	/// </summary>
	public void UpdateUserInfo()
	{
		TextBuilder responsePath = new TextBuilder();
		for (int index = 0; index < users.GetCount(); index++)
		{
			ColumnDetails user = ((ColumnDetails) (users.GetItem(index)));
			base.ResetState();
			this.BuildSoapEnvelope("UpdateUserInfo", "directory/", responsePath);
			this.SetField("userLoginName", user.GetDisplayName());
			this.SetField("userName", user.GetGroup());
			this.SetField("userEmail", user.GetColumnName());
			this.SetField("userNotes", user.GetDescription());
			try
			{
				base.CallService(this.userGroupService.GetText());
			}
			catch (CertException ex)
			{
				TextBuilder message = new TextBuilder();
				message.Append("Index: ");
				message.Append(index);
				message.Append(", Error: ");
				message.Append(ex.Message);
				throw new CertException(909, message.GetText());
			}
		}
		this.ThrowPendingError();
	}

	/// <summary>
	/// Works like GetGroupCollection, but always uses the user operation with the login name as its
	/// one field, whatever the scope.
	/// </summary>
	public void GetGroupCollectionFromUser(string userLoginName)
	{
		TextBuilder responsePath = new TextBuilder();
		TextBuilder xpath = new TextBuilder();
		base.ResetState();
		groups.Clear();
		this.BuildSoapEnvelope("GetGroupCollectionFromUser", "directory/", responsePath);
		this.SetField("userLoginName", userLoginName);
		base.CallService(this.userGroupService.GetText());
		xpath.SetText(responsePath.GetText());
		xpath.Append("/GetGroupCollectionFromUser/Groups/");
		this.SetXPath(xpath.GetText());
		for (int count = this.GetXChildCount(), index = 0; index < count; index++)
		{
			xpath.SetText(responsePath.GetText());
			xpath.Append("/GetGroupCollectionFromUser/Groups/[");
			xpath.Append(index + 1);
			xpath.Append("]");
			this.SetXPath(xpath.GetText());
			ConnectionState newGroup = new ConnectionState();
			groups.Add(newGroup);
			ConnectionState group = ((ConnectionState) (groups.GetLast()));
			group.SetSiteName(base.GetValue("ID"));
			group.SetDocumentPath(base.GetValue("Name"));
			group.SetServerUrl(base.GetValue("Description"));
			this.RaiseGroupEvent(base.GetValue("Description"), base.GetValue("ID"), base.GetValue("Name"), "", "");
		}
		this.ThrowPendingError();
	}

	/// <summary>
	/// Refills roles from the user's role collection, with the same field mapping and FullMask
	/// handling as GetRolesAndPermissions.
	/// </summary>
	public void GetRoleCollectionFromUser(string userLoginName)
	{
		TextBuilder responsePath = new TextBuilder();
		TextBuilder xpath = new TextBuilder();
		base.ResetState();
		this.roles.Clear();
		this.BuildSoapEnvelope("GetRoleCollectionFromUser", "directory/", responsePath);
		this.SetField("userLoginName", userLoginName);
		base.CallService(this.userGroupService.GetText());
		xpath.SetText(responsePath.GetText());
		xpath.Append("/GetRoleCollectionFromUser/Roles/");
		this.SetXPath(xpath.GetText());
		for (int count = this.GetXChildCount(), index = 0; index < count; index++)
		{
			xpath.SetText(responsePath.GetText());
			xpath.Append("/GetRoleCollectionFromUser/Roles/[");
			xpath.Append(index + 1);
			xpath.Append("]");
			this.SetXPath(xpath.GetText());
			ListItemRecord newRole = new ListItemRecord();
			this.roles.Add(newRole);
			ListItemRecord role = ((ListItemRecord) (this.roles.GetLast()));
			role.SetUrl(base.GetValue("ID"));
			role.SetTitle(base.GetValue("Name"));
			role.SetItemId(base.GetValue("Description"));
			role.SetIsFolder(this.CompareIgnoreCase("True", base.GetValue("Hidden")) == 0);
			role.SetCreated(base.GetValue("Type"));
			role.SetSize(this.CompareIgnoreCase("FullMask", base.GetValue("BasePermissions")) == 0 ? -1 : ParsePermissions(base.GetValue("BasePermissions")));
			this.RaiseRoleEvent(role.GetItemId(), role.IsFolder(), role.GetUrl(), role.GetTitle(), role.GetSize(), role.GetCreated());
		}
		this.ThrowPendingError();
	}

	/// <summary>
	/// The Raise and Fire methods forward to EventSink only when the owner implements IUserEvents.
	/// Otherwise the event is dropped.
	/// </summary>
	public void RaiseGroupEvent(string description, string id, string name, string ownerIdentifier, string ownerType)
	{
		if (EventSink != null)
			EventSink.FireGroup(description, id, name, ownerIdentifier, ownerType);
	}

	public void RaiseRoleEvent(string description, bool hidden, string id, string name, long permissionMask, string type)
	{
		if (EventSink != null)
			EventSink.FireRole(description, hidden, id, name, permissionMask, type);
	}

	public void RaiseUserEvent(string email, string id, bool isDomainGroup, bool isSiteAdmin, string loginName, string name, string notes, string sid)
	{
		if (EventSink != null)
			EventSink.FireUser(email, id, isDomainGroup, isSiteAdmin, loginName, name, notes, sid);
	}

	public override void RaiseError(int code, string description)
	{
		if (EventSink != null)
			EventSink.FireError(code, description);
	}

	public override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
	{
		if (EventSink != null)
			EventSink.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
	}

	public override void FireSSLStatus(string message)
	{
		if (EventSink != null)
			EventSink.FireSSLStatus(message);
	}
    
	/// <summary>
	/// Handles only the CustomWebTemplate name. A get returns the stored template, and a set stores
	/// the value and returns the empty config value. Every other name goes to the base class.
	/// </summary>
	protected internal override string GetConfig(IRequestOptions options)
	{
		// The template CreateSite sends for wtCustomSite.
		if (options.Matches("CustomWebTemplate"))
		{
			if (options.IsGet())
				return customWebTemplate.GetText();
			customWebTemplate.SetText(options.GetValue());
			return IConfigSource.Empty;
		}
		return base.GetConfig(options);
	}

	/// <summary>
	/// The mask of a role's BasePermissions: the names of its permissions, separated by commas, or a
	/// decimal mask. Text that is neither gives 0.
	/// </summary>
	private static long ParsePermissions(string value)
	{
		try
		{
			// The Flags enum lets Enum.Parse take a comma list: "ViewListItems, AddListItems"
			// gives 0x1 | 0x2 = 3. A plain number such as "5" gives 5 even though 5 is not a
			// single member.
			return (long) Enum.Parse(typeof(BasePermissions), value.Trim());
		}
		catch (ArgumentException)
		{
			return 0;
		}
		catch (OverflowException)
		{
			return 0;
		}
	}

	/// <summary>
	/// Each member is one bit of a 64-bit mask. EnumeratePermissions uses bit 62. FullMask is not a
	/// member because callers turn it into -1 before parsing.
	/// </summary>
	[Flags]
	private enum BasePermissions : long
	{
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
		EnumeratePermissions = 0x4000000000000000
	}
}
}
