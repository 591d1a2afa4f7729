/*
 * Wraps calls to a views web service. The class keeps the settings of one view as text fields,
 * checks them, and builds a request for one of five operations: add, delete, get, list, or update.
 * After the call it reads the view back from the response into the same fields. Callers set the
 * list name and the other fields, then call a Prepare method. That method stores an operation
 * code, runs the checks for that operation, and calls Execute, which switches on the code. Events
 * are passed on to the owner only when the owner implements IViewEvents.
 */
using System;

namespace CertStore
{
	/// <summary>Summary description for ViewOperations.</summary>
	internal sealed class ViewOperations : IConnectionSettings2
	{
		private bool defaultView;
		/// <summary>
		/// Holds 0 after Initialize; each Prepare method sets it to a value from 1 to 5, which
		/// chooses the case in Execute.
		/// </summary>
		private int operation;
		/// <summary>
		/// Starts at 100. GetConfig can read or set it under "RowLimit", add and update send it,
		/// and get and update overwrite it from the response.
		/// </summary>
		private int rowLimit;
		private TextBuilder listName = new TextBuilder();
		private TextBuilder viewName = new TextBuilder();
		private TextBuilder viewId = new TextBuilder();
		private TextBuilder viewUrl = new TextBuilder();
		private TextBuilder viewType = new TextBuilder();
		/// <summary>
		/// Holds field names as one comma-separated string. ReadViewFields builds it from the
		/// response and BuildViewFields splits it again.
		/// </summary>
		private TextBuilder viewFields = new TextBuilder();
		private TextBuilder query = new TextBuilder();
		/// <summary>
		/// Passed to BuildRequest, then used as the prefix of every XPath built below.
		/// </summary>
		private TextBuilder responsePath = new TextBuilder();
		/// <summary>
		/// Filled only by the get operation and returned by GetConfig under "CalendarViewData".
		/// </summary>
		private TextBuilder viewData = new TextBuilder();
		private TextBuilder calendarViewStyles = new TextBuilder();
		/// <summary>
		/// Stays null unless the owner implements IViewEvents, so each Fire call checks it first.
		/// </summary>
		private IViewEvents events = null;

		public ViewOperations(object owner, object context) : base(owner,context)
		{

			if ( owner is IViewEvents ) {
				events = (IViewEvents)owner;
			}

			// A CertException from Initialize is swallowed, so construction still succeeds.
			try {
				Initialize();
			} catch (CertException) {
			}
		}


// Begin Public Methods
		public string GetListName()
		{
			return listName.GetText();
		}

		public string GetQuery()
		{
			return query.GetText();
		}

		public string GetViewName()
		{
			return viewName.GetText();
		}

		public string GetViewId()
		{
			return viewId.GetText();
		}

		public string GetViewType()
		{
			return viewType.GetText();
		}

		public string GetViewFields()
		{
			return viewFields.GetText();
		}

		public string GetViewUrl()
		{
			return viewUrl.GetText();
		}

		public void SetListName(string value)
		{
			this.listName.SetText(value);
		}

		public void SetQuery(string value)
		{
			query.SetText(value);
		}

		public void SetViewName(string value)
		{
			viewName.SetText(value);
		}

		public void SetViewId(string value)
		{
			viewId.SetText(value);
		}

		public void SetViewType(string value)
		{
			viewType.SetText(value);
		}

		public void SetViewFields(string value)
		{
			viewFields.SetText(value);
		}

		public void SetViewUrl(string value)
		{
			viewUrl.SetText(value);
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
			// Execute calls this check, so every operation needs a list name.
			if ( this.listName.Length() == 0 ) {
				throw new CertException(903,"List not specified.");
			}
		}

		private void CheckViewName()
		{

			if ( viewName.Length() == 0 ) {
				throw new CertException(901,"ViewName not specified.");
			}
		}


		private void CheckViewId()
		{
			if ( viewId.Length() == 0 ) {
				throw new CertException(902,"ViewId not specified.");
			}
		}


		private void CheckViewFields()
		{
			if ( viewFields.Length() == 0 ) {
				throw new CertException(904,"ViewFields not specified.");
			}
		}


		private void CheckViewType()
		{
			// The match ignores case. An empty viewType matches nothing, so add and update both
			// need a type.
			if ( ! ( viewType.EqualsIgnoreCase("Calendar") || viewType.EqualsIgnoreCase("Grid") || viewType.EqualsIgnoreCase("Html") ) ) {
				throw new CertException(906,"Invalid ViewType. ViewType must be one of the values \"Calendar\", \"Grid\" or \"Html\".");
			}
		}


		/// <summary>
		/// Any exception gives a count of 0, so the loops that use this count then read no
		/// children.
		/// </summary>
		private int GetChildCount(string path)
		{
			TextBuilder element = new TextBuilder();
			int count = 0;

			try {
				element.SetText(responsePath.GetText());
				element.Append(path);
				SetXPath(element.GetText());
				count = GetXChildCount();
			} catch (System.Exception) {
			}

			return count;
		}

		/// <summary>
		/// Has no catch, so a failure here goes back to the caller of the Prepare method.
		/// </summary>
		private void ReadView(string path)
		{
			TextBuilder element = new TextBuilder();

			element.SetText(responsePath.GetText());
			element.Append(path);
			SetXPath(element.GetText());
			SetViewId(GetValue("Name"));
			SetViewName(GetValue("DisplayName"));
			SetViewType(GetValue("Type"));
			SetViewUrl(GetValue("Url"));
			SetDefaultView(GetBool("DefaultView"));
		}


		/// <summary>
		/// Mode 0 reads text and mode 1 reads the subtree. Mode 2 wraps non-empty text in a
		/// CalendarViewStyles element. Since target is cleared first, any other mode or a failure
		/// leaves it empty.
		/// </summary>
		private void ReadElement(string path, int mode, TextBuilder target)
		{
			TextBuilder element = new TextBuilder();
			TextBuilder styles = new TextBuilder();

			try {
				target.Clear();
				element.SetText(responsePath.GetText());
				element.Append(path);
				SetXPath(element.GetText());
				if ( mode == 1 ) {
					target.SetText(GetXSubTree());
				} else if ( mode == 0 ) {
					target.SetText(GetXText());
				} else if ( mode == 2 ) {
					styles.SetText(GetXText());
					if ( styles.Length() > 0 ) {
						target.SetText("<CalendarViewStyles>");
						target.Append(styles.GetText());
						target.Append("</CalendarViewStyles>");
					}
				}
			} catch (System.Exception) {
			}
		}

		private int ReadInt(string path, int defaultValue)
		{
			TextBuilder value = new TextBuilder();


			ReadElement(path,0,value);
			// For example, a response with no RowLimit text gives the default of 100.
			if ( value.Length() == 0 ) return defaultValue;
			return value.ToInt();
		}

		private void ReadViewFields()
		{
			TextBuilder element = new TextBuilder();

			int count = GetChildCount("/View/ViewFields");
			viewFields.Clear();
			int index = 0;
			// XPath positions start at 1, so index 0 reads "[1]". Two fields named Title and
			// Created give "Title,Created".
			while ( index < count ) {
				element.SetText(responsePath.GetText());
				element.Append("/View/ViewFields/[");
				element.Append(index + 1);
				element.Append("]");
				SetXPath(element.GetText());
				string name = GetValue("Name");
				if ( viewFields.Length() > 0 ) {
					viewFields.Append(",");
				}
				viewFields.Append(name);
				index++;
			}
		}


		/// <summary>
		/// For example, "Title,Created" gives &lt;ViewFields&gt;&lt;FieldRef Name="Title"
		/// /&gt;&lt;FieldRef Name="Created" /&gt;&lt;/ViewFields&gt;. An empty list gives just the
		/// two ViewFields tags.
		/// </summary>
		private void BuildViewFields(TextBuilder target)
		{
			LineReader reader = new LineReader();

			target.SetText("<ViewFields>");
			reader.Tokenize(viewFields.GetText(),",");
			while ( reader.HasMoreTokens() ) {
				target.Append("<FieldRef Name=\"");
				target.Append(reader.NextToken());
				target.Append("\" />");
			}
			target.Append("</ViewFields>");
		}


		private void BuildRowLimit(TextBuilder target)
		{
			// SetText replaces the old content, so with rowLimit 100 the result is exactly
			// <RowLimit Paged='TRUE'>100</RowLimit>.
			target.SetText("<RowLimit Paged='TRUE'>");
			target.Append(rowLimit);
			target.Append("</RowLimit>");
		}

		private void AppendAttribute(string name, string value, TextBuilder target)
		{
			// An empty value writes no attribute at all. A non-empty value is XML-escaped and put
			// in single quotes.
			if (this.LengthOf(value) > 0 ) {
				target.Append(" ");
				target.Append(name);
				target.Append("='");
				target.AppendXmlEscaped(value);
				target.Append("'");
			}
		}

		private void BuildViewProperties()
		{
			TextBuilder attributes = new TextBuilder();

			AppendAttribute("Name",viewId.GetText(),attributes);
			// This value is never empty, so DefaultView is always written.
			AppendAttribute("DefaultView",defaultView ? "TRUE" : "FALSE",attributes);
			AppendAttribute("Type",viewType.GetText(),attributes);
			AppendAttribute("DisplayName",viewName.GetText(),attributes);
			AppendAttribute("Url",viewUrl.GetText(),attributes);
			AddNamedParameter("viewProperties","","<View" + attributes.GetText() + " />");
		}

		private void Execute()
		{
			TextBuilder body = new TextBuilder();
			TextBuilder element = new TextBuilder();

			int count = 0;
			// State is reset before the checks, so a failed check still leaves the earlier state
			// cleared.
			base.ResetState();
			CheckListName();
			switch(operation) {
				case 1:
					// After the call, the view is read back so the fields hold the values the
					// server returned. Unlike get and update, add does not read RowLimit.
					BuildRequest("AddView",responsePath);
					SetField("listName",listName.GetText());
					SetField("viewName",viewName.GetText());
					// The same body builder is reused for each parameter; BuildViewFields and
					// BuildRowLimit start with SetText, which appears to replace the earlier content
					// before each parameter is built.
					BuildViewFields(body);
					SetFieldRaw("viewFields",body.GetText());
					SetFieldRaw("query",query.GetText());
					BuildRowLimit(body);
					SetFieldRaw("rowLimit",body.GetText());
					SetField("type", viewType.GetText());
					SetField("makeViewDefault",defaultView ? "true" : "false");
					base.CallService(base.viewsService.GetText());
					ReadView("/View");
					ReadElement("/View/Query",1,query);
					ReadViewFields();
					break;
				case 2:
					BuildRequest("DeleteView",responsePath);
					SetField("listName",listName.GetText());
					// Delete, get and update send viewId as the viewName parameter, while add
					// sends the display name.
					SetField("viewName",viewId.GetText());
					base.CallService(base.viewsService.GetText());
					break;
				case 3:
					BuildRequest("GetView",responsePath);
					SetField("listName",listName.GetText());
					SetField("viewName",viewId.GetText());
					base.CallService(base.viewsService.GetText());
					ReadView("/View");
					ReadElement("/View/Query",1,query);
					ReadElement("/View/ViewData",1,viewData);
					ReadElement("/View/CalendarViewStyles",2,calendarViewStyles);
					ReadViewFields();
					rowLimit = ReadInt("/View/RowLimit",100);
					break;
				case 4:
					BuildRequest("GetViewCollection",responsePath);
					SetField("listName",listName.GetText());
					base.CallService(base.viewsService.GetText());
					// Each listed view is raised as an event. None of the fields of this object
					// change.
					count = GetChildCount("/Views");
					for  ( int index = 0; index < count; index++) {
						element.SetText(responsePath.GetText());
						element.Append("/Views/[");
						element.Append(index+1);
						element.Append("]");
						SetXPath(element.GetText());
						OnViewListed(GetValue("Name"),GetValue("DisplayName"),GetValue("Type"),GetValue("Url"),GetBool("DefaultView"));
					}
					break;
				case 5:
					BuildRequest("UpdateView",responsePath);
					SetField("listName",listName.GetText());
					SetField("viewName",viewId.GetText());
					// Update also sends a viewProperties parameter built from the current fields.
					BuildViewProperties();
					SetFieldRaw("query",query.GetText());
					BuildViewFields(body);
					SetFieldRaw("viewFields",body.GetText());
					BuildRowLimit(body);
					SetFieldRaw("rowLimit",body.GetText());
					base.CallService(base.viewsService.GetText());
					ReadView("/View");
					ReadElement("/View/Query",1,query);
					ReadViewFields();
					rowLimit = ReadInt("/View/RowLimit",100);
					break;
			}
		}


// End Private Methods
// Begin Public Methods
		public void Initialize()
		{
			// The null checks let Initialize rebuild any builder that is missing before it clears
			// them.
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

			// The endpoints are set up before the fields are cleared and the defaults are
			// restored.
			base.InitializeEndpoints();
			listName.Clear();
			viewName.Clear();
			viewId.Clear();
			viewUrl.Clear();
			viewType.Clear();
			viewFields.Clear();
			query.Clear();
			responsePath.Clear();
			viewData.Clear();
			calendarViewStyles.Clear();

			defaultView = false;
			operation = 0;
			rowLimit = 100;
		}


		/// <summary>
		/// The Prepare methods send the request at once. Their checks throw CertException before
		/// any request is built.
		/// </summary>
		public void PrepareAddView()
		{
			operation = 1;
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

		/// <summary>
		/// Listing needs only the list name, which Execute checks.
		/// </summary>
		public void PrepareGetViewCollection()
		{
			operation = 4;
			Execute();
		}

		public void PrepareUpdateView()
		{
			operation = 5;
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
				// The base handler runs before the event, so the owner is told after the base
				// handling is done.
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
			// Reading "RowLimit" returns the number as text, such as "100". Setting it stores the
			// option's integer and returns IConfigSource.Empty.
			if ( option.Matches("RowLimit") ) {
				if ( option.IsGet() ) {
					return ""+rowLimit;
				}
				rowLimit = option.GetInt();
			} else {
				// Both calendar options are read-only here; setting either one falls through to
				// the base class.
				if ( option.Matches("CalendarViewData") && option.IsGet() ) {
					return viewData.GetText();
				} else if ( option.Matches("CalendarViewStyles") && option.IsGet() ) {
					return calendarViewStyles.GetText();
				}
				return base.GetConfig(option);
			}
			return IConfigSource.Empty;
		}

// End Public Methods


	}
}
