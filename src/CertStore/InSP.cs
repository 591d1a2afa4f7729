/*
 * Drives a remote document library through two channels: form-encoded RPC posts for putting,
 * checking in or out, deleting, moving, copying and creating folders, and lists-service calls
 * whose XML replies are walked by XPath for listing items, versions and document IDs. Every public
 * operation first calls CheckLibrary, then builds its request into shared text buffers and sends
 * it. RPC calls go through PostRequest and CheckResponse, which turns any "msg=" line in the reply
 * into an exception. Results and transfer activity are forwarded to an optional event sink.
 * ConnectionState holds connection strings and a status code, and KeyedRowTable keeps three
 * parallel string lists addressed through one cursor.
 */
using System;
using System.Security;
namespace CertStore {
  /// <summary>
  /// Most operations reuse the same request and response buffers, so an instance handles one
  /// operation at a time, and the library must be set before any call that runs CheckLibrary.
  /// </summary>
  internal sealed class DocumentLibraryClient : IConnectionSettings2 {
    /// <summary>
    /// Set only by PutDocument and cleared by the next PostRequest, so a local file is attached to
    /// that one put request and to no other.
    /// </summary>
    private bool pendingUpload;
    /// <summary>
    /// Stays null unless the owner implements ITransferEvents; every Raise and Fire override checks
    /// for null before forwarding.
    /// </summary>
    private ITransferEvents events = null;
    private LibraryInfo library = new LibraryInfo();
    /// <summary>
    /// Holds the XML subtree of the row LoadItems is reporting, so it can be read through the
    /// "RawEntry" option during the document event; it is cleared after each row.
    /// </summary>
    private TextBuilder rawEntry = new TextBuilder();
    private TextBuilder subfolder = new TextBuilder();
    /// <summary>
    /// Paging marker. LoadItems reads it to request the next page and overwrites it with the marker
    /// from the reply, leaving it empty after the last page.
    /// </summary>
    private TextBuilder pagingId = new TextBuilder();
    private TextBuilder scope = new TextBuilder();
    private TextBuilder docMetaInfo = new TextBuilder();
    private TextBuilder docComment = new TextBuilder();
    private TextBuilder rowLimit = new TextBuilder();
    /// <summary>
    /// Filled by LoadVersions and returned as this same list by GetVersionList, so a later
    /// LoadVersions call clears what an earlier caller was given.
    /// </summary>
    private ObjectList versions = new ObjectList();
    private TextBuilder response = new TextBuilder();
    private TextBuilder requestBody = new TextBuilder();
    private TextBuilder request = new TextBuilder();
    private TextBuilder documentId = new TextBuilder();
    private TextBuilder localFile = new TextBuilder();
    /// <summary>
    /// When set, UploadDocument fetches this URL in place of the library path, and the value is
    /// then cleared after that one use.
    /// </summary>
    private TextBuilder versionUrl = new TextBuilder();
    /// <summary>
    /// The owner becomes the event sink only if it implements ITransferEvents. A CertException
    /// thrown by the initial Reset is swallowed, so construction goes ahead even when endpoint
    /// setup fails.
    /// </summary>
    public DocumentLibraryClient(object owner, object context) : base(owner, context) {
      if (owner is ITransferEvents)
        events = (ITransferEvents) owner;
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
      return this.localFile.GetText();
    }

    private string GetListName() {
      return library.GetText();
    }

    /// <summary>
    /// Copies the library name character by character, keeping only characters with a code of 128
    /// or less. For example, "Docs" with an accented letter in the middle loses that letter. The
    /// result is used as the path prefix in every RPC and version request.
    /// </summary>
    private string GetAsciiLibraryName() {
      string result = "";
      string name = library.GetText();
      RequestBuilder cursor = new RequestBuilder(name);
      for (int index = 0; index < cursor.Length(); ++index) {
        char c = CertUtil.CharAt(cursor, index);
        if (c <= 128)
          result = string.Concat(result, c);
      }
      return result;
    }

    public void SetRemoteFilename(string value) {
      this.localFile.SetText(value);
    }

    /// <summary>
    /// Clears the library, file names, paging, scope, versions and request buffers. It leaves row
    /// limit, meta info, comment and version URL unchanged.
    /// </summary>
    public void Reset() {
      this.localFile.SetText("");
      this.documentId.SetText("");
      library.SetText("");
      rawEntry.SetText("");
      this.subfolder.SetText("");
      pagingId.SetText("");
      scope.SetText("");
      versions.Clear();
      response.SetText("");
      requestBody.SetText("");
      request.SetText("");
      pendingUpload = false;
      // Endpoint setup runs after the fields are cleared, and any CertException from it reaches
      // the caller (the constructor alone swallows it).
      base.InitializeEndpoints();
    }

    /// <summary>
    /// Scans the RPC reply for "msg=" and throws error 909 carrying the text up to the next
    /// newline. A reply where "msg=" is missing, or sits at index 0, counts as success.
    /// </summary>
    private void CheckResponse(string text) {
      TextBuilder buffer = new TextBuilder();
      buffer.Append(text);
      int start = buffer.IndexOf("msg=");
      if (start <= 0)
        return;
      // For "status=1\nmsg=locked\n", start is 9 and the range 13 to 19 keeps "locked".
      buffer.KeepRange(start + 4, buffer.IndexOf('\n', start));
      throw new CertException(909, buffer.GetText());
    }

    /// <summary>
    /// Sends one RPC post and stores the raw reply bytes in result. Credentials are applied after
    /// ResetRequest so the reset does not erase them.
    /// </summary>
    private void PostRequest(TextBuilder body, TextBuilder result) {
      base.ResetRequest();
      this.SetFollowRedirects(1);
      base.ApplyUsername(base.GetUsername());
      base.ApplyPassword(base.GetPassword());
      this.SetContentType("application/x-vermeer-urlencoded");
      this.SetExtraHeaders("X-Vermeer-Content-Type: application/x-vermeer-urlencoded");
      this.SetTransferredDataLimit(0L);
      // Cookies are fetched at most once per empty cookie buffer. If fetching still leaves them
      // empty, the post is refused before anything is sent.
      if (base.useCookies) {
        if (this.cookies.Length() == 0)
          base.AcquireCookies();
        if (this.cookies.Length() == 0)
          throw new CertException(909, "Failed to get security cookies of SPOnline.");
        IRequestOptions options = new IRequestOptions("HttpCookies=" + this.cookies.GetText());
        this.GetConfig(options);
      }
      // A file is attached only for a put requested by PutDocument, only when a local file name is
      // set and no upload stream is in use.
      if (this.localFile.Length() > 0 && uploadStream == null && this.pendingUpload)
        this.SetAttachedFile(this.GetRemoteFilename());
      this.pendingUpload = false;
      this.SetUploadData(body.GetBytes());
      // A configured site URL takes precedence. Otherwise the RPC path is appended to the server
      // URL directly, so that URL must end with "/".
      if (siteUrl.Length() > 0) {
        base.ApplyServerUrl(siteUrl.GetText());
        this.PerformAction(2);
      }
      else {
        TextBuilder url = new TextBuilder();
        url.SetText(serverUrl.GetText());
        url.Append("_vti_bin/_vti_aut/author.dll");
        base.ApplyServerUrl(url.GetText());
        this.PerformAction(2);
      }
      // Whatever data the transfer collected becomes the reply that callers pass to CheckResponse.
      result.SetBytes(this.GetTransferredData());
    }

    /// <summary>
    /// Uploads the local file under remoteName, or under the local file's last path segment when
    /// remoteName is empty. Meta info and comment come from the DocMetaInfo and DocComment options,
    /// and an existing document is overwritten.
    /// </summary>
    public void PutDocument(string remoteName) {
      TextBuilder name = new TextBuilder();
      name.SetText(remoteName);
      this.CheckLibrary();
      // For "C:\docs\a.txt" the backslash at index 7 outranks the missing slash, so the first 8
      // characters go and "a.txt" is left. For "x/y\z" the later separator wins, leaving "z".
      if (name.Length() == 0) {
        name.SetText(this.GetRemoteFilename());
        int backslash = name.LastIndexOf('\\');
        int slash = name.LastIndexOf('/');
        if (backslash != -1 && backslash > slash)
          name.RemoveFirst(backslash + 1);
        else if (slash != -1)
          name.RemoveFirst(slash + 1);
      }
      // Checked after the name is derived, so an empty remoteName is accepted as long as the local
      // path ends in a file name.
      this.ValidateFilenames(this.GetRemoteFilename(), name.GetText());
      this.pendingUpload = true;
      // Library name and file name are URL-encoded separately, so the "/" between them stays a
      // literal path separator.
      this.request.SetText("method=put+document%3a5%2e0%2e2%2e6738&service_name=&document=[document_name=");
      this.request.AppendUrlEncoded(this.GetAsciiLibraryName());
      this.request.Append("/");
      this.request.AppendUrlEncoded(name.GetText());
      this.request.Append(";meta_info=[");
      this.request.AppendUrlEncoded(this.docMetaInfo.GetText());
      this.request.Append("]]&put_option=overwrite&comment=");
      this.request.AppendUrlEncoded(this.docComment.GetText());
      this.request.Append("&keep_checked_out=false\n");
      this.requestBody.SetText(this.request.GetText());
      this.PostRequest(this.requestBody, this.response);
      this.CheckResponse(this.response.GetText());
    }

    /// <summary>
    /// Creates folder under the library root and marks it browsable and scriptable through its meta
    /// info. An empty folder name is rejected before any request is built.
    /// </summary>
    public void CreateFolder(string folder) {
      this.CheckLibrary();
      if (this.LengthOf(folder) <= 0)
        throw new CertException(903, "The folder name you provided was invalid.");
      this.request.Clear();
      this.request.Append("method=create+url-directories%3a5%2e0%2e2%2e6738&urldirs=[[url=");
      this.request.AppendUrlEncoded(this.GetAsciiLibraryName());
      this.request.Append("/");
      this.request.AppendUrlEncoded(folder);
      this.request.Append(";meta_info=[vti_isbrowsable;BR|true;");
      this.request.Append("vti_isscriptable;BR|true]]]");
      this.requestBody.SetText(this.request.GetText());
      this.PostRequest(this.requestBody, this.response);
      this.CheckResponse(this.response.GetText());
    }

    /// <summary>
    /// When a local file is set, the document is uploaded first with PutDocument and then checked
    /// in, all under the same remoteName.
    /// </summary>
    public void CheckInDocument(string remoteName, string comment) {
      this.CheckLibrary();
      if (remoteName == null || remoteName.Length == 0)
        throw new CertException(908, "The remote filename you provided is invalid.");
      // If PutDocument throws, for example through CheckResponse, the check-in request is never
      // sent.
      if (this.localFile.Length() != 0)
        this.PutDocument(remoteName);
      this.request.SetText("method=checkin+document%3a5%2e0%2e2%2e6738&document_name=");
      this.request.AppendUrlEncoded(this.GetAsciiLibraryName());
      this.request.Append("/");
      this.request.AppendUrlEncoded(remoteName);
      this.request.Append("&comment=");
      this.request.AppendUrlEncoded(comment);
      this.request.Append("&keep_checked_out=false\n");
      this.PostRequest(this.request, this.response);
      this.CheckResponse(this.response.GetText());
    }

    /// <summary>
    /// Sends a checkout for library/remoteName. Unlike the neighbouring methods it does not reject
    /// an empty name before sending.
    /// </summary>
    public void CheckOutDocument(string remoteName) {
      this.CheckLibrary();
      this.request.SetText("method=checkout+document%3a5%2e0%2e2%2e6738&document_name=");
      this.request.AppendUrlEncoded(this.GetAsciiLibraryName());
      this.request.Append("/");
      this.request.AppendUrlEncoded(remoteName);
      this.PostRequest(this.request, this.response);
      this.CheckResponse(this.response.GetText());
    }

    /// <summary>
    /// Releases a checkout without keeping changes. An empty name is rejected before sending.
    /// </summary>
    public void UndoCheckOut(string remoteName) {
      this.CheckLibrary();
      if (remoteName.Length == 0)
        throw new CertException(908, "The remote filename you provided is invalid.");
      this.request.SetText("method=uncheckout+document%3a5%2e0%2e2%2e6738&rlsshortterm=false&document_name=");
      this.request.AppendUrlEncoded(this.GetAsciiLibraryName());
      this.request.Append("/");
      this.request.AppendUrlEncoded(remoteName);
      this.PostRequest(this.request, this.response);
      this.CheckResponse(this.response.GetText());
    }

    /// <summary>
    /// The url_list is built with this single library-relative path.
    /// </summary>
    public void DeleteDocument(string remoteName) {
      this.CheckLibrary();
      if (remoteName.Length == 0)
        throw new CertException(908, "The remote filename you provided is invalid.");
      this.request.SetText("method=remove+documents%3a5%2e0%2e2%2e6738&url_list=[");
      this.request.AppendUrlEncoded(this.GetAsciiLibraryName());
      this.request.Append("/");
      this.request.AppendUrlEncoded(remoteName);
      this.request.Append("]");
      this.PostRequest(this.request, this.response);
      this.CheckResponse(this.response.GetText());
    }

    /// <summary>
    /// Transfers the library document to the local file or stream, using the versionUrl instead of
    /// the library path when one is set. Either a local file name or a download stream must be
    /// present.
    /// </summary>
    public void UploadDocument(string remoteName) {
      this.CheckLibrary();
      // A download stream replaces the local file, so SetLocalFile is skipped when a stream is
      // present.
      if (this.localFile.Length() == 0 && this.downloadStream == null)
        throw new CertException(908, "The local filename you provided is invalid.");
      if (remoteName.Length == 0)
        throw new CertException(908, "The remote filename you provided is invalid.");
      base.ResetRequest();
      this.SetFollowRedirects(1);
      base.ApplyUsername(base.GetUsername());
      base.ApplyPassword(base.GetPassword());
      if (this.downloadStream == null)
        this.SetLocalFile(this.GetRemoteFilename());
      // The library and file names are encoded and appended directly to the server URL, which
      // therefore has to end with "/".
      if (this.versionUrl.Length() == 0) {
        this.request.SetText(this.serverUrl.GetText());
        this.request.AppendUrlEncoded(this.GetAsciiLibraryName());
        this.request.Append("/");
        this.request.AppendUrlEncoded(remoteName);
      }
      else
        this.request.CopyFrom(this.versionUrl);
      base.ApplyServerUrl(this.request.GetText());
      this.PerformAction(1);
      // The version URL is cleared only after PerformAction returns, so a thrown transfer leaves
      // it set for the next call.
      if (this.versionUrl.Length() <= 0)
        return;
      this.versionUrl.Clear();
    }

    /// <summary>
    /// Lists one page of library items and raises a document event for each row. The row limit,
    /// subfolder, paging marker and scope options shape the query, and the marker from the reply is
    /// saved for the next call.
    /// </summary>
    public void LoadItems() {
      TextBuilder basePath = new TextBuilder();
      TextBuilder path = new TextBuilder();
      TextBuilder options = new TextBuilder();
      base.ResetState();
      this.CheckLibrary();
      this.BuildRequest("GetListItems", basePath);
      this.SetField("listName", this.GetListName());
      this.SetField("viewName", "");
      // Rows are ordered by ID, the same field the p_ID paging marker is built on.
      base.SetFieldRaw("query", "<Query><OrderBy><FieldRef Name=\"ID\" /></OrderBy></Query>");
      TextBuilder viewFields = new TextBuilder();
      viewFields.SetText("<ViewFields><FieldRef Name=\"LinkFilename\" />");
      viewFields.Append("<FieldRef Name=\"FileRef\" /><FieldRef Name=\"Created_x0020_Date\" />");
      viewFields.Append("<FieldRef Name=\"Last_x0020_Modified\" /><FieldRef Name=\"Editor\" />");
      viewFields.Append("<FieldRef Name=\"CheckoutUser\" /><FieldRef Name=\"owshiddenversion\" />");
      viewFields.Append("<FieldRef Name=\"FSObjType\" /></ViewFields>");
      base.SetFieldRaw("viewFields", viewFields.GetText());
      this.SetField("rowLimit", this.rowLimit.GetText());
      options.SetText("<QueryOptions>");
      // Each query option is added only when its text is non-empty, so with nothing set the
      // element is just an empty QueryOptions pair.
      if (this.subfolder.Length() > 0) {
        options.Append("<Folder>");
        options.Append(this.subfolder.GetText());
        options.Append("</Folder>");
      }
      if (this.pagingId.Length() > 0) {
        options.Append("<Paging ListItemCollectionPositionNext=\"Paged=TRUE&amp;p_ID=");
        options.Append(this.pagingId.GetText());
        options.Append("\" />");
      }
      if (this.scope.Length() > 0) {
        options.Append("<ViewAttributes Scope=\"");
        options.Append(this.scope.GetText());
        options.Append("\" />");
      }
      options.Append("</QueryOptions>");
      base.SetFieldRaw("queryOptions", options.GetText());
      this.SetField("webID", "");
      base.CallService(base.listsService.GetText());
      path.SetText(basePath.GetText());
      path.Append("/listitems/rs:data/");
      this.SetXPath(path.GetText());
      TextBuilder position = new TextBuilder();
      // Cleared before the reply is read, so a reply without a next-page marker leaves paging
      // empty and signals the last page.
      this.pagingId.Clear();
      position.SetText(base.GetValue("ListItemCollectionPositionNext"));
      if (position.IndexOf("Paged=TRUE") > -1) {
        // For "Paged=TRUE&p_ID=42&x=1", start lands on "4" and end on the next "&", keeping "42".
        // With no trailing "&", the text runs to the end.
        int start = position.IndexOf("p_ID=") + 5;
        int end = position.IndexOf("&", start);
        position.KeepRange(start, end > 0 ? end : position.Length());
        this.pagingId.SetText(position.GetText());
      }
      // Rows are addressed by 1-based XPath index, so item 0 of the loop reads element [1].
      int count = this.GetXChildCount();
      for (int index = 0; index < count; ++index) {
        path.SetText(basePath.GetText());
        path.Append("/listitems/rs:data/[");
        path.Append(index + 1);
        path.Append("]");
        this.SetXPath(path.GetText());
        this.rawEntry.SetText(this.GetXSubTree());
        TextBuilder name = new TextBuilder();
        TextBuilder fileRef = new TextBuilder();
        TextBuilder created = new TextBuilder();
        TextBuilder modified = new TextBuilder();
        TextBuilder editor = new TextBuilder();
        TextBuilder checkoutUser = new TextBuilder();
        TextBuilder version = new TextBuilder();
        TextBuilder objectType = new TextBuilder();
        // When LinkFilename is empty, NameOrTitle is used as the name instead.
        this.ReadField("ows_LinkFilename", name);
        if (name.Length() == 0)
          this.ReadField("ows_NameOrTitle", name);
        this.ReadField("ows_FileRef", fileRef);
        this.ReadField("ows_Created_x0020_Date", created);
        this.ReadField("ows_Last_x0020_Modified", modified);
        this.ReadField("ows_Editor", editor);
        this.ReadField("ows_CheckoutUser", checkoutUser);
        this.ReadField("ows_owshiddenversion", version);
        this.ReadField("ows_FSObjType", objectType);
        // A row counts as a folder only when FSObjType reads "1", compared without regard to case.
        this.RaiseDocument(name.GetText(), fileRef.GetText(), created.GetText(), modified.GetText(), editor.GetText(), checkoutUser.GetText(), version.GetText(), this.CompareIgnoreCase(objectType.GetText(), "1") == 0);
        // The raw entry is cleared once its event returns, so it is readable only during the event
        // for its own row.
        this.rawEntry.Clear();
      }
      // Runs only after the loop, so every row event has been raised first.
      this.ThrowPendingError();
    }

    /// <summary>
    /// Moves a document within the library using the edit put option. Both names are URL-encoded
    /// and neither is checked for being empty.
    /// </summary>
    public void MoveDocument(string oldName, string newName) {
      this.CheckLibrary();
      this.request.Clear();
      this.request.Append("method=move+document%3a5%2e0%2e2%2e6738&service_name=/&oldUrl=");
      this.request.AppendUrlEncoded(this.GetAsciiLibraryName());
      this.request.Append("/");
      this.request.AppendUrlEncoded(oldName);
      this.request.Append("&newUrl=");
      this.request.AppendUrlEncoded(this.GetAsciiLibraryName());
      this.request.Append("/");
      this.request.AppendUrlEncoded(newName);
      this.request.Append("&url_list=[]&rename_option=findbacklinks&put_option=edit");
      this.requestBody.SetText(this.request.GetText());
      this.PostRequest(this.requestBody, this.response);
      this.CheckResponse(this.response.GetText());
    }

    /// <summary>
    /// Reads the attribute and keeps only what follows the first ";#". For example,
    /// "12;#Report.docx" becomes "Report.docx", "5;#" becomes empty, and a value with no separator
    /// is left unchanged.
    /// </summary>
    private void ReadField(string field, TextBuilder value) {
      TextBuilder separator = new TextBuilder();
      value.SetText(base.GetValue(field));
      separator.SetText(";#");
      int position = value.IndexOf(separator.GetText());
      if (position < 0)
        return;
      if (position + separator.Length() == value.Length())
        value.Clear();
      else
        value.RemoveFirst(position + separator.Length());
    }

    /// <summary>
    /// An upload stream stands in for a missing local file name, but the remote name must always be
    /// non-empty.
    /// </summary>
    private void ValidateFilenames(string localName, string remoteName) {
      if (localName.Length == 0 && uploadStream == null)
        throw new CertException(908, "The local filename you provided is invalid.");
      if (remoteName.Length == 0)
        throw new CertException(908, "The remote filename you provided is invalid.");
    }

    /// <summary>
    /// Checks the server settings first, then requires a library name (error 904). Every operation
    /// that touches the library calls this first.
    /// </summary>
    private void CheckLibrary() {
      base.ValidateServer();
      if (this.library.GetLength() == 0)
        throw new CertException(904, "No Library has been specified.");
    }

    public string GetLibrary() {
      return this.library.GetText();
    }

    public void SetLibrary(string value) {
      this.library.SetText(value);
    }

    /// <summary>
    /// Copies documentName into folder, or into the library root when folder is empty, under
    /// newName.
    /// </summary>
    public void CopyDocument(string documentName, string folder, string newName) {
      this.MoveOrCopy(documentName, folder, newName, true);
    }

    /// <summary>
    /// Looks up the item whose LinkFilename equals documentName and pulls the document ID out of
    /// its meta info. Error 909 is thrown when no item matches or no ID line is present.
    /// </summary>
    public string GetDocumentId(string documentName) {
      TextBuilder basePath = new TextBuilder();
      TextBuilder query = new TextBuilder();
      TextBuilder metaInfo = new TextBuilder();
      TextBuilder line = new TextBuilder();
      this.documentId.SetText("");
      query.SetText("<Query><Where><Eq><FieldRef Name='LinkFilename'/><Value Type='Text'>");
      // The name is XML-escaped so characters such as "<" or "&" stay text inside the query
      // instead of ending the element.
      query.Append(SecurityElement.Escape(documentName));
      query.Append("</Value></Eq></Where></Query>");
      base.ResetState();
      this.BuildRequest("GetListItems", basePath);
      this.SetField("listName", this.GetListName());
      base.SetFieldRaw("query", query.GetText());
      base.CallService(base.listsService.GetText());
      basePath.Append("/listitems/rs:data");
      this.SetXPath(basePath.GetText());
      // Only when the item count is not "0" is the first z:row read.
      if (this.CompareIgnoreCase(base.GetValue("ItemCount"), "0") != 0) {
        basePath.Append("/z:row");
        this.SetXPath(basePath.GetText());
        metaInfo.SetText(base.GetValue("ows_MetaInfo"));
        if (metaInfo.Length() > 0) {
          LineReader reader = new LineReader();
          reader.Tokenize(metaInfo.GetText(), "\r\n");
          while (reader.HasMoreTokens()) {
            line.SetText(reader.NextToken());
            if (line.StartsWith("_dlc_DocId")) {
              // Drops the first 14 characters, the 10-character "_dlc_DocId" key and the four
              // after it, and keeps the rest as the ID. Only the first matching line is used.
              line.RemoveFirst(14);
              this.documentId.CopyFrom(line);
              break;
            }
          }
        }
      }
      if (this.documentId.Length() == 0)
        throw new CertException(909, "Cannot retrieve the Document ID. Please make sure the Document ID Service has been properly configured.");
      return this.documentId.GetText();
    }

    /// <summary>
    /// Fetches version history for remoteName, replacing the versions list and raising one version
    /// event per result element.
    /// </summary>
    public void LoadVersions(string remoteName) {
      TextBuilder basePath = new TextBuilder();
      TextBuilder fileName = new TextBuilder();
      TextBuilder path = new TextBuilder();
      this.versions.Clear();
      base.ResetState();
      this.BuildRequest("GetVersions", basePath);
      // A "/" is added only when the name lacks one, so "Docs" and "Docs/" both yield "Docs/" plus
      // the encoded file name.
      fileName.SetText(this.GetAsciiLibraryName());
      if (!fileName.EndsWith("/"))
        fileName.Append("/");
      fileName.AppendUrlEncoded(remoteName);
      this.SetField("fileName", fileName.GetText());
      base.CallService(base.versionsService.GetText());
      basePath.Append("/results");
      this.SetXPath(basePath.GetText());
      // The loop reads three fewer result elements than the node has children.
      int count = this.GetXChildCount() - 3;
      for (int index = 0; index < count; ++index) {
        ListInfo version = new ListInfo();
        path.SetText(basePath.GetText());
        path.Append("/result[");
        path.Append(index + 1);
        path.Append("]");
        this.SetXPath(path.GetText());
        // ListInfo setters hold the version attributes, and RaiseVersion reads them back through
        // the matching getters, so each event argument receives its own attribute.
        version.SetDefaultViewUrl(base.GetValue("version"));
        version.SetModified(base.GetValue("url"));
        version.SetDescription(base.GetValue("createdBy"));
        version.SetTitle(base.GetValue("comments"));
        version.SetCreated(base.GetValue("created"));
        version.SetItemCount(this.ParseInt(base.GetValue("size")));
        this.versions.Add(version);
        this.RaiseVersion(version.GetTitle(), version.GetDescription(), version.GetCreated(), version.GetItemCount(), version.GetModified(), version.GetDefaultViewUrl());
      }
      this.ThrowPendingError();
    }

    /// <summary>
    /// Moves documentName to folder, or to the library root, under newName without keeping the
    /// original.
    /// </summary>
    public void RenameDocument(string documentName, string folder, string newName) {
      this.MoveOrCopy(documentName, folder, newName, false);
    }

    /// <summary>
    /// Both names are validated before anything else, then rebuilt as library-relative URL-encoded
    /// paths. The copy flag picks docopy=true or false.
    /// </summary>
    private void MoveOrCopy(string documentName, string folder, string newName, bool copy) {
      this.CheckLibrary();
      TextBuilder oldUrl = new TextBuilder();
      TextBuilder newUrl = new TextBuilder();
      oldUrl.SetText(documentName);
      newUrl.SetText(newName);
      if (oldUrl.Length() == 0)
        throw new CertException(908, "The document name you provided is invalid.");
      if (newUrl.Length() == 0)
        throw new CertException(908, "The new document name you provided is invalid.");
      // The buffers used for the emptiness checks are overwritten here with the full paths.
      oldUrl.SetText(this.GetAsciiLibraryName());
      oldUrl.Append("/");
      oldUrl.AppendUrlEncoded(documentName);
      // A given folder is used verbatim, neither encoded nor prefixed with the library, so it has
      // to be a ready-made path.
      if (folder == null || folder.Length == 0)
        newUrl.SetText(this.GetAsciiLibraryName());
      else
        newUrl.SetText(folder);
      newUrl.Append("/");
      newUrl.AppendUrlEncoded(newName);
      this.request.SetText("method=move+document%3a5%2e0%2e2%2e6738&service_name=&oldUrl=");
      this.request.Append(oldUrl.GetText());
      this.request.Append("&newUrl=");
      this.request.Append(newUrl.GetText());
      this.request.Append("&url_list=[]&rename_option=findbacklinks&docopy=");
      this.request.Append(copy ? "true" : "false");
      this.request.Append("\n");
      this.requestBody.SetText(this.request.GetText());
      this.PostRequest(this.requestBody, this.response);
      this.CheckResponse(this.response.GetText());
    }

    /// <summary>
    /// Each named option returns its value on a get and stores the new value on a set. A set then
    /// returns the empty config value, and unknown names are passed to the base class.
    /// </summary>
    protected internal override string GetConfig(IRequestOptions option) {
      if (option.Matches("RowLimit")) {
        if (option.IsGet())
          return this.rowLimit.GetText();
        this.rowLimit.SetText(option.GetValue());
      }
      else if (option.Matches("RawEntry")) {
        if (option.IsGet())
          return this.rawEntry.GetText();
        this.rawEntry.SetText(option.GetValue());
      }
      else if (option.Matches("Subfolder")) {
        if (option.IsGet())
          return this.subfolder.GetText();
        this.subfolder.SetText(option.GetValue());
      }
      else if (option.Matches("DocMetaInfo")) {
        if (option.IsGet())
          return this.docMetaInfo.GetText();
        this.docMetaInfo.SetText(option.GetValue());
      }
      else if (option.Matches("DocComment")) {
        if (option.IsGet())
          return this.docComment.GetText();
        this.docComment.SetText(option.GetValue());
      }
      else if (option.Matches("PagingId")) {
        if (option.IsGet())
          return this.pagingId.GetText();
        this.pagingId.SetText(option.GetValue());
      }
      else if (option.Matches("Scope")) {
        if (option.IsGet())
          return this.scope.GetText();
        this.scope.SetText(option.GetValue());
      }
      else if (option.Matches("VersionURL")) {
        if (option.IsGet())
          return this.versionUrl.GetText();
        this.versionUrl.SetText(option.GetValue());
      }
      else
        return base.GetConfig(option);
      return IConfigSource.Empty;
    }

    /// <summary>
    /// This override and those below call the base handler first, then repeat the event on the sink
    /// if there is one. Here, messages go out as connected events.
    /// </summary>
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

    /// <summary>
    /// Sends one listed item to the sink, doing nothing when the owner is not a sink.
    /// </summary>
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
      this.RaiseTransferData(direction, bytesTransferred, this.transferProgress[direction].GetPercentDone(bytesTransferred), text);
    }

    /// <summary>
    /// Calls the base handler, then passes the same direction, byte count, percentage and data on
    /// to the sink.
    /// </summary>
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

    /// <summary>
    /// The same accept array goes to both handlers, so a value the base handler writes into it is
    /// visible to the sink, and the sink's own change is the one left at the end.
    /// </summary>
    public override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      base.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
      if (this.events == null)
        return;
      this.events.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
    }

    /// <summary>
    /// Arguments are forwarded in the order the sink expects, with comments first and the version
    /// label last.
    /// </summary>
    public void RaiseVersion(string comments, string createdBy, string created, long size, string url, string version) {
      if (this.events == null)
        return;
      this.events.FireVersion(comments, createdBy, created, size, url, version);
    }
  }
}
namespace CertStore {
  /// <summary>
  /// Plain holder for connection strings and a status code that starts at zero. Every accessor
  /// reads or replaces a single field.
  /// </summary>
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
      return this.userName.GetText();
    }

    public string GetServerUrl() {
      return this.serverUrl.GetText();
    }

    public string GetSiteName() {
      return this.siteName.GetText();
    }

    public string GetDocumentPath() {
      return this.documentPath.GetText();
    }

    public string GetAuthCookie() {
      return this.authCookie.GetText();
    }

    public string GetReferer() {
      return this.referer.GetText();
    }

    public int GetStatusCode() {
      return this.statusCode;
    }

    public void SetUserName(string value) {
      this.userName.SetText(value);
    }

    public void SetServerUrl(string value) {
      this.serverUrl.SetText(value);
    }

    public void SetSiteName(string value) {
      this.siteName.SetText(value);
    }

    public void SetDocumentPath(string value) {
      this.documentPath.SetText(value);
    }

    public void SetAuthCookie(string value) {
      this.authCookie.SetText(value);
    }

    public void SetReferer(string value) {
      this.referer.SetText(value);
    }

    public void SetStatusCode(int value) {
      this.statusCode = value;
    }

    /// <summary>
    /// The copy is shallow, so it shares the original's text buffers. A Set call on either object
    /// changes the text both objects see, while the status code is copied by value.
    /// </summary>
    public object Duplicate() {
      return this.MemberwiseClone();
    }
  }
}
namespace CertStore {
  /// <summary>
  /// Keeps three string lists of equal length as rows of key, value and extra, read and written
  /// through a single cursor position.
  /// </summary>
  internal sealed class KeyedRowTable : System.ICloneable, System.IDisposable, IPropertyDescriber {


    /// <summary>
    /// Never range-checked here or moved when the row count changes, so the caller has to keep it
    /// inside the rows.
    /// </summary>
    private int position;
    private StringList keys = new StringList();
    private StringList values = new StringList();
    private StringList extras = new StringList();

    public KeyedRowTable() {
      this.position = 0;
    }

    public int GetRowCount() {
      return this.keys.GetCount();
    }

    public int GetPosition() {
      return this.position;
    }

    public string GetCurrentKey() {
      return this.keys.GetItem(this.position);
    }

    public string GetCurrentValue() {
      return this.values.GetItem(this.position);
    }

    public string GetCurrentExtra() {
      return this.extras.GetItem(this.position);
    }

    /// <summary>
    /// Sets all three lists to count entries, growing or shrinking them together so the rows stay
    /// aligned.
    /// </summary>
    public void RemoveRow(int count) {
      this.keys.SetSize(count);
      this.values.SetSize(count);
      this.extras.SetSize(count);
    }

    public void SetPosition(int value) {
      this.position = value;
    }

    public void SetCurrentKey(string value) {
      this.keys.SetItem(this.position, value);
    }

    public void SetCurrentValue(string value) {
      this.values.SetItem(this.position, value);
    }

    public void SetCurrentExtra(string value) {
      this.extras.SetItem(this.position, value);
    }

    /// <summary>
    /// Grows each list by one and points the cursor at the new row. With 3 rows, the lists reach 4
    /// and the position becomes 3.
    /// </summary>
    public void AppendRow() {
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

    /// <summary>
    /// Holds no resources that need releasing, so this does nothing.
    /// </summary>
    public void Dispose() {
    }

    /// <summary>
    /// Describes no properties and is never serialized.
    /// </summary>
    public string[] GetDescriptiveProps() {
      return new string[0];
    }

    public bool GetShouldSerialize() {
      return false;
    }
  }
}
