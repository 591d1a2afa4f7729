using System;

namespace CertStore
{
	/// <summary>Summary description for ViewOperations.</summary>
	internal sealed class ViewOperations : IConnectionSettings2
	{
		private bool defaultView;
		private int operation;
		private int rowLimit;
		private TextBuilder listName = new TextBuilder();
		private TextBuilder viewName = new TextBuilder();
		private TextBuilder viewId = new TextBuilder();
		private TextBuilder viewUrl = new TextBuilder();
		private TextBuilder viewType = new TextBuilder();
		private TextBuilder viewFields = new TextBuilder();
		private TextBuilder query = new TextBuilder();
		private TextBuilder responsePath = new TextBuilder();
		private TextBuilder viewData = new TextBuilder();
		private TextBuilder calendarViewStyles = new TextBuilder();
		private IViewEvents events = null;

		public ViewOperations(object owner, object context) : base(owner,context)
		{

			if ( owner is IViewEvents ) {
				events = (IViewEvents)owner;
			}

			// Errors from setup are swallowed so construction never fails; the object then starts
			// from its field initialisers.
			try {
				Initialize();
			} catch (CertException) {
			}
		}


// Begin Public Methods
		public string GetListName()
		{
			return listName.NH();
		}

		public string GetQuery()
		{
			return query.NH();
		}

		public string GetViewName()
		{
			return viewName.NH();
		}

		public string GetViewId()
		{
			return viewId.NH();
		}

		public string GetViewType()
		{
			return viewType.NH();
		}

		public string GetViewFields()
		{
			return viewFields.NH();
		}

		public string GetViewUrl()
		{
			return viewUrl.NH();
		}

		public void SetListName(string value)
		{
			this.listName.NZ(value);
		}

		public void SetQuery(string value)
		{
			query.NZ(value);
		}

		public void SetViewName(string value)
		{
			viewName.NZ(value);
		}

		public void SetViewId(string value)
		{
			viewId.NZ(value);
		}

		public void SetViewType(string value)
		{
			viewType.NZ(value);
		}

		public void SetViewFields(string value)
		{
			viewFields.NZ(value);
		}

		public void SetViewUrl(string value)
		{
			viewUrl.NZ(value);
		}

		public bool IsDefaultView()
		{
			return defaultView;
		}

		public void SetDefaultView(bool value)
		{
			defaultView = value;
		}


// End Public Methods

// Begin Private Methods

		private void CheckListName()
		{
			if ( this.listName.NJ() == 0 ) {
				throw new CertException(903,"List not specified.");
			}
		}

		private void CheckViewName()
		{

			if ( viewName.NJ() == 0 ) {
				throw new CertException(901,"ViewName not specified.");
			}
		}


		private void CheckViewId()
		{
			if ( viewId.NJ() == 0 ) {
				throw new CertException(902,"ViewId not specified.");
			}
		}


		private void CheckViewFields()
		{
			if ( viewFields.NJ() == 0 ) {
				throw new CertException(904,"ViewFields not specified.");
			}
		}


		private void CheckViewType()
		{
			// The type must be one of three names; an empty type fails here too.
			if ( ! ( viewType.IC("Calendar") || viewType.IC("Grid") || viewType.IC("Html") ) ) {
				throw new CertException(906,"Invalid ViewType. ViewType must be one of the values \"Calendar\", \"Grid\" or \"Html\".");
			}
		}


		private int GetChildCount(string path)
		{
			TextBuilder element = new TextBuilder();
			int count = 0;

			// Any failure while selecting the path yields a count of zero, so callers simply loop
			// zero times.
			try {
				element.NZ(responsePath.NH());
				element.NW(path);
				SetXPath(element.NH());
				count = GetXChildCount();
			} catch (System.Exception) {
			}

			return count;
		}

		private void ReadView(string path)
		{
			TextBuilder element = new TextBuilder();

			element.NZ(responsePath.NH());
			element.NW(path);
			SetXPath(element.NH());
			// The response element's "Name" is the view id and "DisplayName" is the view name, so
			// the server id and the user-facing title land in different fields.
			SetViewId(GetValue("Name"));
			SetViewName(GetValue("DisplayName"));
			SetViewType(GetValue("Type"));
			SetViewUrl(GetValue("Url"));
			SetDefaultView(GetBool("DefaultView"));
		}


		private void ReadElement(string path, int mode, TextBuilder target)
		{
			TextBuilder element = new TextBuilder();
			TextBuilder styles = new TextBuilder();

			try {
				// The target is cleared first, so a failed read leaves it empty instead of holding
				// the previous value.
				target.Nl();
				element.NZ(responsePath.NH());
				element.NW(path);
				SetXPath(element.NH());
				// Mode 1 takes the element's inner markup, mode 0 its text, mode 2 wraps non-empty
				// text in a CalendarViewStyles element; any other mode leaves the target cleared.
				if ( mode == 1 ) {
					target.NZ(GetXSubTree());
				} else if ( mode == 0 ) {
					target.NZ(GetXText());
				} else if ( mode == 2 ) {
					styles.NZ(GetXText());
					if ( styles.NJ() > 0 ) {
						target.NZ("<CalendarViewStyles>");
						target.NW(styles.NH());
						target.NW("</CalendarViewStyles>");
					}
				}
			} catch (System.Exception) {
			}
		}

		private int ReadInt(string path, int defaultValue)
		{
			TextBuilder value = new TextBuilder();


			ReadElement(path,0,value);
			if ( value.NJ() == 0 ) return defaultValue;
			return value.NZ();
		}

		private void ReadViewFields()
		{
			TextBuilder element = new TextBuilder();

			int count = GetChildCount("/View/ViewFields");
			viewFields.Nl();
			int index = 0;
			while ( index < count ) {
				element.NZ(responsePath.NH());
				element.NW("/View/ViewFields/[");
				// Child positions in the path are one-based, so index 0 selects "[1]".
				element.NJ(index + 1);
				element.NW("]");
				SetXPath(element.NH());
				string name = GetValue("Name");
				// Names are joined with commas and no leading comma, e.g. "Title,Created".
				if ( viewFields.NJ() > 0 ) {
					viewFields.NW(",");
				}
				viewFields.NW(name);
				index++;
			}
		}


		private void BuildViewFields(TextBuilder target)
		{
			LineReader reader = new LineReader();

			target.NZ("<ViewFields>");
			// The comma-separated field list is split back into one FieldRef per name, the inverse
			// of ReadViewFields.
			reader.Q(viewFields.NH(),",");
			while ( reader.Nl() ) {
				target.NW("<FieldRef Name=\"");
				target.NW(reader.NJ());
				target.NW("\" />");
			}
			target.NW("</ViewFields>");
		}


		private void BuildRowLimit(TextBuilder target)
		{
			target.NZ("<RowLimit Paged='TRUE'>");
			target.NJ(rowLimit);
			target.NW("</RowLimit>");
		}

		private void AppendAttribute(string name, string value, TextBuilder target)
		{
			// Empty values are left out, so an unset URL or display name adds no attribute at all.
			if (this.NJ(value) > 0 ) {
				target.NW(" ");
				target.NW(name);
				target.NW("='");
				target.IP(value);
				target.NW("'");
			}
		}

		private void BuildViewProperties()
		{
			TextBuilder attributes = new TextBuilder();

			AppendAttribute("Name",viewId.NH(),attributes);
			// DefaultView is always written, since both "TRUE" and "FALSE" are non-empty.
			AppendAttribute("DefaultView",defaultView ? "TRUE" : "FALSE",attributes);
			AppendAttribute("Type",viewType.NH(),attributes);
			AppendAttribute("DisplayName",viewName.NH(),attributes);
			AppendAttribute("Url",viewUrl.NH(),attributes);
			AddNamedParameter("viewProperties","","<View" + attributes.NH() + " />");
		}

		private void Execute()
		{
			TextBuilder body = new TextBuilder();
			TextBuilder element = new TextBuilder();

			int count = 0;
			base.ResetState();
			// Every operation needs a list name, so this check runs before any request is built.
			CheckListName();
			switch(operation) {
				case 1:
					BuildRequest("AddView",responsePath);
					SetField("listName",listName.NH());
					SetField("viewName",viewName.NH());
					// The same body builder is reused for each parameter; BuildViewFields and
					// BuildRowLimit start with NZ, which appears to replace the earlier content
					// before each parameter is built.
					BuildViewFields(body);
					SetFieldRaw("viewFields",body.NH());
					SetFieldRaw("query",query.NH());
					BuildRowLimit(body);
					SetFieldRaw("rowLimit",body.NH());
					SetField("type", viewType.NH());
					SetField("makeViewDefault",defaultView ? "true" : "false");
					base.CallService(base.viewsService.NH());
					ReadView("/View");
					ReadElement("/View/Query",1,query);
					ReadViewFields();
					break;
				case 2:
					BuildRequest("DeleteView",responsePath);
					SetField("listName",listName.NH());
					// Delete, get and update address the view by its id, while add sends the
					// display name.
					SetField("viewName",viewId.NH());
					base.CallService(base.viewsService.NH());
					break;
				case 3:
					BuildRequest("GetView",responsePath);
					SetField("listName",listName.NH());
					SetField("viewName",viewId.NH());
					base.CallService(base.viewsService.NH());
					ReadView("/View");
					ReadElement("/View/Query",1,query);
					ReadElement("/View/ViewData",1,viewData);
					ReadElement("/View/CalendarViewStyles",2,calendarViewStyles);
					ReadViewFields();
					// A missing or empty RowLimit element leaves the row limit at 100 rather than
					// zero.
					rowLimit = ReadInt("/View/RowLimit",100);
					break;
				case 4:
					BuildRequest("GetViewCollection",responsePath);
					SetField("listName",listName.NH());
					base.CallService(base.viewsService.NH());
					// Each listed view is reported to the listener in server order; with no views
					// nothing is raised.
					count = GetChildCount("/Views");
					for  ( int index = 0; index < count; index++) {
						element.NZ(responsePath.NH());
						element.NW("/Views/[");
						element.NJ(index+1);
						element.NW("]");
						SetXPath(element.NH());
						OnViewListed(GetValue("Name"),GetValue("DisplayName"),GetValue("Type"),GetValue("Url"),GetBool("DefaultView"));
					}
					break;
				case 5:
					BuildRequest("UpdateView",responsePath);
					SetField("listName",listName.NH());
					SetField("viewName",viewId.NH());
					BuildViewProperties();
					SetFieldRaw("query",query.NH());
					BuildViewFields(body);
					SetFieldRaw("viewFields",body.NH());
					BuildRowLimit(body);
					SetFieldRaw("rowLimit",body.NH());
					base.CallService(base.viewsService.NH());
					ReadView("/View");
					ReadElement("/View/Query",1,query);
					ReadViewFields();
					// Re-reading the row limit from the response keeps the local value in step
					// with what the server stored.
					rowLimit = ReadInt("/View/RowLimit",100);
					break;
			}
		}


// End Private Methods
// Begin Public Methods
		public void Initialize()
		{
			// Fields are recreated if null, so Initialize can reset the object no matter its prior
			// state.
			if ( listName == null ) listName = new TextBuilder();
			if ( viewName == null ) viewName = new TextBuilder();
			if ( viewId == null ) viewId = new TextBuilder();
			if ( viewUrl == null ) viewUrl = new TextBuilder();
			if ( viewType == null ) viewType = new TextBuilder();
			if ( viewFields == null ) viewFields = new TextBuilder();
			if ( query == null ) query = new TextBuilder();
			if ( responsePath == null ) responsePath = new TextBuilder();
			if ( viewData == null ) viewData = new TextBuilder();
			if ( calendarViewStyles == null ) calendarViewStyles = new TextBuilder();

			base.InitializeEndpoints();
			listName.Nl();
			viewName.Nl();
			viewId.Nl();
			viewUrl.Nl();
			viewType.Nl();
			viewFields.Nl();
			query.Nl();
			responsePath.Nl();
			viewData.Nl();
			calendarViewStyles.Nl();

			defaultView = false;
			operation = 0;
			// 100 matches the default used when the server response carries no row limit.
			rowLimit = 100;
		}


		public void PrepareAddView()
		{
			operation = 1;
			// Checks run before Execute, so missing input throws before any request is sent.
			CheckViewName();
			CheckViewFields();
			CheckViewType();
			Execute();
		}

		public void PrepareDeleteView()
		{
			operation = 2;
			CheckViewId();
			Execute();
		}

		public void PrepareGetView()
		{
			operation = 3;
			CheckViewId();
			Execute();
		}

		public void PrepareGetViewCollection()
		{
			operation = 4;
			Execute();
		}

		public void PrepareUpdateView()
		{
			operation = 5;
			// Update requires an id and a valid type but not a name or fields; empty name or URL
			// attributes are omitted from the request.
			CheckViewId();
			CheckViewType();
			Execute();
		}

		public void OnViewListed(string name, string displayName, string type, string url, bool isDefault)
		{
			if ( events != null ) {
				events.FireViewList(name,displayName,type,url,isDefault);
			}
		}

		public override void RaiseError(int code, string description)
		{
				// The base class handles the error first, then the listener, if any, is notified.
				base.RaiseError(code,description);
				if ( events != null ) {
					events.FireError(code,description);
				}
		}

		public override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
				if ( events != null ) events.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
		}

		public override void FireSSLStatus(string message)
		{
				if ( events != null ) events.FireSSLStatus(message);
		}

		protected internal override string GetConfig(IRequestOptions option)
		{
			// A read of RowLimit returns it as text; a write stores the given number and returns
			// the shared constant.
			if ( option.P("RowLimit") ) {
				if ( option.m() ) {
					return ""+rowLimit;
				}
				rowLimit = option.Y();
			} else {
				// CalendarViewData and CalendarViewStyles are read-only here; writes fall through
				// to the base class.
				if ( option.P("CalendarViewData") && option.m() ) {
					return viewData.NH();
				} else if ( option.P("CalendarViewStyles") && option.m() ) {
					return calendarViewStyles.NH();
				}
				return base.GetConfig(option);
			}
			return IConfigSource.kb;
		}

// End Public Methods


	}
}
