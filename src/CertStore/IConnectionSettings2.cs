using System;
using System.IO;
using System.Security;

namespace CertStore
{
    internal class IConnectionSettings2 : SoapClientBase
    {
        /** Whether extra headers are added to outgoing requests */
        protected internal bool isReady;

        /** Whether SharePoint Online security cookies are used. The value is set together with the auth scheme */
        protected internal bool useCookies;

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
            isReady = true;
            useCookies = false;

            includedFields.NZ("Title,ID,Created");
            websService.NZ("_vti_bin/Webs.asmx");
            listsService.NZ("_vti_bin/Lists.asmx");
            viewsService.NZ("_vti_bin/Views.asmx");
            userGroupService.NZ("_vti_bin/UserGroup.asmx");
            adminService.NZ("_vti_adm/Admin.asmx");
            workflowService.NZ("_vti_bin/Workflow.asmx");
            sharedSearchService.NZ("_vti_bin/spsearch.asmx");
            searchService.NZ("_vti_bin/search.asmx");
            copyService.NZ("_vti_bin/copy.asmx");
            versionsService.NZ("_vti_bin/versions.asmx");

            cookies.Nl();
            ResetState();
        }

        /**
         * Resets the SOAP state and applies the credentials
         */
        public void ResetState()
        {
            ResetSoap();
            SetTransferredDataLimit(0L);
            ApplyUsername(username.NH());
            ApplyPassword(password.NH());
        }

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
            if (retry[0] && useCookies && cookies.NJ() > 0)
            {
                IRequestOptions e = new IRequestOptions("HttpCookies=" + cookies.NH());
                GetConfig(e);
            }
        }

        public String GetResult()
        {
            return GetSoapResponse();
        }

        public void SetUsername(String value)
        {
            username.NZ(value);
        }

        public void SetPassword(String value)
        {
            password.NZ(value);
        }

        public void SetServerUrl(String value)
        {
            serverUrl.NZ(value);
            if (!serverUrl.Ix("/"))
            {
                serverUrl.NW("/");
            }
        }

        protected internal void ApplyUsername(String value)
        {
            base.SetUserName(value);
        }

        protected internal void ApplyPassword(String value)
        {
            base.SetPassword(value);
        }

        protected internal void ApplyServerUrl(String value)
        {
            base.SetUrl(value);
        }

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
            return username.NH();
        }

        public String GetPassword()
        {
            return password.NH();
        }

        public String GetServerUrl()
        {
            return serverUrl.NH();
        }

        /**
         * Checks for the required parameters
         */
        protected internal void ValidateServer()
        {
            if (serverUrl.NJ() == 0 && siteUrl.NJ() == 0)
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
            TextBuilder attribute = new TextBuilder();
            attribute.NZ(methodAttribute);
            TextBuilder xmlbuf = new TextBuilder();
            xmlbuf.NZ("/soap:Envelope/soap:Body/");
            xmlbuf.NW(method);
            xmlbuf.NW("Response/");
            xmlbuf.NW(method);
            xmlbuf.NW("Result/Results/");

            if (attribute.NJ() != 0)
            {
                xmlbuf.NW(methodAttribute);
                xmlbuf.NW("/");
            }

            if (HasXPath(xmlbuf.NH()))
            {
                /* If the "Results" exists and not empty, it could contain status
                 * information and error information
                 */

                TextBuilder xml = new TextBuilder();
                SetXPath(xmlbuf.NH());
                int n = GetXChildCount();

                for (int i = 1; i <= n; i++)
                {
                    xml.NZ(xmlbuf.NH());
                    xml.NW("[");
                    xml.NJ(i);
                    xml.NW("]/ErrorText");

                    if (HasXPath(xml.NH()))
                    {
                        /* A node named "ErrorText" is found, raise error */
                        SetXPath(xml.NH());
                        throw new CertException(909, GetXText());
                    }
                }
            }
        }

        protected internal void EncodeXmlName(TextBuilder xmlBuffer, TextBuilder resultBuffer)
        {
            resultBuffer.Nl();
            for (int i = 0; i < xmlBuffer.NJ(); i++)
            {
                if (xmlBuffer.At(i) == ' ')
                {
                    resultBuffer.NW("_x0020_");
                }
                else if (xmlBuffer.At(i) == '&')
                {
                    resultBuffer.NW("_x0026_");
                }
                else if (xmlBuffer.At(i) == '\'')
                {
                    resultBuffer.NW("_x0027_");
                }
                else if (xmlBuffer.At(i) == '-')
                {
                    resultBuffer.NW("_x002d_");
                }
                else if (xmlBuffer.At(i) == '{')
                {
                    resultBuffer.NW("_x007b_");
                }
                else if (xmlBuffer.At(i) == '}')
                {
                    resultBuffer.NW("_x007d_");
                }
                else
                {
                    resultBuffer.Append(xmlBuffer.At(i));
                }
            }
        }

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
            methodNamespace.NZ("http://schemas.microsoft.com/sharepoint/soap/");
            methodNamespace.NW(prefix);

            ApplyPassword(GetPassword());
            ApplyUsername(GetUsername());
            actionHeader.NZ("http://schemas.microsoft.com/sharepoint/soap/");
            actionHeader.NW(prefix);
            actionHeader.NW(method);

            SetMethodUri(methodNamespace.NH());
            SetSoapAction(actionHeader.NH());
            xmlBuffer.NZ("/soap:Envelope/soap:Body/");
            xmlBuffer.NW(method);
            xmlBuffer.NW("Response/");
            xmlBuffer.NW(method);
            xmlBuffer.NW("Result");
        }

        /**
         * Sends a request to the given url, posting the data if given, and
         * returns the received data.
         */
        public String RunOperation(String url, String postData, String extraHeaders)
        {
            base.ResetRequest();
            isReady = false;
            try
            {
                SetFollowRedirects(1);
                ApplyUsername(GetUsername());
                ApplyPassword(GetPassword());
                SetTransferredDataLimit(0L);

                if (extraHeaders != null)
                {
                    SetExtraHeaders(extraHeaders);
                }

                if (postData != null)
                {
                    SetUploadData(CertUtil.FG(postData));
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
            return CertUtil.Fx(base.GetTransferredData());
        }

        /** Reads file and fills in the data (for uploading file to the server)*/
        protected internal void LoadFile(String fileName)
        {
            try
            {
                FileSource file = new FileSource(fileName);
                using (FileUploadSource f = new FileUploadSource(file))
                {
                    byte[] b = new byte[(int)file.GetSize()];
                    f.Read(b, 0, (int)file.GetSize());
                    fileContent.IV(b);
                }
            }
            catch (System.IO.FileNotFoundException)
            {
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

                if (siteUrl.NJ() > 0)
                {
                    ApplyServerUrl(siteUrl.NH());
                }else
                {
                    url.NZ(serverUrl.NH());
                    url.NW(servicePath);
                    ApplyServerUrl(url.NH());
                }

                if (useCookies)
                {
                     if (cookies.NJ() == 0)
                         AcquireCookies();
                    if (cookies.NJ() == 0)
                        throw new CertException(909, "Failed to get security cookies of SPOnline.");
                    /* Get security cookies */
                    IRequestOptions ecl = new IRequestOptions("HttpCookies=" + cookies.NH());
                    GetConfig(ecl);
                }

                /* Sends request */
                ExecuteStep(1);
                /* Receives response */
                ValidateResponse();
            } catch (CertException e)
            {
                err.NZ(GetReturnedContentType());
                if (err.IE("xml") > -1)
                {
                    splash.NZ(GetFaultString());
                    if (NJ(GetFaultCode()) > 0)
                    {
                        /* add status if available */
                        splash.NW(" (");
                        splash.NW(GetFaultCode());
                        splash.NW(")");
                    }
                    else if (splash.II("Guid should contain 32 digits with 4 dashes (xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx)."))
                    {
                        splash.NW("  Please check the list name.");
                    }
                    else if (NJ(splash.NH()) == 0 && NJ(GetFaultActor()) > 0 && NJ(GetFaultDetail()) > 0)
                    {
                        splash.NZ(GetFaultActor());
                        splash.NW(" (");
                        splash.NW(GetFaultDetail());
                        splash.NW(")");
                    }
                    throw new CertException(909, splash.NH());
                } else if (base.GetTransferredData().Length > 0 && e.GetErrorCode() == 201)
                {
                    throw new CertException(910, "The response did not contain valid XML.");
                } else
                {
                    throw e;
                }
            }
        }

        protected internal String GetValue(String paramName)
        {
            String xData = GetXAttr(paramName);
            return xData;
        }

        protected internal bool GetBool(String nodeName)
        {
            String value = GetValue(nodeName);
            if (Q(value, "") == 0)
                return false;
            else if (Q(value, "1") == 0)
                return true;
            else if (Q(value, "TRUE") == 0)
                return true;
            return false;
        }

        protected internal int GetInt(String nodeName)
        {
            String value = GetValue(nodeName);
            return ParseInt(value);
        }

        protected internal void EscapeXml(TextBuilder input)
        {
            TextBuilder tempBuffer = new TextBuilder();
            for (int i = 0; i < input.NJ(); i++)
            {
                if (input.At(i) == '&')
                {//38
                    if (i < input.NJ() - 4 && input.At(i + 1) == 'a' && input.At(i + 2) == 'm'
                            && input.At(i + 3) == 'p' && input.At(i + 4) == ';')
                    {
                        tempBuffer.NW("&amp;");
                        i = i + 4;
                    }
                    else if (i < input.NJ() - 5 && input.At(i + 1) == 'a' && input.At(i + 2) == 'p'
                            && input.At(i + 3) == 'o' && input.At(i + 4) == 's' && input.At(i + 5) == ';')
                    {
                        tempBuffer.NW("&apos;");
                        i = i + 5;
                    }
                    else if (i < input.NJ() - 5 && input.At(i + 1) == 'q' && input.At(i + 2) == 'u'
                            && input.At(i + 3) == 'o' && input.At(i + 4) == 't' && input.At(i + 5) == ';')
                    {
                        tempBuffer.NW("&quot;");
                        i = i + 5;
                    }
                    else if (i < input.NJ() - 3 && input.At(i + 1) == 'l' && input.At(i + 2) == 't'
                            && input.At(i + 3) == ';')
                    {
                        tempBuffer.NW("&lt;");
                        i = i + 3;
                    }
                    else if (i < input.NJ() - 3 && input.At(i + 1) == 'g' && input.At(i + 2) == 't'
                            && input.At(i + 3) == ';')
                    {
                        tempBuffer.NW("&gt;");
                        i = i + 3;
                    }
                    else
                    {
                        tempBuffer.NW("&amp;");
                    }
                }
                else if (input.At(i) == '\'')
                {//39
                    tempBuffer.NW("&apos;");
                }
                else if (input.At(i) == '"')
                {//34
                    tempBuffer.NW("&quot;");
                }
                else if (input.At(i) == '<')
                {//60
                    tempBuffer.NW("&lt;");
                }
                else if (input.At(i) == '>')
                {//62
                    tempBuffer.NW("&gt;");
                }
                else
                {
                    tempBuffer.Append(input.At(i));
                }
            }
            input.Ir(tempBuffer);
        }

        protected internal void SetField(String fieldNodeValue, String fieldValue)
        {
            TextBuilder tempFieldValue = new TextBuilder();
            tempFieldValue.NZ(fieldValue);
            EscapeXml(tempFieldValue);
            SetXmlValue(fieldNodeValue, tempFieldValue.NH());
        }

        protected internal void SetFieldRaw(String fieldNodeValue, String fieldValue)
        {
            SetXmlValue(fieldNodeValue, fieldValue);
        }

        private void GenerateSoapID(TextBuilder paramName)
        {
            String soap_id = System.Guid.NewGuid().ToString();
            paramName.NZ(soap_id);
        }

        private void GenerateRequestTimeStampAndExpiredTime(TextBuilder createdTime, TextBuilder expiredTime)
        {
            DateFormatter created = new DateFormatter();
            String dtFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";
            createdTime.NZ(created.Format(dtFormat));
            expiredTime.NZ(created.Format(dtFormat));
        }

        protected internal void AcquireCookies()
        {
            SoapReader stsReader = new SoapReader(null, new Object());
            HttpRequestClient httpClient = new HttpRequestClient(null, new Object());
            /* Request an initial token to push to the target endpoint */
            String stsEndPoint = "https://login.microsoftonline.com/extSTS.srf";
            if (stsUrl.NJ() > 0)
                stsEndPoint = stsUrl.NH();
            TextBuilder addr = new TextBuilder();
            TextBuilder sharepointSiteRoot = new TextBuilder();
            TextBuilder strCreatedTime = new TextBuilder();
            TextBuilder strExpiredTime = new TextBuilder();
            TextBuilder guid = new TextBuilder();
            TextBuilder rstMessage = new TextBuilder();

            httpClient.SetUrl(serverUrl.NH());
            addr.NZ(serverUrl.NH());
            int index;
            if (NJ(httpClient.GetRequestPath()) > 0 && Q(httpClient.GetRequestPath(), "/") != 0)
            {
                index = addr.IE(httpClient.GetRequestPath());
                if (index != -1)
                    addr.u(0, index);
            }
            if (!addr.Ix("/"))
                addr.Append('/');
            sharepointSiteRoot.NZ(addr.NH());
            sharepointSiteRoot.NW("_forms/default.aspx?wa=wsignin1.0");
            httpClient.SetUrl(IConfigSource.kb);
            cookies.Nl();

            GenerateSoapID(guid);
            GenerateRequestTimeStampAndExpiredTime(strCreatedTime, strExpiredTime);
            rstMessage.NW("\r\n<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\"");
            rstMessage.NW("\r\n    xmlns:a=\"http://www.w3.org/2005/08/addressing\"");
            rstMessage.NW("\r\n    xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">");
            rstMessage.NW("\r\n    <s:Header>");
            rstMessage.NW("\r\n        <a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue");
            rstMessage.NW("\r\n        </a:Action>");
            rstMessage.NW("\r\n        <a:MessageID>urn:uuid:PARAM_GUID</a:MessageID>");
            rstMessage.NW("\r\n        <a:ReplyTo>");
            rstMessage.NW("\r\n            <a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address>");
            rstMessage.NW("\r\n        </a:ReplyTo>");
            rstMessage.NW("\r\n        <a:To s:mustUnderstand=\"1\">PARAM_STSENDPOINT</a:To>");
            rstMessage.NW("\r\n        <o:Security s:mustUnderstand=\"1\"");
            rstMessage.NW("\r\n            xmlns:o=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">");
            rstMessage.NW("\r\n            <u:Timestamp u:Id=\"_0\">");
            rstMessage.NW("\r\n                <u:Created>PARAM_CREATEDTIME</u:Created>");
            rstMessage.NW("\r\n                <u:Expires>PARAM_EXPIREDTIME</u:Expires>");
            rstMessage.NW("\r\n            </u:Timestamp>");
            rstMessage.NW("\r\n            <o:UsernameToken u:Id=\"uuid-14bed392-2320-44ae-859d-fa4ec83df57a-1\">");
            rstMessage.NW("\r\n                <o:Username>PARAM_USERNAME</o:Username>");
            rstMessage.NW("\r\n                <o:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">PARAM_PASSWORD</o:Password>");
            rstMessage.NW("\r\n            </o:UsernameToken>");
            rstMessage.NW("\r\n        </o:Security>");
            rstMessage.NW("\r\n    </s:Header>");
            rstMessage.NW("\r\n    <s:Body>");
            rstMessage.NW("\r\n        <t:RequestSecurityToken xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">");
            rstMessage.NW("\r\n            <wsp:AppliesTo xmlns:wsp=\"http://schemas.xmlsoap.org/ws/2004/09/policy\">");
            rstMessage.NW("\r\n                <a:EndpointReference>");
            rstMessage.NW("\r\n                    <a:Address>PARAM_ENDPOINT</a:Address>");
            rstMessage.NW("\r\n                </a:EndpointReference>");
            rstMessage.NW("\r\n            </wsp:AppliesTo>");
            rstMessage.NW("\r\n            <t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue");
            rstMessage.NW("\r\n            </t:RequestType>");
            rstMessage.NW("\r\n        </t:RequestSecurityToken>");
            rstMessage.NW("\r\n    </s:Body>");
            rstMessage.NW("\r\n</s:Envelope>");

            TextBuilder escapedUsername = new TextBuilder();
            escapedUsername.NZ(GetUsername());
            EscapeXml(escapedUsername);
            TextBuilder escapedPassword = new TextBuilder();
            escapedPassword.NZ(GetPassword());
            EscapeXml(escapedPassword);

            /* Create security tokens---xml format */
            rstMessage.Replace("PARAM_GUID", guid.NH());
            rstMessage.Replace("PARAM_STSENDPOINT", stsEndPoint);
            rstMessage.Replace("PARAM_CREATEDTIME", strCreatedTime.NH());
            rstMessage.Replace("PARAM_EXPIREDTIME", strExpiredTime.NH());
            rstMessage.Replace("PARAM_USERNAME", escapedUsername.NH());
            rstMessage.Replace("PARAM_PASSWORD", escapedPassword.NH());
            rstMessage.Replace("PARAM_ENDPOINT", addr.NH());

            /* Request user credential security token: url */
            httpClient.SetAuthScheme(0);
            httpClient.SetContentType("application/soap+xml; charset=utf-8");
            httpClient.useUtf8 = true;
            httpClient.SetUploadData(CertUtil.FG(rstMessage.NH()));
            httpClient.SetUrl(stsEndPoint);
            httpClient.PerformAction(2);
            stsReader.SetBuildDom(true);
            stsReader.LoadXml(CertUtil.Fx(httpClient.GetTransferredData()));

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
            httpClient.SetUploadData(CertUtil.FG(requestToken));
            httpClient.SetContentType("application/x-www-form-urlencoded");
            httpClient.SetUrl(sharepointSiteRoot.NH());
            httpClient.SetFollowRedirects(base.GetFollowRedirects());
            try
            {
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
                if (Q(cookieName, "FedAuth") != 0 && Q(cookieName, "rtFa") != 0)
                    continue;
                if (cookies.NJ() > 0)
                    cookies.NW(";");
                cookies.NW(cookieName);
                cookies.NW("=");
                cookies.NW(cookieValue);
            }
        }

        /** Returns the text or the attribute value (path@attribute) at the given path of the SOAP response */
        public String ExtractResponse(String str_xml)
        {
            TextBuilder tmpS1 = new TextBuilder();
            TextBuilder indexv = new TextBuilder();
            TextBuilder tmpstr = new TextBuilder();
            String result = "";

            tmpS1.NZ(Config("SoapResponse"));
            if (tmpS1.NJ() > 0)
            {
                tmpstr.NZ(str_xml);
                int cnt = tmpstr.IE("@");
                if (cnt != -1)
                {
                    indexv.NZ(tmpstr.NH());
                    indexv.IN(cnt + 1);
                    tmpstr.u(0, cnt);
                }
                SetXPath(tmpstr.NH());

                if (!indexv.II(""))
                {
                    result = GetValue(indexv.NH());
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
            if (param.P("SoapResponse"))
            {
                if (param.m())
                {
                    return this.GetSoapResponse();
                }
            }
            else if (param.P("SoapRequest"))
            {
                if (param.m())
                {
                    return this.GetSoapRequest();
                }
            }
            else if (param.P("TransferredHeaders"))
            {
                if (param.m())
                {
                    return base.GetResponseText();
                }
            }
            else if (param.P("SiteURL"))
            {
                if (param.m())
                {
                    return siteUrl.NH();
                }
                else
                {
                    siteUrl.NZ(param.u());
                }
            }
            else if (param.P("IncludedFields"))
            {
                if (param.m())
                {
                    return includedFields.NH();
                }
                else
                {
                    includedFields.NZ(param.u());
                }
            }
            else if (param.P("FullRequest") && param.m())
            {
                if (!IsTransferLogEnabled())
                    throw new CertException(909, "You must set TransferredRequest to On first.");
                return CertUtil.Fx(SentHeaders) + CertUtil.Fx(TransferLog.ToArray());
            }
            else if (param.P("FullResponse") && param.m())
            {
                return GetResponseStatusLine() + "\r\n" + base.GetResponseText() + "\r\n" + CertUtil.Fx(base.GetTransferredData());
            }
            else if (param.P("SPOnlineSecurityCookies") && param.m())
            {
                AcquireCookies();
                return cookies.NH();
            }
            else if (param.P("SPOnlineAuth"))
            {
                if (param.m())
                    return "" + useCookies;
                EnableCookies(param.P());
            }
            else if (param.P("SPOnlineSTSURL"))
            {
                if (param.m())
                    return stsUrl.NH();
                stsUrl.NZ(param.u());
            }
            else
            {
                return base.GetConfig(param);
            }
            return IConfigSource.kb;
        }
    }
}
