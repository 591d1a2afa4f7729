using System;
using System.Windows.Forms;
using CertStore;

namespace CertStore
{
    /// <summary>
    /// A Microsoft Enterprise Search QueryWebService client, designed for connecting, querying, and retrieving results.
    /// </summary>
    internal sealed class SharePointQueryEx : IConnectionSettings2
    {
        #region Variable Declarations
        private bool enableStemming;
        private bool ignoreAllNoiseQuery;
		private bool trimDuplicates;
		private bool capitalizeFirstLetters;
		private bool highlightQuerySuggestions;
        private bool implicitAnd;
        private bool preQuerySuggestions;
        private bool includeHighConfidenceResults;
        private bool includeRelevantResults;

        private bool includeSpecialTermResults;
        private bool isTotalResultsExact;

        private int resubmitFlags;
		private int spellcheckMode;
		private int resultProvider;
		private int count;
		private int startAt;
		private int currentIndex;
		private int resultCount;
		private int queryTextType;
		private int sharePointVersion;

        private int elapsedTime;
        private int totalRows;

		private SoapReader resultsReader;

        private ObjectList sortProperties = new ObjectList();
        private ObjectList resultProperties = new ObjectList();
        private ObjectList currentProperties = new ObjectList();
        private TextBuilder statusResult = new TextBuilder();
        private TextBuilder resultType = new TextBuilder();

        private IErrorEvents eventSink = null;
        #endregion

        #region Constructor

        public SharePointQueryEx(object owner, object settings) : 
                base(owner, settings)
        {
			if (owner is IErrorEvents) 
			{
				eventSink = (IErrorEvents) owner;
			}
			resultsReader = new SoapReader(null, settings);
			resultsReader.SetBuildDom(true);

            try
            {
                Reset();

            }
            catch (CertException)
            {
                // Some exceptions are raised due to default values.  Disregard the exception. 
            }
		}

        #endregion

        #region Properties

        /// <summary>
        /// Tells the server to stem the query.
        /// </summary>
        public bool GetEnableStemming() { return enableStemming; }

        /// <summary>
        /// Tells the server to ignore queries that contain all noise words.
        /// </summary>
        public bool GetIgnoreAllNoiseQuery() { return ignoreAllNoiseQuery; }

        /// <summary>
        /// Tells the server to remove all results from the XML the server returns that don't contain unique content.
        /// </summary>
        public bool GetTrimDuplicates() { return trimDuplicates; }

		/// <summary>
		/// The requested number of records. The maximum is determined by the query server.
		/// </summary>
		public int GetCount() {  return count; }

		/// <summary>
		/// The start record.
		/// </summary>
		public int GetStartAt() {  return startAt; }

		/// <summary>
		/// Which row in the result set the end user wants.
		/// </summary>
		public int GetCurrentIndex() {  return currentIndex; }

		/// <summary>
		/// Determines the operation performed by the server on text in the queryText element of a query request packet.
		/// </summary>
		public int GetQueryTextType() {  return queryTextType; }

		/// <summary>
		/// The SharePoint version targeted by the component.
		/// </summary>
		public int GetSharePointVersion() {  return sharePointVersion; }

		/// <summary>
		/// The number of results in the result set.
		/// </summary>
		public int GetResultCount() {  return resultCount; }

		/// <summary>
		/// The total number of rows reported by the server.
		/// </summary>
		public int GetTotalRows() {  return totalRows; }

        #endregion

        #region Methods

		/// <summary>
		/// Tells the server to stem the query.
		/// </summary>
        public void SetEnableStemming(bool value) { enableStemming = value; }

		/// <summary>
		/// Tells the server to ignore queries that contain all noise words. 
		/// </summary>
        public void SetIgnoreAllNoiseQuery(bool value) { ignoreAllNoiseQuery = value; }

		/// <summary>
		/// Tells the server to remove all results from the XML the server returns that don't contain unique content.
		/// </summary>
        public void SetTrimDuplicates(bool value) { trimDuplicates = value; }

		/// <summary>
		/// The requested number of records. The maximum is determined by the query server.
		/// </summary>
        public void SetCount(int value) {  count = value; }

		/// <summary>
		/// The start record.
		/// </summary>
		public void SetStartAt(int value) {  startAt = value; }

		/// <summary>
		/// Which row in the result set the end user wants.
		/// </summary>
        public void SelectResult(int index) 
        {
			int n;
			ParameterPair source;
			ParameterPair copy;

			// With no results, selecting row 0 is a silent no-op so ExecuteQuery and callers can
			// select the first row without checking the count first; any other index still falls
			// through to the range check and throws 912.
			if (!(resultCount != 0 || index != 0)) return; 

			if (!(index >= 0 && index < resultCount)) 
			{
				throw new CertException(912,"The index is out of range.");
			}
			currentIndex = index;

			// Result properties are rebuilt from scratch per selection so they always hold exactly
			// the selected row's properties, with none carried over from the previous row.
			this.resultProperties.Clear();
			LoadResult(resultsReader, index);
            // Each pair is copied rather than shared, because LoadResult clears and refills
            // currentProperties on every call, including from GetPropertyValue.
            for (n = 0; n < this.currentProperties.GetCount(); n++)
			{
                source = (ParameterPair) currentProperties.GetItem(n);
				copy = new ParameterPair();
				copy.SetName(source.GetName());
				copy.SetValue(source.GetValue());
                resultProperties.Add(copy);
			}
        }

		/// <summary>
		/// Determines the operation performed by the server on text in the queryText element of a query request packet.
		/// </summary>
		public void SetQueryTextType(int value) {  queryTextType = value; }

		/// <summary>
		/// The SharePoint version targeted by the component.
		/// </summary>
		public void SetSharePointVersion(int value) {  sharePointVersion = value; }

		/// <summary>
		/// Gets the value of a managed properties. 
		/// </summary>
		public String GetPropertyValue(int index, String name)
		{
			int n;
			ParameterPair pair;

			// Unlike SelectResult, index 0 with no results is not tolerated here; any index when
			// resultCount is 0 throws 912.
			if (!(index >= 0 && index < resultCount)) 
			{
				throw new CertException(912,"The index is out of range.");
			}
			// Reloading the requested row overwrites currentProperties, which are shared with
			// SelectResult, but leaves currentIndex and resultProperties as they were.
			LoadResult(resultsReader,index); 

            for (n = 0; n < currentProperties.GetCount(); n++)
            {
                pair = (ParameterPair) currentProperties.GetItem(n);
                // The first property whose name compares equal wins, so a repeated property name
                // in a row returns only its first value.
                if(this.CompareIgnoreCase(pair.GetName(),name) == 0)
                    return pair.GetValue();
            }

			// Reached both when the row has no properties and when no name matches.
			throw new CertException(909,"The property with the specified name was not found.");
		}

		/// <summary>
		/// Fills currentProperties with the name and value of every child of the result element at
		/// the zero-based index, replacing the previous contents.
		/// </summary>
		private void LoadResult(SoapReader reader, int index)
		{
			TextBuilder resultPath = new TextBuilder();
			TextBuilder propertyPath = new TextBuilder();

			// The XPath expression to find the Results element
			resultPath.SetText("/soap:Envelope/soap:Body/QueryExResponse/QueryExResult/diffgr:diffgram/Results/");
            // Select  the specific result element by index
            resultPath.Append("[");
            // The reader's element path is one-based, so zero-based row 0 becomes [1].
            resultPath.Append(index+1);
			resultPath.Append("]");
			reader.SetXPath(resultPath.GetText());
			this.currentProperties.Clear(); 
            // Read after positioning on the row, so resultType always reflects the most recently
            // loaded row, not necessarily the selected one.
            resultType.SetText(reader.GetElementName()); 
            for (int childCount = reader.GetChildCount(), k = 0; k < childCount; k++)
			{
				propertyPath.SetText(resultPath.GetText());
                propertyPath.Append("/[");
                // Child elements are one-based too: k = 0 addresses the first property as [1].
                propertyPath.Append(k + 1);
                propertyPath.Append("]");
				reader.SetXPath(propertyPath.GetText());
                ParameterPair property = new ParameterPair();
				property.SetName(reader.GetElementName());
				property.SetValue(reader.GetXText());
				currentProperties.Add(property);
			}
		}

		/// <summary>
		/// A list of row-level properties to be retrieved and the direction of sorting.
		/// </summary>
		public ObjectList GetSortProperties() {  return sortProperties; }

		/// <summary>
		/// Properties to be retrieved and the direction of sorting for each row in the result set.
		/// </summary>
		public ObjectList GetResultProperties() {  return resultProperties; }

		/// <summary>
		/// Sends the Status SOAP method to the server and returns the status result.
		/// </summary>
		public String BuildStatusQuery()
		{
			base.ResetState();

			// Set the invoke data   
            this.Config("MethodNamespacePrefix=");
			// The method name, credentials and namespaces must be set before the service reference
			// is chosen and the call is made.
			this.SetMethodName("Status");
			this.ApplyPassword(base.GetPassword());
			this.ApplyUsername(base.GetUsername());

			// Set the method namespace
            this.SetMethodUri("urn:Microsoft.Search");
            this.SetSoapAction("urn:Microsoft.Search/Status");

			// Choose the service reference by the targeted version
			if (HasVersionFlag(5))
            {
				base.CallService(base.sharedSearchService.GetText());
            }
            else
            {
                base.CallService(base.searchService.GetText());
            }
			this.SetXPath("/soap:Envelope/soap:Body/StatusResponse/StatusResult");
            statusResult.SetText(this.GetXText());
			return statusResult.GetText();
		}

        /// <summary>
        /// Builds and sends the QueryEx request, then reads the results.
        /// </summary>
		public void ExecuteQuery(String queryText)
		{
			TextBuilder body = new TextBuilder();
			TextBuilder sortBody = new TextBuilder();
			TextBuilder responseText = new TextBuilder();

			// Temp Variables.	
			int n;
            CountedValue property;
			TextBuilder buffer;
			int choiceCount;

			// User and URL are checked before anything is sent, so an empty value fails with 909
			// instead of a server round trip.
			if(this.LengthOf(base.GetUsername()) == 0) throw new CertException(909,"The User provided is invalid.");
			if(this.LengthOf(base.GetServerUrl()) == 0) throw new CertException(909,"The URL provided is invalid.");

			base.ResetState();

			// Set the invoke info.
            this.Config("MethodNamespacePrefix=");
			this.SetMethodName("QueryEx");
			this.ApplyPassword(base.GetPassword());
			this.ApplyUsername(base.GetUsername()); 

			// Set the appropriate Namespace for the targeted version
			if (HasVersionFlag(5))
            {
                this.SetMethodUri("http://microsoft.com/webservices/SharePoint/QueryService");
                this.SetSoapAction("http://microsoft.com/webservices/SharePoint/QueryService/QueryEx");
			}
			else
			{
                this.SetMethodUri("http://microsoft.com/webservices/OfficeServer/QueryService");
                this.SetSoapAction("http://microsoft.com/webservices/OfficeServer/QueryService/QueryEx");
			}

			// Build the soap body.
            body.SetText("<QueryPacket>");
            body.Append("<Query>");
            body.Append("<Context>");
            body.Append("<QueryText type='");

			// Pass the Chosen Query Type to the request (STRING or MSSQLFT).
			body.Append(((queryTextType == 0) ? "STRING" : "MSSQLFT"));
            
            body.Append("'>");
            // The query text is escaped for the XML packet.
            body.AppendXmlEscaped(queryText);
            body.Append("</QueryText>");
            body.Append("</Context>");

			// Create the Properties Element
			if(this.sortProperties.GetCount() > 0)
			{
                body.Append("<Properties>");
				for (n = 0; n < this.sortProperties.GetCount(); n++)
				{
					property = (CountedValue) this.sortProperties.GetItem(n);
                    body.Append("<Property name='");
                    body.Append(property.GetLabel());
                    body.Append("'></Property>");
					if (property.GetIndex() != 0)
					{
                        //Build the sortByProperies.
                        sortBody.Append("<SortByProperty name='");
                        sortBody.Append(property.GetLabel());
                        sortBody.Append("' Direction='");
                        sortBody.Append(((property.GetIndex() == 1)? "Ascending" : "Descending"));
                        sortBody.Append("'></SortByProperty>");
					}
				}
                body.Append("</Properties>");
			}

			// Insert the sortProperties Element
			if (sortBody.Length() > 0)
			{
                body.Append("<SortByProperties>");
				body.Append(sortBody.GetText());
                body.Append("</SortByProperties>");
			}

			// Add the Range Element
            body.Append("<Range>");
            body.Append("<StartAt>");
			body.Append(startAt);
            body.Append("</StartAt>");
            body.Append("<Count>");
			body.Append(count);
            body.Append("</Count>");
            body.Append("</Range>");

			// Create the EnableStemming element.
            body.Append("<EnableStemming>");
			body.Append(GetEnableStemming() ? "true" : "false" );
            body.Append("</EnableStemming>");

			// Check to see if the SharepointServer2010 Flag is set.
			if (this.HasVersionFlag(8))
            {
                //Create the CapitalizeFirstLetters element.
                body.Append("<CapitalizeFirstLetters>");
                body.Append(this.capitalizeFirstLetters ? "true" : "false");
                body.Append("</CapitalizeFirstLetters>");

                // Create the EnableSpellcheck element.
                body.Append("<EnableSpellcheck>");
				// Any spellcheckMode other than 1 or 2, including the default 0, is sent as off.
				if (this.spellcheckMode == 1) 
				{
                    body.Append("suggest");
				}
				else if (this.spellcheckMode == 2)
				{
                    body.Append("on");
				}
				else
				{
                    body.Append("off");
				}
                body.Append("</EnableSpellcheck>");

                // Create the HighlightQuerySuggestions element.
                body.Append("<HighlightQuerySuggestions>");
                body.Append((this.highlightQuerySuggestions ? "true" : "false"));
                body.Append("</HighlightQuerySuggestions>");

                // Create the PreQuerySuggestions element.
                body.Append("<PreQuerySuggestions>");
                body.Append((this.preQuerySuggestions ? "true" : "false"));
                body.Append("</PreQuerySuggestions>");

                // Create the ResubmitFlags element.
                body.Append("<ResubmitFlags>");
                // The bits are written in the fixed order 1, 16, 8, 2, 4, not by value. The Reset
                // default of 1 sends only NoResubmit; for example a value of 10 sends
                // EnableStemmingOnResubmit then EnableSpellcheckOnResubmit.
                if ((this.resubmitFlags & 1) != 0)
                {
                    body.Append("<ResubmitFlag value='NoResubmit'/>");
                }
                if ((this.resubmitFlags & 16) != 0)
                {
                    body.Append("<ResubmitFlag value='AddSynonymsAutomatically'/>");
                }
                if ((this.resubmitFlags & 8) != 0)
                {
                    body.Append("<ResubmitFlag value='EnableStemmingOnResubmit'/>");
                }
                if ((this.resubmitFlags & 2) != 0)
                {
                    body.Append("<ResubmitFlag value='EnableSpellcheckOnResubmit'/>");
                }
                if ((this.resubmitFlags & 4) != 0)
                {
                    body.Append("<ResubmitFlag value='EnableSpellcheckSuggestOnResubmit'/>");
                }
                body.Append("</ResubmitFlags>");

                // Create the ResultProvider element.
                body.Append("<ResultProvider>");
				// A resultProvider outside 0 to 2 writes an empty ResultProvider element.
				if (this.resultProvider == 0) 
				{
                    body.Append("Default");
				}
				else if (this.resultProvider == 1)
				{
                    body.Append("SharePointSearch");
				}
				else if (this.resultProvider == 2)
				{
                    body.Append("FASTSearch");
				}
                body.Append("</ResultProvider>");
			}

			// Mask 10 covers version 1 and versions 3 to 5.
			if (this.HasVersionFlag(10))
            {
                // Create the IncludeHighConfidenceResults element.
                body.Append("<IncludeHighConfidenceResults>");
                body.Append((this.includeHighConfidenceResults ? "true" : "false"));
                body.Append("</IncludeHighConfidenceResults>");

                // Create the ImplicitAndBehavior element.
                body.Append("<ImplicitAndBehavior>");
                body.Append((this.implicitAnd ? "true" : "false"));
                body.Append("</ImplicitAndBehavior>");

                // Create the IncludeSpecialTermResults element.
                body.Append("<IncludeSpecialTermResults>");
                body.Append((this.includeSpecialTermResults ? "true" : "false"));
                body.Append("</IncludeSpecialTermResults>");
			}

            // Create the TrimDuplicates element.
            body.Append("<TrimDuplicates>");
            body.Append((this.trimDuplicates ? "true" : "false"));
            body.Append("</TrimDuplicates>");

            // Create the IgnoreAllNoiseQuery element.
            body.Append("<IgnoreAllNoiseQuery>");
            body.Append((this.ignoreAllNoiseQuery ? "true" : "false"));
            body.Append("</IgnoreAllNoiseQuery>");

            // Create the IncludeRelevantResults element.
            body.Append("<IncludeRelevantResults>");
            body.Append((this.includeRelevantResults ? "true" : "false"));
            body.Append("</IncludeRelevantResults>");

			// Close out the query Element.
            body.Append("</Query>");
            body.Append("</QueryPacket>");

			// Build the Request
			body.SetText(System.Security.SecurityElement.Escape(body.GetText()));

			this.SetFieldRaw("queryXml",body.GetText());

			// Check to see which service reference to use.
            if (this.HasVersionFlag(5))
                base.CallService(base.sharedSearchService.GetText());
            else
                base.CallService(base.searchService.GetText());

			// Row state is cleared before the response is read, so if the call fails partway the
			// component reports no results rather than rows from the last query.
			currentIndex = 0;
			resultCount = 0;
			this.resultProperties.Clear();

			buffer = new TextBuilder();
			// Get the elapsed time and the total row count
			this.SetXPath("/soap:Envelope/soap:Body/QueryExResponse/QueryExResult/xs:schema/xs:element");

			buffer.SetText(this.GetValue("ElapsedTime"));
			elapsedTime = buffer.ToInt();

			// Totals are summed over every choice in the schema; the result counts as exact only
			// if every choice reports True, so one inexact part makes the whole total inexact.
			// With no choices the total stays 0 and exact.
			totalRows = 0;
			this.isTotalResultsExact = true;

			this.SetXPath("/soap:Envelope/soap:Body/QueryExResponse/QueryExResult/xs:schema/xs:element/xs:complexType/xs:choice");
			choiceCount = this.GetXChildCount();
			
			for (n = 0; n < choiceCount; n++)
			{
                buffer.SetText("/soap:Envelope/soap:Body/QueryExResponse/QueryExResult/xs:schema/xs:element/xs:complexType/xs:choice/[");
				// Choices are one-based: n = 0 reads [1].
				buffer.Append(n + 1);
                buffer.Append("]");

				this.SetXPath(buffer.GetText());

                buffer.SetText(this.GetValue("TotalRows"));
				totalRows += buffer.ToInt();

                buffer.SetText(this.GetValue("IsTotalRowsExact"));
				this.isTotalResultsExact = (this.isTotalResultsExact && (buffer.EqualsExact("True")));
			}

            // Set the appropriate Xpath expression for the XML
            //  document to grab the selected element.
            buffer.SetText("/soap:Envelope/soap:Body/QueryExResponse/QueryExResult/diffgr:diffgram/Results");
			this.SetXPath("/");
			responseText.SetText(this.GetXSubTree());

			// The results reader is closed and reformatted before loading the new response so rows
			// from the previous query cannot be read.
			resultsReader.Reset();            // Close the results doc.
			resultsReader.SetBuildDom(true);        // Make sure it is still formatted.
			resultsReader.LoadXml(responseText.GetText());    // Set the element to find.
			// If the response has no Results element, resultCount stays 0 and no row is selected.
			if (resultsReader.HasXPath(buffer.GetText())) 
			{
				resultsReader.SetXPath(buffer.GetText()); // load the parsed xml
				resultCount = resultsReader.GetChildCount(); // Get the element count
				// Selecting row 0 here makes the first row's properties available straight after a
				// query.
				this.SelectResult(0);
			}
		}

		/// <summary>
		/// Resets the component's state.
		/// </summary>
        public void Reset()
		{
            resultType.SetText("");
			this.sortProperties.Clear();
			this.resultProperties.Clear();
			this.currentProperties.Clear();
            statusResult.SetText("");
			resultCount = 0;
			currentIndex = 0;
			// The defaults mirror the packet: NoResubmit only, paging from record 1, STRING
			// queries, and version 0.
			resubmitFlags = 1 /* 1<<0 */;
			resultProvider = 0;
			count = 10;
			startAt = 1;
			queryTextType = 0;
			sharePointVersion = 0;
			spellcheckMode = 0;
			elapsedTime = 0;
			totalRows = 0;
			this.isTotalResultsExact = true;
			capitalizeFirstLetters = false;
            this.includeSpecialTermResults = false;
			this.highlightQuerySuggestions = false;
            this.includeHighConfidenceResults = false;
			this.implicitAnd = false;
            this.preQuerySuggestions = false;
            this.includeRelevantResults = true;
			trimDuplicates = true;
			ignoreAllNoiseQuery = true;
			enableStemming = true;
			resultsReader.Reset();
			resultsReader.SetBuildDom(true);
			// Also called from the constructor, where exceptions raised by the default values are
			// caught and ignored.
			base.InitializeEndpoints();
		}

		/// <summary>
		/// Maps sharePointVersion to one bit and tests it against a mask, so callers pass several
		/// versions at once. Values 0, 1 and 2 map to bits 1, 2 and 4; values 3, 4 and 5 all share
		/// bit 8. A mask of 10 (8|2) accepts version 1 and versions 3 to 5; a mask of 5 (4|1)
		/// accepts versions 0 and 2. Any other version leaves the bit at 0, so every test is false.
		/// </summary>
		private bool HasVersionFlag(int flags)
		{
			int versionFlag = 0;

			if (this.sharePointVersion == 0) 
                versionFlag = 1 /* 1<<0 */;
			else if (this.sharePointVersion == 1)
                versionFlag = 2 /* 1<<1 */;
			else if (this.sharePointVersion == 2)
                versionFlag = 4 /* 1<<2 */;
			else if (this.sharePointVersion == 3)
                versionFlag = 8 /* 1<<3 */;
			else if (this.sharePointVersion == 4)
                versionFlag = 8 /* 1<<3 */;
			else if (this.sharePointVersion == 5)
                versionFlag = 8 /* 1<<3 */;

			// A version outside 0 to 5 fails every mask, so the packet then uses the namespace and
			// service reference of the else branches and omits every version-gated element.
			return ((flags & versionFlag) != 0);
		}
		#endregion

        public override void RaiseError(int code, String description)
        {
            if( eventSink != null ) eventSink.FireError(code, description);
        }

        public override void FireSSLServerAuthentication(byte[] certEncoded, String certSubject, String certIssuer, String status, bool[] accept)
        {
            if(eventSink != null) eventSink.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
        }

        public override void FireSSLStatus(String message)
        {
            if(eventSink != null) eventSink.FireSSLStatus(message);
        }


        /// <summary>
        /// Gets or sets a configuration setting of the component.
        /// </summary>
        protected internal override String GetConfig(IRequestOptions setting)
        {
            if (setting.Matches("CapitalizeFirstLetters")) {
                // Each entry returns the current value when read; a write to a version-specific
                // setting throws 909 if the current version lacks that mask, so SharePointVersion
                // must be set before these options.
                if (setting.IsGet()) return "" + capitalizeFirstLetters;
                if (!HasVersionFlag(8)) throw new CertException(909, "This configuration is only available when SharePointVersion is set to SharePointServer2010.");
                capitalizeFirstLetters = setting.GetBool();
                return IConfigSource.Empty;
            }else if (setting.Matches("EnableSpellCheck")) {
                if (setting.IsGet()) return "" + spellcheckMode;
                if (!HasVersionFlag(8)) throw new CertException(909, "This configuration is only available when SharePointVersion is set to SharePointServer2010.");
                spellcheckMode = setting.GetInt();
                return IConfigSource.Empty;
            }else if (setting.Matches("HighlightQuerySuggestions")) {
                if (setting.IsGet()) return "" + highlightQuerySuggestions;
                if (!HasVersionFlag(8)) throw new CertException(909, "This configuration is only available when SharePointVersion is set to SharePointServer2010.");
                highlightQuerySuggestions = setting.GetBool();
                return IConfigSource.Empty;
            }else if (setting.Matches("IncludeHighConfidenceResults")) {
                if (setting.IsGet()) return "" + includeHighConfidenceResults;
                if (!HasVersionFlag(10)) throw new CertException(909, "This configuration is only available when SharePointVersion is set to MOSS2007 or SharePointServer2010.");
                includeHighConfidenceResults = setting.GetBool();
                return IConfigSource.Empty;
            }else if (setting.Matches("IncludeImplicitAND")) {
                if (setting.IsGet()) return "" + implicitAnd;
                if (!HasVersionFlag(10)) throw new CertException(909, "This configuration is only available when SharePointVersion is set to MOSS2007 or SharePointServer2010.");
                implicitAnd = setting.GetBool();
                return IConfigSource.Empty;
            }else if (setting.Matches("IncludePreQuerySuggestions")) {
                if (setting.IsGet()) return "" + preQuerySuggestions;
                if (!HasVersionFlag(8)) throw new CertException(909, "This configuration is only available when SharePointVersion is set to SharePointServer2010.");
                preQuerySuggestions = setting.GetBool();
                return IConfigSource.Empty;
            }else if (setting.Matches("IncludeRelevantResults")) {
                if (setting.IsGet()) return "" + includeRelevantResults;
                includeRelevantResults = setting.GetBool();
                return IConfigSource.Empty;
            }else if (setting.Matches("IncludeSpecialTermResults")) {
                if (setting.IsGet()) return "" + includeSpecialTermResults;
                if (!HasVersionFlag(10)) throw new CertException(909, "This configuration is only available when SharePointVersion is set to MOSS2007 or SharePointServer2010.");
                includeSpecialTermResults = setting.GetBool();
                return IConfigSource.Empty;
            }else if (setting.Matches("ResubmitFlags")) {
                if (setting.IsGet()) return "" + resubmitFlags;
                if (!HasVersionFlag(8)) throw new CertException(909, "This configuration is only available when SharePointVersion is set to SharePointServer2010.");
                resubmitFlags = setting.GetInt();
                return IConfigSource.Empty;
            }else if (setting.Matches("ResultProvider")) {
                if (setting.IsGet()) return "" + resultProvider;
                if (!HasVersionFlag(8)) throw new CertException(909, "This configuration is only available when SharePointVersion is set to SharePointServer2010.");
                resultProvider = setting.GetInt();
                return IConfigSource.Empty;
            }else if (setting.Matches("ResultType")) {
                // ResultType, ElapsedTime and IsTotalResultsExact are filled in by queries, so a
                // write is accepted but changes nothing.
                if (setting.IsGet()) return resultType.GetText();
                return IConfigSource.Empty;
            }else if (setting.Matches("ElapsedTime")) {
                if (setting.IsGet()) return "" + elapsedTime;
                return IConfigSource.Empty;
            }else if (setting.Matches("IsTotalResultsExact")) {
                if (setting.IsGet()) return "" + isTotalResultsExact;
                return IConfigSource.Empty;
            }else return base.GetConfig(setting);
        }
	}

}
