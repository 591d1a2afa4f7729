namespace CertStore {
using System;
using System.Security.Permissions;
using nsoftware.InSP;

		    
/// <summary>
/// Wraps the directory web service. Each call resets the request state, names the operation, sets
/// its parameters and then sends it. Items read back are stored in the groups, roles and users
/// lists and are also reported to EventSink.
/// </summary>
internal sealed class SiteDirectoryManager : IConnectionSettings2
{
	/// <summary>
	/// Describes the site that CreateSite builds. The getters used there map its fields to request
	/// parameters under different names, so check the mapping before reusing a field.
	/// </summary>
	private ColumnInfo siteInfo;
	/// <summary>
	/// When zero, the user and group calls target the site collection ("...FromSite",
	/// "RemoveUserFromSite"). Any other value targets the web.
	/// </summary>
	private int scope;
	private ObjectList groups = new ObjectList();
	private ObjectList roles = new ObjectList();
	private ObjectList users = new ObjectList();
	private TextBuilder customWebTemplate = new TextBuilder();
	
	internal IUserEvents EventSink = null;
    
	/// <summary>
	/// The owner becomes the event listener only if it implements IUserEvents. Otherwise every
	/// Raise* and Fire* call does nothing.
	/// </summary>
	public SiteDirectoryManager(object owner, object context) : base(owner, context)
	{
		if (owner is IUserEvents) {
			EventSink = (IUserEvents) owner;
		}
		// A CertException from base initialization is swallowed, so construction always succeeds.
		// Any failure surfaces later, on the first request.
		try
		{
			base.IH();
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
	/// Sends one AddGroup request per entry in groups, in list order. The first failure stops the
	/// loop, so earlier groups stay added on the server.
	/// </summary>
	public void AddGroups()
	{
		TextBuilder responsePath = new TextBuilder();
		TextBuilder check = new TextBuilder();
		for (int index = 0; index < groups.d(); index++)
		{
			ConnectionState group = ((ConnectionState) (groups.o(index)));
			// The owner, default login and group name must be non-empty before anything is sent
			// for this entry. The one check builder is reused for all three tests.
			check.NZ(group.GetAuthCookie());
			if (check.NJ() == 0)
				throw new CertException(909, "The OwnerLogin provided is invalid.");
			check.NZ(group.GetUserName());
			if (check.NJ() == 0)
				throw new CertException(909, "The DefaultLogin provided is invalid.");
			check.NZ(group.GetDocumentPath());
			if (check.NJ() == 0)
				throw new CertException(909, "The group name provided is invalid.");
			// The request state must be reset before each item. Otherwise parameters from the
			// previous item would carry over.
			base.IW();
			this.u("AddGroup", "directory/", responsePath);
			this.S("groupName", group.GetDocumentPath());
			this.S("ownerIdentifier", group.GetAuthCookie());
			// A status code of 0 marks the owner as a user. Any other value marks it as a group.
			this.S("ownerType", group.GetStatusCode() == 0 ? "User" : "Group");
			this.S("defaultUserLoginName", group.GetUserName());
			this.S("description", group.GetServerUrl());
			try
			{
				base.CV(this.x.NH());
			}
			catch (CertException ex)
			{
				TextBuilder message = new TextBuilder();
				message.NW("Index: ");
				message.NJ(index);
				message.NW(", Error: ");
				message.NW(ex.Message);
				throw new CertException(909, message.NH());
			}
		}
		this.Y();
	}

	/// <summary>
	/// Adds every group in groups to one role, sending one request per group. Processing stops at
	/// the first failing group.
	/// </summary>
	public void AddGroupsToRole(string roleName)
	{
		TextBuilder responsePath = new TextBuilder();
		for (int index = 0; index < groups.d(); index++)
		{
			ConnectionState group = ((ConnectionState) (groups.o(index)));
			base.IW();
			this.u("AddGroupToRole", "directory/", responsePath);
			this.S("roleName", roleName);
			this.S("groupName", group.GetDocumentPath());
			try
			{
				base.CV(this.x.NH());
			}
			catch (CertException ex)
			{
				TextBuilder message = new TextBuilder();
				message.NW("Index: ");
				message.NJ(index);
				message.NW(", Error: ");
				message.NW(ex.GetErrorMessage());
				throw new CertException(909, message.NH());
			}
		}
		this.Y();
	}

	/// <summary>
	/// The permission mask is sent as the decimal text of the role's size value. A role read back
	/// with "FullMask" holds -1, and that value is sent as "-1".
	/// </summary>
	public void AddRoleDefinitions()
	{
		TextBuilder responsePath = new TextBuilder();
		for (int index = 0; index < this.roles.d(); index++)
		{
			ListItemRecord role = ((ListItemRecord) (this.roles.o(index)));
			base.IW();
			this.u("AddRoleDef", "directory/", responsePath);
			this.S("roleName", role.GetTitle());
			this.S("description", role.GetItemId());
			TextBuilder mask = new TextBuilder();
			mask.NS(role.GetSize());
			this.S("permissionMask", mask.NH());
			try
			{
				base.CV(this.x.NH());
			}
			catch (CertException ex)
			{
				TextBuilder message = new TextBuilder();
				message.NW("Index: ");
				message.NJ(index);
				message.NW(", Error: ");
				message.NW(ex.Message);
				throw new CertException(909, message.NH());
			}
		}
		this.Y();
	}

	/// <summary>
	/// Creates the site through a different endpoint (J and T) from the directory calls. Failures
	/// here are not rewrapped with an index.
	/// </summary>
	public void CreateSite()
	{
		TextBuilder responsePath = new TextBuilder();
		base.IW();
		this.J("CreateSite", responsePath);
		this.S("Url", siteInfo.GetTitle());
		this.S("Title", siteInfo.GetDescription());
		this.S("Description", siteInfo.GetColumnName());
		this.S("Lcid", "1033");
		// Position 12 selects a custom template, which must be set beforehand. A position outside
		// 0–12 matches no case, so no WebTemplate parameter is sent at all.
		switch (siteInfo.GetPosition())
		{
		case 0: 
			this.S("WebTemplate", "STS#0");
			break;
		case 1: 
			this.S("WebTemplate", "STS#1");
			break;
		case 2: 
			this.S("WebTemplate", "STS#2");
			break;
		case 3: 
			this.S("WebTemplate", "MPS#0");
			break;
		case 4: 
			this.S("WebTemplate", "MPS#1");
			break;
		case 5: 
			this.S("WebTemplate", "MPS#2");
			break;
		case 6: 
			this.S("WebTemplate", "MPS#3");
			break;
		case 7: 
			this.S("WebTemplate", "MPS#4");
			break;
		case 8: 
			this.S("WebTemplate", "BLOG#0");
			break;
		case 9: 
			this.S("WebTemplate", "WIKI#0");
			break;
		case 10: 
			this.S("WebTemplate", "SGS#0");
			break;
		case 11: 
			this.S("WebTemplate", "SGS#1");
			break;
		case 12: 
			if (customWebTemplate.NJ() > 0)
			{
				this.S("WebTemplate", customWebTemplate.NH());
			}
			else
			{
				throw new CertException(909, "If CustomSite is specified, the custom site template must be set using the CustomWebTemplate configuration");
			}
			break;
		}
		this.S("OwnerLogin", siteInfo.GetDisplayName());
		this.S("OwnerName", siteInfo.GetGroup());
		this.S("OwnerEmail", siteInfo.GetColumnType());
		// Both portal fields are always sent, as empty strings.
		this.S("PortalUrl", "");
		this.S("PortalName", "");
		base.CV(this.T.NH());
	}

	/// <summary>
	/// Sends all users in one request, built as a single XML document. Each value is escaped with
	/// SecurityElement.Escape so that quotes and angle brackets cannot break the attributes. An
	/// empty users list still sends an empty &lt;Users&gt; element.
	/// </summary>
	public void AddUsersToGroup(string groupName)
	{
		TextBuilder responsePath = new TextBuilder();
		TextBuilder xml = new TextBuilder();
		xml.NW("<Users xmlns=''>");
		for (int index = 0; index < users.d(); index++)
		{
			ColumnDetails user = ((ColumnDetails) (users.o(index)));
			xml.NW("<User Name='");
			xml.NW(System.Security.SecurityElement.Escape(user.GetGroup()));
			xml.NW("'  LoginName='");
			xml.NW(System.Security.SecurityElement.Escape(user.GetDisplayName()));
			xml.NW("'  Email='");
			xml.NW(System.Security.SecurityElement.Escape(user.GetColumnName()));
			xml.NW("'  Notes='");
			xml.NW(System.Security.SecurityElement.Escape(user.GetDescription()));
			xml.NW("'/>");
		}
		xml.NW("</Users>");
		base.IW();
		this.u("AddUserCollectionToGroup", "directory/", responsePath);
		this.S("groupName", groupName);
		this.Z("usersInfoXml", xml.NH());
		base.CV(this.x.NH());
	}

	/// <summary>
	/// Builds the same user XML as AddUsersToGroup, but sends it to a role. Keep the two builders
	/// in step.
	/// </summary>
	public void AddUsersToRole(string roleName)
	{
		TextBuilder responsePath = new TextBuilder();
		TextBuilder xml = new TextBuilder();
		xml.NW("<Users xmlns=''>");
		for (int index = 0; index < users.d(); index++)
		{
			ColumnDetails user = ((ColumnDetails) (users.o(index)));
			xml.NW("<User Name='");
			xml.NW(System.Security.SecurityElement.Escape(user.GetGroup()));
			xml.NW("'  LoginName='");
			xml.NW(System.Security.SecurityElement.Escape(user.GetDisplayName()));
			xml.NW("'  Email='");
			xml.NW(System.Security.SecurityElement.Escape(user.GetColumnName()));
			xml.NW("'  Notes='");
			xml.NW(System.Security.SecurityElement.Escape(user.GetDescription()));
			xml.NW("'/>");
		}
		xml.NW("</Users>");
		base.IW();
		this.u("AddUserCollectionToRole", "directory/", responsePath);
		this.S("roleName", roleName);
		this.Z("usersInfoXml", xml.NH());
		base.CV(this.x.NH());
	}

	public void RemoveGroup(string groupName)
	{
		TextBuilder responsePath = new TextBuilder();
		base.IW();
		this.u("RemoveGroup", "directory/", responsePath);
		this.S("groupName", groupName);
		base.CV(this.x.NH());
	}

	public void RemoveGroupFromRole(string roleName, string groupName)
	{
		TextBuilder responsePath = new TextBuilder();
		base.IW();
		this.u("RemoveGroupFromRole", "directory/", responsePath);
		this.S("roleName", roleName);
		this.S("groupName", groupName);
		base.CV(this.x.NH());
	}

	public void RemoveRole(string roleName)
	{
		TextBuilder responsePath = new TextBuilder();
		base.IW();
		this.u("RemoveRole", "directory/", responsePath);
		this.S("roleName", roleName);
		base.CV(this.x.NH());
	}

	public void DeleteSite(string url)
	{
		TextBuilder responsePath = new TextBuilder();
		base.IW();
		this.J("DeleteSite", responsePath);
		this.S("Url", url);
		base.CV(this.T.NH());
	}

	/// <summary>
	/// Whether the user is removed from the site collection or from the web depends on scope.
	/// </summary>
	public void RemoveUserFromSiteOrWeb(string userLoginName)
	{
		TextBuilder responsePath = new TextBuilder();
		string operation = scope == 0 ? "RemoveUserFromSite" : "RemoveUserFromWeb";
		base.IW();
		this.u(operation, "directory/", responsePath);
		this.S("userLoginName", userLoginName);
		base.CV(this.x.NH());
	}

	public void RemoveUserFromGroup(string groupName, string userLoginName)
	{
		TextBuilder responsePath = new TextBuilder();
		base.IW();
		this.u("RemoveUserFromGroup", "directory/", responsePath);
		this.S("groupName", groupName);
		this.S("userLoginName", userLoginName);
		base.CV(this.x.NH());
	}

	public void RemoveUserFromRole(string roleName, string userLoginName)
	{
		TextBuilder responsePath = new TextBuilder();
		base.IW();
		this.u("RemoveUserFromRole", "directory/", responsePath);
		this.S("roleName", roleName);
		this.S("userLoginName", userLoginName);
		base.CV(this.x.NH());
	}

	/// <summary>
	/// Clears groups before sending the request. If the call throws, the list stays empty rather
	/// than keeping the previous results.
	/// </summary>
	public void GetGroupCollection()
	{
		TextBuilder responsePath = new TextBuilder();
		TextBuilder xpath = new TextBuilder();
		string operation = scope == 0 ? "GetGroupCollectionFromSite" : "GetGroupCollectionFromWeb";
		base.IW();
		groups.Clear();
		this.u(operation, "directory/", responsePath);
		base.CV(this.x.NH());
		xpath.NZ(responsePath.NH());
		xpath.NW("/");
		xpath.NW(operation);
		xpath.NW("/Groups");
		// Selecting the container first lets the parameterless IN() return its child count. Each
		// child is then selected by position.
		this.IN(xpath.NH());
		for (int count = this.IN(), index = 0; index < count; index++)
		{
			xpath.NZ(responsePath.NH());
			xpath.NW("/");
			xpath.NW(operation);
			// The XPath position is one-based. For example, loop index 0 selects "/Groups/[1]".
			xpath.NW("/Groups/[");
			xpath.NJ(index + 1);
			xpath.NW("]");
			this.IN(xpath.NH());
			ConnectionState newGroup = new ConnectionState();
			// The new entry is added first, then fetched back as the last item of the list and
			// filled in place.
			groups.Add(newGroup);
			ConnectionState group = ((ConnectionState) (groups.Q()));
			group.SetSiteName(base.CF("ID"));
			group.SetDocumentPath(base.CF("Name"));
			group.SetServerUrl(base.CF("Description"));
			// Owner fields are not read from the response, so they are reported as empty strings.
			this.RaiseGroupEvent(base.CF("Description"), base.CF("ID"), base.CF("Name"), "", "");
		}
		this.Y();
	}

	/// <summary>
	/// Clears roles, then fills it from the site's role definitions, reporting each role as it is
	/// read.
	/// </summary>
	public void GetRolesAndPermissions()
	{
		TextBuilder responsePath = new TextBuilder();
		TextBuilder xpath = new TextBuilder();
		base.IW();
		this.roles.Clear();
		this.u("GetRolesAndPermissionsForSite", "directory/", responsePath);
		base.CV(this.x.NH());
		xpath.NZ(responsePath.NH());
		xpath.NW("/Roles/");
		this.IN(xpath.NH());
		for (int count = this.IN(), index = 0; index < count; index++)
		{
			xpath.NZ(responsePath.NH());
			xpath.NW("/Roles/[");
			xpath.NJ(index + 1);
			xpath.NW("]");
			this.IN(xpath.NH());
			ListItemRecord newRole = new ListItemRecord();
			this.roles.Add(newRole);
			ListItemRecord role = ((ListItemRecord) (this.roles.Q()));
			role.SetUrl(base.CF("ID"));
			role.SetTitle(base.CF("Name"));
			role.SetItemId(base.CF("Description"));
			// The Hidden flag is true only when the text compares equal to "True". Any other text,
			// including an empty string, gives false.
			role.SetIsFolder(this.u("True", base.CF("Hidden")) == 0);
			role.SetOwner(base.CF("Type"));
			// A BasePermissions value of "FullMask" is stored as -1. Any other value is parsed as
			// a number by IY.
			role.SetSize(((IConfigSource) this).Q("FullMask", base.CF("BasePermissions")) == 0 ? -1 : this.IY(base.CF("BasePermissions")));
			this.RaiseRoleEvent(role.GetItemId(), role.IsFolder(), role.GetUrl(), role.GetTitle(), role.GetSize(), role.GetCreated());
		}
		this.Y();
	}

	/// <summary>
	/// Clears users, then fills it from the site or web (according to scope), reporting each user
	/// as it is read.
	/// </summary>
	public void GetUserCollection()
	{
		TextBuilder responsePath = new TextBuilder();
		TextBuilder xpath = new TextBuilder();
		string operation = scope == 0 ? "GetUserCollectionFromSite" : "GetUserCollectionFromWeb";
		base.IW();
		users.Clear();
		this.u(operation, "directory/", responsePath);
		base.CV(this.x.NH());
		xpath.NZ(responsePath.NH());
		xpath.NW("/");
		xpath.NW(operation);
		xpath.NW("/Users");
		this.IN(xpath.NH());
		for (int count = this.IN(), index = 0; index < count; index++)
		{
			xpath.NZ(responsePath.NH());
			xpath.NW("/");
			xpath.NW(operation);
			xpath.NW("/Users/[");
			xpath.NJ(index + 1);
			xpath.NW("]");
			this.IN(xpath.NH());
			ColumnDetails newUser = new ColumnDetails();
			users.Add(newUser);
			ColumnDetails user = ((ColumnDetails) (users.Q()));
			user.SetColumnType(base.CF("ID"));
			user.SetTitle(base.CF("Sid"));
			user.SetGroup(base.CF("Name"));
			user.SetDisplayName(base.CF("LoginName"));
			user.SetColumnName(base.CF("Email"));
			user.SetDescription(base.CF("Notes"));
			// IsSiteAdmin is stored in the hidden flag and IsDomainGroup in the required flag.
			// RaiseUserEvent reads them back in that order.
			user.SetHidden(this.u("True", base.CF("IsSiteAdmin")) == 0);
			user.SetRequired(this.u("True", base.CF("IsDomainGroup")) == 0);
			this.RaiseUserEvent(user.GetColumnName(), user.GetColumnType(), user.IsRequired(), user.IsHidden(), user.GetDisplayName(), user.GetGroup(), user.GetDescription(), user.GetTitle());
		}
		this.Y();
	}

	/// <summary>
	/// The group is renamed only when a new name (from GetReferer) is non-empty. Otherwise the old
	/// name is sent as both names.
	/// </summary>
	public void UpdateGroupInfo()
	{
		TextBuilder responsePath = new TextBuilder();
		for (int index = 0; index < groups.d(); index++)
		{
			ConnectionState group = ((ConnectionState) (groups.o(index)));
			base.IW();
			this.u("UpdateGroupInfo", "directory/", responsePath);
			this.S("oldGroupName", group.GetDocumentPath());
			this.S("groupName", ((IConfigSource) this).NJ(group.GetReferer()) == 0 ? group.GetDocumentPath() : group.GetReferer());
			this.S("ownerIdentifier", group.GetAuthCookie());
			this.S("ownerType", group.GetStatusCode() == 0 ? "User" : "Group");
			this.S("description", group.GetServerUrl());
			try
			{
				base.CV(this.x.NH());
			}
			catch (CertException ex)
			{
				TextBuilder message = new TextBuilder();
				message.NW("Index: ");
				message.NJ(index);
				message.NW(", Error: ");
				message.NW(ex.Message);
				throw new CertException(909, message.NH());
			}
		}
		this.Y();
	}

	public void UpdateRoleDefInfo()
	{
		TextBuilder responsePath = new TextBuilder();
		for (int index = 0; index < this.roles.d(); index++)
		{
			ListItemRecord role = ((ListItemRecord) (this.roles.o(index)));
			base.IW();
			this.u("UpdateRoleDefInfo", "directory/", responsePath);
			this.S("oldRoleName", role.GetTitle());
			// The role is renamed only when the owner field holds a non-empty new name. Otherwise
			// the title is sent as both old and new name.
			this.S("roleName", ((IConfigSource) this).NJ(role.GetOwner()) == 0 ? role.GetTitle() : role.GetOwner());
			this.S("description", role.GetItemId());
			TextBuilder mask = new TextBuilder();
			mask.NS(role.GetSize());
			this.S("permissionMask", mask.NH());
			try
			{
				base.CV(this.x.NH());
			}
			catch (CertException ex)
			{
				TextBuilder message = new TextBuilder();
				message.NW("Index: ");
				message.NJ(index);
				message.NW(", Error: ");
				message.NW(ex.Message);
				throw new CertException(909, message.NH());
			}
		}
		this.Y();
	}

	/// <summary>
	/// Updates each listed user, identified by login name. The first failure stops the loop, and
	/// earlier updates stay applied.
	/// </summary>
	public void UpdateUserInfo()
	{
		TextBuilder responsePath = new TextBuilder();
		for (int index = 0; index < users.d(); index++)
		{
			ColumnDetails user = ((ColumnDetails) (users.o(index)));
			base.IW();
			this.u("UpdateUserInfo", "directory/", responsePath);
			this.S("userLoginName", user.GetDisplayName());
			this.S("userName", user.GetGroup());
			this.S("userEmail", user.GetColumnName());
			this.S("userNotes", user.GetDescription());
			try
			{
				base.CV(this.x.NH());
			}
			catch (CertException ex)
			{
				TextBuilder message = new TextBuilder();
				message.NW("Index: ");
				message.NJ(index);
				message.NW(", Error: ");
				message.NW(ex.Message);
				throw new CertException(909, message.NH());
			}
		}
		this.Y();
	}

	/// <summary>
	/// Replaces groups with the groups of one user. The request goes to the directory regardless of
	/// scope.
	/// </summary>
	public void GetGroupCollectionFromUser(string userLoginName)
	{
		TextBuilder responsePath = new TextBuilder();
		TextBuilder xpath = new TextBuilder();
		base.IW();
		groups.Clear();
		this.u("GetGroupCollectionFromUser", "directory/", responsePath);
		this.S("userLoginName", userLoginName);
		base.CV(this.x.NH());
		xpath.NZ(responsePath.NH());
		xpath.NW("/GetGroupCollectionFromUser/Groups/");
		this.IN(xpath.NH());
		for (int count = this.IN(), index = 0; index < count; index++)
		{
			xpath.NZ(responsePath.NH());
			xpath.NW("/GetGroupCollectionFromUser/Groups/[");
			xpath.NJ(index + 1);
			xpath.NW("]");
			this.IN(xpath.NH());
			ConnectionState newGroup = new ConnectionState();
			groups.Add(newGroup);
			ConnectionState group = ((ConnectionState) (groups.Q()));
			group.SetSiteName(base.CF("ID"));
			group.SetDocumentPath(base.CF("Name"));
			group.SetServerUrl(base.CF("Description"));
			this.RaiseGroupEvent(base.CF("Description"), base.CF("ID"), base.CF("Name"), "", "");
		}
		this.Y();
	}

	/// <summary>
	/// Replaces roles with the roles of one user. Each entry is parsed exactly as in
	/// GetRolesAndPermissions.
	/// </summary>
	public void GetRoleCollectionFromUser(string userLoginName)
	{
		TextBuilder responsePath = new TextBuilder();
		TextBuilder xpath = new TextBuilder();
		base.IW();
		this.roles.Clear();
		this.u("GetRoleCollectionFromUser", "directory/", responsePath);
		this.S("userLoginName", userLoginName);
		base.CV(this.x.NH());
		xpath.NZ(responsePath.NH());
		xpath.NW("/GetRoleCollectionFromUser/Roles/");
		this.IN(xpath.NH());
		for (int count = this.IN(), index = 0; index < count; index++)
		{
			xpath.NZ(responsePath.NH());
			xpath.NW("/GetRoleCollectionFromUser/Roles/[");
			xpath.NJ(index + 1);
			xpath.NW("]");
			this.IN(xpath.NH());
			ListItemRecord newRole = new ListItemRecord();
			this.roles.Add(newRole);
			ListItemRecord role = ((ListItemRecord) (this.roles.Q()));
			role.SetUrl(base.CF("ID"));
			role.SetTitle(base.CF("Name"));
			role.SetItemId(base.CF("Description"));
			role.SetIsFolder(this.u("True", base.CF("Hidden")) == 0);
			role.SetOwner(base.CF("Type"));
			role.SetSize(((IConfigSource) this).Q("FullMask", base.CF("BasePermissions")) == 0 ? -1 : this.IY(base.CF("BasePermissions")));
			this.RaiseRoleEvent(role.GetItemId(), role.IsFolder(), role.GetUrl(), role.GetTitle(), role.GetSize(), role.GetCreated());
		}
		this.Y();
	}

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

	/// <summary>
	/// Errors are forwarded only when a listener is attached. Otherwise they are dropped.
	/// </summary>
	public override void I(int code, string description)
	{
		if (EventSink != null)
			EventSink.FireError(code, description);
	}

	/// <summary>
	/// The listener may change accept[0] to decide whether the server certificate is accepted. With
	/// no listener, the array is left as given.
	/// </summary>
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
    
	protected internal override string u(IRequestOptions options)
	{
		return base.u(options);
	}
}
}
