namespace CertStore {
  using System;
  using System.Net.Sockets;
  using nsoftware.InSP;

  internal sealed class ListsSchemaClient : IConnectionSettings2 {
    private bool includeHidden;
    private int listItemCount;
    private TextBuilder rawEntry = new TextBuilder();
    private TextBuilder libraryName = new TextBuilder();
    private ObjectList fields = new ObjectList();
    private ISiteEvents events = null;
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

    private int Reset() {
      base.InitializeEndpoints();
      includeHidden = false;
      listItemCount = 0;
      this.rawEntry.NZ("");
      fields.Clear();
      return 0;
    }

    public string CreateContentType(string displayName, string parentType) {
      string result = "";
      TextBuilder resultPath = new TextBuilder();
      TextBuilder fieldsXml = new TextBuilder();
      base.ResetState();
      this.BuildRequest("CreateContentType", resultPath);
      base.SetField("displayName", displayName);
      base.SetField("parentType", parentType);
      this.BuildFieldsXml("New", fieldsXml);
      base.SetFieldRaw("newFields", fieldsXml.NH());
      base.SetField("contentTypeProperties", "");
      this.CallService(this.websService.NH());
      this.SetXPath(resultPath.NH());
      result = this.GetXText();
      return result;
    }

    public void ApplyContentTypeToList(string contentTypeId, string listName) {
      TextBuilder resultPath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("ApplyContentTypeToList", resultPath);
      base.SetField("webUrl", siteUrl.NH());
      base.SetField("contentTypeId", contentTypeId);
      base.SetField("listName", listName);
      this.CallService(base.listsService.NH());
    }

    public void AddList(string listName, int templateId) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder templateText = new TextBuilder();
      base.ResetState();
      templateText.NJ(templateId);
      this.BuildRequest("AddList", resultPath);
      base.SetField("listName", listName);
      base.SetField("templateID", templateText.NH());
      this.CallService(base.listsService.NH());
    }

    public void AddListWithDescription(string listName, string description, int templateId) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder templateText = new TextBuilder();
      base.ResetState();
      templateText.NJ(templateId);
      this.BuildRequest("AddList", resultPath);
      base.SetField("listName", listName);
      base.SetField("description", description);
      base.SetField("templateID", templateText.NH());
      this.CallService(base.listsService.NH());
    }

    public void DeleteContentType(string contentTypeId) {
      TextBuilder resultPath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("DeleteContentType", resultPath);
      base.SetField("contentTypeId", contentTypeId);
      this.CallService(this.websService.NH());
    }

    public void DeleteContentTypeFromList(string contentTypeId, string listName) {
      TextBuilder resultPath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("DeleteContentType", resultPath);
      base.SetField("listName", listName);
      base.SetField("contentTypeId", contentTypeId);
      this.CallService(base.listsService.NH());
    }

    public void DeleteList(string listName) {
      TextBuilder resultPath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("DeleteList", resultPath);
      base.SetField("listName", listName);
      this.CallService(base.listsService.NH());
    }

    public void GetContentType(string contentTypeId) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("GetContentType", resultPath);
      base.SetField("contentTypeId", contentTypeId);
      this.CallService(this.websService.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/ContentType");
      this.SetXPath(xpath.NH());
      this.RaiseContentType(this.GetValue("ID"), this.GetValue("Name"), this.GetValue("Group"), this.GetValue("Description"), this.GetValue("Version"));
      this.SetXPath("Fields");
      fields.Clear();
      for (int count = this.GetXChildCount(), index = 0; index < count; index++) {
        DirectorySettings column = new DirectorySettings();
        xpath.NZ(resultPath.NH());
        xpath.NW("/ContentType/Fields/[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.SetXPath(xpath.NH());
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
        this.RaiseColumn(column.GetTableName(), column.GetServer(), column.GetDatabase(), column.IsVisible(), column.GetDescription());
      }
      this.Y();
    }

    public void GetListContentType(string listName, string contentTypeId) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("GetListContentType", resultPath);
      base.SetField("listName", listName);
      base.SetField("contentTypeId", contentTypeId);
      this.CallService(base.listsService.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/ContentType");
      this.SetXPath(xpath.NH());
      this.RaiseContentType(this.GetValue("ID"), this.GetValue("Name"), this.GetValue("Group"), this.GetValue("Description"), this.GetValue("Version"));
      this.SetXPath("Fields");
      fields.Clear();
      for (int count = this.GetXChildCount(), index = 0; index < count; index++) {
        DirectorySettings column = new DirectorySettings();
        xpath.NZ(resultPath.NH());
        xpath.NW("/ContentType/Fields/[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.SetXPath(xpath.NH());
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
      this.Y();
    }

    public void GetList(string listName) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      listItemCount = 0;
      base.ResetState();
      this.BuildRequest("GetList", resultPath);
      base.SetField("listName", listName);
      this.CallService(base.listsService.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/List");
      this.SetXPath(xpath.NH());
      listItemCount = this.GetInt("ItemCount");
      xpath.NW("/Fields");
      this.SetXPath(xpath.NH());
      fields.Clear();
      for (int count = this.GetXChildCount(), index = 0; index < count; index++) {
        DirectorySettings column = new DirectorySettings();
        xpath.NZ(resultPath.NH());
        xpath.NW("/List/Fields/[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.SetXPath(xpath.NH());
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
      this.Y();
    }

    public void GetColumns() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("GetColumns", resultPath);
      this.CallService(this.websService.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/Fields");
      this.SetXPath(xpath.NH());
      fields.Clear();
      for (int count = this.GetXChildCount(), index = 0; index < count; index++) {
        DirectorySettings column = new DirectorySettings();
        xpath.NZ(resultPath.NH());
        xpath.NW("/Fields/[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.SetXPath(xpath.NH());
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
      this.Y();
    }

    public void GetContentTypes() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("GetContentTypes", resultPath);
      this.CallService(this.websService.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/ContentTypes");
      this.SetXPath(xpath.NH());
      for (int count = this.GetXChildCount(), index = 0; index < count; index++) {
        xpath.NZ(resultPath.NH());
        xpath.NW("/ContentTypes/ContentType[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.SetXPath(xpath.NH());
        this.rawEntry.NZ(this.GetXSubTree());
        this.RaiseContentType(this.GetValue("ID"), this.GetValue("Name"), this.GetValue("Group"), this.GetValue("Description"), this.GetValue("Version"));
        this.rawEntry.Nl();
      }
      this.Y();
    }

    public void GetListContentTypes(string listName) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("GetListContentTypes", resultPath);
      base.SetField("listName", listName);
      base.SetField("contentTypeId", "");
      this.CallService(base.listsService.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/ContentTypes");
      this.SetXPath(xpath.NH());
      for (int count = this.GetXChildCount(), index = 0; index < count; index++) {
        xpath.NZ(resultPath.NH());
        xpath.NW("/ContentTypes/ContentType[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.SetXPath(xpath.NH());
        this.rawEntry.NZ(this.GetXSubTree());
        this.RaiseContentType(this.GetValue("ID"), this.GetValue("Name"), this.GetValue("Group"), this.GetValue("Description"), this.GetValue("Version"));
        this.rawEntry.Nl();
      }
      this.Y();
    }

    public void GetListCollection() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      TextBuilder baseType = new TextBuilder();
      TextBuilder hidden = new TextBuilder();
      base.ResetState();
      this.BuildRequest("GetListCollection", resultPath);
      this.CallService(base.listsService.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/Lists");
      this.SetXPath(xpath.NH());
      int count = this.GetXChildCount();
      for (int index = 0; index < count; index++) {
        xpath.NZ(resultPath.NH());
        xpath.NW("/Lists/[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.SetXPath(xpath.NH());
        baseType.NZ(this.GetValue("BaseType"));
        hidden.NZ(this.GetValue("Hidden"));
        if (!baseType.II("1") || !includeHidden && !hidden.IC("false")) {
          continue;
        }
        this.rawEntry.NZ(this.GetXSubTree());
        this.libraryName.NZ(this.GetValue("DefaultViewUrl"));
        if (this.libraryName.IE("/Forms/") > 0) {
          this.libraryName.u(0, this.libraryName.IG("/Forms/"));
          this.libraryName.IN(this.libraryName.IG("/") + 1);
        }
        else {
          this.libraryName.Nl();
        }
        this.RaiseDocumentLibrary(this.GetValue("Title"), this.GetValue("Description"), this.GetValue("Created"), this.GetValue("Modified"), this.GetInt("ItemCount"));
        this.rawEntry.Nl();
        this.libraryName.Nl();
      }
      this.Y();
    }

    public void GetVisibleLists() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      TextBuilder hidden = new TextBuilder();
      base.ResetState();
      this.BuildRequest("GetListCollection", resultPath);
      this.CallService(base.listsService.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/Lists");
      this.SetXPath(xpath.NH());
      int count = this.GetXChildCount();
      for (int index = 0; index < count; index++) {
        xpath.NZ(resultPath.NH());
        xpath.NW("/Lists/[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.SetXPath(xpath.NH());
        hidden.NZ(this.GetValue("Hidden"));
        if (!includeHidden && !hidden.IC("false")) {
          continue;
        }
        this.rawEntry.NZ(this.GetXSubTree());
        this.RaiseList(this.GetValue("ID"), this.GetInt("ServerTemplate"), this.GetInt("BaseType"), this.GetValue("Title"), this.GetValue("Description"), this.GetValue("Created"), this.GetValue("Modified"), this.GetInt("ItemCount"), this.GetValue("DefaultViewUrl"));
        this.rawEntry.Nl();
      }
      this.Y();
    }

    public void GetWebCollection() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("GetWebCollection", resultPath);
      this.CallService(this.websService.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/Webs");
      this.SetXPath(xpath.NH());
      for (int count = this.GetXChildCount(), index = 0; index < count; index++) {
        xpath.NZ(resultPath.NH());
        xpath.NW("/Webs/[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.SetXPath(xpath.NH());
        this.RaiseSubSite(this.GetValue("Title"), this.GetValue("Url"));
      }
      this.Y();
    }

    public void GetListTemplates() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.ResetState();
      this.BuildRequest("GetListTemplates", resultPath);
      this.CallService(this.websService.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/ListTemplates");
      this.SetXPath(xpath.NH());
      for (int count = this.GetXChildCount(), index = 0; index < count; index++) {
        xpath.NZ(resultPath.NH());
        xpath.NW("/ListTemplates/[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.SetXPath(xpath.NH());
        this.RaiseTemplate(this.GetValue("Name"), this.GetValue("DisplayName"), this.GetValue("Type"), this.GetValue("Description"));
      }
      this.Y();
    }

    public void UpdateList(string listName) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder fieldsXml = new TextBuilder();
      base.ResetState();
      this.BuildRequest("UpdateList", resultPath);
      base.SetField("listName", listName);
      base.SetField("listProperties", "");
      this.BuildFieldsXml("New", fieldsXml);
      base.SetFieldRaw("newFields", fieldsXml.NH());
      fieldsXml.Nl();
      this.BuildFieldsXml("Update", fieldsXml);
      base.SetFieldRaw("updateFields", fieldsXml.NH());
      fieldsXml.Nl();
      this.BuildFieldsXml("Delete", fieldsXml);
      base.SetFieldRaw("deleteFields", fieldsXml.NH());
      base.SetField("listVersion", "");
      this.CallService(base.listsService.NH());
      base.CheckSoapErrors("UpdateList", "NewFields");
      base.CheckSoapErrors("UpdateList", "UpdateFields");
      base.CheckSoapErrors("UpdateList", "DeleteFields");
      this.Y();
    }

    public void UpdateColumns() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder fieldsXml = new TextBuilder();
      base.ResetState();
      this.BuildRequest("UpdateColumns", resultPath);
      this.BuildFieldsXml("New", fieldsXml);
      base.SetFieldRaw("newFields", fieldsXml.NH());
      fieldsXml.Nl();
      this.BuildFieldsXml("Update", fieldsXml);
      base.SetFieldRaw("updateFields", fieldsXml.NH());
      fieldsXml.Nl();
      this.BuildFieldsXml("Delete", fieldsXml);
      base.SetFieldRaw("deleteFields", fieldsXml.NH());
      this.CallService(this.websService.NH());
      base.CheckSoapErrors("UpdateColumns", "NewFields");
      base.CheckSoapErrors("UpdateColumns", "UpdateFields");
      base.CheckSoapErrors("UpdateColumns", "DeleteFields");
      this.Y();
    }

    public void UpdateContentType(string contentTypeId) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder fieldsXml = new TextBuilder();
      base.ResetState();
      this.BuildRequest("UpdateContentType", resultPath);
      base.SetField("contentTypeId", contentTypeId);
      base.SetFieldRaw("contentTypeProperties", "<ContentType/>");
      this.BuildFieldsXml("New", fieldsXml);
      base.SetFieldRaw("newFields", fieldsXml.NH());
      fieldsXml.Nl();
      this.BuildFieldsXml("Update", fieldsXml);
      base.SetFieldRaw("updateFields", fieldsXml.NH());
      fieldsXml.Nl();
      this.BuildFieldsXml("Delete", fieldsXml);
      base.SetFieldRaw("deleteFields", fieldsXml.NH());
      this.CallService(this.websService.NH());
      this.Y();
    }

    public void UpdateContentTypeInList(string listName, string contentTypeId, bool addToView) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder fieldsXml = new TextBuilder();
      base.ResetState();
      this.BuildRequest("UpdateContentType", resultPath);
      base.SetField("listName", listName);
      base.SetField("contentTypeId", contentTypeId);
      base.SetFieldRaw("contentTypeProperties", "<ContentType/>");
      this.BuildFieldsXml("New", fieldsXml);
      base.SetFieldRaw("newFields", fieldsXml.NH());
      fieldsXml.Nl();
      this.BuildFieldsXml("Update", fieldsXml);
      base.SetFieldRaw("updateFields", fieldsXml.NH());
      fieldsXml.Nl();
      this.BuildFieldsXml("Delete", fieldsXml);
      base.SetFieldRaw("deleteFields", fieldsXml.NH());
      base.SetField("addToView", addToView ? "true" : "false");
      this.CallService(base.listsService.NH());
      this.Y();
    }

    public void UpdateListProperty(string listName, string propertyName, string propertyValue) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder properties = new TextBuilder();
      base.ResetState();
      this.BuildRequest("UpdateList", resultPath);
      base.SetField("listName", listName);
      properties.NW("<List ");
      properties.NW(propertyName);
      properties.NW("=\"");
      properties.IP(propertyValue);
      properties.NW("\" />");
      base.SetFieldRaw("listProperties", properties.NH());
      base.SetField("newFields", "");
      base.SetField("updateFields", "");
      base.SetField("deleteFields", "");
      base.SetField("listVersion", "");
      this.CallService(base.listsService.NH());
    }

    private void BuildFieldsXml(string method, TextBuilder xml) {
      xml.NZ("<Fields>");
      for (int index = 0; index < fields.d(); index++) {
        DirectorySettings column = (DirectorySettings)fields.o(index);
        if ((this.Q(method, "new") != 0 || column.GetTimeout() == 0)
            && (this.Q(method, "update") != 0 || column.GetTimeout() == 2)
            && (this.Q(method, "delete") != 0 || column.GetTimeout() == 1)) {
          xml.NW("<Method ID=\"");
          xml.NJ(index + 1);
          xml.NW("\" Cmd=\"");
          xml.NW(method);
          xml.NW("\">");
          if (!column.IsValid()) {
            xml.NW(column.GetCustomValue());
          }
          else {
            xml.NW("<Field ");
            xml.NW("Name=\"");
            xml.NW(column.GetServer());
            xml.NW("\" ");
            xml.NW(column.IsCached() ? "ReadOnly=\"TRUE\" " : "");
            if (this.NJ(column.GetTableName()) > 0) {
              xml.NW("Type=\"");
              xml.NW(column.GetTableName());
              xml.NW("\" ");
              if (this.Q(column.GetTableName(), "Lookup") == 0) {
                string message = "Lookup types must contain \"List\" and \"ShowField\" params.  Please use the RawXML property to specify this type.";
                throw new CertException(909, message);
              }
            }
            else {
              xml.NW("Type=\"Text\" ");
            }
            if (column.IsSecure()) {
              xml.NW("PrimaryKey=\"TRUE\" ");
            }
            if (this.NJ(column.GetDatabase()) > 0) {
              xml.NW("DisplayName=\"");
              xml.NW(column.GetDatabase());
              xml.NW("\" ");
            }
            if (column.IsEnabled()) {
              xml.NW("FromBaseType=\"TRUE\" ");
            }
            xml.NW("/>");
          }
          xml.NW("</Method>");
        }
      }
      xml.NW("</Fields>");
    }

    private void GetCustomProperty(DirectorySettings column, string propertyName, TextBuilder value) {
      SoapReader reader = new SoapReader(null, this);
      TextBuilder xpath = new TextBuilder();
      xpath.NZ("/Field/Customization/ArrayOfProperty");
      reader.SetBuildDom(true);
      reader.LoadXml(column.GetCustomValue());
      try {
        reader.SetXPath(xpath.NH());
      }
      catch (Exception) {
        value.Nl();
        return;
      }
      int count = reader.IE();
      xpath.NW("/Property");
      int baseLength = xpath.NJ();
      int index;
      for (index = 1; index <= count; index++) {
        xpath.IQ(baseLength);
        xpath.NW("[");
        xpath.NJ(index);
        xpath.NW("]");
        xpath.NW("/Name");
        reader.SetXPath(xpath.NH());
        if (this.Q(reader.GetXText(), propertyName) == 0) {
          break;
        }
      }
      if (index <= count) {
        xpath.IQ(baseLength);
        xpath.NW("[");
        xpath.NJ(index);
        xpath.NW("]");
        xpath.NW("/Value");
        reader.SetXPath(xpath.NH());
        value.NZ(reader.GetXText());
      }
    }

    public ObjectList GetFields() {
      return fields;
    }

    public override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (events != null) events.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
    }

    public override void FireSSLStatus(string message) {
      if (events != null) events.FireSSLStatus(message);
    }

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

    public override void RaiseError(int code, string message) {
      base.RaiseError(code, message);
      if (events != null) {
        events.FireError(code, message);
      }
    }

    protected internal override string GetConfig(IRequestOptions query) {
      int index;
      DirectorySettings column;
      TextBuilder value;
      if (query.P("LibraryName")) {
        if (query.m()) {
          return this.libraryName.NH();
        }
        this.libraryName.NZ(query.u());
      }
      else if (query.P("RawEntry")) {
        if (query.m()) {
          return this.rawEntry.NH();
        }
        this.rawEntry.NZ(query.u());
      }
      else if (query.P("IncludeHidden")) {
        if (query.m()) {
          return "" + includeHidden;
        }
        includeHidden = query.P();
      }
      else if (query.P("ColumnHidden")) {
        if (query.m()) {
          index = query.Y();
          if (index < 0 || index >= fields.d()) return CertStore.IConfigSource.kb;
          column = (DirectorySettings)fields.o(index);
          return "" + column.IsDebug();
        }
      }
      else if (query.P("ListFields.SspId")) {
        if (query.m()) {
          index = query.Y();
          if (index < 0 || index >= fields.d()) return CertStore.IConfigSource.kb;
          column = (DirectorySettings)fields.o(index);
          value = new TextBuilder();
          this.GetCustomProperty(column, "SspId", value);
          return value.NH();
        }
      }
      else if (query.P("ListFields.TermSetId")) {
        if (query.m()) {
          index = query.Y();
          if (index < 0 || index >= fields.d()) return CertStore.IConfigSource.kb;
          column = (DirectorySettings)fields.o(index);
          value = new TextBuilder();
          this.GetCustomProperty(column, "TermSetId", value);
          return value.NH();
        }
      }
      else {
        if (query.P("ListFields.AnchorId")) {
          index = query.Y();
          if (index < 0 || index >= fields.d()) return CertStore.IConfigSource.kb;
          column = (DirectorySettings)fields.o(index);
          value = new TextBuilder();
          this.GetCustomProperty(column, "AnchorId", value);
          return value.NH();
        }
        if (query.P("ListItemCount")) {
          if (query.m()) {
            return "" + listItemCount;
          }
        }
        else {
          return base.GetConfig(query);
        }
      }
      return CertStore.IConfigSource.kb;
    }
  }
}
