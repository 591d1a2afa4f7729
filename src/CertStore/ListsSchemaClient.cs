/*
 * Runs SOAP operations against a lists endpoint and a webs endpoint, every public method following
 * one order: ResetState, BuildRequest with the operation name, SetField or SetFieldRaw for each
 * parameter, CallService on one endpoint, then XPath navigation of the reply under the resultPath
 * that BuildRequest was given. Read operations walk the child elements of the reply and report
 * each through a Raise method, which forwards to the owner only when it implements ISiteEvents.
 * GetContentType, GetListContentType, GetList and GetColumns rebuild the shared fields list, which
 * CreateContentType and the Update methods turn back into Fields XML through BuildFieldsXml. While
 * an entry is reported, rawEntry and libraryName hold its data so handlers can read them through
 * GetConfig.
 */
namespace CertStore {
  using System;
  using System.Net.Sockets;
  using nsoftware.InSP;

  internal sealed class ListsSchemaClient : IConnectionSettings2 {
    /// <summary>
    /// When false, GetListCollection and GetVisibleLists skip each list whose Hidden value is not
    /// "false" in some letter case; read and set through the IncludeHidden config name.
    /// </summary>
    private bool includeHidden;
    /// <summary>
    /// ItemCount of the list last fetched by GetList; zeroed at the start of each GetList, so a
    /// call that throws before parsing leaves 0. Readable as ListItemCount.
    /// </summary>
    private int listItemCount;
    /// <summary>
    /// XML subtree of the entry currently being reported, set just before its event and cleared
    /// just after, so it only holds that entry inside a handler.
    /// </summary>
    private TextBuilder rawEntry = new TextBuilder();
    private TextBuilder libraryName = new TextBuilder();
    /// <summary>
    /// DirectorySettings entries for the columns of the last fetched list, content type or column
    /// set; each fetch clears and refills it, and GetConfig addresses entries by 0-based index.
    /// </summary>
    private ObjectList fields = new ObjectList();
    /// <summary>
    /// Stays null unless the owner implements ISiteEvents, in which case every Raise and Fire call
    /// here does nothing.
    /// </summary>
    private ISiteEvents events = null;
    /// <summary>
    /// A CertException from Reset is swallowed, so construction succeeds even when
    /// InitializeEndpoints throws; the flags and counters then keep their default values.
    /// </summary>
    public ListsSchemaClient(object owner, object context) : base(owner, context) {
      if (owner is ISiteEvents) {
        events = (ISiteEvents) owner;
      }
      try {
        this.Reset();
      }
      catch (CertException) {
      }
    }

    /// <summary>
    /// The endpoints are initialized first, so a CertException there leaves the rest of the state
    /// as it was; the return value is always 0 and the constructor ignores it.
    /// </summary>
    private int Reset() {
      base.InitializeEndpoints();
      includeHidden = false;
      listItemCount = 0;
      this.rawEntry.SetText("");
      fields.Clear();
      return 0;
    }

    /// <summary>
    /// Only fields entries whose GetTimeout() is 0 go into newFields; the method returns the text
    /// found at the result path of the reply.
    /// </summary>
    public string CreateContentType(string displayName, string parentType) {
      string result = "";
      TextBuilder resultPath = new TextBuilder();
      TextBuilder fieldsXml = new TextBuilder();
      base.ResetState();
      this.BuildRequest("CreateContentType", resultPath);
      base.SetField("displayName", displayName);
      base.SetField("parentType", parentType);
      this.BuildFieldsXml("New", fieldsXml);
      base.SetFieldRaw("newFields", fieldsXml.GetText());
      base.SetField("contentTypeProperties", "");
      this.CallService(this.websService.GetText());
      this.SetXPath(resultPath.GetText());
      result = this.GetXText();
      return result;
    }

    /// <summary>
    /// Sends the client's own siteUrl as webUrl and calls the lists endpoint; nothing is read back
    /// from the reply.
    /// </summary>
    public void ApplyContentTypeToList(string contentTypeId, string listName) {
      TextBuilder resultPath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("ApplyContentTypeToList", resultPath);
      base.SetField("webUrl", siteUrl.GetText());
      base.SetField("contentTypeId", contentTypeId);
      base.SetField("listName", listName);
      this.CallService(base.listsService.GetText());
    }

    /// <summary>
    /// templateId is appended to a TextBuilder so it can be sent as a text field.
    /// </summary>
    public void AddList(string listName, int templateId) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder templateText = new TextBuilder();
      base.ResetState();
      templateText.Append(templateId);
      this.BuildRequest("AddList", resultPath);
      base.SetField("listName", listName);
      base.SetField("templateID", templateText.GetText());
      this.CallService(base.listsService.GetText());
    }

    /// <summary>
    /// Same AddList operation as AddList, with an extra description field sent between the name and
    /// the template.
    /// </summary>
    public void AddListWithDescription(string listName, string description, int templateId) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder templateText = new TextBuilder();
      base.ResetState();
      templateText.Append(templateId);
      this.BuildRequest("AddList", resultPath);
      base.SetField("listName", listName);
      base.SetField("description", description);
      base.SetField("templateID", templateText.GetText());
      this.CallService(base.listsService.GetText());
    }

    public void DeleteContentType(string contentTypeId) {
      TextBuilder resultPath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("DeleteContentType", resultPath);
      base.SetField("contentTypeId", contentTypeId);
      this.CallService(this.websService.GetText());
    }

    /// <summary>
    /// Uses the same operation name as DeleteContentType, but adds listName and calls the lists
    /// endpoint instead of the webs endpoint.
    /// </summary>
    public void DeleteContentTypeFromList(string contentTypeId, string listName) {
      TextBuilder resultPath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("DeleteContentType", resultPath);
      base.SetField("listName", listName);
      base.SetField("contentTypeId", contentTypeId);
      this.CallService(base.listsService.GetText());
    }

    public void DeleteList(string listName) {
      TextBuilder resultPath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("DeleteList", resultPath);
      base.SetField("listName", listName);
      this.CallService(base.listsService.GetText());
    }

    /// <summary>
    /// Reports the content type first, then clears fields and adds one DirectorySettings per child
    /// of Fields, raising a column event for each. Unlike GetList and GetColumns, entries here get
    /// no SetTimeout call, so BuildFieldsXml picks them up according to whatever state a new
    /// DirectorySettings starts with.
    /// </summary>
    public void GetContentType(string contentTypeId) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("GetContentType", resultPath);
      base.SetField("contentTypeId", contentTypeId);
      this.CallService(this.websService.GetText());
      xpath.SetText(resultPath.GetText());
      xpath.Append("/ContentType");
      this.SetXPath(xpath.GetText());
      this.RaiseContentType(this.GetValue("ID"), this.GetValue("Name"), this.GetValue("Group"), this.GetValue("Description"), this.GetValue("Version"));
      // Moves from ContentType to its Fields element, so the GetXChildCount below counts the
      // columns.
      this.SetXPath("Fields");
      fields.Clear();
      // The count is taken once before the loop because each iteration moves the cursor with
      // SetXPath; positions are 1-based, so index 0 selects Fields/[1].
      for (int count = this.GetXChildCount(), index = 0; index < count; index++) {
        DirectorySettings column = new DirectorySettings();
        xpath.SetText(resultPath.GetText());
        xpath.Append("/ContentType/Fields/[");
        xpath.Append(index + 1);
        xpath.Append("]");
        this.SetXPath(xpath.GetText());
        column.SetDescription(this.GetValue("ColName"));
        column.SetTableName(this.GetValue("Type"));
        column.SetServer(this.GetValue("Name"));
        column.SetDatabase(this.GetValue("DisplayName"));
        column.SetVisible(this.GetBool("Required"));
        column.SetEnabled(this.GetBool("FromBaseType"));
        column.SetCached(this.GetBool("ReadOnly"));
        column.SetDebug(this.GetBool("Hidden"));
        column.SetSecure(this.GetBool("PrimaryKey"));
        column.SetMode(this.GetInt("MaxLength"));
        // Keeps the whole Field element, which GetCustomProperty parses later and BuildFieldsXml
        // sends back unchanged when IsValid() is false.
        column.SetCustomValue(this.GetXSubTree());
        fields.Add(column);
        this.RaiseColumn(column.GetTableName(), column.GetServer(), column.GetDatabase(), column.IsVisible(), column.GetDescription());
      }
      // Comes after the loop, so every column has been added and raised before any deferred error
      // can be thrown.
      this.ThrowPendingError();
    }

    /// <summary>
    /// Same parsing as GetContentType, for a content type attached to the named list and fetched
    /// from the lists endpoint.
    /// </summary>
    public void GetListContentType(string listName, string contentTypeId) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("GetListContentType", resultPath);
      base.SetField("listName", listName);
      base.SetField("contentTypeId", contentTypeId);
      this.CallService(base.listsService.GetText());
      xpath.SetText(resultPath.GetText());
      xpath.Append("/ContentType");
      this.SetXPath(xpath.GetText());
      this.RaiseContentType(this.GetValue("ID"), this.GetValue("Name"), this.GetValue("Group"), this.GetValue("Description"), this.GetValue("Version"));
      this.SetXPath("Fields");
      fields.Clear();
      for (int count = this.GetXChildCount(), index = 0; index < count; index++) {
        DirectorySettings column = new DirectorySettings();
        xpath.SetText(resultPath.GetText());
        xpath.Append("/ContentType/Fields/[");
        xpath.Append(index + 1);
        xpath.Append("]");
        this.SetXPath(xpath.GetText());
        column.SetDescription(this.GetValue("ColName"));
        column.SetTableName(this.GetValue("Type"));
        column.SetServer(this.GetValue("Name"));
        column.SetDatabase(this.GetValue("DisplayName"));
        column.SetVisible(this.GetBool("Required"));
        column.SetEnabled(this.GetBool("FromBaseType"));
        column.SetCached(this.GetBool("ReadOnly"));
        column.SetDebug(this.GetBool("Hidden"));
        column.SetSecure(this.GetBool("PrimaryKey"));
        column.SetMode(this.GetInt("MaxLength"));
        column.SetCustomValue(this.GetXSubTree());
        fields.Add(column);
        this.RaiseColumn(column.GetTableName(), column.GetServer(), column.GetDatabase(), column.IsVisible(), this.GetValue("ColName"));
      }
      this.ThrowPendingError();
    }

    public void GetList(string listName) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      // Cleared before the request so a previous list's count isn't reported if this call fails.
      listItemCount = 0;
      base.ResetState();
      this.BuildRequest("GetList", resultPath);
      base.SetField("listName", listName);
      this.CallService(base.listsService.GetText());
      xpath.SetText(resultPath.GetText());
      xpath.Append("/List");
      this.SetXPath(xpath.GetText());
      // ItemCount is read with the cursor on .../List, before the path is extended to
      // .../List/Fields.
      listItemCount = this.GetInt("ItemCount");
      xpath.Append("/Fields");
      this.SetXPath(xpath.GetText());
      fields.Clear();
      for (int count = this.GetXChildCount(), index = 0; index < count; index++) {
        DirectorySettings column = new DirectorySettings();
        xpath.SetText(resultPath.GetText());
        xpath.Append("/List/Fields/[");
        xpath.Append(index + 1);
        xpath.Append("]");
        this.SetXPath(xpath.GetText());
        column.SetDescription(this.GetValue("ColName"));
        column.SetTableName(this.GetValue("Type"));
        column.SetServer(this.GetValue("Name"));
        column.SetDatabase(this.GetValue("DisplayName"));
        column.SetVisible(this.GetBool("Required"));
        column.SetEnabled(this.GetBool("FromBaseType"));
        column.SetCached(this.GetBool("ReadOnly"));
        column.SetDebug(this.GetBool("Hidden"));
        column.SetSecure(this.GetBool("PrimaryKey"));
        column.SetMode(this.GetInt("MaxLength"));
        // Marks each fetched column with state 2, which BuildFieldsXml emits under the Update
        // command; state 0 goes under New and 1 under Delete.
        column.SetTimeout(2);
        column.SetCustomValue(this.GetXSubTree());
        fields.Add(column);
        this.RaiseColumn(column.GetTableName(), column.GetServer(), column.GetDatabase(), column.IsVisible(), column.GetDescription());
      }
      this.ThrowPendingError();
    }

    /// <summary>
    /// Fetches the column set from the webs endpoint and parses it like GetList, marking every
    /// entry with state 2.
    /// </summary>
    public void GetColumns() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("GetColumns", resultPath);
      this.CallService(this.websService.GetText());
      xpath.SetText(resultPath.GetText());
      xpath.Append("/Fields");
      this.SetXPath(xpath.GetText());
      fields.Clear();
      for (int count = this.GetXChildCount(), index = 0; index < count; index++) {
        DirectorySettings column = new DirectorySettings();
        xpath.SetText(resultPath.GetText());
        xpath.Append("/Fields/[");
        xpath.Append(index + 1);
        xpath.Append("]");
        this.SetXPath(xpath.GetText());
        column.SetDescription(this.GetValue("ColName"));
        column.SetTableName(this.GetValue("Type"));
        column.SetServer(this.GetValue("Name"));
        column.SetDatabase(this.GetValue("DisplayName"));
        column.SetVisible(this.GetBool("Required"));
        column.SetEnabled(this.GetBool("FromBaseType"));
        column.SetCached(this.GetBool("ReadOnly"));
        column.SetDebug(this.GetBool("Hidden"));
        column.SetSecure(this.GetBool("PrimaryKey"));
        column.SetMode(this.GetInt("MaxLength"));
        column.SetTimeout(2);
        column.SetCustomValue(this.GetXSubTree());
        fields.Add(column);
        this.RaiseColumn(column.GetTableName(), column.GetServer(), column.GetDatabase(), column.IsVisible(), column.GetDescription());
      }
      this.ThrowPendingError();
    }

    /// <summary>
    /// Reports each content type of the site in reply order; fields is left untouched.
    /// </summary>
    public void GetContentTypes() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("GetContentTypes", resultPath);
      this.CallService(this.websService.GetText());
      xpath.SetText(resultPath.GetText());
      xpath.Append("/ContentTypes");
      this.SetXPath(xpath.GetText());
      for (int count = this.GetXChildCount(), index = 0; index < count; index++) {
        xpath.SetText(resultPath.GetText());
        xpath.Append("/ContentTypes/ContentType[");
        xpath.Append(index + 1);
        xpath.Append("]");
        this.SetXPath(xpath.GetText());
        // Handlers of the content type event can read this subtree as RawEntry; it is cleared once
        // the event returns.
        this.rawEntry.SetText(this.GetXSubTree());
        this.RaiseContentType(this.GetValue("ID"), this.GetValue("Name"), this.GetValue("Group"), this.GetValue("Description"), this.GetValue("Version"));
        this.rawEntry.Clear();
      }
      this.ThrowPendingError();
    }

    public void GetListContentTypes(string listName) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("GetListContentTypes", resultPath);
      base.SetField("listName", listName);
      // An empty contentTypeId is sent along with the list name.
      base.SetField("contentTypeId", "");
      this.CallService(base.listsService.GetText());
      xpath.SetText(resultPath.GetText());
      xpath.Append("/ContentTypes");
      this.SetXPath(xpath.GetText());
      for (int count = this.GetXChildCount(), index = 0; index < count; index++) {
        xpath.SetText(resultPath.GetText());
        xpath.Append("/ContentTypes/ContentType[");
        xpath.Append(index + 1);
        xpath.Append("]");
        this.SetXPath(xpath.GetText());
        this.rawEntry.SetText(this.GetXSubTree());
        this.RaiseContentType(this.GetValue("ID"), this.GetValue("Name"), this.GetValue("Group"), this.GetValue("Description"), this.GetValue("Version"));
        this.rawEntry.Clear();
      }
      this.ThrowPendingError();
    }

    /// <summary>
    /// Reports only document libraries through RaiseDocumentLibrary, setting rawEntry and
    /// libraryName for the duration of each event.
    /// </summary>
    public void GetListCollection() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      TextBuilder baseType = new TextBuilder();
      TextBuilder hidden = new TextBuilder();
      base.ResetState();
      this.BuildRequest("GetListCollection", resultPath);
      this.CallService(base.listsService.GetText());
      xpath.SetText(resultPath.GetText());
      xpath.Append("/Lists");
      this.SetXPath(xpath.GetText());
      int count = this.GetXChildCount();
      for (int index = 0; index < count; index++) {
        xpath.SetText(resultPath.GetText());
        xpath.Append("/Lists/[");
        xpath.Append(index + 1);
        xpath.Append("]");
        this.SetXPath(xpath.GetText());
        baseType.SetText(this.GetValue("BaseType"));
        hidden.SetText(this.GetValue("Hidden"));
        // Skips an entry unless BaseType is exactly "1"; then, unless includeHidden is set, Hidden
        // must equal "false" ignoring case, so an entry with an empty Hidden value is skipped. For
        // example, BaseType "1" with Hidden "TRUE" and includeHidden false is skipped.
        if (!baseType.EqualsExact("1") || !includeHidden && !hidden.EqualsIgnoreCase("false")) {
          continue;
        }
        this.rawEntry.SetText(this.GetXSubTree());
        this.libraryName.SetText(this.GetValue("DefaultViewUrl"));
        // The text before the last "/Forms/" is kept and then cut after its final slash, so
        // ".../Shared Documents/Forms/AllItems.aspx" leaves "Shared Documents"; a URL without
        // "/Forms/", or starting with it, leaves an empty name.
        if (this.libraryName.IndexOf("/Forms/") > 0) {
          this.libraryName.KeepRange(0, this.libraryName.LastIndexOf("/Forms/"));
          this.libraryName.RemoveFirst(this.libraryName.LastIndexOf("/") + 1);
        }
        else {
          this.libraryName.Clear();
        }
        this.RaiseDocumentLibrary(this.GetValue("Title"), this.GetValue("Description"), this.GetValue("Created"), this.GetValue("Modified"), this.GetInt("ItemCount"));
        this.rawEntry.Clear();
        this.libraryName.Clear();
      }
      this.ThrowPendingError();
    }

    /// <summary>
    /// Same GetListCollection request, but with no BaseType filter: every list that passes the
    /// hidden check is reported through RaiseList with its numeric ServerTemplate and BaseType.
    /// </summary>
    public void GetVisibleLists() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      TextBuilder hidden = new TextBuilder();
      base.ResetState();
      this.BuildRequest("GetListCollection", resultPath);
      this.CallService(base.listsService.GetText());
      xpath.SetText(resultPath.GetText());
      xpath.Append("/Lists");
      this.SetXPath(xpath.GetText());
      int count = this.GetXChildCount();
      for (int index = 0; index < count; index++) {
        xpath.SetText(resultPath.GetText());
        xpath.Append("/Lists/[");
        xpath.Append(index + 1);
        xpath.Append("]");
        this.SetXPath(xpath.GetText());
        hidden.SetText(this.GetValue("Hidden"));
        if (!includeHidden && !hidden.EqualsIgnoreCase("false")) {
          continue;
        }
        this.rawEntry.SetText(this.GetXSubTree());
        this.RaiseList(this.GetValue("ID"), this.GetInt("ServerTemplate"), this.GetInt("BaseType"), this.GetValue("Title"), this.GetValue("Description"), this.GetValue("Created"), this.GetValue("Modified"), this.GetInt("ItemCount"), this.GetValue("DefaultViewUrl"));
        this.rawEntry.Clear();
      }
      this.ThrowPendingError();
    }

    /// <summary>
    /// Reports the title and URL of each child of Webs from the webs endpoint; nothing is stored.
    /// </summary>
    public void GetWebCollection() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("GetWebCollection", resultPath);
      this.CallService(this.websService.GetText());
      xpath.SetText(resultPath.GetText());
      xpath.Append("/Webs");
      this.SetXPath(xpath.GetText());
      for (int count = this.GetXChildCount(), index = 0; index < count; index++) {
        xpath.SetText(resultPath.GetText());
        xpath.Append("/Webs/[");
        xpath.Append(index + 1);
        xpath.Append("]");
        this.SetXPath(xpath.GetText());
        this.RaiseSubSite(this.GetValue("Title"), this.GetValue("Url"));
      }
      this.ThrowPendingError();
    }

    /// <summary>
    /// Reports name, display name, type and description of each child of ListTemplates; nothing is
    /// stored.
    /// </summary>
    public void GetListTemplates() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("GetListTemplates", resultPath);
      this.CallService(this.websService.GetText());
      xpath.SetText(resultPath.GetText());
      xpath.Append("/ListTemplates");
      this.SetXPath(xpath.GetText());
      for (int count = this.GetXChildCount(), index = 0; index < count; index++) {
        xpath.SetText(resultPath.GetText());
        xpath.Append("/ListTemplates/[");
        xpath.Append(index + 1);
        xpath.Append("]");
        this.SetXPath(xpath.GetText());
        this.RaiseTemplate(this.GetValue("Name"), this.GetValue("DisplayName"), this.GetValue("Type"), this.GetValue("Description"));
      }
      this.ThrowPendingError();
    }

    /// <summary>
    /// Sends three Fields blocks built from the same fields list, each filtered by state, so one
    /// call can add, update and delete columns; listProperties and listVersion go out empty.
    /// </summary>
    public void UpdateList(string listName) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder fieldsXml = new TextBuilder();
      base.ResetState();
      this.BuildRequest("UpdateList", resultPath);
      base.SetField("listName", listName);
      base.SetField("listProperties", "");
      this.BuildFieldsXml("New", fieldsXml);
      base.SetFieldRaw("newFields", fieldsXml.GetText());
      // Each block is cleared before the next build, although BuildFieldsXml also resets the text
      // with SetText.
      fieldsXml.Clear();
      this.BuildFieldsXml("Update", fieldsXml);
      base.SetFieldRaw("updateFields", fieldsXml.GetText());
      fieldsXml.Clear();
      this.BuildFieldsXml("Delete", fieldsXml);
      base.SetFieldRaw("deleteFields", fieldsXml.GetText());
      base.SetField("listVersion", "");
      this.CallService(base.listsService.GetText());
      // Checked after the call in the order New, Update, Delete, each against its own block in the
      // reply.
      base.CheckSoapErrors("UpdateList", "NewFields");
      base.CheckSoapErrors("UpdateList", "UpdateFields");
      base.CheckSoapErrors("UpdateList", "DeleteFields");
      this.ThrowPendingError();
    }

    public void UpdateColumns() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder fieldsXml = new TextBuilder();
      base.ResetState();
      this.BuildRequest("UpdateColumns", resultPath);
      this.BuildFieldsXml("New", fieldsXml);
      base.SetFieldRaw("newFields", fieldsXml.GetText());
      fieldsXml.Clear();
      this.BuildFieldsXml("Update", fieldsXml);
      base.SetFieldRaw("updateFields", fieldsXml.GetText());
      fieldsXml.Clear();
      this.BuildFieldsXml("Delete", fieldsXml);
      base.SetFieldRaw("deleteFields", fieldsXml.GetText());
      this.CallService(this.websService.GetText());
      base.CheckSoapErrors("UpdateColumns", "NewFields");
      base.CheckSoapErrors("UpdateColumns", "UpdateFields");
      base.CheckSoapErrors("UpdateColumns", "DeleteFields");
      this.ThrowPendingError();
    }

    /// <summary>
    /// Sends an empty ContentType element as properties and calls the webs endpoint; unlike
    /// UpdateList, no per-block CheckSoapErrors follow.
    /// </summary>
    public void UpdateContentType(string contentTypeId) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder fieldsXml = new TextBuilder();
      base.ResetState();
      this.BuildRequest("UpdateContentType", resultPath);
      base.SetField("contentTypeId", contentTypeId);
      base.SetFieldRaw("contentTypeProperties", "<ContentType/>");
      this.BuildFieldsXml("New", fieldsXml);
      base.SetFieldRaw("newFields", fieldsXml.GetText());
      fieldsXml.Clear();
      this.BuildFieldsXml("Update", fieldsXml);
      base.SetFieldRaw("updateFields", fieldsXml.GetText());
      fieldsXml.Clear();
      this.BuildFieldsXml("Delete", fieldsXml);
      base.SetFieldRaw("deleteFields", fieldsXml.GetText());
      this.CallService(this.websService.GetText());
      this.ThrowPendingError();
    }

    /// <summary>
    /// Same operation name as UpdateContentType but on the lists endpoint, with listName added and
    /// addToView sent as lowercase "true" or "false".
    /// </summary>
    public void UpdateContentTypeInList(string listName, string contentTypeId, bool addToView) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder fieldsXml = new TextBuilder();
      base.ResetState();
      this.BuildRequest("UpdateContentType", resultPath);
      base.SetField("listName", listName);
      base.SetField("contentTypeId", contentTypeId);
      base.SetFieldRaw("contentTypeProperties", "<ContentType/>");
      this.BuildFieldsXml("New", fieldsXml);
      base.SetFieldRaw("newFields", fieldsXml.GetText());
      fieldsXml.Clear();
      this.BuildFieldsXml("Update", fieldsXml);
      base.SetFieldRaw("updateFields", fieldsXml.GetText());
      fieldsXml.Clear();
      this.BuildFieldsXml("Delete", fieldsXml);
      base.SetFieldRaw("deleteFields", fieldsXml.GetText());
      base.SetField("addToView", addToView ? "true" : "false");
      this.CallService(base.listsService.GetText());
      this.ThrowPendingError();
    }

    /// <summary>
    /// Sets one list attribute; for example, propertyName "Title" with value "A&amp;B" sends
    /// &lt;List Title="A&amp;amp;B" /&gt;, since only the value is XML-escaped. The three field
    /// blocks go out empty.
    /// </summary>
    public void UpdateListProperty(string listName, string propertyName, string propertyValue) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder properties = new TextBuilder();
      base.ResetState();
      this.BuildRequest("UpdateList", resultPath);
      base.SetField("listName", listName);
      properties.Append("<List ");
      properties.Append(propertyName);
      properties.Append("=\"");
      properties.AppendXmlEscaped(propertyValue);
      properties.Append("\" />");
      base.SetFieldRaw("listProperties", properties.GetText());
      base.SetField("newFields", "");
      base.SetField("updateFields", "");
      base.SetField("deleteFields", "");
      base.SetField("listVersion", "");
      this.CallService(base.listsService.GetText());
    }

    /// <summary>
    /// Writes one Method element per fields entry whose state matches the command, compared
    /// ignoring case: "new" takes state 0, "update" 2, "delete" 1, and any other command takes
    /// every entry. For states [0, 2, 1] and "Update" only &lt;Method ID="2" Cmd="Update"&gt; is
    /// written, because IDs are index + 1 over the whole list. With no match the result is
    /// &lt;Fields&gt;&lt;/Fields&gt;.
    /// </summary>
    private void BuildFieldsXml(string method, TextBuilder xml) {
      xml.SetText("<Fields>");
      for (int index = 0; index < fields.GetCount(); index++) {
        DirectorySettings column = (DirectorySettings)fields.GetItem(index);
        if ((this.CompareIgnoreCase(method, "new") != 0 || column.GetTimeout() == 0)
            && (this.CompareIgnoreCase(method, "update") != 0 || column.GetTimeout() == 2)
            && (this.CompareIgnoreCase(method, "delete") != 0 || column.GetTimeout() == 1)) {
          xml.Append("<Method ID=\"");
          xml.Append(index + 1);
          xml.Append("\" Cmd=\"");
          xml.Append(method);
          xml.Append("\">");
          // An entry that fails IsValid() is sent as its stored XML unchanged, not rebuilt from
          // its properties.
          if (!column.IsValid()) {
            xml.Append(column.GetCustomValue());
          }
          else {
            xml.Append("<Field ");
            xml.Append("Name=\"");
            xml.Append(column.GetServer());
            xml.Append("\" ");
            xml.Append(column.IsCached() ? "ReadOnly=\"TRUE\" " : "");
            if (this.LengthOf(column.GetTableName()) > 0) {
              xml.Append("Type=\"");
              xml.Append(column.GetTableName());
              xml.Append("\" ");
              // A Lookup column throws CertException 909 while xml is half built, before the
              // caller reaches CallService, so the request is never sent.
              if (this.CompareIgnoreCase(column.GetTableName(), "Lookup") == 0) {
                string message = "Lookup types must contain \"List\" and \"ShowField\" params.  Please use the RawXML property to specify this type.";
                throw new CertException(909, message);
              }
            }
            else {
              // Columns with an empty type are sent as Text.
              xml.Append("Type=\"Text\" ");
            }
            if (column.IsSecure()) {
              xml.Append("PrimaryKey=\"TRUE\" ");
            }
            if (this.LengthOf(column.GetDatabase()) > 0) {
              xml.Append("DisplayName=\"");
              xml.Append(column.GetDatabase());
              xml.Append("\" ");
            }
            if (column.IsEnabled()) {
              xml.Append("FromBaseType=\"TRUE\" ");
            }
            xml.Append("/>");
          }
          xml.Append("</Method>");
        }
      }
      xml.Append("</Fields>");
    }

    /// <summary>
    /// Parses the column's stored XML and looks among the Property children of
    /// /Field/Customization/ArrayOfProperty for a Name equal to propertyName, ignoring case,
    /// writing the matching Value into value. If that path can't be selected value is cleared; if
    /// no name matches, value keeps what it held on entry.
    /// </summary>
    private void GetCustomProperty(DirectorySettings column, string propertyName, TextBuilder value) {
      SoapReader reader = new SoapReader(null, this);
      TextBuilder xpath = new TextBuilder();
      xpath.SetText("/Field/Customization/ArrayOfProperty");
      reader.SetBuildDom(true);
      reader.LoadXml(column.GetCustomValue());
      try {
        reader.SetXPath(xpath.GetText());
      }
      catch (Exception) {
        value.Clear();
        return;
      }
      int count = reader.GetChildCount();
      xpath.Append("/Property");
      // The length of ".../Property" is remembered so each iteration can truncate back to it
      // before appending the next [n].
      int baseLength = xpath.Length();
      int index;
      // Positions are 1-based; with no match the loop ends with index equal to count + 1, which
      // the check below treats as not found.
      for (index = 1; index <= count; index++) {
        xpath.Truncate(baseLength);
        xpath.Append("[");
        xpath.Append(index);
        xpath.Append("]");
        xpath.Append("/Name");
        reader.SetXPath(xpath.GetText());
        if (this.CompareIgnoreCase(reader.GetXText(), propertyName) == 0) {
          break;
        }
      }
      if (index <= count) {
        xpath.Truncate(baseLength);
        xpath.Append("[");
        xpath.Append(index);
        xpath.Append("]");
        xpath.Append("/Value");
        reader.SetXPath(xpath.GetText());
        value.SetText(reader.GetXText());
      }
    }

    /// <summary>
    /// Returns the list object itself, so entries added or changed through it feed the next
    /// BuildFieldsXml.
    /// </summary>
    public ObjectList GetFields() {
      return fields;
    }

    public override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (events != null) events.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
    }

    public override void FireSSLStatus(string message) {
      if (events != null) events.FireSSLStatus(message);
    }

    /// <summary>
    /// Like every Raise method here, this forwards to the owner's handler and is dropped when the
    /// owner doesn't implement ISiteEvents.
    /// </summary>
    public void RaiseColumn(string type, string name, string displayName, bool hidden, string columnName) {
      if (events != null) {
        events.FireColumn(type, name, displayName, hidden, columnName);
      }
    }

    public void RaiseContentType(string id, string name, string group, string description, string version) {
      if (events != null) {
        events.FireContentType(id, name, group, description, version);
      }
    }

    public void RaiseDocumentLibrary(string title, string description, string created, string modified, int itemCount) {
      if (events != null) {
        events.FireDocumentLibrary(title, description, created, modified, itemCount);
      }
    }

    public void RaiseList(string id, int serverTemplate, int baseType, string title, string description, string created, string modified, int itemCount, string defaultViewUrl) {
      if (events != null) {
        events.FireList(id, serverTemplate, baseType, title, description, created, modified, itemCount, defaultViewUrl);
      }
    }

    public void RaiseTemplate(string name, string displayName, string type, string description) {
      if (events != null) {
        events.FireTemplate(name, displayName, type, description);
      }
    }

    public void RaiseSubSite(string title, string url) {
      if (events != null) {
        events.FireSubSite(title, url);
      }
    }

    /// <summary>
    /// The base handling runs before the owner's event is fired.
    /// </summary>
    public override void RaiseError(int code, string message) {
      base.RaiseError(code, message);
      if (events != null) {
        events.FireError(code, message);
      }
    }

    /// <summary>
    /// LibraryName, RawEntry and IncludeHidden can be read or set; ColumnHidden, ListFields.SspId,
    /// ListFields.TermSetId and ListItemCount answer reads only, and setting one returns Empty with
    /// no effect. ListFields.AnchorId answers without checking for a read. Indexed names take a
    /// 0-based fields index and return Empty when out of range, and unlisted names go to the base
    /// class.
    /// </summary>
    protected internal override string GetConfig(IRequestOptions query) {
      int index;
      DirectorySettings column;
      TextBuilder value;
      if (query.Matches("LibraryName")) {
        if (query.IsGet()) {
          return this.libraryName.GetText();
        }
        this.libraryName.SetText(query.GetValue());
      }
      else if (query.Matches("RawEntry")) {
        if (query.IsGet()) {
          return this.rawEntry.GetText();
        }
        this.rawEntry.SetText(query.GetValue());
      }
      else if (query.Matches("IncludeHidden")) {
        if (query.IsGet()) {
          // Concatenating a bool gives "True" or "False".
          return "" + includeHidden;
        }
        includeHidden = query.GetBool();
      }
      else if (query.Matches("ColumnHidden")) {
        if (query.IsGet()) {
          index = query.GetInt();
          if (index < 0 || index >= fields.GetCount()) return CertStore.IConfigSource.Empty;
          column = (DirectorySettings)fields.GetItem(index);
          // Reports the flag stored from the column's Hidden value when it was fetched.
          return "" + column.IsDebug();
        }
      }
      else if (query.Matches("ListFields.SspId")) {
        if (query.IsGet()) {
          index = query.GetInt();
          if (index < 0 || index >= fields.GetCount()) return CertStore.IConfigSource.Empty;
          column = (DirectorySettings)fields.GetItem(index);
          value = new TextBuilder();
          // A fresh builder is passed, so a property name that isn't found yields the empty
          // string.
          this.GetCustomProperty(column, "SspId", value);
          return value.GetText();
        }
      }
      else if (query.Matches("ListFields.TermSetId")) {
        if (query.IsGet()) {
          index = query.GetInt();
          if (index < 0 || index >= fields.GetCount()) return CertStore.IConfigSource.Empty;
          column = (DirectorySettings)fields.GetItem(index);
          value = new TextBuilder();
          this.GetCustomProperty(column, "TermSetId", value);
          return value.GetText();
        }
      }
      else {
        if (query.Matches("ListFields.AnchorId")) {
          index = query.GetInt();
          if (index < 0 || index >= fields.GetCount()) return CertStore.IConfigSource.Empty;
          column = (DirectorySettings)fields.GetItem(index);
          value = new TextBuilder();
          this.GetCustomProperty(column, "AnchorId", value);
          return value.GetText();
        }
        if (query.Matches("ListItemCount")) {
          if (query.IsGet()) {
            return "" + listItemCount;
          }
        }
        else {
          return base.GetConfig(query);
        }
      }
      return CertStore.IConfigSource.Empty;
    }
  }
}
