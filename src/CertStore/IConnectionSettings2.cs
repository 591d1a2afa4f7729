/*
 * Wraps a SOAP client for SharePoint web services. Connection settings, endpoint paths and
 * credentials live in TextBuilder fields and reach the base client only when a request is
 * prepared. A call builds the envelope with BuildSoapEnvelope or BuildRequest, fills fields with
 * SetField, sends with CallService, then reads the reply through CheckSoapErrors, ExtractResponse,
 * GetBool or GetInt. With useCookies on, CallService first gets FedAuth and rtFa cookies from
 * AcquireCookies: a token request to a sign-in service, then a post to the site's sign-in page.
 * RunOperation sends plain GET or upload requests, and GetConfig exposes the settings as named
 * options.
 */
using System;
using System.IO;
using System.Security;

namespace CertStore
{
    /// <summary>
    /// Request sending, XPath reading and SOAP fault accessors come from SoapClientBase; this class
    /// adds the SharePoint paths, staged credentials and cookie sign-in on top.
    /// </summary>
    internal class IConnectionSettings2 : SoapClientBase
    {
        /** Whether extra headers are added to outgoing requests */
        protected internal bool isReady;

        /** Whether SharePoint Online security cookies are used. The value is set together with the auth scheme */
        protected internal bool useCookies;

        /// <summary>
        /// Set only when the owner given to the constructor is a ServiceContext; for any other
        /// owner it stays null.
        /// </summary>
        private ServiceContext context = null;

        /** Included fields for table list request */
        protected internal TextBuilder includedFields = new TextBuilder();

        /** Content of a file read for uploading */
        protected internal TextBuilder fileContent = new TextBuilder();

        /** Site url (full) */
        protected internal TextBuilder siteUrl = new TextBuilder();

        /** Url of the SharePoint server */
        protected internal TextBuilder serverUrl = new TextBuilder();

        /** Username used for authentication */
        protected internal TextBuilder username = new TextBuilder();

        /** Password used for authentication */
        protected internal TextBuilder password = new TextBuilder();

        /** Service endpoint paths */
        protected internal TextBuilder websService = new TextBuilder();
        /// <summary>
        /// Each path is relative with no leading slash, because CallService appends it to
        /// serverUrl, which SetServerUrl always ends with '/'.
        /// </summary>
        protected internal TextBuilder listsService = new TextBuilder();
        protected internal TextBuilder viewsService = new TextBuilder();
        protected internal TextBuilder userGroupService = new TextBuilder();
        protected internal TextBuilder adminService = new TextBuilder();
        protected internal TextBuilder workflowService = new TextBuilder();
        protected internal TextBuilder sharedSearchService = new TextBuilder();
        protected internal TextBuilder searchService = new TextBuilder();
        protected internal TextBuilder copyService = new TextBuilder();
        protected internal TextBuilder versionsService = new TextBuilder();

        /** Security cookies for SharePoint Online*/
        protected internal TextBuilder cookies = new TextBuilder();
        /** The sign-in service's address when set; the online service otherwise */
        protected internal TextBuilder stsUrl = new TextBuilder();

        /// <summary>
        /// Owner and options go straight to the base client. Endpoints and credentials are set up
        /// before the auth scheme. Scheme 4 is the one EnableCookies(false) picks, so it matches
        /// the useCookies false that InitializeEndpoints leaves. A CertException raised during this
        /// setup is caught, so construction still completes.
        /// </summary>
        public IConnectionSettings2(object owner, object options) : base(owner, options)
        {
            if (owner is ServiceContext)
            {
                context = (ServiceContext)owner;
            }

            websService = new TextBuilder();
            listsService = new TextBuilder();
            try
            {
                InitializeEndpoints();
                SetAuthScheme(4);
            }
            catch (CertException)
            {
            }
        }

        /**
         * Sets the default service paths and resets the state
         */
        public void InitializeEndpoints()
        {
            // Restores the defaults: extra headers on and cookie sign-in off.
            isReady = true;
            useCookies = false;

            // Default field list for table list requests; the IncludedFields option in GetConfig
            // can replace it.
            includedFields.SetText("Title,ID,Created");
            websService.SetText("_vti_bin/Webs.asmx");
            listsService.SetText("_vti_bin/Lists.asmx");
            viewsService.SetText("_vti_bin/Views.asmx");
            userGroupService.SetText("_vti_bin/UserGroup.asmx");
            adminService.SetText("_vti_adm/Admin.asmx");
            workflowService.SetText("_vti_bin/Workflow.asmx");
            sharedSearchService.SetText("_vti_bin/spsearch.asmx");
            searchService.SetText("_vti_bin/search.asmx");
            copyService.SetText("_vti_bin/copy.asmx");
            versionsService.SetText("_vti_bin/versions.asmx");

            // With cookies cleared, the next CallService with cookie sign-in on has to fetch fresh
            // ones.
            cookies.Clear();
            // Runs last so the stored credentials are applied after the SOAP state has been
            // cleared.
            ResetState();
        }

        /**
         * Resets the SOAP state and applies the credentials
         */
        public void ResetState()
        {
            // Clearing comes before applying credentials so username and password stay in effect
            // after ResetSoap; values stored with SetUsername or SetPassword reach the base client
            // here.
            ResetSoap();
            // RunOperation applies the same 0 limit before each of its sends.
            SetTransferredDataLimit(0L);
            ApplyUsername(username.GetText());
            ApplyPassword(password.GetText());
        }

        /// <summary>
        /// Base headers are skipped while isReady is false, which RunOperation keeps for the length
        /// of its request.
        /// </summary>
        protected internal override void AppendExtraHeaders(RequestBuilder request)
        {
            if (!isReady)
            {
                return;
            }
            base.AppendExtraHeaders(request);
        }

        /**
         * Passes the security cookies on when a request is retried
         */
        public override void RaiseRedirectCheck(String location, bool[] retry)
        {
            // Cookies are re-sent only when retry[0] is set, cookie sign-in is on and cookies were
            // already acquired; nothing is fetched here.
            if (retry[0] && useCookies && cookies.Length() > 0)
            {
                IRequestOptions e = new IRequestOptions("HttpCookies=" + cookies.GetText());
                // HttpCookies matches no option name in this class's GetConfig, so it falls
                // through to base.GetConfig.
                GetConfig(e);
            }
        }

        /// <summary>
        /// Returns the raw text of the last SOAP response.
        /// </summary>
        public String GetResult()
        {
            return GetSoapResponse();
        }

        /// <summary>
        /// Only stores the value; the base client sees it once ResetState, BuildSoapEnvelope or
        /// RunOperation applies it.
        /// </summary>
        public void SetUsername(String value)
        {
            username.SetText(value);
        }

        /// <summary>
        /// Like SetUsername, this only stores the value until a request is prepared.
        /// </summary>
        public void SetPassword(String value)
        {
            password.SetText(value);
        }

        public void SetServerUrl(String value)
        {
            serverUrl.SetText(value);
            // The trailing slash lets CallService append a service path directly: a server url
            // ending in /sites/team becomes /sites/team/, and adding _vti_bin/Lists.asmx gives
            // /sites/team/_vti_bin/Lists.asmx.
            if (!serverUrl.EndsWith("/"))
            {
                serverUrl.Append("/");
            }
        }

        /// <summary>
        /// The Apply methods hand values to the base client, unlike the Set methods above, which
        /// only store them.
        /// </summary>
        protected internal void ApplyUsername(String value)
        {
            base.SetUserName(value);
        }

        protected internal void ApplyPassword(String value)
        {
            base.SetPassword(value);
        }

        /// <summary>
        /// Sets the url the base client sends to; CallService and RunOperation call it for each
        /// request.
        /// </summary>
        protected internal void ApplyServerUrl(String value)
        {
            base.SetUrl(value);
        }

        /// <summary>
        /// Keeps useCookies and the auth scheme in step: on pairs with scheme 0, off with scheme 4,
        /// the scheme the constructor starts with. The SPOnlineAuth option in GetConfig calls this.
        /// </summary>
        protected internal void EnableCookies(bool enable)
        {
            if (enable)
            {
                useCookies = true;
                SetAuthScheme(0);
            }
            else
            {
                useCookies = false;
                SetAuthScheme(4);
            }
        }

        public String GetUsername()
        {
            return username.GetText();
        }

        public String GetPassword()
        {
            return password.GetText();
        }

        public String GetServerUrl()
        {
            return serverUrl.GetText();
        }

        /**
         * Checks for the required parameters
         */
        protected internal void ValidateServer()
        {
            // Either url is enough, since a site url alone is sent to directly by CallService;
            // error 905 is raised before any request is made.
            if (serverUrl.Length() == 0 && siteUrl.Length() == 0)
            {
                throw new CertException(905, "Please provide a URL for the SharePoint server.");
            }
        }

        /** Checks for errors returned by the SharePoint SOAP service */
        /**
         * @param method  Soap method name.
         * @param methodAttribute  Any attribute of the method tag.
         */
        protected internal void CheckSoapErrors(String method, String methodAttribute)
        {
            // The attribute is wrapped only to test its length; an empty one leaves the path
            // ending at Results/.
            TextBuilder attribute = new TextBuilder();
            attribute.SetText(methodAttribute);
            TextBuilder xmlbuf = new TextBuilder();
            // For method GetList and attribute Result the path becomes
            // /soap:Envelope/soap:Body/GetListResponse/GetListResult/Results/Result/.
            xmlbuf.SetText("/soap:Envelope/soap:Body/");
            xmlbuf.Append(method);
            xmlbuf.Append("Response/");
            xmlbuf.Append(method);
            xmlbuf.Append("Result/Results/");

            if (attribute.Length() != 0)
            {
                xmlbuf.Append(methodAttribute);
                xmlbuf.Append("/");
            }

            // A reply without this node is treated as free of errors, and the method returns
            // without throwing.
            if (HasXPath(xmlbuf.GetText()))
            {
                /* If the "Results" exists and not empty, it could contain status
                 * information and error information
                 */

                TextBuilder xml = new TextBuilder();
                // SetXPath moves the reader's current position, so callers set their own XPath
                // again before reading after this method.
                SetXPath(xmlbuf.GetText());
                int n = GetXChildCount();

                // Children are numbered from 1, so the loop runs from 1 to n, and with no children
                // nothing is checked; for i = 2 the probed path is the Results path followed by
                // [2]/ErrorText.
                for (int i = 1; i <= n; i++)
                {
                    xml.SetText(xmlbuf.GetText());
                    xml.Append("[");
                    xml.Append(i);
                    xml.Append("]/ErrorText");

                    if (HasXPath(xml.GetText()))
                    {
                        /* A node named "ErrorText" is found, raise error */
                        SetXPath(xml.GetText());
                        // The first child holding ErrorText ends the scan, and its text becomes
                        // the message of error 909.
                        throw new CertException(909, GetXText());
                    }
                }
            }
        }

        /// <summary>
        /// Writes an encoded copy into resultBuffer. Space, ampersand, apostrophe, hyphen and
        /// braces are replaced by _xHHHH_ codes of their hex value, and every other character is
        /// copied, so My List-1 becomes My_x0020_List_x002d_1. resultBuffer is cleared first, so
        /// the two arguments must be different buffers.
        /// </summary>
        protected internal void EncodeXmlName(TextBuilder xmlBuffer, TextBuilder resultBuffer)
        {
            resultBuffer.Clear();
            for (int i = 0; i < xmlBuffer.Length(); i++)
            {
                if (xmlBuffer.CharAt(i) == ' ')
                {
                    resultBuffer.Append("_x0020_");
                }
                else if (xmlBuffer.CharAt(i) == '&')
                {
                    resultBuffer.Append("_x0026_");
                }
                else if (xmlBuffer.CharAt(i) == '\'')
                {
                    resultBuffer.Append("_x0027_");
                }
                else if (xmlBuffer.CharAt(i) == '-')
                {
                    resultBuffer.Append("_x002d_");
                }
                else if (xmlBuffer.CharAt(i) == '{')
                {
                    resultBuffer.Append("_x007b_");
                }
                else if (xmlBuffer.CharAt(i) == '}')
                {
                    resultBuffer.Append("_x007d_");
                }
                else
                {
                    resultBuffer.Append(xmlBuffer.CharAt(i));
                }
            }
        }

        /// <summary>
        /// Shorthand for BuildSoapEnvelope with an empty namespace suffix.
        /// </summary>
        protected internal void BuildRequest(String method, TextBuilder xmlBuffer)
        {
            BuildSoapEnvelope(method, "", xmlBuffer);
        }

        /**
         * Sets the SOAP method, its namespace and the SOAP action, and fills in
         * the XPath of the method result.
         */
        /**
         * @param method Soap method name
         * @param prefix Namespace suffix of the method
         * @param xmlBuffer Receives the XPath of the method result
         */
        protected internal void BuildSoapEnvelope(String method, String prefix, TextBuilder xmlBuffer)
        {
            TextBuilder methodNamespace = new TextBuilder();
            TextBuilder actionHeader = new TextBuilder();

            Config("MethodNamespacePrefix=");
            SetMethodName(method);
            // With an empty prefix the namespace is the fixed schema base; for method GetList the
            // action is that base followed by GetList.
            methodNamespace.SetText("http://schemas.microsoft.com/sharepoint/soap/");
            methodNamespace.Append(prefix);

            // Credentials are re-applied for every envelope, so values stored with SetPassword or
            // SetUsername after the last reset still reach the request.
            ApplyPassword(GetPassword());
            ApplyUsername(GetUsername());
            actionHeader.SetText("http://schemas.microsoft.com/sharepoint/soap/");
            actionHeader.Append(prefix);
            actionHeader.Append(method);

            SetMethodUri(methodNamespace.GetText());
            SetSoapAction(actionHeader.GetText());
            // For GetList the result XPath is
            // /soap:Envelope/soap:Body/GetListResponse/GetListResult, without the Results segment
            // that CheckSoapErrors adds.
            xmlBuffer.SetText("/soap:Envelope/soap:Body/");
            xmlBuffer.Append(method);
            xmlBuffer.Append("Response/");
            xmlBuffer.Append(method);
            xmlBuffer.Append("Result");
        }

        /**
         * Sends a request to the given url, posting the data if given, and
         * returns the received data.
         */
        public String RunOperation(String url, String postData, String extraHeaders)
        {
            // ResetRequest runs before isReady is cleared. The finally block restores isReady even
            // when the send throws, so later SOAP calls get their extra headers back.
            base.ResetRequest();
            isReady = false;
            try
            {
                // The request state was just reset, so redirects are enabled and the stored
                // credentials applied again.
                SetFollowRedirects(1);
                ApplyUsername(GetUsername());
                ApplyPassword(GetPassword());
                SetTransferredDataLimit(0L);

                if (extraHeaders != null)
                {
                    SetExtraHeaders(extraHeaders);
                }

                // Any non-null postData, even an empty string, takes the upload branch with its
                // UTF-8 bytes and action 2; null takes the Get branch with action 1.
                if (postData != null)
                {
                    SetUploadData(CertUtil.GetUtf8Bytes(postData));
                    ApplyServerUrl(url);
                    PerformAction(2);
                }
                else
                {
                    Get(url);
                    ApplyServerUrl(url);
                    PerformAction(1);
                }
            }
            finally
            {
                isReady = true;
            }
            // The received bytes are always decoded as UTF-8.
            return CertUtil.GetUtf8String(base.GetTransferredData());
        }

        /** Reads file and fills in the data (for uploading file to the server)*/
        protected internal void LoadFile(String fileName)
        {
            try
            {
                FileSource file = new FileSource(fileName);
                using (FileUploadSource f = new FileUploadSource(file))
                {
                    // The buffer is sized from the file's reported size and read with one Read
                    // call; the bytes replace earlier fileContent.
                    byte[] b = new byte[(int)file.GetSize()];
                    f.Read(b, 0, (int)file.GetSize());
                    fileContent.SetBytes(b);
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                // FileNotFoundException derives from IOException, so its catch must stay first to
                // keep the could-not-be-found message; both map to error 901.
                throw new CertException(901, "The file " + fileName + " could not be found.");
            }
            catch (System.IO.IOException)
            {
                throw new CertException(901, "The file " + fileName + " could not be opened.");
            }
        }

        protected internal void CallService(String servicePath)
        {
            TextBuilder url = new TextBuilder();
            TextBuilder err = new TextBuilder();
            TextBuilder splash = new TextBuilder();
            try
            {
                /* Checks whether 'SharePoint url' has been set */
                ValidateServer();

                // A site url takes precedence and is used as-is, so servicePath is ignored;
                // otherwise the path is appended to serverUrl, which already ends with '/'.
                if (siteUrl.Length() > 0)
                {
                    ApplyServerUrl(siteUrl.GetText());
                }else
                {
                    url.SetText(serverUrl.GetText());
                    url.Append(servicePath);
                    ApplyServerUrl(url.GetText());
                }

                // With cookie sign-in, cookies are fetched only when none are held; if they are
                // still empty afterwards the call fails with 909 before sending. Held cookies are
                // reused until InitializeEndpoints clears them or AcquireCookies runs again.
                if (useCookies)
                {
                     if (cookies.Length() == 0)
                         AcquireCookies();
                    if (cookies.Length() == 0)
                        throw new CertException(909, "Failed to get security cookies of SPOnline.");
                    /* Get security cookies */
                    IRequestOptions cookieOption = new IRequestOptions("HttpCookies=" + cookies.GetText());
                    // HttpCookies is not matched by this class's GetConfig and so reaches
                    // base.GetConfig.
                    GetConfig(cookieOption);
                }

                /* Sends request */
                ExecuteStep(1);
                /* Receives response */
                ValidateResponse();
            } catch (CertException e)
            {
                // Errors are rewritten by reply content type: an XML reply becomes error 909 built
                // from the SOAP fault, a non-XML body with base code 201 becomes 910, and anything
                // else is rethrown.
                err.SetText(GetReturnedContentType());
                if (err.IndexOf("xml") > -1)
                {
                    splash.SetText(GetFaultString());
                    // With a fault code, the message is the fault string followed by the code in
                    // parentheses; the GUID hint and the actor fallback apply only when there is
                    // no code.
                    if (LengthOf(GetFaultCode()) > 0)
                    {
                        /* add status if available */
                        splash.Append(" (");
                        splash.Append(GetFaultCode());
                        splash.Append(")");
                    }
                    else if (splash.EqualsExact("Guid should contain 32 digits with 4 dashes (xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx)."))
                    {
                        splash.Append("  Please check the list name.");
                    }
                    else if (LengthOf(splash.GetText()) == 0 && LengthOf(GetFaultActor()) > 0 && LengthOf(GetFaultDetail()) > 0)
                    {
                        // With an empty fault string but both actor and detail present, the
                        // message becomes actor (detail); otherwise the fault string is used as it
                        // is.
                        splash.SetText(GetFaultActor());
                        splash.Append(" (");
                        splash.Append(GetFaultDetail());
                        splash.Append(")");
                    }
                    throw new CertException(909, splash.GetText());
                } else if (base.GetTransferredData().Length > 0 && e.GetErrorCode() == 201)
                {
                    throw new CertException(910, "The response did not contain valid XML.");
                } else
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Reads through GetXAttr at the reader's current XPath, so callers set the XPath first, as
        /// ExtractResponse does.
        /// </summary>
        protected internal String GetValue(String paramName)
        {
            return GetXAttr(paramName);
        }

        protected internal bool GetBool(String nodeName)
        {
            String value = GetValue(nodeName);
            // Comparison ignores case: 1, TRUE and true give true; empty, 0, yes and any other
            // text give false.
            if (CompareIgnoreCase(value, "") == 0)
                return false;
            else if (CompareIgnoreCase(value, "1") == 0)
                return true;
            else if (CompareIgnoreCase(value, "TRUE") == 0)
                return true;
            return false;
        }

        protected internal int GetInt(String nodeName)
        {
            return ParseInt(GetValue(nodeName));
        }

        /// <summary>
        /// Escapes the text in place, building a temporary buffer that is copied back at the end.
        /// The five predefined entities are kept when already present, so a&amp;amp;b&lt;c becomes
        /// a&amp;amp;b&amp;lt;c while a&amp;b becomes a&amp;amp;b. Quotes, apostrophes and angle
        /// brackets are always replaced.
        /// </summary>
        protected internal void EscapeXml(TextBuilder input)
        {
            TextBuilder tempBuffer = new TextBuilder();
            for (int i = 0; i < input.Length(); i++)
            {
                if (input.CharAt(i) == '&')
                {//38
                    // The bounds keep the lookahead inside the text: &amp; at index i reads up to
                    // i+4, so i must be below Length-4; for &amp; at the start of a 5-character
                    // string, 0 < 1 holds.
                    if (i < input.Length() - 4 && input.CharAt(i + 1) == 'a' && input.CharAt(i + 2) == 'm'
                            && input.CharAt(i + 3) == 'p' && input.CharAt(i + 4) == ';')
                    {
                        tempBuffer.Append("&amp;");
                        // Skips the rest of the entity; the loop's i++ then steps past its
                        // semicolon.
                        i = i + 4;
                    }
                    else if (i < input.Length() - 5 && input.CharAt(i + 1) == 'a' && input.CharAt(i + 2) == 'p'
                            && input.CharAt(i + 3) == 'o' && input.CharAt(i + 4) == 's' && input.CharAt(i + 5) == ';')
                    {
                        tempBuffer.Append("&apos;");
                        i = i + 5;
                    }
                    else if (i < input.Length() - 5 && input.CharAt(i + 1) == 'q' && input.CharAt(i + 2) == 'u'
                            && input.CharAt(i + 3) == 'o' && input.CharAt(i + 4) == 't' && input.CharAt(i + 5) == ';')
                    {
                        tempBuffer.Append("&quot;");
                        i = i + 5;
                    }
                    else if (i < input.Length() - 3 && input.CharAt(i + 1) == 'l' && input.CharAt(i + 2) == 't'
                            && input.CharAt(i + 3) == ';')
                    {
                        tempBuffer.Append("&lt;");
                        i = i + 3;
                    }
                    else if (i < input.Length() - 3 && input.CharAt(i + 1) == 'g' && input.CharAt(i + 2) == 't'
                            && input.CharAt(i + 3) == ';')
                    {
                        tempBuffer.Append("&gt;");
                        i = i + 3;
                    }
                    else
                    {
                        // An & that starts none of the five entities is escaped, so &#38; becomes
                        // &amp;#38;.
                        tempBuffer.Append("&amp;");
                    }
                }
                else if (input.CharAt(i) == '\'')
                {//39
                    tempBuffer.Append("&apos;");
                }
                else if (input.CharAt(i) == '"')
                {//34
                    tempBuffer.Append("&quot;");
                }
                else if (input.CharAt(i) == '<')
                {//60
                    tempBuffer.Append("&lt;");
                }
                else if (input.CharAt(i) == '>')
                {//62
                    tempBuffer.Append("&gt;");
                }
                else
                {
                    tempBuffer.Append(input.CharAt(i));
                }
            }
            input.CopyFrom(tempBuffer);
        }

        /// <summary>
        /// Escapes before storing, so plain text a&lt;b is sent as a&amp;lt;b; SetFieldRaw stores
        /// the value unchanged for callers that pass ready XML.
        /// </summary>
        protected internal void SetField(String fieldNodeValue, String fieldValue)
        {
            TextBuilder tempFieldValue = new TextBuilder();
            tempFieldValue.SetText(fieldValue);
            EscapeXml(tempFieldValue);
            SetXmlValue(fieldNodeValue, tempFieldValue.GetText());
        }

        protected internal void SetFieldRaw(String fieldNodeValue, String fieldValue)
        {
            SetXmlValue(fieldNodeValue, fieldValue);
        }

        /// <summary>
        /// Produces a new random GUID string on each call; AcquireCookies uses it as the MessageID
        /// of the token request.
        /// </summary>
        private void GenerateSoapID(TextBuilder paramName)
        {
            String soap_id = System.Guid.NewGuid().ToString();
            paramName.SetText(soap_id);
        }

        /// <summary>
        /// Both texts are formatted with yyyy-MM-dd'T'HH:mm:ss'Z', giving a literal T between date
        /// and time and a trailing Z.
        /// </summary>
        private void GenerateRequestTimeStampAndExpiredTime(TextBuilder createdTime, TextBuilder expiredTime)
        {
            DateFormatter created = new DateFormatter();
            String dtFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";
            createdTime.SetText(created.Format(dtFormat));
            expiredTime.SetText(created.Format(dtFormat));
        }

        protected internal void AcquireCookies()
        {
            // A separate reader and HTTP client carry the token exchange, apart from this client's
            // own request state.
            SoapReader stsReader = new SoapReader(null, new Object());
            HttpRequestClient httpClient = new HttpRequestClient(null, new Object());
            /* Request an initial token to push to the target endpoint */
            String stsEndPoint = "https://login.microsoftonline.com/extSTS.srf";
            // A non-empty stsUrl replaces the default sign-in endpoint.
            if (stsUrl.Length() > 0)
                stsEndPoint = stsUrl.GetText();
            TextBuilder addr = new TextBuilder();
            TextBuilder sharepointSiteRoot = new TextBuilder();
            TextBuilder strCreatedTime = new TextBuilder();
            TextBuilder strExpiredTime = new TextBuilder();
            TextBuilder guid = new TextBuilder();
            TextBuilder rstMessage = new TextBuilder();

            // The HTTP client parses serverUrl to expose its request path. When that path is
            // neither empty nor /, addr is cut where the path begins, so a server url with path
            // /sites/team/ is reduced to its host root.
            httpClient.SetUrl(serverUrl.GetText());
            addr.SetText(serverUrl.GetText());
            int index;
            if (LengthOf(httpClient.GetRequestPath()) > 0 && CompareIgnoreCase(httpClient.GetRequestPath(), "/") != 0)
            {
                index = addr.IndexOf(httpClient.GetRequestPath());
                if (index != -1)
                    addr.KeepRange(0, index);
            }
            // addr must end with '/' so the sign-in page path can be appended; it also becomes the
            // AppliesTo address of the token request.
            if (!addr.EndsWith("/"))
                addr.Append('/');
            sharepointSiteRoot.SetText(addr.GetText());
            sharepointSiteRoot.Append("_forms/default.aspx?wa=wsignin1.0");
            httpClient.SetUrl(IConfigSource.Empty);
            // Old cookies are dropped before the exchange, so a failure below leaves cookies
            // empty, which CallService reports as error 909.
            cookies.Clear();

            GenerateSoapID(guid);
            GenerateRequestTimeStampAndExpiredTime(strCreatedTime, strExpiredTime);
            // Token request template; the PARAM_ placeholders are replaced further down.
            rstMessage.Append("\r\n<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\"");
            rstMessage.Append("\r\n    xmlns:a=\"http://www.w3.org/2005/08/addressing\"");
            rstMessage.Append("\r\n    xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">");
            rstMessage.Append("\r\n    <s:Header>");
            rstMessage.Append("\r\n        <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue");
            rstMessage.Append("\r\n        </a:Action>");
            rstMessage.Append("\r\n        <a:MessageID>urn:uuid:PARAM_GUID</a:MessageID>");
            rstMessage.Append("\r\n        <a:ReplyTo>");
            rstMessage.Append("\r\n            <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>");
            rstMessage.Append("\r\n        </a:ReplyTo>");
            rstMessage.Append("\r\n        <a:To s:mustUnderstand=\"1\">PARAM_STSENDPOINT</a:To>");
            rstMessage.Append("\r\n        <o:Security s:mustUnderstand=\"1\"");
            rstMessage.Append("\r\n            xmlns:o=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">");
            rstMessage.Append("\r\n            <u:Timestamp u:Id=\"_0\">");
            rstMessage.Append("\r\n                <u:Created>PARAM_CREATEDTIME</u:Created>");
            rstMessage.Append("\r\n                <u:Expires>PARAM_EXPIREDTIME</u:Expires>");
            rstMessage.Append("\r\n            </u:Timestamp>");
            rstMessage.Append("\r\n            <o:UsernameToken u:Id=\"uuid-14bed392-2320-44ae-859d-fa4ec83df57a-1\">");
            rstMessage.Append("\r\n                <o:Username>PARAM_USERNAME</o:Username>");
            rstMessage.Append("\r\n                <o:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">PARAM_PASSWORD</o:Password>");
            rstMessage.Append("\r\n            </o:UsernameToken>");
            rstMessage.Append("\r\n        </o:Security>");
            rstMessage.Append("\r\n    </s:Header>");
            rstMessage.Append("\r\n    <s:Body>");
            rstMessage.Append("\r\n        <t:RequestSecurityToken xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">");
            rstMessage.Append("\r\n            <wsp:AppliesTo xmlns:wsp=\"http://schemas.xmlsoap.org/ws/2004/09/policy\">");
            rstMessage.Append("\r\n                <a:EndpointReference>");
            rstMessage.Append("\r\n                    <a:Address>PARAM_ENDPOINT</a:Address>");
            rstMessage.Append("\r\n                </a:EndpointReference>");
            rstMessage.Append("\r\n            </wsp:AppliesTo>");
            rstMessage.Append("\r\n            <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue");
            rstMessage.Append("\r\n            </t:RequestType>");
            rstMessage.Append("\r\n        </t:RequestSecurityToken>");
            rstMessage.Append("\r\n    </s:Body>");
            rstMessage.Append("\r\n</s:Envelope>");

            // Credentials are XML-escaped before insertion, so characters such as & or < in a
            // password keep the envelope well formed.
            TextBuilder escapedUsername = new TextBuilder();
            escapedUsername.SetText(GetUsername());
            EscapeXml(escapedUsername);
            TextBuilder escapedPassword = new TextBuilder();
            escapedPassword.SetText(GetPassword());
            EscapeXml(escapedPassword);

            /* Create security tokens---xml format */
            rstMessage.Replace("PARAM_GUID", guid.GetText());
            rstMessage.Replace("PARAM_STSENDPOINT", stsEndPoint);
            rstMessage.Replace("PARAM_CREATEDTIME", strCreatedTime.GetText());
            rstMessage.Replace("PARAM_EXPIREDTIME", strExpiredTime.GetText());
            rstMessage.Replace("PARAM_USERNAME", escapedUsername.GetText());
            rstMessage.Replace("PARAM_PASSWORD", escapedPassword.GetText());
            rstMessage.Replace("PARAM_ENDPOINT", addr.GetText());

            /* Request user credential security token: url */
            httpClient.SetAuthScheme(0);
            httpClient.SetContentType("application/soap+xml; charset=utf-8");
            httpClient.useUtf8 = true;
            httpClient.SetUploadData(CertUtil.GetUtf8Bytes(rstMessage.GetText()));
            httpClient.SetUrl(stsEndPoint);
            // Posts the token request; the reply is loaded as a DOM so the fixed XPath below can
            // be tested.
            httpClient.PerformAction(2);
            stsReader.SetBuildDom(true);
            stsReader.LoadXml(CertUtil.GetUtf8String(httpClient.GetTransferredData()));

            // A reply without the BinarySecurityToken element raises error 913 before the sign-in
            // page is contacted.
            bool checkXpath = stsReader.HasXPath("/S:Envelope/S:Body/wst:RequestSecurityTokenResponse/wst:RequestedSecurityToken/wsse:BinarySecurityToken/");
            if (!checkXpath)
            {
                throw new CertException(913, "Unrecognized response when getting SharePoint online security cookies, please check your credentials.");
            }

            stsReader.SetXPath("/S:Envelope/S:Body/wst:RequestSecurityTokenResponse/wst:RequestedSecurityToken/wsse:BinarySecurityToken/");
            String requestToken = stsReader.GetXText();

            /* Send the request token to the sign-in page with a POST request
            (application/x-www-form-urlencoded) and read the FedAuth and rtFa
            cookies of the response */
            httpClient.SetUploadData(CertUtil.GetUtf8Bytes(requestToken));
            httpClient.SetContentType("application/x-www-form-urlencoded");
            httpClient.SetUrl(sharepointSiteRoot.GetText());
            // The sign-in post follows redirects the same way this client is set to.
            httpClient.SetFollowRedirects(base.GetFollowRedirects());
            try
            {
                // Any failure of this post is ignored; the loop below still reads whatever cookies
                // the client holds, and CallService detects an empty result.
                httpClient.PerformAction(2);
            }
            catch (Exception)
            {
            }
            int cookieCount = httpClient.GetCookieCount();
            for (int i = 0; i < cookieCount; i++)
            {
                String cookieName = httpClient.GetCookie(i).GetName();
                String cookieValue = httpClient.GetCookie(i).GetValue();
                // Only FedAuth and rtFa, matched without regard to case, are kept, joined as
                // FedAuth=v1;rtFa=v2 in the order received.
                if (CompareIgnoreCase(cookieName, "FedAuth") != 0 && CompareIgnoreCase(cookieName, "rtFa") != 0)
                    continue;
                if (cookies.Length() > 0)
                    cookies.Append(";");
                cookies.Append(cookieName);
                cookies.Append("=");
                cookies.Append(cookieValue);
            }
        }

        /** Returns the text or the attribute value (path@attribute) at the given path of the SOAP response */
        public String ExtractResponse(String str_xml)
        {
            TextBuilder tmpS1 = new TextBuilder();
            TextBuilder indexv = new TextBuilder();
            TextBuilder tmpstr = new TextBuilder();
            String result = "";

            // With no SOAP response text nothing is read, and the result stays empty.
            tmpS1.SetText(Config("SoapResponse"));
            if (tmpS1.Length() > 0)
            {
                tmpstr.SetText(str_xml);
                // Text after the first @ names an attribute: /a/b@ID sets XPath /a/b and returns
                // attribute ID, while a path without @ returns the node text.
                int cnt = tmpstr.IndexOf("@");
                if (cnt != -1)
                {
                    indexv.SetText(tmpstr.GetText());
                    // RemoveFirst drops the path and the @ itself (cnt+1 characters); KeepRange
                    // then cuts the path copy just before the @.
                    indexv.RemoveFirst(cnt + 1);
                    tmpstr.KeepRange(0, cnt);
                }
                SetXPath(tmpstr.GetText());

                if (!indexv.EqualsExact(""))
                {
                    result = GetValue(indexv.GetText());
                }
                else
                {
                    result = GetXText();
                }
            }
            return result;
        }

        protected internal override String GetConfig(IRequestOptions param)
        {
            // Each named option returns its value on a get or stores the new value on a set. Sets,
            // and sets of read-only names, fall through to the empty return at the end.
            if (param.Matches("SoapResponse"))
            {
                if (param.IsGet())
                {
                    return this.GetSoapResponse();
                }
            }
            else if (param.Matches("SoapRequest"))
            {
                if (param.IsGet())
                {
                    return this.GetSoapRequest();
                }
            }
            else if (param.Matches("TransferredHeaders"))
            {
                if (param.IsGet())
                {
                    return base.GetResponseText();
                }
            }
            else if (param.Matches("SiteURL"))
            {
                if (param.IsGet())
                {
                    return siteUrl.GetText();
                }
                else
                {
                    siteUrl.SetText(param.GetValue());
                }
            }
            else if (param.Matches("IncludedFields"))
            {
                if (param.IsGet())
                {
                    return includedFields.GetText();
                }
                else
                {
                    includedFields.SetText(param.GetValue());
                }
            }
            else if (param.Matches("FullRequest") && param.IsGet())
            {
                // FullRequest requires the transfer log; it returns the sent headers followed by
                // the logged body, both decoded as UTF-8.
                if (!IsTransferLogEnabled())
                    throw new CertException(909, "You must set TransferredRequest to On first.");
                return CertUtil.GetUtf8String(SentHeaders) + CertUtil.GetUtf8String(TransferLog.ToArray());
            }
            else if (param.Matches("FullResponse") && param.IsGet())
            {
                // Status line, response headers and body, joined by CRLF.
                return GetResponseStatusLine() + "\r\n" + base.GetResponseText() + "\r\n" + CertUtil.GetUtf8String(base.GetTransferredData());
            }
            else if (param.Matches("SPOnlineSecurityCookies") && param.IsGet())
            {
                // Each get of this option runs a fresh sign-in and replaces the held cookies.
                AcquireCookies();
                return cookies.GetText();
            }
            else if (param.Matches("SPOnlineAuth"))
            {
                if (param.IsGet())
                    return "" + useCookies;
                EnableCookies(param.GetBool());
            }
            else if (param.Matches("SPOnlineSTSURL"))
            {
                if (param.IsGet())
                    return stsUrl.GetText();
                // Setting an empty value makes AcquireCookies use the default sign-in endpoint
                // again.
                stsUrl.SetText(param.GetValue());
            }
            else
            {
                // Names not handled here, such as HttpCookies, are passed to the base class.
                return base.GetConfig(param);
            }
            return IConfigSource.Empty;
        }
    }
}
