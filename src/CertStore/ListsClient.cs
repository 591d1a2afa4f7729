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
			if (sender is IItemEvents) owner = (IItemEvents) sender;
			try {Reset();} catch (CertException ex) {}
		}
	
		//methods
		public string GetRawRequest() {
			return rawRequest.IW();
		}
		public void SetRawRequest(string value) {
			rawRequest.IK(value);
		}
	
		public void Reset() {
			rawRequest.IK("");
			listName.NZ("");
			query.NZ("");
			listItemCollectionPositionNext.NZ("");
			scope.NZ("");
			rowLimit.NZ("");
			rawRow.NZ("");
			subFolder.NZ("");
			rawQueryOptions.NZ("");
			items.Clear();
			viewName.NZ("");
			returnItems = true;
			moderate = false;
			expandRecurrence = false;
			includeUnspecifiedFields = true;
			base.InitializeEndpoints();
		}
		public void AddAttachment(string listItemID, string filename) {
			TextBuilder request = new TextBuilder();
			TextBuilder filenameOnly = new TextBuilder();
			TextBuilder attachmentValue = new TextBuilder();
	
			base.ResetState();
			checkListNameIsSet();
			FileSource source = new FileSource(filename);
			base.LoadFile(filename);
	
			attachmentValue.K(fileContent.NW(), fileContent.NJ());
			filenameOnly.NZ(filename);
			if (!(filenameOnly.Ia('/') < 0)) {
				filenameOnly.IN(filenameOnly.Ia('/') + 1);
			} // if
	
			BuildRequest("AddAttachment", request);
			SetField("listName", listName.NH());
			SetField("listItemID", listItemID);
			SetField("fileName", filenameOnly.NH());
			SetField("attachment", attachmentValue.NH());
			base.CallService(base.listsService.NH());
		}
	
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
			SetField("listName", listName.NH());
			SetField("listItemID", itemID);
			SetField("url", fileURL);
			base.CallService(base.listsService.NH());
		}
		public void DeleteItem() {
			base.ResetState();
			checkListNameIsSet();
			Update("Delete");
		}
		public void GetAttachments(string itemID) {
			TextBuilder request = new TextBuilder();
			TextBuilder p = new TextBuilder();
			base.ResetState();
			checkListNameIsSet();
	
			BuildRequest("GetAttachmentCollection", request);
			SetField("listName", listName.NH());
			SetField("listItemID", itemID);
			base.CallService(base.listsService.NH());
	
			p.NZ(request.NH());
			p.NW("/Attachments");
	
			SetXPath(p.NH());
			int entryCount = GetXChildCount();
			for (int i = 0; i < entryCount; i++) {
				TextBuilder SegmentPath = new TextBuilder();
				TextBuilder url = new TextBuilder();
				SegmentPath.NZ(p.NH());
				SegmentPath.NW("/[");
				SegmentPath.NJ(i+1);
				SegmentPath.NW("]");
	
				SetXPath(SegmentPath.NH());
				setTagValuePair(GetXText(), url);
	
				RaiseAttachment(url.NH());
			} // for
			Y();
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
			
			base.ResetState();
			checkListNameIsSet();
	
			BuildRequest("GetListItems", request);
			SetField("listName", listName.NH());
			SetField("viewName", viewName.NH());
			SetFieldRaw("query", query.NH());
			queryOptions.NW("<ViewFields>");
			if (listItemCollectionPositionNext.NJ() == 0) {
				items.Clear();
			} // if
			LineReader specific = new LineReader();
			specific.Q(includedFields.NH(), ",");
			while(specific.Nl())
			{
				queryOptions.NW("<FieldRef Name=\"");
				queryOptions.NW(specific.NJ());
				queryOptions.NW("\" />");
			} // while
			
			queryOptions.NW("</ViewFields>");
			SetFieldRaw("viewFields", viewName.NJ() > 0 ? "" : queryOptions.NH());
			SetField("rowLimit", rowLimit.NH());
			TextBuilder queryOptions2 = new TextBuilder();
			queryOptions2.NZ("<QueryOptions>");
			if (rawQueryOptions.NJ() > 0) {
				queryOptions2.NW(rawQueryOptions.NH());
			} else {
				if (subFolder.NJ() > 0) {
					queryOptions2.NW("<Folder>");
					queryOptions2.IP(subFolder.NH());
					queryOptions2.NW("</Folder>");
				} // if
				if (expandRecurrence) {
					queryOptions2.NW("<ExpandRecurrence>TRUE</ExpandRecurrence>");
				} // if
				if (listItemCollectionPositionNext.NJ() > 0) {
					queryOptions2.NW("<Paging ListItemCollectionPositionNext=\"");
					queryOptions2.IP(listItemCollectionPositionNext.NH());
					queryOptions2.NW("\" />");
					listItemCollectionPositionNext.Nl();
				} // if
				if (scope.NJ() > 0) {
					queryOptions2.NW("<ViewAttributes Scope=\"");
					queryOptions2.NW(scope.NH());
					queryOptions2.NW("\" />");
				} // if
			} // if
			queryOptions2.NW("</QueryOptions>");
			SetFieldRaw("queryOptions", queryOptions2.NH());
			SetField("webID", "");
			base.CallService(base.listsService.NH());
	
			p.NZ(request.NH());
			p.NW("/listitems/rs:data/");
	
			SetXPath(p.NH());
			
			listItemCollectionPositionNext.NZ(GetValue("ListItemCollectionPositionNext"));
			int entryCount = GetXChildCount();
			for (int entryIndex = 0; entryIndex < entryCount; entryIndex++) {
				TextBuilder SegmentPath = new TextBuilder();
				SegmentPath.NZ(request.NH());
				SegmentPath.NW("/listitems/rs:data/[");
				SegmentPath.NJ(entryIndex + 1);
				SegmentPath.NW("]");
	
				SetXPath(SegmentPath.NH());
				KeyedRowTable theEntry = new KeyedRowTable();
				this.items.Add(theEntry);
				KeyedRowTable listItem = (KeyedRowTable)items.Q();
	
				int metaDataFieldsCount = GetXAttrCount();
				for (int j = 0; j < metaDataFieldsCount; j++) {
					if (ShouldUseField(GetNodeName(j))) {
						listItem.AppendRow();
						listItem.SetCurrentKey(GetNodeName(j));
						listItem.SetCurrentValue(GetNodeValue(j));
					} //if shouldusefield
				} // for
	
				rawRow.NZ(GetXSubTree());
				RaiseItem(items.d() - 1, GetValue("ows_ID"), GetValue("ows_Title"), GetValue("ows_Created"));
				rawRow.Nl();
			} // for
			Y();
		}
		public string GetFieldValue(int idx, string name) {
			KeyedRowTable listItem = (KeyedRowTable)items.o(idx);
			for (int i = 0; i < listItem.GetRowCount(); i++) {
				listItem.SetPosition(i);
				if (this.Q(listItem.GetCurrentKey(), name) == 0) {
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
			bool tmp = (rawRequest.IH() != 0) || (base.e != null);
	
			if (!tmp) {
				throw new CertException(908, "The local filename you provided is invalid.");
			}
	
			tmp = remoteFile.Length != 0;
			if (!tmp) {
				throw new CertException(908, "The remote filename you provided is invalid.");
			}
	
			base.ResetRequest();
			SetFollowRedirects(1);
			base.ApplyUsername(base.GetUsername());
			base.ApplyPassword(base.GetPassword());
			tmp = base.e != null;
			if (!tmp) {
				this.Nl(GetRawRequest());
			}
	
			base.ApplyServerUrl(remoteFile);
			base.PerformAction(1);
		}
	
		private void setTagValuePair(string _tag, TextBuilder value) {
			TextBuilder TagName = new TextBuilder();
			TagName.NZ(_tag);
			value.NZ(_tag);
			int tagLen = TagName.IG("/");
			TagName.IN(tagLen+1);
			value.u(0, tagLen+1);
			value.IB(TagName.NH());
		}
		private void checkListNameIsSet() {
			if (listName.NJ() == 0) {
				throw new CertException(903, "No ListName has been specified.");
			}
		}
		
		private void Update(string updateMethod) {
			TextBuilder Request = new TextBuilder();
			Request.NZ("<Batch OnError=\"Continue\"");
			if (subFolder.NJ() > 0) {
				Request.NW(" RootFolder=\"");
				Request.IP(subFolder.NH());
				Request.NW("\"");
			}
			Request.NW(">");
			for (int methodCount = 0; methodCount < items.d(); methodCount++) {	
				Request.NW("<Method ID=\"");
				Request.NJ(methodCount);
				Request.NW("\" Cmd=\"");
				if (moderate) {
					Request.NW("Moderate");
				} else {
					Request.NW(updateMethod);
				}
				Request.NW("\">");
	
			KeyedRowTable thisEntry = (KeyedRowTable)items.o(methodCount);
			for (int fieldCount = 0; fieldCount < thisEntry.GetRowCount(); fieldCount++) {
				thisEntry.SetPosition(fieldCount);
				if (this.NJ(thisEntry.GetCurrentExtra()) == 0) {
					TextBuilder itemName = new TextBuilder();
					TextBuilder itemName2 = new TextBuilder();
					itemName.NZ(thisEntry.GetCurrentKey());
					EncodeXmlName(itemName, itemName2);
					Request.NW("<Field Name=\"");
					Request.NW(itemName2.NH());
					Request.NW("\">");
					Request.IP(thisEntry.GetCurrentValue());
					Request.NW("</Field>");	
				} else {
					Request.NW(thisEntry.GetCurrentExtra());
				} //if
			} //for
			Request.NW("</Method>");
			} //for
			Request.NW("</Batch>");
			TextBuilder result = new TextBuilder();
			TextBuilder resultPath = new TextBuilder();
	
			BuildRequest("UpdateListItems", result);
			SetField("listName", listName.NH());
			SetFieldRaw("updates", Request.NH());
			base.CallService(base.listsService.NH());
			base.CheckSoapErrors("UpdateListItems", "");
			if (returnItems) {
				resultPath.NZ(result.NH());
				resultPath.NW("/Results/");
				SetXPath(resultPath.NH());
				items.Clear();
				int itemsCount = GetXChildCount();
				for (int methodCount = 0; methodCount < itemsCount; methodCount++) {
	
					resultPath.NZ(result.NH());
					resultPath.NW("/Results/[");
					resultPath.NJ(methodCount + 1);
					resultPath.NW("]/z:row");
					if (HasXPath(resultPath.NH())) {
					SetXPath(resultPath.NH());
					KeyedRowTable theEntry = new KeyedRowTable();
					items.Add(theEntry);
					KeyedRowTable listItem = (KeyedRowTable)items.Q();
					int metaDataFieldsCount = GetXAttrCount();
					for (int j = 0; j < metaDataFieldsCount; j++) {
						listItem.AppendRow();
						listItem.SetCurrentKey(GetNodeName(j));
						listItem.SetCurrentValue(GetNodeValue(j));
					} // for
	
					rawRow.NZ(GetXSubTree());
					RaiseItem(items.d() - 1, GetValue("ows_ID"), GetValue("ows_Title"), GetValue("ows_Created"));
					rawRow.Nl();
					}
				} // for
			} //if
			Y();
		}
		private bool ShouldUseField(string theField) {
			if (includeUnspecifiedFields) {
				return true;
			} //if this is set then we skip all the rest
	
			if(includedFields.NJ() == 0) { //no specific fields are being queried
				return true;
			} else {
				TextBuilder result = new TextBuilder();
				result.NZ(theField);
				result.NS();
				if (result.IT("ows_")) {
					result.IN(4);
				}
				LineReader specific = new LineReader();
				specific.Q(includedFields.NH(), ",");
				while(specific.Nl())
				{
					TextBuilder spec = new TextBuilder();
					spec.NZ(specific.NJ());
					spec.NS();
					if (spec.IT("ows_")) {
						spec.IN(4);
					}
					if (this.Q(spec.NH(), result.NH()) == 0) {
						return true;
					} //if
				} // while
			} // if
	
			return false;
		}
		public ObjectList GetItems() {
			return this.items;
		}
		public string GetListName() {
			return this.listName.NH();
		}
		public string GetNextPage() {
			return this.listItemCollectionPositionNext.NH();
		}
		public string GetQuery() {
			return this.query.NH();
		}
		public void SetListName(string _lists_name) {
			this.listName.NZ(_lists_name);
		}
		public void SetNextPage(string _lists_listItemCollectionPositionNext) {
			this.listItemCollectionPositionNext.NZ(_lists_listItemCollectionPositionNext);
		}
		public void SetQuery(string _lists_query) {
			this.query.NZ(_lists_query);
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
			base.RaiseError(ErrorCode, Description);
			if (owner != null) {
				owner.FireError(ErrorCode, Description);
			}
		}
		public override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (owner != null) owner.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
		}
		public override void FireSSLStatus(string message) {
			if (owner != null) owner.FireSSLStatus(message);
		}
	
		protected internal override string GetConfig(IRequestOptions V) {
			if (V.P("RowLimit")) {
				if (V.m()) {
					return rowLimit.NH();
				}
				else {
					rowLimit.NZ(V.u());
				}
			}
			else if (V.P("RawEntry")) {
				if (V.m()) {
					return rawRow.NH();
				}
				else {
					rawRow.NZ(V.u());
				}
			}
			else if (V.P("Subfolder")) {
				if (V.m()) {
					return subFolder.NH();
				}
				else {
					subFolder.NZ(V.u());
				}
			}
			else if (V.P("ExpandRecurrence")) {
				if (V.m()) {
					return "" + expandRecurrence;
				}
				else {
					expandRecurrence = V.P();
				}
			}
			else if (V.P("IncludeUnspecifiedFields")) {
				if (V.m()) {
					return "" + includeUnspecifiedFields;
				}
				else {
					includeUnspecifiedFields = V.P();
				}
			}
			else if (V.P("Scope")) {
				if (V.m()) {
					return scope.NH();
				}
				else {
					scope.NZ(V.u());
				}
			}
			else if (V.P("QueryOptions")) {
				if (V.m()) {
					return rawQueryOptions.NH();
				}
				else {
					rawQueryOptions.NZ(V.u());
				}
			}
			else if (V.P("ViewId")) {
				if (V.m()) {
					return viewName.NH();
				}
				else {
					viewName.NZ(V.u());
				}
			}
			else if (V.P("ReturnItems")) {
				if (V.m()) {
					return "" + returnItems;
				}
				else {
					returnItems = V.P();
				}
			}
			else if (V.P("Moderate")) {
				if (V.m()) {
					return "" + moderate;
				}
				else {
					moderate = V.P();
				}
			}
			
			else {
				return base.GetConfig(V); //else leave it to the base class to handle
			}
			
			return IConfigSource.kb;
		}
	
		//fields
		private bool returnItems;
		private bool moderate;
		private bool expandRecurrence;
		private bool includeUnspecifiedFields;
		private ObjectList items = new ObjectList();
		private IItemEvents owner = null;
		private TextBuilder listName = new TextBuilder();
		private TextBuilder query = new TextBuilder();
		private TextBuilder listItemCollectionPositionNext = new TextBuilder();
		private TextBuilder scope = new TextBuilder();
		private TextBuilder rawRow = new TextBuilder();
		private TextBuilder rowLimit = new TextBuilder();
		private TextBuilder subFolder = new TextBuilder();
		private TextBuilder rawQueryOptions = new TextBuilder();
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
			return this.name.NH();
		}
		public string GetValue() {
			return this.value.NH();
		}
		public void SetName(string _itemEntry_name) {
			this.name.NZ(_itemEntry_name);
		}
		public void SetValue(string _itemEntry_value) {
			this.value.NZ(_itemEntry_value);
		}
		public object Clone() {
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
			return this.label.NH();
		}
		public int GetIndex() {
			return index;
		}
		public void SetLabel(string _lists_methodName) {
			this.label.NZ(_lists_methodName);
		}
		public void SetIndex(int _lists_methodID) {
			index = _lists_methodID;
		}
		public object Clone() {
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
			return this.itemId.NH();
		}
		public string GetUrl() {
			return this.url.NH();
		}
	
		public string GetTitle() {
			return this.title.NH();
		}
		public string GetCreated() {
			return this.created.NH();
		}
		public string GetOwner() {
			return this.owner.NH();
		}
		public long GetSize() {
			return size;
		}
		public bool IsFolder() {
			return isFolder;
		}
		public void SetItemId(string _listItem_itemId) {
			this.itemId.NZ(_listItem_itemId);
		}
		public void SetUrl(string _listItem_url) {
			this.url.NZ(_listItem_url);
		}
		public void SetTitle(string _listItem_title) {
			this.title.NZ(_listItem_title);
		}
		public void SetCreated(string _listItem_value) {
			this.created.NZ(_listItem_value);
		}
		public void SetOwner(string _listItem_value) {
			this.owner.NZ(_listItem_value);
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
