/*
 * Drives a lists web service for one configured list. Each public operation resets state, requires
 * a list name, builds a named request from fields and calls the lists endpoint, then walks the
 * response by XPath. Rows from the response become KeyedRowTable entries in a shared items list,
 * which later NewItem, UpdateItem and DeleteItem calls send back as a batch. Results and errors
 * reach the caller through the owner's events, and a paging token carries over between
 * GetListItems calls. Settings without their own accessor are read and written through GetConfig,
 * and three small record classes hold names, labels and item details.
 */
using System.ComponentModel;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
namespace CertStore {
	/// <summary>
	/// Client for the lists web service: retrieves, adds, updates and deletes list items and their attachments.
	/// </summary>
	internal sealed class ListsClient : IConnectionSettings2 {
	
		//constructors
		public ListsClient(object sender, object control) : base(sender, control) { 
			// The owner is set only when the sender implements IItemEvents; otherwise every Raise
			// method below finds it null and fires nothing.
			if (sender is IItemEvents) owner = (IItemEvents) sender;
			// Reset sets the flag defaults, so construction must run it; a CertException it throws
			// is caught here, so the object is still created.
			try {Reset();} catch (CertException ex) {}
		}
	
		//methods
		public string GetRawRequest() {
			return rawRequest.GetText();
		}
		public void SetRawRequest(string value) {
			rawRequest.SetText(value);
		}
	
		/// <summary>
		/// Clears the text settings and the item list and restores the defaults: returned items on,
		/// unspecified fields included, moderation and recurrence expansion off.
		/// </summary>
		public void Reset() {
			rawRequest.SetText("");
			listName.SetText("");
			query.SetText("");
			listItemCollectionPositionNext.SetText("");
			scope.SetText("");
			rowLimit.SetText("");
			rawRow.SetText("");
			subFolder.SetText("");
			rawQueryOptions.SetText("");
			items.Clear();
			viewName.SetText("");
			returnItems = true;
			moderate = false;
			expandRecurrence = false;
			includeUnspecifiedFields = true;
			base.InitializeEndpoints();
		}
		/// <summary>
		/// Reads the local file, Base64-encodes its bytes and sends them with the bare file name to
		/// the item given by listItemID.
		/// </summary>
		public void AddAttachment(string listItemID, string filename) {
			TextBuilder request = new TextBuilder();
			TextBuilder filenameOnly = new TextBuilder();
			TextBuilder attachmentValue = new TextBuilder();
	
			base.ResetState();
			checkListNameIsSet();
			FileSource source = new FileSource(filename);
			// fileContent is encoded on the next line, so it is read only after LoadFile has run
			// for this filename.
			base.LoadFile(filename);
	
			attachmentValue.SetBase64(fileContent.GetBytes(), fileContent.Length());
			filenameOnly.SetText(filename);
			// Only '/' counts as a separator. For "docs/a/report.pdf" the last '/' is at index 6,
			// so RemoveFirst(7) leaves "report.pdf". A name with no '/' is sent unchanged.
			if (!(filenameOnly.LastIndexOf('/') < 0)) {
				filenameOnly.RemoveFirst(filenameOnly.LastIndexOf('/') + 1);
			} // if
	
			// BuildRequest fills request with the response root that the parsing methods below use
			// as an XPath prefix; here the response is not parsed.
			BuildRequest("AddAttachment", request);
			SetField("listName", listName.GetText());
			SetField("listItemID", listItemID);
			SetField("fileName", filenameOnly.GetText());
			SetField("attachment", attachmentValue.GetText());
			base.CallService(base.listsService.GetText());
		}
	
		/// <summary>
		/// Sends one "New" method for every entry already in items, so items must be filled before
		/// the call.
		/// </summary>
		public void NewItem() {
			base.ResetState();
			checkListNameIsSet();
			Update("New");
		}
	
		public void DeleteAttachment(string itemID, string fileURL) {
			TextBuilder request = new TextBuilder();
			base.ResetState();
			checkListNameIsSet();
	
			BuildRequest("DeleteAttachment", request);
			SetField("listName", listName.GetText());
			SetField("listItemID", itemID);
			SetField("url", fileURL);
			base.CallService(base.listsService.GetText());
		}
		public void DeleteItem() {
			base.ResetState();
			checkListNameIsSet();
			Update("Delete");
		}
		/// <summary>
		/// Lists the attachments of one item and fires the Attachment event once per URL found
		/// under the response's Attachments node.
		/// </summary>
		public void GetAttachments(string itemID) {
			TextBuilder request = new TextBuilder();
			TextBuilder p = new TextBuilder();
			base.ResetState();
			checkListNameIsSet();
	
			BuildRequest("GetAttachmentCollection", request);
			SetField("listName", listName.GetText());
			SetField("listItemID", itemID);
			base.CallService(base.listsService.GetText());
	
			p.SetText(request.GetText());
			p.Append("/Attachments");
	
			SetXPath(p.GetText());
			// XPath positions are 1-based, so child i is addressed as [i+1].
			int entryCount = GetXChildCount();
			for (int i = 0; i < entryCount; i++) {
				TextBuilder SegmentPath = new TextBuilder();
				TextBuilder url = new TextBuilder();
				SegmentPath.SetText(p.GetText());
				SegmentPath.Append("/[");
				SegmentPath.Append(i+1);
				SegmentPath.Append("]");
	
				SetXPath(SegmentPath.GetText());
				// The child text is passed through setTagValuePair, which URL-encodes only the
				// part after the last '/'.
				setTagValuePair(GetXText(), url);
	
				RaiseAttachment(url.GetText());
			} // for
			// Errors recorded during the calls are thrown only here, after every event has fired.
			ThrowPendingError();
		}
		/// <summary>
		/// Retrieves the items of the specified list.
		/// </summary>
		/// <remarks>
		/// The Item event fires once for each item returned.
		/// </remarks>
		public void GetListItems() {
			TextBuilder request = new TextBuilder();
			TextBuilder p = new TextBuilder();
			TextBuilder queryOptions = new TextBuilder();
			
			// Every call starts from a cleared state and fails with error 903 before any request
			// is built when no list name is set.
			base.ResetState();
			checkListNameIsSet();
	
			BuildRequest("GetListItems", request);
			SetField("listName", listName.GetText());
			SetField("viewName", viewName.GetText());
			SetFieldRaw("query", query.GetText());
			queryOptions.Append("<ViewFields>");
			// items are cleared only when no paging token is set, so a follow-up page call appends
			// its rows after the earlier ones and item indices keep counting up.
			if (listItemCollectionPositionNext.Length() == 0) {
				items.Clear();
			} // if
			LineReader specific = new LineReader();
			// includedFields is a comma-separated list; each token becomes one FieldRef element,
			// so "Title,Created" yields two FieldRefs.
			specific.Tokenize(includedFields.GetText(), ",");
			while(specific.HasMoreTokens())
			{
				queryOptions.Append("<FieldRef Name=\"");
				queryOptions.Append(specific.NextToken());
				queryOptions.Append("\" />");
			} // while
			
			queryOptions.Append("</ViewFields>");
			// A view name takes precedence: when one is set, the built ViewFields list is sent as
			// an empty value.
			SetFieldRaw("viewFields", viewName.Length() > 0 ? "" : queryOptions.GetText());
			SetField("rowLimit", rowLimit.GetText());
			TextBuilder queryOptions2 = new TextBuilder();
			queryOptions2.SetText("<QueryOptions>");
			// Raw query options replace everything the branch below would generate, including the
			// folder, recurrence, paging and scope elements.
			if (rawQueryOptions.Length() > 0) {
				queryOptions2.Append(rawQueryOptions.GetText());
			} else {
				if (subFolder.Length() > 0) {
					queryOptions2.Append("<Folder>");
					queryOptions2.AppendXmlEscaped(subFolder.GetText());
					queryOptions2.Append("</Folder>");
				} // if
				if (expandRecurrence) {
					queryOptions2.Append("<ExpandRecurrence>TRUE</ExpandRecurrence>");
				} // if
				// The paging token is sent once and then cleared, so a failed call does not repeat
				// it; the response sets it again on the line after the call.
				if (listItemCollectionPositionNext.Length() > 0) {
					queryOptions2.Append("<Paging ListItemCollectionPositionNext=\"");
					queryOptions2.AppendXmlEscaped(listItemCollectionPositionNext.GetText());
					queryOptions2.Append("\" />");
					listItemCollectionPositionNext.Clear();
				} // if
				if (scope.Length() > 0) {
					queryOptions2.Append("<ViewAttributes Scope=\"");
					queryOptions2.Append(scope.GetText());
					queryOptions2.Append("\" />");
				} // if
			} // if
			queryOptions2.Append("</QueryOptions>");
			SetFieldRaw("queryOptions", queryOptions2.GetText());
			SetField("webID", "");
			base.CallService(base.listsService.GetText());
	
			p.SetText(request.GetText());
			p.Append("/listitems/rs:data/");
	
			SetXPath(p.GetText());
			
			// The new token is read before the rows are walked, so GetNextPage already holds the
			// next page's position when the Item events fire.
			listItemCollectionPositionNext.SetText(GetValue("ListItemCollectionPositionNext"));
			int entryCount = GetXChildCount();
			for (int entryIndex = 0; entryIndex < entryCount; entryIndex++) {
				TextBuilder SegmentPath = new TextBuilder();
				SegmentPath.SetText(request.GetText());
				SegmentPath.Append("/listitems/rs:data/[");
				SegmentPath.Append(entryIndex + 1);
				SegmentPath.Append("]");
	
				SetXPath(SegmentPath.GetText());
				KeyedRowTable theEntry = new KeyedRowTable();
				this.items.Add(theEntry);
				// GetLast returns the entry just added, which is filled in place.
				KeyedRowTable listItem = (KeyedRowTable)items.GetLast();
	
				int metaDataFieldsCount = GetXAttrCount();
				for (int j = 0; j < metaDataFieldsCount; j++) {
					// Each attribute of the row is a field; ShouldUseField decides which are
					// stored. Stored keys keep their full attribute names.
					if (ShouldUseField(GetNodeName(j))) {
						listItem.AppendRow();
						listItem.SetCurrentKey(GetNodeName(j));
						listItem.SetCurrentValue(GetNodeValue(j));
					} //if shouldusefield
				} // for
	
				// The row's raw XML is readable through the RawEntry setting only while the Item
				// event runs; it is cleared right after.
				rawRow.SetText(GetXSubTree());
				// The index passed is the entry's position in items, which GetFieldValue accepts.
				RaiseItem(items.GetCount() - 1, GetValue("ows_ID"), GetValue("ows_Title"), GetValue("ows_Created"));
				rawRow.Clear();
			} // for
			ThrowPendingError();
		}
		/// <summary>
		/// Does a linear, case-insensitive search of the entry's keys and returns the first match,
		/// or an empty string when none matches. Keys are full attribute names, so "ows_Title"
		/// finds a value that "Title" does not.
		/// </summary>
		public string GetFieldValue(int idx, string name) {
			KeyedRowTable listItem = (KeyedRowTable)items.GetItem(idx);
			for (int i = 0; i < listItem.GetRowCount(); i++) {
				listItem.SetPosition(i);
				if (this.CompareIgnoreCase(listItem.GetCurrentKey(), name) == 0) {
					return listItem.GetCurrentValue();
				} //if
			} //for
			return "";
		}
	
		public void UpdateItem() {
			base.ResetState();
			checkListNameIsSet();
			Update("Update");
		}
	
		/// <summary>
		/// Uploads the file to the specified remote file.
		/// </summary>
		/// <param name="remoteFile">The filename to use once it has been uploaded.</param>
		public void UploadFile(string remoteFile) {
			// An upload needs either the raw request text, used as the local path, or a download
			// stream set on the base class; the stream takes precedence.
			bool tmp = (rawRequest.GetLength() != 0) || (base.downloadStream != null);
	
			if (!tmp) {
				throw new CertException(908, "The local filename you provided is invalid.");
			}
	
			tmp = remoteFile.Length != 0;
			if (!tmp) {
				throw new CertException(908, "The remote filename you provided is invalid.");
			}
	
			// Resets the request, applies redirects and credentials, and sets the local file only
			// when no stream is set, before pointing the request at remoteFile and performing it.
			base.ResetRequest();
			SetFollowRedirects(1);
			base.ApplyUsername(base.GetUsername());
			base.ApplyPassword(base.GetPassword());
			tmp = base.downloadStream != null;
			if (!tmp) {
				this.SetLocalFile(GetRawRequest());
			}
	
			base.ApplyServerUrl(remoteFile);
			base.PerformAction(1);
		}
	
		/// <summary>
		/// Splits the text at its last '/', keeps the prefix including the slash and appends the
		/// URL-encoded last segment. For "site/docs/report.pdf" the prefix is "site/docs/" and only
		/// "report.pdf" is encoded. With no '/', the index is -1, the prefix is empty and the whole
		/// text is encoded.
		/// </summary>
		private void setTagValuePair(string _tag, TextBuilder value) {
			TextBuilder TagName = new TextBuilder();
			TagName.SetText(_tag);
			value.SetText(_tag);
			int tagLen = TagName.LastIndexOf("/");
			TagName.RemoveFirst(tagLen+1);
			value.KeepRange(0, tagLen+1);
			value.AppendUrlEncoded(TagName.GetText());
		}
		private void checkListNameIsSet() {
			if (listName.Length() == 0) {
				throw new CertException(903, "No ListName has been specified.");
			}
		}
		
		/// <summary>
		/// Builds one Batch with a Method per entry in items. Method IDs are zero-based entry
		/// indexes, and OnError="Continue" lets the server process the remaining methods when one
		/// fails.
		/// </summary>
		private void Update(string updateMethod) {
			TextBuilder Request = new TextBuilder();
			Request.SetText("<Batch OnError=\"Continue\"");
			if (subFolder.Length() > 0) {
				Request.Append(" RootFolder=\"");
				Request.AppendXmlEscaped(subFolder.GetText());
				Request.Append("\"");
			}
			Request.Append(">");
			for (int methodCount = 0; methodCount < items.GetCount(); methodCount++) {	
				Request.Append("<Method ID=\"");
				Request.Append(methodCount);
				Request.Append("\" Cmd=\"");
				// With moderation on, every method in the batch uses Cmd="Moderate" whatever
				// updateMethod was passed.
				if (moderate) {
					Request.Append("Moderate");
				} else {
					Request.Append(updateMethod);
				}
				Request.Append("\">");
	
			KeyedRowTable thisEntry = (KeyedRowTable)items.GetItem(methodCount);
			for (int fieldCount = 0; fieldCount < thisEntry.GetRowCount(); fieldCount++) {
				thisEntry.SetPosition(fieldCount);
				// A row that carries extra text is appended as raw XML in place of a Field
				// element; otherwise the key is encoded as an XML name and the value is escaped.
				if (this.LengthOf(thisEntry.GetCurrentExtra()) == 0) {
					TextBuilder itemName = new TextBuilder();
					TextBuilder itemName2 = new TextBuilder();
					itemName.SetText(thisEntry.GetCurrentKey());
					EncodeXmlName(itemName, itemName2);
					Request.Append("<Field Name=\"");
					Request.Append(itemName2.GetText());
					Request.Append("\">");
					Request.AppendXmlEscaped(thisEntry.GetCurrentValue());
					Request.Append("</Field>");	
				} else {
					Request.Append(thisEntry.GetCurrentExtra());
				} //if
			} //for
			Request.Append("</Method>");
			} //for
			Request.Append("</Batch>");
			TextBuilder result = new TextBuilder();
			TextBuilder resultPath = new TextBuilder();
	
			BuildRequest("UpdateListItems", result);
			SetField("listName", listName.GetText());
			SetFieldRaw("updates", Request.GetText());
			base.CallService(base.listsService.GetText());
			// SOAP faults are checked before the results are parsed.
			base.CheckSoapErrors("UpdateListItems", "");
			// When results are requested, items is replaced by the rows the server returns. A
			// result without a z:row adds nothing, so items can end up shorter than the batch that
			// was sent, and no field filtering is applied here.
			if (returnItems) {
				resultPath.SetText(result.GetText());
				resultPath.Append("/Results/");
				SetXPath(resultPath.GetText());
				items.Clear();
				int itemsCount = GetXChildCount();
				for (int methodCount = 0; methodCount < itemsCount; methodCount++) {
	
					resultPath.SetText(result.GetText());
					resultPath.Append("/Results/[");
					resultPath.Append(methodCount + 1);
					resultPath.Append("]/z:row");
					if (HasXPath(resultPath.GetText())) {
					SetXPath(resultPath.GetText());
					KeyedRowTable theEntry = new KeyedRowTable();
					items.Add(theEntry);
					KeyedRowTable listItem = (KeyedRowTable)items.GetLast();
					int metaDataFieldsCount = GetXAttrCount();
					for (int j = 0; j < metaDataFieldsCount; j++) {
						listItem.AppendRow();
						listItem.SetCurrentKey(GetNodeName(j));
						listItem.SetCurrentValue(GetNodeValue(j));
					} // for
	
					rawRow.SetText(GetXSubTree());
					RaiseItem(items.GetCount() - 1, GetValue("ows_ID"), GetValue("ows_Title"), GetValue("ows_Created"));
					rawRow.Clear();
					}
				} // for
			} //if
			ThrowPendingError();
		}
		/// <summary>
		/// Decides whether a response attribute is kept. Every field passes when unspecified fields
		/// are included or no field list is set. Otherwise both sides are trimmed and stripped of
		/// "ows_" and compared without case, so the list "Title, ows_Created" keeps "ows_Title" and
		/// "ows_Created".
		/// </summary>
		private bool ShouldUseField(string theField) {
			if (includeUnspecifiedFields) {
				return true;
			} //if this is set then we skip all the rest
	
			if(includedFields.Length() == 0) { //no specific fields are being queried
				return true;
			} else {
				TextBuilder result = new TextBuilder();
				result.SetText(theField);
				result.Trim();
				if (result.StartsWith("ows_")) {
					result.RemoveFirst(4);
				}
				LineReader specific = new LineReader();
				specific.Tokenize(includedFields.GetText(), ",");
				while(specific.HasMoreTokens())
				{
					TextBuilder spec = new TextBuilder();
					spec.SetText(specific.NextToken());
					spec.Trim();
					if (spec.StartsWith("ows_")) {
						spec.RemoveFirst(4);
					}
					if (this.CompareIgnoreCase(spec.GetText(), result.GetText()) == 0) {
						return true;
					} //if
				} // while
			} // if
	
			return false;
		}
		/// <summary>
		/// Returns the client's own list, which later operations clear and refill.
		/// </summary>
		public ObjectList GetItems() {
			return this.items;
		}
		public string GetListName() {
			return this.listName.GetText();
		}
		/// <summary>
		/// Holds the paging token from the last GetListItems response; an empty value makes the
		/// next call start a fresh result set.
		/// </summary>
		public string GetNextPage() {
			return this.listItemCollectionPositionNext.GetText();
		}
		public string GetQuery() {
			return this.query.GetText();
		}
		public void SetListName(string _lists_name) {
			this.listName.SetText(_lists_name);
		}
		public void SetNextPage(string _lists_listItemCollectionPositionNext) {
			this.listItemCollectionPositionNext.SetText(_lists_listItemCollectionPositionNext);
		}
		public void SetQuery(string _lists_query) {
			this.query.SetText(_lists_query);
		}
	
		//events
		/// <param name="Attachment">The URL of an attachment of the item.</param>
		public void RaiseAttachment(string Attachment) {
			if (owner != null) {
				owner.FireAttachment(Attachment);
			}
		}
		/// <summary>
		/// Fires for each list item returned.
		/// </summary>
		/// <param name="ItemIndex">The index of the current entry.</param>
		/// <param name="ID">The item's ID.</param>
		/// <param name="Title">The item's title.</param>
		/// <param name="Created">The item's 'Created' field.</param>
		public void RaiseItem(int ItemIndex, string ID, string Title, string Created) {
			if (owner != null) {
				owner.FireItem(ItemIndex, ID, Title, Created);
			}
		}
	
		/// <summary>
		/// Fires when an error occurs.
		/// </summary>
		/// <param name="ErrorCode">Flag indicating the type last error that occurred.</param>
		/// <param name="Description">Text describing the error that occurred.</param>
		public override void RaiseError(int ErrorCode, string Description) {
			// The base class handles the error before the owner is notified.
			base.RaiseError(ErrorCode, Description);
			if (owner != null) {
				owner.FireError(ErrorCode, Description);
			}
		}
		public override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			// The accept array is passed through, so a value the handler writes into it is seen by
			// the caller.
			if (owner != null) owner.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
		}
		public override void FireSSLStatus(string message) {
			if (owner != null) owner.FireSSLStatus(message);
		}
	
		/// <summary>
		/// Handles the list-specific settings. A get returns the current value, with flags shown as
		/// "True" or "False". A set stores the value and returns IConfigSource.Empty, and any other
		/// option name goes to the base class.
		/// </summary>
		protected internal override string GetConfig(IRequestOptions option) {
			if (option.Matches("RowLimit")) {
				if (option.IsGet()) {
					return rowLimit.GetText();
				}
				else {
					rowLimit.SetText(option.GetValue());
				}
			}
			else if (option.Matches("RawEntry")) {
				if (option.IsGet()) {
					return rawRow.GetText();
				}
				else {
					rawRow.SetText(option.GetValue());
				}
			}
			else if (option.Matches("Subfolder")) {
				if (option.IsGet()) {
					return subFolder.GetText();
				}
				else {
					subFolder.SetText(option.GetValue());
				}
			}
			else if (option.Matches("ExpandRecurrence")) {
				if (option.IsGet()) {
					return "" + expandRecurrence;
				}
				else {
					expandRecurrence = option.GetBool();
				}
			}
			else if (option.Matches("IncludeUnspecifiedFields")) {
				if (option.IsGet()) {
					return "" + includeUnspecifiedFields;
				}
				else {
					includeUnspecifiedFields = option.GetBool();
				}
			}
			else if (option.Matches("Scope")) {
				if (option.IsGet()) {
					return scope.GetText();
				}
				else {
					scope.SetText(option.GetValue());
				}
			}
			else if (option.Matches("QueryOptions")) {
				if (option.IsGet()) {
					return rawQueryOptions.GetText();
				}
				else {
					rawQueryOptions.SetText(option.GetValue());
				}
			}
			else if (option.Matches("ViewId")) {
				if (option.IsGet()) {
					return viewName.GetText();
				}
				else {
					viewName.SetText(option.GetValue());
				}
			}
			else if (option.Matches("ReturnItems")) {
				if (option.IsGet()) {
					return "" + returnItems;
				}
				else {
					returnItems = option.GetBool();
				}
			}
			else if (option.Matches("Moderate")) {
				if (option.IsGet()) {
					return "" + moderate;
				}
				else {
					moderate = option.GetBool();
				}
			}
			
			else {
				return base.GetConfig(option); //else leave it to the base class to handle
			}
			
			return IConfigSource.Empty;
		}
	
		//fields
		private bool returnItems;
		/// <summary>
		/// When true, Update sends every method as Moderate.
		/// </summary>
		private bool moderate;
		private bool expandRecurrence;
		/// <summary>
		/// Defaults to true, which turns ShouldUseField filtering off.
		/// </summary>
		private bool includeUnspecifiedFields;
		/// <summary>
		/// One KeyedRowTable per list item, filled by GetListItems or Update and sent back by
		/// Update.
		/// </summary>
		private ObjectList items = new ObjectList();
		private IItemEvents owner = null;
		private TextBuilder listName = new TextBuilder();
		private TextBuilder query = new TextBuilder();
		/// <summary>
		/// Paging token shared between GetListItems, GetNextPage and SetNextPage.
		/// </summary>
		private TextBuilder listItemCollectionPositionNext = new TextBuilder();
		private TextBuilder scope = new TextBuilder();
		private TextBuilder rawRow = new TextBuilder();
		private TextBuilder rowLimit = new TextBuilder();
		private TextBuilder subFolder = new TextBuilder();
		private TextBuilder rawQueryOptions = new TextBuilder();
		/// <summary>
		/// Its text is used by UploadFile as the local file path.
		/// </summary>
		private LibraryInfo rawRequest = new LibraryInfo();
		private TextBuilder viewName = new TextBuilder();
	}
	/// <summary>
	/// A single name/value pair.
	/// </summary>
	internal sealed class ParameterPair {
	
		//constructors
		public ParameterPair() { 
		}
	
		//methods
		public string GetName() {
			return this.name.GetText();
		}
		public string GetValue() {
			return this.value.GetText();
		}
		public void SetName(string _itemEntry_name) {
			this.name.SetText(_itemEntry_name);
		}
		public void SetValue(string _itemEntry_value) {
			this.value.SetText(_itemEntry_value);
		}
		public object Clone() {
			// The name and value builders are copied, so changing the clone does not change the
			// original.
			ParameterPair copy = (ParameterPair)MemberwiseClone();
			copy.name = name.Copy();
			copy.value = value.Copy();
			return copy;
		}
	
		//fields
		private TextBuilder name = new TextBuilder();
		private TextBuilder value = new TextBuilder();
	}
	/// <summary>
	/// A label with an index.
	/// </summary>
	internal sealed class CountedValue {
	
		//constructors
		public CountedValue() {
			index = 0;
		}
	
		//methods
		public string GetLabel() {
			return this.label.GetText();
		}
		public int GetIndex() {
			return index;
		}
		public void SetLabel(string _lists_methodName) {
			this.label.SetText(_lists_methodName);
		}
		public void SetIndex(int _lists_methodID) {
			index = _lists_methodID;
		}
		public object Clone() {
			// The label builder is copied, so the clone's label changes independently of the
			// original.
			CountedValue copy = (CountedValue)MemberwiseClone();
			copy.label = label.Copy();
			return copy;
		}
	
		//fields
		private TextBuilder label = new TextBuilder();
		private int index;
	}
	
	/// <summary>
	/// Information about a single list entry.
	/// </summary>
	internal sealed class ListItemRecord {
	
		//constructors
		public ListItemRecord() { 
			size = 0;
			isFolder = false;
		}
	
		//methods
		public string GetItemId() {
			return this.itemId.GetText();
		}
		public string GetUrl() {
			return this.url.GetText();
		}
	
		public string GetTitle() {
			return this.title.GetText();
		}
		public string GetCreated() {
			return this.created.GetText();
		}
		public string GetOwner() {
			return this.owner.GetText();
		}
		public long GetSize() {
			return size;
		}
		public bool IsFolder() {
			return isFolder;
		}
		public void SetItemId(string _listItem_itemId) {
			this.itemId.SetText(_listItem_itemId);
		}
		public void SetUrl(string _listItem_url) {
			this.url.SetText(_listItem_url);
		}
		public void SetTitle(string _listItem_title) {
			this.title.SetText(_listItem_title);
		}
		public void SetCreated(string _listItem_value) {
			this.created.SetText(_listItem_value);
		}
		public void SetOwner(string _listItem_value) {
			this.owner.SetText(_listItem_value);
		}
		public void SetSize(long _listItem_size) {
			size = _listItem_size;
		}
		public void SetIsFolder(bool _listItem_isFolder) {
			isFolder = _listItem_isFolder;
		}
		public object Clone() {
			return MemberwiseClone();
		}
	
		//fields
		private TextBuilder itemId = new TextBuilder();
		private TextBuilder url = new TextBuilder();
		private TextBuilder title = new TextBuilder();
		private TextBuilder owner = new TextBuilder();
		private TextBuilder created = new TextBuilder();
		private long size;
		private bool isFolder;
	}
}
