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
      base.IH();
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
      base.IW();
      this.J("CreateContentType", resultPath);
      base.S("displayName", displayName);
      base.S("parentType", parentType);
      this.BuildFieldsXml("New", fieldsXml);
      base.Z("newFields", fieldsXml.NH());
      base.S("contentTypeProperties", "");
      this.CV(this.C.NH());
      this.IN(resultPath.NH());
      result = this.II();
      return result;
    }

    public void ApplyContentTypeToList(string contentTypeId, string listName) {
      TextBuilder resultPath = new TextBuilder();
      base.IW();
      this.J("ApplyContentTypeToList", resultPath);
      base.S("webUrl", amr.NH());
      base.S("contentTypeId", contentTypeId);
      base.S("listName", listName);
      this.CV(base.N.NH());
    }

    public void AddList(string listName, int templateId) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder templateText = new TextBuilder();
      base.IW();
      templateText.NJ(templateId);
      this.J("AddList", resultPath);
      base.S("listName", listName);
      base.S("templateID", templateText.NH());
      this.CV(base.N.NH());
    }

    public void AddListWithDescription(string listName, string description, int templateId) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder templateText = new TextBuilder();
      base.IW();
      templateText.NJ(templateId);
      this.J("AddList", resultPath);
      base.S("listName", listName);
      base.S("description", description);
      base.S("templateID", templateText.NH());
      this.CV(base.N.NH());
    }

    public void DeleteContentType(string contentTypeId) {
      TextBuilder resultPath = new TextBuilder();
      base.IW();
      this.J("DeleteContentType", resultPath);
      base.S("contentTypeId", contentTypeId);
      this.CV(this.C.NH());
    }

    public void DeleteContentTypeFromList(string contentTypeId, string listName) {
      TextBuilder resultPath = new TextBuilder();
      base.IW();
      this.J("DeleteContentType", resultPath);
      base.S("listName", listName);
      base.S("contentTypeId", contentTypeId);
      this.CV(base.N.NH());
    }

    public void DeleteList(string listName) {
      TextBuilder resultPath = new TextBuilder();
      base.IW();
      this.J("DeleteList", resultPath);
      base.S("listName", listName);
      this.CV(base.N.NH());
    }

    public void GetContentType(string contentTypeId) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.IW();
      this.J("GetContentType", resultPath);
      base.S("contentTypeId", contentTypeId);
      this.CV(this.C.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/ContentType");
      this.IN(xpath.NH());
      this.RaiseContentType(this.CF("ID"), this.CF("Name"), this.CF("Group"), this.CF("Description"), this.CF("Version"));
      this.IN("Fields");
      fields.Clear();
      for (int count = this.IN(), index = 0; index < count; index++) {
        DirectorySettings column = new DirectorySettings();
        xpath.NZ(resultPath.NH());
        xpath.NW("/ContentType/Fields/[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.IN(xpath.NH());
        column.SetDescription(this.CF("ColName"));
        column.SetTableName(this.CF("Type"));
        column.SetServer(this.CF("Name"));
        column.SetDatabase(this.CF("DisplayName"));
        column.SetDebug(this.CN("Required"));
        column.SetEnabled(this.CN("FromBaseType"));
        column.SetCached(this.CN("ReadOnly"));
        column.SetVisible(this.CN("Hidden"));
        column.SetSecure(this.CN("PrimaryKey"));
        column.SetMode(this.CI("MaxLength"));
        column.SetCustomValue(this.NZ());
        fields.Add(column);
        this.RaiseColumn(column.GetTableName(), column.GetServer(), column.GetDatabase(), column.IsVisible(), column.GetDescription());
      }
      this.Y();
    }

    public void GetListContentType(string listName, string contentTypeId) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.IW();
      this.J("GetListContentType", resultPath);
      base.S("listName", listName);
      base.S("contentTypeId", contentTypeId);
      this.CV(base.N.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/ContentType");
      this.IN(xpath.NH());
      this.RaiseContentType(this.CF("ID"), this.CF("Name"), this.CF("Group"), this.CF("Description"), this.CF("Version"));
      this.IN("Fields");
      fields.Clear();
      for (int count = this.IN(), index = 0; index < count; index++) {
        DirectorySettings column = new DirectorySettings();
        xpath.NZ(resultPath.NH());
        xpath.NW("/ContentType/Fields/[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.IN(xpath.NH());
        column.SetDescription(this.CF("ColName"));
        column.SetTableName(this.CF("Type"));
        column.SetServer(this.CF("Name"));
        column.SetDatabase(this.CF("DisplayName"));
        column.SetDebug(this.CN("Required"));
        column.SetEnabled(this.CN("FromBaseType"));
        column.SetCached(this.CN("ReadOnly"));
        column.SetVisible(this.CN("Hidden"));
        column.SetSecure(this.CN("PrimaryKey"));
        column.SetMode(this.CI("MaxLength"));
        column.SetCustomValue(this.NZ());
        fields.Add(column);
        this.RaiseColumn(column.GetTableName(), column.GetServer(), column.GetDatabase(), column.IsVisible(), this.CF("ColName"));
      }
      this.Y();
    }

    public void GetList(string listName) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      listItemCount = 0;
      base.IW();
      this.J("GetList", resultPath);
      base.S("listName", listName);
      this.CV(base.N.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/List");
      this.IN(xpath.NH());
      listItemCount = this.CI("ItemCount");
      xpath.NW("/Fields");
      this.IN(xpath.NH());
      fields.Clear();
      for (int count = this.IN(), index = 0; index < count; index++) {
        DirectorySettings column = new DirectorySettings();
        xpath.NZ(resultPath.NH());
        xpath.NW("/List/Fields/[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.IN(xpath.NH());
        column.SetDescription(this.CF("ColName"));
        column.SetTableName(this.CF("Type"));
        column.SetServer(this.CF("Name"));
        column.SetDatabase(this.CF("DisplayName"));
        column.SetDebug(this.CN("Required"));
        column.SetEnabled(this.CN("FromBaseType"));
        column.SetCached(this.CN("ReadOnly"));
        column.SetVisible(this.CN("Hidden"));
        column.SetSecure(this.CN("PrimaryKey"));
        column.SetMode(this.CI("MaxLength"));
        column.SetTimeout(2);
        column.SetCustomValue(this.NZ());
        fields.Add(column);
        this.RaiseColumn(column.GetTableName(), column.GetServer(), column.GetDatabase(), column.IsVisible(), column.GetDescription());
      }
      this.Y();
    }

    public void GetColumns() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.IW();
      this.J("GetColumns", resultPath);
      this.CV(this.C.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/Fields");
      this.IN(xpath.NH());
      fields.Clear();
      for (int count = this.IN(), index = 0; index < count; index++) {
        DirectorySettings column = new DirectorySettings();
        xpath.NZ(resultPath.NH());
        xpath.NW("/Fields/[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.IN(xpath.NH());
        column.SetDescription(this.CF("ColName"));
        column.SetTableName(this.CF("Type"));
        column.SetServer(this.CF("Name"));
        column.SetDatabase(this.CF("DisplayName"));
        column.SetDebug(this.CN("Required"));
        column.SetEnabled(this.CN("FromBaseType"));
        column.SetCached(this.CN("ReadOnly"));
        column.SetVisible(this.CN("Hidden"));
        column.SetSecure(this.CN("PrimaryKey"));
        column.SetMode(this.CI("MaxLength"));
        column.SetTimeout(2);
        column.SetCustomValue(this.NZ());
        fields.Add(column);
        this.RaiseColumn(column.GetTableName(), column.GetServer(), column.GetDatabase(), column.IsVisible(), column.GetDescription());
      }
      this.Y();
    }

    public void GetContentTypes() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.IW();
      this.J("GetContentTypes", resultPath);
      this.CV(this.C.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/ContentTypes");
      this.IN(xpath.NH());
      for (int count = this.IN(), index = 0; index < count; index++) {
        xpath.NZ(resultPath.NH());
        xpath.NW("/ContentTypes/ContentType[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.IN(xpath.NH());
        this.rawEntry.NZ(this.NZ());
        this.RaiseContentType(this.CF("ID"), this.CF("Name"), this.CF("Group"), this.CF("Description"), this.CF("Version"));
        this.rawEntry.Nl();
      }
      this.Y();
    }

    public void GetListContentTypes(string listName) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.IW();
      this.J("GetListContentTypes", resultPath);
      base.S("listName", listName);
      base.S("contentTypeId", "");
      this.CV(base.N.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/ContentTypes");
      this.IN(xpath.NH());
      for (int count = this.IN(), index = 0; index < count; index++) {
        xpath.NZ(resultPath.NH());
        xpath.NW("/ContentTypes/ContentType[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.IN(xpath.NH());
        this.rawEntry.NZ(this.NZ());
        this.RaiseContentType(this.CF("ID"), this.CF("Name"), this.CF("Group"), this.CF("Description"), this.CF("Version"));
        this.rawEntry.Nl();
      }
      this.Y();
    }

    public void GetListCollection() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      TextBuilder baseType = new TextBuilder();
      TextBuilder hidden = new TextBuilder();
      base.IW();
      this.J("GetListCollection", resultPath);
      this.CV(base.N.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/Lists");
      this.IN(xpath.NH());
      int count = this.IN();
      for (int index = 0; index < count; index++) {
        xpath.NZ(resultPath.NH());
        xpath.NW("/Lists/[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.IN(xpath.NH());
        baseType.NZ(this.CF("BaseType"));
        hidden.NZ(this.CF("Hidden"));
        if (!baseType.II("1") || !includeHidden && !hidden.IC("false")) {
          continue;
        }
        this.rawEntry.NZ(this.NZ());
        this.libraryName.NZ(this.CF("DefaultViewUrl"));
        if (this.libraryName.IE("/Forms/") > 0) {
          this.libraryName.u(0, this.libraryName.IG("/Forms/"));
          this.libraryName.IN(this.libraryName.IG("/") + 1);
        }
        else {
          this.libraryName.Nl();
        }
        this.RaiseDocumentLibrary(this.CF("Title"), this.CF("Description"), this.CF("Created"), this.CF("Modified"), this.CI("ItemCount"));
        this.rawEntry.Nl();
        this.libraryName.Nl();
      }
      this.Y();
    }

    public void GetVisibleLists() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      TextBuilder hidden = new TextBuilder();
      base.IW();
      this.J("GetListCollection", resultPath);
      this.CV(base.N.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/Lists");
      this.IN(xpath.NH());
      int count = this.IN();
      for (int index = 0; index < count; index++) {
        xpath.NZ(resultPath.NH());
        xpath.NW("/Lists/[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.IN(xpath.NH());
        hidden.NZ(this.CF("Hidden"));
        if (!includeHidden && !hidden.IC("false")) {
          continue;
        }
        this.rawEntry.NZ(this.NZ());
        this.RaiseList(this.CF("ID"), this.CI("ServerTemplate"), this.CI("BaseType"), this.CF("Title"), this.CF("Description"), this.CF("Created"), this.CF("Modified"), this.CI("ItemCount"), this.CF("DefaultViewUrl"));
        this.rawEntry.Nl();
      }
      this.Y();
    }

    public void GetWebCollection() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.IW();
      this.J("GetWebCollection", resultPath);
      this.CV(this.C.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/Webs");
      this.IN(xpath.NH());
      for (int count = this.IN(), index = 0; index < count; index++) {
        xpath.NZ(resultPath.NH());
        xpath.NW("/Webs/[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.IN(xpath.NH());
        this.RaiseSubSite(this.CF("Title"), this.CF("Url"));
      }
      this.Y();
    }

    public void GetListTemplates() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder xpath = new TextBuilder();
      base.IW();
      this.J("GetListTemplates", resultPath);
      this.CV(this.C.NH());
      xpath.NZ(resultPath.NH());
      xpath.NW("/ListTemplates");
      this.IN(xpath.NH());
      for (int count = this.IN(), index = 0; index < count; index++) {
        xpath.NZ(resultPath.NH());
        xpath.NW("/ListTemplates/[");
        xpath.NJ(index + 1);
        xpath.NW("]");
        this.IN(xpath.NH());
        this.RaiseTemplate(this.CF("Name"), this.CF("DisplayName"), this.CF("Type"), this.CF("Description"));
      }
      this.Y();
    }

    public void UpdateList(string listName) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder fieldsXml = new TextBuilder();
      base.IW();
      this.J("UpdateList", resultPath);
      base.S("listName", listName);
      base.S("listProperties", "");
      this.BuildFieldsXml("New", fieldsXml);
      base.Z("newFields", fieldsXml.NH());
      fieldsXml.Nl();
      this.BuildFieldsXml("Update", fieldsXml);
      base.Z("updateFields", fieldsXml.NH());
      fieldsXml.Nl();
      this.BuildFieldsXml("Delete", fieldsXml);
      base.Z("deleteFields", fieldsXml.NH());
      base.S("listVersion", "");
      this.CV(base.N.NH());
      base.W("UpdateList", "NewFields");
      base.W("UpdateList", "UpdateFields");
      base.W("UpdateList", "DeleteFields");
      this.Y();
    }

    public void UpdateColumns() {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder fieldsXml = new TextBuilder();
      base.IW();
      this.J("UpdateColumns", resultPath);
      this.BuildFieldsXml("New", fieldsXml);
      base.Z("newFields", fieldsXml.NH());
      fieldsXml.Nl();
      this.BuildFieldsXml("Update", fieldsXml);
      base.Z("updateFields", fieldsXml.NH());
      fieldsXml.Nl();
      this.BuildFieldsXml("Delete", fieldsXml);
      base.Z("deleteFields", fieldsXml.NH());
      this.CV(this.C.NH());
      base.W("UpdateColumns", "NewFields");
      base.W("UpdateColumns", "UpdateFields");
      base.W("UpdateColumns", "DeleteFields");
      this.Y();
    }

    public void UpdateContentType(string contentTypeId) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder fieldsXml = new TextBuilder();
      base.IW();
      this.J("UpdateContentType", resultPath);
      base.S("contentTypeId", contentTypeId);
      base.Z("contentTypeProperties", "<ContentType/>");
      this.BuildFieldsXml("New", fieldsXml);
      base.Z("newFields", fieldsXml.NH());
      fieldsXml.Nl();
      this.BuildFieldsXml("Update", fieldsXml);
      base.Z("updateFields", fieldsXml.NH());
      fieldsXml.Nl();
      this.BuildFieldsXml("Delete", fieldsXml);
      base.Z("deleteFields", fieldsXml.NH());
      this.CV(this.C.NH());
      this.Y();
    }

    public void UpdateContentTypeInList(string listName, string contentTypeId, bool addToView) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder fieldsXml = new TextBuilder();
      base.IW();
      this.J("UpdateContentType", resultPath);
      base.S("listName", listName);
      base.S("contentTypeId", contentTypeId);
      base.Z("contentTypeProperties", "<ContentType/>");
      this.BuildFieldsXml("New", fieldsXml);
      base.Z("newFields", fieldsXml.NH());
      fieldsXml.Nl();
      this.BuildFieldsXml("Update", fieldsXml);
      base.Z("updateFields", fieldsXml.NH());
      fieldsXml.Nl();
      this.BuildFieldsXml("Delete", fieldsXml);
      base.Z("deleteFields", fieldsXml.NH());
      base.S("addToView", addToView ? "true" : "false");
      this.CV(base.N.NH());
      this.Y();
    }

    public void UpdateListProperty(string listName, string propertyName, string propertyValue) {
      TextBuilder resultPath = new TextBuilder();
      TextBuilder properties = new TextBuilder();
      base.IW();
      this.J("UpdateList", resultPath);
      base.S("listName", listName);
      properties.NW("<List ");
      properties.NW(propertyName);
      properties.NW("=\"");
      properties.IP(propertyValue);
      properties.NW("\" />");
      base.Z("listProperties", properties.NH());
      base.S("newFields", "");
      base.S("updateFields", "");
      base.S("deleteFields", "");
      base.S("listVersion", "");
      this.CV(base.N.NH());
    }

    private void BuildFieldsXml(string method, TextBuilder xml) {
      xml.NZ("<Fields>");
      for (int index = 0; index < fields.d(); index++) {
        DirectorySettings column = (DirectorySettings)fields.o(index);
        if ((this.u(method, "new") != 0 || column.GetTimeout() == 0)
            && (this.u(method, "update") != 0 || column.GetTimeout() == 2)
            && (this.u(method, "delete") != 0 || column.GetTimeout() == 1)) {
          xml.NW("<Method ID=\"");
          xml.NJ(index + 1);
          xml.NW("");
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
            if (CertStore.IConfigSource.NJ(column.GetTableName()) > 0) {
              xml.NW("Type=\"");
              xml.NW(column.GetTableName());
              xml.NW("\" ");
              if (this.u(column.GetTableName(), "Lookup") == 0) {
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
            if (CertStore.IConfigSource.NJ(column.GetDatabase()) > 0) {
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
      reader.IT(true);
      reader.IG(column.GetCustomValue());
      try {
        reader.Id(xpath.NH());
      }
      catch (Exception) {
        value.Nl();
        return;
      }
      int count = reader.IE();
      xpath.NW("/Property");
      int baseLength = xpath.NJ();
      int index;
      for (index = 1; index < count; index++) {
        xpath.IQ(baseLength);
        xpath.NW("[");
        xpath.NJ(index);
        xpath.NW("]");
        xpath.NW("/Name");
        reader.Id(xpath.NH());
        if (CertStore.IConfigSource.Q(reader.Ix(), propertyName) == 0) {
          break;
        }
      }
      if (index < count) {
        xpath.IQ(baseLength);
        xpath.NW("[");
        xpath.NJ(index);
        xpath.NW("]");
        xpath.NW("/Value");
        reader.Id(xpath.NH());
        value.NZ(reader.Ix());
      }
    }

    public ObjectList GetFields() {
      return fields;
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

    public override void OnError(int code, string message) {
      base.OnError(code, message);
      if (events != null) {
        events.FireError(code, message);
      }
    }

    protected internal override string ResolveQueryValue(IRequestOptions query) {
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
          index = query.r();
          if (index < 0 || index >= fields.d()) return CertStore.IConfigSource.kb;
          column = (DirectorySettings)fields.o(index);
          return "" + column.IsDebug();
        }
      }
      else if (query.P("ListFields.SspId")) {
        if (query.m()) {
          index = query.r();
          if (index < 0 || index >= fields.d()) return CertStore.IConfigSource.kb;
          column = (DirectorySettings)fields.o(index);
          value = new TextBuilder();
          this.GetCustomProperty(column, "SspId", value);
          return value.NH();
        }
      }
      else if (query.P("ListFields.TermSetId")) {
        if (query.m()) {
          index = query.r();
          if (index < 0 || index >= fields.d()) return CertStore.IConfigSource.kb;
          column = (DirectorySettings)fields.o(index);
          value = new TextBuilder();
          this.GetCustomProperty(column, "TermSetId", value);
          return value.NH();
        }
      }
      else {
        if (query.P("ListFields.AnchorId")) {
          index = query.r();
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
          return base.ResolveQueryValue(query);
        }
      }
      return CertStore.IConfigSource.kb;
    }
  }
}
