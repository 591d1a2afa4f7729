using System;
using System.Security;
namespace CertStore {
  internal sealed class DocumentLibraryClient : IConnectionSettings2 {
    private bool pendingUpload;
    private ITransferEvents events = null;
    private LibraryInfo library = new LibraryInfo();
    private TextBuilder rawEntry = new TextBuilder();
    private TextBuilder subfolder = new TextBuilder();
    private TextBuilder pagingId = new TextBuilder();
    private TextBuilder scope = new TextBuilder();
    private TextBuilder docMetaInfo = new TextBuilder();
    private TextBuilder docComment = new TextBuilder();
    private TextBuilder rowLimit = new TextBuilder();
    private ObjectList versions = new ObjectList();
    private TextBuilder response = new TextBuilder();
    private TextBuilder requestBody = new TextBuilder();
    private TextBuilder request = new TextBuilder();
    private TextBuilder documentId = new TextBuilder();
    private TextBuilder localFile = new TextBuilder();
    private TextBuilder versionUrl = new TextBuilder();
    public DocumentLibraryClient(object owner, object context) : base(owner, context) {
      // Events are optional. Every notifier below returns silently when the owner does not take
      // them.
      if (owner is ITransferEvents)
        events = (ITransferEvents) owner;
      // A failed reset is ignored here, so construction always succeeds.
      try {
        this.Reset();
      }
      catch (CertException) {
      }
    }

    public ObjectList GetVersionList() {
      return versions;
    }

    public string GetRemoteFilename() {
      return this.localFile.NH();
    }

    private string GetListName() {
      return library.IW();
    }

    /// <summary>
    /// Builds the library name used in request URLs and document paths.
    /// </summary>
    private string GetAsciiLibraryName() {
      string result = "";
      string name = library.IW();
      RequestBuilder cursor = new RequestBuilder(name);
      for (int index = 0; index < cursor.u(); ++index) {
        char c = CertUtil.K(cursor, index);
        // Only characters with a code of 128 or less are kept and all others are dropped, so
        // "Café" becomes "Caf". Every request path is built from this ASCII-only form, not from
        // the stored library name.
        if (c <= 128)
          result = string.Concat(result, c);
      }
      return result;
    }

    public void SetRemoteFilename(string value) {
      this.localFile.NZ(value);
    }

    public void Reset() {
      this.localFile.NZ("");
      this.documentId.NZ("");
      library.IK("");
      rawEntry.NZ("");
      this.subfolder.NZ("");
      pagingId.NZ("");
      scope.NZ("");
      versions.Clear();
      response.NZ("");
      requestBody.NZ("");
      request.NZ("");
      pendingUpload = false;
      base.InitializeEndpoints();
    }

    /// <summary>
    /// Turns a server reply that carries "msg=" into error 909 with that message, so every
    /// operation that calls this fails on a reported server error.
    /// </summary>
    private void CheckResponse(string text) {
      TextBuilder buffer = new TextBuilder();
      buffer.NW(text);
      int start = buffer.IE("msg=");
      // No error is raised unless "msg=" is found past the first character. A response with no
      // "msg=" counts as success.
      if (start <= 0)
        return;
      // The message runs from just after "msg=" to the next newline. In "status\nmsg=Denied\n",
      // "msg=" is at 7, so the text starts at 11 and yields "Denied".
      buffer.u(start + 4, buffer.Y('\n', start));
      throw new CertException(909, buffer.NH());
    }

    /// <summary>
    /// Shared sender for all form-encoded author.dll calls. It posts the body and stores the
    /// transferred reply in the result.
    /// </summary>
    private void PostRequest(TextBuilder body, TextBuilder result) {
      base.ResetRequest();
      this.SetFollowRedirects(1);
      base.ApplyUsername(base.GetUsername());
      base.ApplyPassword(base.GetPassword());
      this.SetContentType("application/x-vermeer-urlencoded");
      this.SetExtraHeaders("X-Vermeer-Content-Type: application/x-vermeer-urlencoded");
      this.SetTransferredDataLimit(0L);
      // In this mode the security cookies must be present before posting. One refresh is tried,
      // and if the value is still empty the call fails with 909.
      if (base.useCookies) {
        if (this.cookies.NJ() == 0)
          base.AcquireCookies();
        if (this.cookies.NJ() == 0)
          throw new CertException(909, "Failed to get security cookies of SPOnline.");
        IRequestOptions options = new IRequestOptions("HttpCookies=" + this.cookies.NH());
        this.GetConfig(options);
      }
      // The file is only attached when the upload flag was set by PutDocument, so other commands
      // never send file content.
      if (this.localFile.NJ() > 0 && k == null && this.pendingUpload)
        this.NS(this.GetRemoteFilename());
      // The flag is cleared after every post, so each attached upload needs a new PutDocument
      // call.
      this.pendingUpload = false;
      this.SetUploadData(body.NW());
      // If the alternate endpoint is set it is used as is. Otherwise the request goes to
      // _vti_bin/_vti_aut/author.dll under the base URL.
      if (siteUrl.NJ() > 0) {
        base.ApplyServerUrl(siteUrl.NH());
        this.PerformAction(2);
      }
      else {
        TextBuilder url = new TextBuilder();
        url.NZ(serverUrl.NH());
        url.NW("_vti_bin/_vti_aut/author.dll");
        base.ApplyServerUrl(url.NH());
        this.PerformAction(2);
      }
      result.IV(this.GetTransferredData());
    }

    public void PutDocument(string remoteName) {
      TextBuilder name = new TextBuilder();
      name.NZ(remoteName);
      this.CheckLibrary();
      // When no remote name is given, the name comes from the remote-file setting. Any leading
      // directory is cut off at whichever backslash or slash is found at the higher position.
      if (name.NJ() == 0) {
        name.NZ(this.GetRemoteFilename());
        int backslash = name.Ia('\\');
        int slash = name.Ia('/');
        if (backslash != -1 && backslash > slash)
          name.IN(backslash + 1);
        else if (slash != -1)
          name.IN(slash + 1);
      }
      this.ValidateFilenames(this.GetRemoteFilename(), name.NH());
      // This must be set before PostRequest, because that is the only thing that makes the post
      // carry the file data.
      this.pendingUpload = true;
      this.request.NZ("method=put+document%3a5%2e0%2e2%2e6738&service_name=&document=[document_name=");
      this.request.IB(this.GetAsciiLibraryName());
      this.request.NW("/");
      this.request.IB(name.NH());
      this.request.NW(";meta_info=[");
      this.request.IB(this.docMetaInfo.NH());
      // Existing documents with this name are overwritten, and the document is not left checked
      // out.
      this.request.NW("]]&put_option=overwrite&comment=");
      this.request.IB(this.docComment.NH());
      this.request.NW("&keep_checked_out=false\n");
      this.requestBody.NZ(this.request.NH());
      this.PostRequest(this.requestBody, this.response);
      this.CheckResponse(this.response.NH());
    }

    public void CreateFolder(string folder) {
      this.CheckLibrary();
      // A folder name that does not pass this check is rejected with 903 before any request is
      // sent.
      if (this.NJ(folder) <= 0)
        throw new CertException(903, "The folder name you provided was invalid.");
      this.request.Nl();
      this.request.NW("method=create+url-directories%3a5%2e0%2e2%2e6738&urldirs=[[url=");
      this.request.IB(this.GetAsciiLibraryName());
      this.request.NW("/");
      this.request.IB(folder);
      // New folders are marked browsable and scriptable.
      this.request.NW(";meta_info=[vti_isbrowsable;BR|true;");
      this.request.NW("vti_isscriptable;BR|true]]]");
      this.requestBody.NZ(this.request.NH());
      this.PostRequest(this.requestBody, this.response);
      this.CheckResponse(this.response.NH());
    }

    public void CheckInDocument(string remoteName, string comment) {
      this.CheckLibrary();
      if (remoteName == null || remoteName.Length == 0)
        throw new CertException(908, "The remote filename you provided is invalid.");
      // If a file is set, it is uploaded under the same name before check-in, so the checked-in
      // version holds the new content.
      if (this.localFile.NJ() != 0)
        this.PutDocument(remoteName);
      this.request.NZ("method=checkin+document%3a5%2e0%2e2%2e6738&document_name=");
      this.request.IB(this.GetAsciiLibraryName());
      this.request.NW("/");
      this.request.IB(remoteName);
      this.request.NW("&comment=");
      this.request.IB(comment);
      this.request.NW("&keep_checked_out=false\n");
      this.PostRequest(this.request, this.response);
      this.CheckResponse(this.response.NH());
    }

    public void CheckOutDocument(string remoteName) {
      this.CheckLibrary();
      this.request.NZ("method=checkout+document%3a5%2e0%2e2%2e6738&document_name=");
      this.request.IB(this.GetAsciiLibraryName());
      this.request.NW("/");
      this.request.IB(remoteName);
      this.PostRequest(this.request, this.response);
      this.CheckResponse(this.response.NH());
    }

    public void UndoCheckOut(string remoteName) {
      this.CheckLibrary();
      if (remoteName.Length == 0)
        throw new CertException(908, "The remote filename you provided is invalid.");
      this.request.NZ("method=uncheckout+document%3a5%2e0%2e2%2e6738&rlsshortterm=false&document_name=");
      this.request.IB(this.GetAsciiLibraryName());
      this.request.NW("/");
      this.request.IB(remoteName);
      this.PostRequest(this.request, this.response);
      this.CheckResponse(this.response.NH());
    }

    public void DeleteDocument(string remoteName) {
      this.CheckLibrary();
      if (remoteName.Length == 0)
        throw new CertException(908, "The remote filename you provided is invalid.");
      this.request.NZ("method=remove+documents%3a5%2e0%2e2%2e6738&url_list=[");
      this.request.IB(this.GetAsciiLibraryName());
      this.request.NW("/");
      this.request.IB(remoteName);
      this.request.NW("]");
      this.PostRequest(this.request, this.response);
      this.CheckResponse(this.response.NH());
    }

    /// <summary>
    /// Downloads a single document. The local target or stream must be set, and the remote name
    /// must not be empty.
    /// </summary>
    public void UploadDocument(string remoteName) {
      this.CheckLibrary();
      if (this.localFile.NJ() == 0 && this.e == null)
        throw new CertException(908, "The local filename you provided is invalid.");
      if (remoteName.Length == 0)
        throw new CertException(908, "The remote filename you provided is invalid.");
      base.ResetRequest();
      this.SetFollowRedirects(1);
      base.ApplyUsername(base.GetUsername());
      base.ApplyPassword(base.GetPassword());
      if (this.e == null)
        this.Nl(this.GetRemoteFilename());
      // Without a version URL the library path of the current document is used. With one, that
      // exact version is fetched.
      if (this.versionUrl.NJ() == 0) {
        this.request.NZ(this.serverUrl.NH());
        this.request.IB(this.GetAsciiLibraryName());
        this.request.NW("/");
        this.request.IB(remoteName);
      }
      else
        this.request.Ir(this.versionUrl);
      base.ApplyServerUrl(this.request.NH());
      this.PerformAction(1);
      // A version URL is used for one download only and is cleared afterwards, so the next
      // download falls back to the library path.
      if (this.versionUrl.NJ() <= 0)
        return;
      this.versionUrl.Nl();
    }

    public void LoadItems() {
      TextBuilder basePath = new TextBuilder();
      TextBuilder path = new TextBuilder();
      TextBuilder options = new TextBuilder();
      base.ResetState();
      this.CheckLibrary();
      this.BuildRequest("GetListItems", basePath);
      this.SetField("listName", this.GetListName());
      this.SetField("viewName", "");
      // Items are ordered by ID, which the p_ID paging value relies on.
      base.SetFieldRaw("query", "<Query><OrderBy><FieldRef Name=\"ID\" /></OrderBy></Query>");
      TextBuilder viewFields = new TextBuilder();
      viewFields.NZ("<ViewFields><FieldRef Name=\"LinkFilename\" />");
      viewFields.NW("<FieldRef Name=\"FileRef\" /><FieldRef Name=\"Created_x0020_Date\" />");
      viewFields.NW("<FieldRef Name=\"Last_x0020_Modified\" /><FieldRef Name=\"Editor\" />");
      viewFields.NW("<FieldRef Name=\"CheckoutUser\" /><FieldRef Name=\"owshiddenversion\" />");
      viewFields.NW("<FieldRef Name=\"FSObjType\" /></ViewFields>");
      base.SetFieldRaw("viewFields", viewFields.NH());
      this.SetField("rowLimit", this.rowLimit.NH());
      options.NZ("<QueryOptions>");
      // Folder, paging and scope elements are only added when their settings are non-empty. An
      // empty value means library root, first page and default scope.
      if (this.subfolder.NJ() > 0) {
        options.NW("<Folder>");
        options.NW(this.subfolder.NH());
        options.NW("</Folder>");
      }
      if (this.pagingId.NJ() > 0) {
        options.NW("<Paging ListItemCollectionPositionNext=\"Paged=TRUE&amp;p_ID=");
        options.NW(this.pagingId.NH());
        options.NW("\" />");
      }
      if (this.scope.NJ() > 0) {
        options.NW("<ViewAttributes Scope=\"");
        options.NW(this.scope.NH());
        options.NW("\" />");
      }
      options.NW("</QueryOptions>");
      base.SetFieldRaw("queryOptions", options.NH());
      this.SetField("webID", "");
      base.CallService(base.listsService.NH());
      path.NZ(basePath.NH());
      path.NW("/listitems/rs:data/");
      this.SetXPath(path.NH());
      TextBuilder position = new TextBuilder();
      // The paging ID is cleared before the reply is read, so after the last page it stays empty
      // and no stale position is reused.
      this.pagingId.Nl();
      position.NZ(base.GetValue("ListItemCollectionPositionNext"));
      // From "Paged=TRUE&p_ID=42&View=x" the value "42" is kept. If no "&" follows, everything
      // after "p_ID=" is kept.
      if (position.IE("Paged=TRUE") > -1) {
        int start = position.IE("p_ID=") + 5;
        int end = position.P("&", start);
        position.u(start, end > 0 ? end : position.NJ());
        this.pagingId.NZ(position.NH());
      }
      int count = this.GetXChildCount();
      for (int index = 0; index < count; ++index) {
        path.NZ(basePath.NH());
        path.NW("/listitems/rs:data/[");
        path.NJ(index + 1);
        path.NW("]");
        this.SetXPath(path.NH());
        this.rawEntry.NZ(this.GetXSubTree());
        TextBuilder name = new TextBuilder();
        TextBuilder fileRef = new TextBuilder();
        TextBuilder created = new TextBuilder();
        TextBuilder modified = new TextBuilder();
        TextBuilder editor = new TextBuilder();
        TextBuilder checkoutUser = new TextBuilder();
        TextBuilder version = new TextBuilder();
        TextBuilder objectType = new TextBuilder();
        this.ReadField("ows_LinkFilename", name);
        // Items without a link file name, such as some folders, fall back to the name-or-title
        // field.
        if (name.NJ() == 0)
          this.ReadField("ows_NameOrTitle", name);
        this.ReadField("ows_FileRef", fileRef);
        this.ReadField("ows_Created_x0020_Date", created);
        this.ReadField("ows_Last_x0020_Modified", modified);
        this.ReadField("ows_Editor", editor);
        this.ReadField("ows_CheckoutUser", checkoutUser);
        this.ReadField("ows_owshiddenversion", version);
        this.ReadField("ows_FSObjType", objectType);
        // The last argument is the folder flag, taken from FSObjType compared with "1".
        this.RaiseDocument(name.NH(), fileRef.NH(), created.NH(), modified.NH(), editor.NH(), checkoutUser.NH(), version.NH(), this.Q(objectType.NH(), "1") == 0);
        // The raw entry is only available while its item's event is being raised.
        this.rawEntry.Nl();
      }
      this.Y();
    }

    public void MoveDocument(string oldName, string newName) {
      this.CheckLibrary();
      this.request.Nl();
      this.request.NW("method=move+document%3a5%2e0%2e2%2e6738&service_name=/&oldUrl=");
      this.request.IB(this.GetAsciiLibraryName());
      this.request.NW("/");
      this.request.IB(oldName);
      this.request.NW("&newUrl=");
      this.request.IB(this.GetAsciiLibraryName());
      this.request.NW("/");
      this.request.IB(newName);
      this.request.NW("&url_list=[]&rename_option=findbacklinks&put_option=edit");
      this.requestBody.NZ(this.request.NH());
      this.PostRequest(this.requestBody, this.response);
      this.CheckResponse(this.response.NH());
    }

    /// <summary>
    /// Lookup-style values such as "12;#Jane" keep only "Jane". "12;#" becomes empty, and a value
    /// with no ";#" is left as it is.
    /// </summary>
    private void ReadField(string field, TextBuilder value) {
      TextBuilder separator = new TextBuilder();
      value.NZ(base.GetValue(field));
      separator.NZ(";#");
      int position = value.IE(separator.NH());
      if (position < 0)
        return;
      if (position + separator.NJ() == value.NJ())
        value.Nl();
      else
        value.IN(position + separator.NJ());
    }

    private void ValidateFilenames(string localName, string remoteName) {
      if (localName.Length == 0 && k == null)
        throw new CertException(908, "The local filename you provided is invalid.");
      if (remoteName.Length == 0)
        throw new CertException(908, "The remote filename you provided is invalid.");
    }

    private void CheckLibrary() {
      base.ValidateServer();
      if (this.library.IH() == 0)
        throw new CertException(904, "No Library has been specified.");
    }

    public string GetLibrary() {
      return this.library.IW();
    }

    public void SetLibrary(string value) {
      this.library.IK(value);
    }

    public void CopyDocument(string documentName, string folder, string newName) {
      this.MoveOrCopy(documentName, folder, newName, true);
    }

    /// <summary>
    /// Looks the document up by file name and reads _dlc_DocId from its metadata. It fails with 909
    /// when the item or the ID is not found.
    /// </summary>
    public string GetDocumentId(string documentName) {
      TextBuilder basePath = new TextBuilder();
      TextBuilder query = new TextBuilder();
      TextBuilder metaInfo = new TextBuilder();
      TextBuilder line = new TextBuilder();
      this.documentId.NZ("");
      query.NZ("<Query><Where><Eq><FieldRef Name='LinkFilename'/><Value Type='Text'>");
      // The name is XML-escaped so that characters like "<" or "&" cannot break the CAML query.
      query.NW(SecurityElement.Escape(documentName));
      query.NW("</Value></Eq></Where></Query>");
      base.ResetState();
      this.BuildRequest("GetListItems", basePath);
      this.SetField("listName", this.GetListName());
      base.SetFieldRaw("query", query.NH());
      base.CallService(base.listsService.NH());
      basePath.NW("/listitems/rs:data");
      this.SetXPath(basePath.NH());
      // A zero item count skips the metadata read and goes straight to the 909 error.
      if (this.Q(base.GetValue("ItemCount"), "0") != 0) {
        basePath.NW("/z:row");
        this.SetXPath(basePath.NH());
        metaInfo.NZ(base.GetValue("ows_MetaInfo"));
        if (metaInfo.NJ() > 0) {
          LineReader reader = new LineReader();
          reader.Q(metaInfo.NH(), "\r\n");
          while (reader.Nl()) {
            line.NZ(reader.NJ());
            // Only the first line that starts with the ID field is used. A fixed 14-character
            // prefix is skipped before the value is stored.
            if (line.IT("_dlc_DocId")) {
              line.IN(14);
              this.documentId.Ir(line);
              break;
            }
          }
        }
      }
      if (this.documentId.NJ() == 0)
        throw new CertException(909, "Cannot retrieve the Document ID. Please make sure the Document ID Service has been properly configured.");
      return this.documentId.NH();
    }

    public void LoadVersions(string remoteName) {
      TextBuilder basePath = new TextBuilder();
      TextBuilder fileName = new TextBuilder();
      TextBuilder path = new TextBuilder();
      this.versions.Clear();
      base.ResetState();
      this.BuildRequest("GetVersions", basePath);
      fileName.NZ(this.GetAsciiLibraryName());
      // Adds the separator only when the library name does not already end with "/".
      if (!fileName.Ix("/"))
        fileName.NW("/");
      fileName.IB(remoteName);
      this.SetField("fileName", fileName.NH());
      base.CallService(base.versionsService.NH());
      basePath.NW("/results");
      this.SetXPath(basePath.NH());
      // Three of the counted child nodes are not treated as versions. With a count of 7, only
      // result[1] to result[4] are read.
      int count = this.GetXChildCount() - 3;
      for (int index = 0; index < count; ++index) {
        ListInfo version = new ListInfo();
        path.NZ(basePath.NH());
        path.NW("/result[");
        path.NJ(index + 1);
        path.NW("]");
        this.SetXPath(path.NH());
        // The ListInfo setters are used as slots for the version fields. RaiseVersion reads them
        // back in its own argument order, so both places must change together.
        version.SetDefaultViewUrl(base.GetValue("version"));
        version.SetModified(base.GetValue("url"));
        version.SetDescription(base.GetValue("createdBy"));
        version.SetTitle(base.GetValue("comments"));
        version.SetCreated(base.GetValue("created"));
        version.SetItemCount(this.ParseInt(base.GetValue("size")));
        this.versions.Add(version);
        this.RaiseVersion(version.GetTitle(), version.GetDescription(), version.GetCreated(), version.GetItemCount(), version.GetModified(), version.GetDefaultViewUrl());
      }
      this.Y();
    }

    public void RenameDocument(string documentName, string folder, string newName) {
      this.MoveOrCopy(documentName, folder, newName, false);
    }

    /// <summary>
    /// Both rename and copy go through move document; only the docopy flag differs. The document
    /// and new names must not be empty.
    /// </summary>
    private void MoveOrCopy(string documentName, string folder, string newName, bool copy) {
      this.CheckLibrary();
      TextBuilder oldUrl = new TextBuilder();
      TextBuilder newUrl = new TextBuilder();
      oldUrl.NZ(documentName);
      newUrl.NZ(newName);
      if (oldUrl.NJ() == 0)
        throw new CertException(908, "The document name you provided is invalid.");
      if (newUrl.NJ() == 0)
        throw new CertException(908, "The new document name you provided is invalid.");
      oldUrl.NZ(this.GetAsciiLibraryName());
      oldUrl.NW("/");
      oldUrl.IB(documentName);
      // With no folder, the target stays in the same library. A folder that is given is used as
      // the full prefix, without the library name.
      if (folder == null || folder.Length == 0)
        newUrl.NZ(this.GetAsciiLibraryName());
      else
        newUrl.NZ(folder);
      newUrl.NW("/");
      newUrl.IB(newName);
      this.request.NZ("method=move+document%3a5%2e0%2e2%2e6738&service_name=&oldUrl=");
      this.request.NW(oldUrl.NH());
      this.request.NW("&newUrl=");
      this.request.NW(newUrl.NH());
      this.request.NW("&url_list=[]&rename_option=findbacklinks&docopy=");
      this.request.NW(copy ? "true" : "false");
      this.request.NW("\n");
      this.requestBody.NZ(this.request.NH());
      this.PostRequest(this.requestBody, this.response);
      this.CheckResponse(this.response.NH());
    }

    /// <summary>
    /// Each known option is read when queried, otherwise stored. Unknown names are passed to the
    /// base class.
    /// </summary>
    protected internal override string GetConfig(IRequestOptions option) {
      if (option.P("RowLimit")) {
        if (option.m())
          return this.rowLimit.NH();
        this.rowLimit.NZ(option.u());
      }
      else if (option.P("RawEntry")) {
        if (option.m())
          return this.rawEntry.NH();
        this.rawEntry.NZ(option.u());
      }
      else if (option.P("Subfolder")) {
        if (option.m())
          return this.subfolder.NH();
        this.subfolder.NZ(option.u());
      }
      else if (option.P("DocMetaInfo")) {
        if (option.m())
          return this.docMetaInfo.NH();
        this.docMetaInfo.NZ(option.u());
      }
      else if (option.P("DocComment")) {
        if (option.m())
          return this.docComment.NH();
        this.docComment.NZ(option.u());
      }
      else if (option.P("PagingId")) {
        if (option.m())
          return this.pagingId.NH();
        this.pagingId.NZ(option.u());
      }
      else if (option.P("Scope")) {
        if (option.m())
          return this.scope.NH();
        this.scope.NZ(option.u());
      }
      else if (option.P("VersionURL")) {
        if (option.m())
          return this.versionUrl.NH();
        this.versionUrl.NZ(option.u());
      }
      else
        return base.GetConfig(option);
      return IConfigSource.kb;
    }

    public override void RaiseMessage(int code, string description) {
      base.RaiseMessage(code, description);
      if (this.events == null)
        return;
      this.events.FireConnected(code, description);
    }

    public override void RaiseWarning(int code, string description) {
      base.RaiseWarning(code, description);
      if (this.events == null)
        return;
      this.events.FireDisconnected(code, description);
    }

    public void RaiseDocument(string name, string fileRef, string created, string modified, string editor, string checkoutUser, string version, bool isFolder) {
      if (this.events == null)
        return;
      this.events.FireDocument(name, fileRef, created, modified, editor, checkoutUser, version, isFolder);
    }

    public override void RaiseProgress(int direction) {
      base.RaiseProgress(direction);
      if (this.events == null)
        return;
      this.events.FireEndTransfer(direction);
    }

    public override void RaiseError(int code, string description) {
      base.RaiseError(code, description);
      if (this.events == null)
        return;
      this.events.FireError(code, description);
    }

    public override void RaiseStatus(int direction) {
      base.RaiseStatus(direction);
      if (this.events == null)
        return;
      this.events.FireStartTransfer(direction);
    }

    public override void RaiseTransfer(int direction, long bytesTransferred, byte[] text) {
      // The percentage is derived per direction from the bytes transferred, then handed to
      // RaiseTransferData.
      this.RaiseTransferData(direction, bytesTransferred, this.ve[direction].NW(bytesTransferred), text);
    }

    public override void RaiseTransferData(int direction, long bytesTransferred, int percentDone, byte[] text) {
      base.RaiseTransferData(direction, bytesTransferred, percentDone, text);
      if (this.events == null)
        return;
      this.events.FireTransfer(direction, bytesTransferred, percentDone, text);
    }

    public override void FireSSLStatus(string message) {
      base.FireSSLStatus(message);
      if (this.events == null)
        return;
      this.events.FireSSLStatus(message);
    }

    public override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      base.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
      if (this.events == null)
        return;
      this.events.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
    }

    public void RaiseVersion(string comments, string createdBy, string created, long size, string url, string version) {
      if (this.events == null)
        return;
      this.events.FireVersion(comments, createdBy, created, size, url, version);
    }
  }
}
namespace CertStore {
  internal sealed class ConnectionState {


    private int statusCode;
    private TextBuilder userName = new TextBuilder();
    private TextBuilder serverUrl = new TextBuilder();
    private TextBuilder siteName = new TextBuilder();
    private TextBuilder documentPath = new TextBuilder();
    private TextBuilder authCookie = new TextBuilder();
    private TextBuilder referer = new TextBuilder();

    public ConnectionState() {
      this.statusCode = 0;
    }

    public string GetUserName() {
      return this.userName.NH();
    }

    public string GetServerUrl() {
      return this.serverUrl.NH();
    }

    public string GetSiteName() {
      return this.siteName.NH();
    }

    public string GetDocumentPath() {
      return this.documentPath.NH();
    }

    public string GetAuthCookie() {
      return this.authCookie.NH();
    }

    public string GetReferer() {
      return this.referer.NH();
    }

    public int GetStatusCode() {
      return this.statusCode;
    }

    public void SetUserName(string value) {
      this.userName.NZ(value);
    }

    public void SetServerUrl(string value) {
      this.serverUrl.NZ(value);
    }

    public void SetSiteName(string value) {
      this.siteName.NZ(value);
    }

    public void SetDocumentPath(string value) {
      this.documentPath.NZ(value);
    }

    public void SetAuthCookie(string value) {
      this.authCookie.NZ(value);
    }

    public void SetReferer(string value) {
      this.referer.NZ(value);
    }

    public void SetStatusCode(int value) {
      this.statusCode = value;
    }

    /// <summary>
    /// MemberwiseClone is shallow, so the copy shares the same TextBuilder instances. A change made
    /// through one object's setters can show up in the other.
    /// </summary>
    public object Duplicate() {
      return this.MemberwiseClone();
    }
  }
}
namespace CertStore {
  /// <summary>
  /// Three parallel lists addressed by one cursor. Rows must be added and removed through this
  /// class so the lists keep the same length.
  /// </summary>
  internal sealed class KeyedRowTable : System.ICloneable, System.IDisposable, IPropertyDescriber {


    private int position;
    private StringList keys = new StringList();
    private StringList values = new StringList();
    private StringList extras = new StringList();

    public KeyedRowTable() {
      this.position = 0;
    }

    public int GetRowCount() {
      return this.keys.NH();
    }

    public int GetPosition() {
      return this.position;
    }

    public string GetCurrentKey() {
      return this.keys.NW(this.position);
    }

    public string GetCurrentValue() {
      return this.values.NW(this.position);
    }

    public string GetCurrentExtra() {
      return this.extras.NW(this.position);
    }

    /// <summary>
    /// Applied to all three lists together, which keeps their lengths equal.
    /// </summary>
    public void RemoveRow(int count) {
      this.keys.Nl(count);
      this.values.Nl(count);
      this.extras.Nl(count);
    }

    public void SetPosition(int value) {
      this.position = value;
    }

    public void SetCurrentKey(string value) {
      this.keys.Q(this.position, value);
    }

    public void SetCurrentValue(string value) {
      this.values.Q(this.position, value);
    }

    public void SetCurrentExtra(string value) {
      this.extras.Q(this.position, value);
    }

    public void AppendRow() {
      // Grows all three lists by one row, then moves the cursor to that new last row. With 3 rows,
      // the cursor ends at index 3.
      this.RemoveRow(this.GetRowCount() + 1);
      this.position = this.GetRowCount() - 1;
    }

    /// <summary>
    /// The copy has key, value and extra lists of its own.
    /// </summary>
    public object Clone() {
      KeyedRowTable copy = (KeyedRowTable)this.MemberwiseClone();
      copy.keys = this.keys.Copy();
      copy.values = this.values.Copy();
      copy.extras = this.extras.Copy();
      return copy;
    }

    public void Dispose() {
    }

    public string[] GetDescriptiveProps() {
      return new string[0];
    }

    public bool GetShouldSerialize() {
      return false;
    }
  }
}
