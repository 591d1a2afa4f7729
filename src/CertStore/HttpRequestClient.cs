using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Net.Security;


namespace CertStore
{
  // ----------------------------------------------
  // http client
  // ----------------------------------------------

  /// <remarks>
  /// HttpRequestClient is the layer for handling the requests and responses for HTTP.
  /// 
  /// </remarks>

  internal class HttpRequestClient : HttpClientBase
  {
    private int currentAction = 0; // current action
    protected internal int ResponseState = 0; // receiving data/headers
    private int transferEncoding = 0; // encoding (0) none (1) content-length (2) chunked
    protected internal int BodyMode = 0; // 0-discard, 1-memory buffer, 2-local file
    private long remainingLength = 0; // remaining data from content-length, chunk length
    private long bytesTransferred = 0; // bytes transfered
    private bool keepAlive = false; // keep-alive option
    private bool holdConnection = false; // keep the connection open for authentication
    private bool allowCompression = true; // allow compression
    private bool chunkedEncoding = false; // outbound chunked enabled
    private string requestedUrl = ""; // the requested url
    private string urlScheme = ""; // reply uri scheme
    private string urlHost = ""; // reply host
    private string urlPath = ""; // reply partial path
    private UrlEncoder urlEncoder = null; // preferred url encoding
    private bool encodeUrl = false; // encode url option
    private bool encodeQueryString = true; // encode query string option
    private bool encodeRedirectLocation = false; // encode redirect location
    private bool getOn302Redirect = false;	// get on 302 redirect
    private int followRedirects = 0; // follow redirects
    private string redirectLocation = ""; // new url, after a move
    private string userName = ""; // auth username
    private string password = ""; // auth password
    private string authorization = ""; // composite authorization header
    private string accept = ""; // accepted content-types
    private string acceptEncoding = "gzip, deflate"; // accepted encoding types
    private string fromAddress = ""; // user email
    private string ifModifiedSince = ""; // modified entities only
    private string referer = ""; // referring page
    private string pragma = ""; // cache controls
    private string extraHeaders = ""; // user-defined request line items
    private string statusLine = ""; // first status header line
    private string httpVersion = HttpRequestClient.Http11Version; // http protocol version
    private string userAgent = "Example HTTP/S Component - www.vendor.example"; // user agent
    private bool usePlatformClient = false; // use platform http client
    private bool aborted = false; // abort
    private int authAttempts = 0; // redirect attempt counter
    private string wwwAuthenticate = IConfigSource.Empty; // auth scheme in WWW-authenticate response header
    private string proxyAuthenticate = IConfigSource.Empty; // auth scheme in Proxy-Authenticate response header
    private string ntlmScheme = "NTLM"; // auth scheme in NTLM/NEGOTIATE response header
    private string ntlmChallenge = IConfigSource.Empty; // challenge in NTLM/NEGOTIATE response header
    private bool authenticateAfterHeader = true; // wait for an authorization challenge before authorizing
    private bool postDataAfterNegotiate = true; // send postdata with CONNECTION_REQUEST methods
    private bool dontClearCookies = false; // keep existing cookies when connecting to a new URL
    private bool proxyAuthenticateAfterHeader = true;	// authenticate after having seen Headers (not strict servers)
    // authentication response headers
    private string digestRealm = "";
    private string digestQop = "";
    private string digestNonce = "";
    private string digestOpaque = "";
    private string digestAlgorithm = "";
    private string clientNonce = "";
    private int nonceCount = 0;
    private int urlPort = 80; // url reply port
    private int defaultPort = 80; // the default url port
    protected internal string DefaultScheme = "http";
    private byte[] uploadData = IConfigSource.EmptyBytes; // user data
    private string range = ""; // Range,(e.g. bytes=0-1,12-32)
    private string contentType = ""; // user content type
    private string returnedContentType = ""; // remote content type
    private string requestedScheme = ""; // holds user requested url scheme

    private string methodOverride = ""; // request method override
    private string requestMethod = ""; // user req type

    private long transferLimit = 0; // user transfer cap
    protected internal byte[] SentHeaders = null; // bytes sent
    protected internal ByteBuffer TransferLog = null; // keep transfer
    private ObjectList cookies = new ObjectList();
    private string cookieHeader = IConfigSource.Empty;	
    private ByteBuffer responseHeaders = new ByteBuffer(); // returned headers
    private ByteBuffer responseBody = new ByteBuffer(); // returned doc
    protected internal ProxySettings ProxySettings = new ProxySettings();
    private IProgressEvents events = null; // external notifications source
    private int maxCookies = -1; // max number of http cookies
    private int maxHeaders = -1; // max number of headers
    protected internal ObjectList Headers = new ObjectList();
    // gzip support
    private GzipDecompressor decompressor = null;
    private int compressionMethod = -1;
    private ContentBuffer decompressedBuffer = null;
    private byte[] inflateBuffer = IConfigSource.EmptyBytes;
    private bool gzipHeaderRead = false;
    private bool absoluteUri = false;
    private int maxRedirectAttempts = 20; // 20 may seems high but many actual browsers uses this value
    private int chunkSize = 16384;
    protected internal string HttpScheme = "HTTP";
    protected internal string HttpsScheme = "HTTPS";

    private bool allowIdenticalRedirect = false; // allow identical redirect urls

    /// <summary>Creates an instance of HttpRequestClient.</summary>
    public HttpRequestClient(object owner, object callback) : base(owner, callback)
    {
      // save our parent
      if (owner is IProgressEvents)
        events = (IProgressEvents)owner;

      // the url encoding object
      urlEncoder = new UrlEncoder(null, callback);

      // Query separators stay as they are when URLs are encoded.
      urlEncoder.SetMode(3);
      urlEncoder.SetLiteral('&', true); // don't encode '&'

      SetAcceptData(false);

      // default http port
      remotePort = 80;

      // initialize variables
      ResetDefaults();

      SetReceiveBufferSize(262144);
      SetSendBufferSize(262144);

    }
    // dispose

    public override void Dispose(bool disposing)
    {
      if (urlEncoder != null)
      {
        urlEncoder.Dispose();
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Determines whether or not to keep the connection alive.
    /// </summary>
    public void SetKeepAlive(bool value)
    {
      keepAlive = value;
      // Turning keep-alive off while connected gives pending events a chance to run at once.
      if (value ? false : IsConnected()) ((ITimeoutSettings)this).ProcessPending();
    }

    public bool GetKeepAlive()
    {
      return keepAlive;
    }

    public void SetAuthenticateAfterHeader(bool value)
    {
      authenticateAfterHeader = value;
    }

    // default request

    public virtual void Delete(string url)
    {
      SetUrl(url);
      ExecuteAction(6);
    }

    public virtual void Get(string url)
    {
      SetUrl(url);
      ExecuteAction(1);
    }

    public override void Abort()
    {
      aborted = true;
      base.Abort();
    }

    public virtual void Post(string url)
    {
      SetUrl(url);
      ExecuteAction(2);
    }

    public virtual void Put(string url)
    {
      SetUrl(url);
      ExecuteAction(5);
    }

    // cookie management

    public int IndexOfCookie(Cookie cookie)
    {
      for (int i = 0; i < cookies.GetCount(); i++)
      {
        if (cookie.Equals(cookies.GetItem(i)))
          return i;
      }
      return -1;
    }

    public void RemoveExpiredCookies()
    {
      if (!dontClearCookies && cookies.GetCount() > 0)
      {

        ObjectList kept = new ObjectList();

        for (int i = 0; i < cookies.GetCount(); i++)
        {
          Cookie cookie = ((Cookie)cookies.GetItem(i));
          if (cookie.IsNotExpired())
            kept.Add(cookie);
        }

        cookies = kept;
      }
    }

    public void SetUploadStream(Stream stream)
    {
      SetUploadSource(stream);
      // input was specified successfully; clear any previous specification of the attached file
      if (stream != null) attachedFile = IConfigSource.Empty;
    }

    public void SetPostStream(Stream stream)
    {
      SetDownloadTarget(stream);
      // input was specified successfully; clear any previous specification of the local file
      if (stream != null) base.localFileName = IConfigSource.Empty;
    }

    /// <summary>
    /// Picks the proxy host and port for the scheme from the proxy list, and the tunnel type: 7 for
    /// http, 1 for https, 3 for socks, 0 when none is found.
    /// </summary>
    private void ConfigureFirewall(string scheme)
    {
      if (requestedScheme.Length != 0 && scheme.Length == 0) ResetRequest();
      requestedScheme = scheme;
      if (firewallSettings == null) firewallSettings = new FirewallSettings();
      firewallSettings.SetHost(GetProxyHost(scheme));
      firewallSettings.SetPort(GetProxyPort(scheme));
      string host = firewallSettings.GetHost();
      int port = firewallSettings.GetPort();
      if (host.Length == 0 || port == 0)
        firewallSettings.SetFirewallType(0);
      else
      {
        if (scheme.Equals("http"))
          firewallSettings.SetFirewallType(7);
        else if (scheme.Equals("https"))
          firewallSettings.SetFirewallType(1);
        else if (scheme.Equals("socks"))
          firewallSettings.SetFirewallType(3);
        else
          firewallSettings.SetFirewallType(0);
      }
    }

    /// <summary>
    /// Entries are ';'-separated, as "host:port" for any scheme but socks, or "scheme=host:port";
    /// the first match wins.
    /// </summary>
    private string GetProxyHost(string scheme)
    {
      if (!ProxySettings.HasSystemProxy(proxyRegistryKey))
        return IConfigSource.Empty;

      PathExpression entries = new PathExpression(ProxySettings.GetSystemProxy(proxyRegistryKey), ";");
      while (entries.HasMoreTokens())
      {
        string entry = entries.NextToken();
        int equals = entry.IndexOf("=");
        int colon = entry.IndexOf(":");

        if (equals < 0 && colon > -1 && !scheme.Equals("socks"))
        {
          return CertUtil.SubstringRange(entry, 0, colon);
        }
        else if (colon > -1 && entry.StartsWith(scheme + "="))
        {
          return CertUtil.SubstringRange(entry, equals + 1, colon);
        }
      }

      return IConfigSource.Empty;
    }

    private int GetProxyPort(string scheme)
    {
      if (!ProxySettings.HasSystemProxy(proxyRegistryKey))
        return 0;

      PathExpression entries = new PathExpression(ProxySettings.GetSystemProxy(proxyRegistryKey), ";");
      int port = 0;
      while (entries.HasMoreTokens())
      {
        string entry = entries.NextToken();
        int equals = entry.IndexOf("=");
        int colon = entry.IndexOf(":");

        if (colon > -1 && ((equals < 0 && !scheme.Equals("socks")) || (entry.StartsWith(scheme + "=")))) // search for a port specification that corresponds to the scheme
        {
          return int.Parse(CertUtil.SubstringFrom(entry, colon + 1));
        }
      }

      return port;
    }

    /// <summary>
    /// Falls back to a socks entry when no proxy matches the scheme; an http proxy is used as a
    /// plain proxy, not a tunnel.
    /// </summary>
    public void SetFirewallScheme(string scheme)
    {
      ConfigureFirewall(scheme);
      if (firewallSettings.GetFirewallType() == 0)
      {
        ConfigureFirewall("socks");
      }
      else
      {

        if (scheme.Equals("http"))
        {
          ProxySettings.SetServer(firewallSettings.GetHost());
          ProxySettings.SetPort(firewallSettings.GetPort());
          firewallSettings.SetFirewallType(0);
        }
      }
    }

    private void PrepareConnection()
    {
      if (urlHost.Length == 0)
        throw new CertException(152, "No server specified in URL.");

      // first ensure urlscheme is valid
      if (!CertUtil.EqualsIgnoreCase(urlScheme, HttpScheme))
      {
        if (!CertUtil.EqualsIgnoreCase(urlScheme, HttpsScheme))
        {
          throw new CertException(153, "Specified URLScheme (" + urlScheme + ") is invalid.");
        }
        if (!sslAvailable)
        {
          throw new CertException(153, "Specified URLScheme (" + urlScheme + ") is invalid: this edition does not support SSL URLs.");
        }
      }

      // if firewall was specified inside the URL, transfer setting to the firewall object
      if (ProxySettings.GetAutoDetect())
        SetFirewallScheme(urlScheme);

      // A proxy is connected to directly unless its mode for this scheme is 3, in which case the
      // target is reached through a tunnel.
      if (ProxySettings.GetServer().Length > 0 && ProxySettings.ResolveSslType(CertUtil.EqualsIgnoreCase(urlScheme, HttpsScheme)) != 3)
      {
        SetRemoteHost(ProxySettings.GetServer());
        SetRemotePort(ProxySettings.GetPort());
      }
      else
      {
        SetRemoteHost(urlHost);
        SetRemotePort(urlPort);
      }

      if (CertUtil.EqualsIgnoreCase(urlScheme, HttpScheme))
        SetSslMode(3);
      else if (sslAvailable && CertUtil.EqualsIgnoreCase(urlScheme, HttpsScheme))
        SetSslMode(1);
      else
        throw new CertException(153, "Specified URLScheme is invalid.");

      if (ProxySettings.GetServer().Length > 0) // firewall was set to tunnel
      {
        int mode = ProxySettings.ResolveSslType(CertUtil.EqualsIgnoreCase(urlScheme, HttpsScheme));
        switch (mode)
        {
          case 1:
            SetSslMode(1);
            break;
          case 2:
            SetSslMode(3);
            break;
          case 3:
            mode = ProxySettings.GetAuthScheme();
            switch (mode)
            {
              case 0:
              case 3:
                firewallSettings.SetFirewallType(1);
                break;
              case 4:
                firewallSettings.SetFirewallType(4);
                break;
              case 5:
                firewallSettings.SetFirewallType(5);
                break;
            }
            firewallSettings.SetHost(ProxySettings.GetServer());
            firewallSettings.SetPort(ProxySettings.GetPort());
            firewallSettings.SetUser(ProxySettings.GetUser());
            firewallSettings.SetPassword(ProxySettings.GetPassword());
            break;
        }
      }
    }

    // return reply in a string
    public string BuildRequest(string method)
    {
      return BuildRequestText(method, true);
    }

    /// <summary>
    /// The request line uses an absolute URI when a proxy is in use, and the port is left out when
    /// it is the default for the transport.
    /// </summary>
    public string BuildRequestText(string method, bool includeRequestLine)
    {
      requestMethod = method; // keep request type
      bool defaultPortUsed = urlPort == 80;
      bool plain = GetSslMode() == 3;
      if (!plain)
      {
        defaultPortUsed = urlPort == 443;
      }
      RequestBuilder request = new RequestBuilder();

      if (includeRequestLine)
      {

        // Request Line
        // uri scheme/host/request
        request.Append(method + " ");
        if (ProxySettings.GetServer().Length > 0)
        {
          request.Append(urlScheme + "://" + urlHost);
          if (!defaultPortUsed)
            request.Append(":" + urlPort);
        }
        if (absoluteUri)
        {
          request.Append(requestedUrl);
        }
        else
        {
          request.Append(urlPath);
        }
        // protocol version
        request.Append(" HTTP/" + httpVersion + IConfigSource.Crlf);
      }

      // Host is left out when the extra headers begin with their own Host line, so it is not sent
      // twice.
      string prefix = extraHeaders.Length > 4 ? CertUtil.SubstringRange(extraHeaders, 0, 5) : "";
      if (!CertUtil.EqualsIgnoreCase(prefix, "host:") && !absoluteUri)
      {
        request.Append("Host: " + urlHost);
        if (!defaultPortUsed)
          request.Append(":" + urlPort);
        request.Append(IConfigSource.Crlf);
      }

      if (authorization.Length > 0)
        request.Append("Authorization: " + authorization + IConfigSource.Crlf);

      if (ProxySettings.GetAuthorization().Length > 0)
        request.Append("Proxy-Authorization: " + ProxySettings.GetAuthorization() + IConfigSource.Crlf);
      if (accept.Length > 0)
        request.Append("Accept: " + accept + IConfigSource.Crlf);
      if (allowCompression && acceptEncoding.Length > 0)
        request.Append("Accept-Encoding: " + acceptEncoding + IConfigSource.Crlf);
      if (fromAddress.Length > 0)
        request.Append("From: " + fromAddress + IConfigSource.Crlf);
      if (userAgent.Length > 0)
        request.Append("User-Agent: " + userAgent + IConfigSource.Crlf);
      if (ifModifiedSince.Length > 0)
        request.Append("If-Modified-Since: " + ifModifiedSince + IConfigSource.Crlf);
      if (referer.Length > 0)
        request.Append("Referer: " + referer + IConfigSource.Crlf);
      if (pragma.Length > 0)
        request.Append("Pragma: " + pragma + IConfigSource.Crlf);
      if (httpVersion.Equals(HttpRequestClient.Http11Version))
      { // if http 1.1
        if (range.Length > 0) // Enable content-range
          request.Append("Range: bytes=" + range + IConfigSource.Crlf);
        // Connection: close is sent only on HTTP/1.1, where keep-alive is the default.
        if (!keepAlive && !holdConnection && ProxySettings.GetServer().Length == 0)
          request.Append("Connection: close" + IConfigSource.Crlf);
      }
      // A set Cookie string is used once and then cleared; otherwise the stored cookies are sent.
      if (cookieHeader.Length > 0)
      {
        request.Append("Cookie: ").Append(cookieHeader).Append(IConfigSource.Crlf);
        cookieHeader = IConfigSource.Empty;
      }
      else if (cookies.GetCount() > 0)
      {
        request.Append("Cookie: ").Append(GetCookie(0).ToString());
        for (int i = 1, j = cookies.GetCount(); i < j; i++)
          request.Append("; ").Append(GetCookie(i).ToString());
        request.Append(IConfigSource.Crlf);
      }

      AppendExtraHeaders(request);

      if ((uploadData != null && uploadData.Length > 0) || uploadStream != null || (attachedFile != null && attachedFile.Length > 0) || (currentAction == 2 || currentAction == 5))
      {
        // While an NTLM/Negotiate or digest handshake is still going on, the body is held back and
        // Content-Length 0 is sent.
        if (!ShouldSendBody())
          request.Append("Content-Length: 0" + IConfigSource.Crlf);
        else
        {
          if (contentType.Length > 0) // entity type
            request.Append("Content-Type: " + contentType + IConfigSource.Crlf);
          if (chunkedEncoding) // chunked outbound
            request.Append("Transfer-Encoding: chunked" + IConfigSource.Crlf);
          else
          {
            long length = uploadData.Length + base.GetUploadSize();
            request.Append("Content-Length: " + length + IConfigSource.Crlf);
          }
        }
      }

      if (extraHeaders.Length > 0)
        request.Append(extraHeaders);

      request.Append(IConfigSource.Crlf); // empty line between header and data
      return request.GetText();
    }

    /// <summary>
    /// With PostDataAfterNegotiate set, the body is held until the handshake is done: digest after
    /// the first retry, NTLM/Negotiate once a challenge token has come back. The platform client
    /// runs the handshake itself, so it is given the body at once.
    /// </summary>
    private bool ShouldSendBody()
    {
      if (!postDataAfterNegotiate || usePlatformClient)
        return true;

      switch (authScheme)
      {
        case 1:
          return (authAttempts > 0);

        case 4:
        case 5:
          return (ntlmChallenge != null && ntlmChallenge.Length > 0);
      }

      return true;
    }

    protected internal byte[] GetRequestBytes(string method)
    {
      return requestEncoder.Encode(BuildRequest(method));
    }

    protected internal virtual void AppendExtraHeaders(RequestBuilder request)
    {
    }

    /// <summary>
    /// Sends the request through HttpWebRequest; the request headers are built by the same code as
    /// for the socket path and copied across.
    /// </summary>
    private void SendWithPlatformClient(string method, bool sendBody)
    {
      string url = urlScheme + "://" + urlHost + ":" + urlPort + urlPath;

      System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(new System.Uri(url));
      request.Method = method;
      // When no credentials are given and no piped Authorization is used, the header this
      // component built is sent as a plain header.
      bool useOwnAuthorization = false;

      // check whether we should provide auth headers or not
      if (authScheme == 2)
      {
        request.Headers["Authorization"] = authorization;
      }
      // NTLM or Negotiate with no user name uses the logged-on Windows account.
      if ((userName == null || userName.Length == 0) && (authScheme == 4 || authScheme == 5))
      {
        // to provide windows default authentication credentials, leave username and password blank.
        request.Credentials = CredentialCache.DefaultCredentials;
      }
      else if (userName != null && userName.Length > 0)
      {
        request.Credentials = new System.Net.NetworkCredential(userName, password, credentialDomain);
      }
      else if (authScheme != 2)
      {
        useOwnAuthorization = true;
      }

      request.AllowAutoRedirect = (followRedirects != 0);
      request.SendChunked = chunkedEncoding;
      request.KeepAlive = keepAlive;
      request.PreAuthenticate = !authenticateAfterHeader;
      // a gzip or deflate body is inflated by the platform, as the socket path inflates it
      if (allowCompression)
        request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

      if (contentType != null && contentType.Length > 0)
        request.ContentType = contentType;
      request.AllowWriteStreamBuffering = false;

      // copy our request headers to this request
      ObjectList requestHeaders = new ObjectList();
      headerParser.ParseHeaders(requestHeaders, BuildRequestText(method, false));
      foreach (HeaderEntry header in requestHeaders)
      {
        switch (header.GetName())
        {
          case "Authorization":
            if (useOwnAuthorization)
              goto default;
            break;

          // These headers are handled by HttpWebRequest itself and cannot be set through its
          // header collection.
          case "Connection":
          case "Host":
          case "Proxy-Authorization":
          case "Transfer-Encoding":
            // do not set these
            break;


          case "Accept":
            request.Accept = header.GetValue();
            break;

          case "Content-Type":
            request.ContentType = header.GetValue();
            break;

          case "Content-Length":
            request.ContentLength = Int64.Parse(header.GetValue());
            break;

          case "If-Modified-Since":
            request.IfModifiedSince = DateTime.Parse(header.GetValue());
            break;

          case "Referer":
            request.Referer = header.GetValue();
            break;

          case "User-Agent":
            request.UserAgent = header.GetValue();
            break;

          default:
            request.Headers[header.GetName()] = header.GetValue();
            break;
        }
      }

      if (firewallSettings.GetAutoDetect())
      {
        request.Proxy = WebProxy.GetDefaultProxy();
      }
      else
      {
        switch (firewallSettings.GetFirewallType())
        {
          case 1: // http proxy
          case 4: // ntlm proxy
          case 5: // negotiate proxy
            request.Proxy = new WebProxy(firewallSettings.GetHost(), firewallSettings.GetPort());
            if (firewallSettings.GetUser() != null && firewallSettings.GetUser().Length > 0)
              request.Proxy.Credentials = new System.Net.NetworkCredential(firewallSettings.GetUser(), firewallSettings.GetPassword());
            else
              request.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
            break;
          case 0:
            break;
          default:
            throw new CertException(118, "Only HTTP/NTLM/NEGOTIATE firewall tunnels are support with platform client.");
        }
      }

      // send the request
      IAsyncResult asyncResult = null;
      AsyncFlag completed = new AsyncFlag();
      if (sendBody)
      {
        Stream requestStream = null;

        try
        {
          asyncResult = request.BeginGetRequestStream(new AsyncCallback(OnAsyncCompleted), completed);
          // Waits for the request stream while letting events run and checking for Abort, so a
          // stalled connect can be cancelled.
          while (!completed.done) { CheckAborted(request); ((ITimeoutSettings)this).WaitForData(); asyncResult.AsyncWaitHandle.WaitOne(); } // wait
          requestStream = request.EndGetRequestStream(asyncResult);
        }
        catch (System.Net.WebException e3)
        {
          throw new CertException(e3, 151, "Cannot get HTTP request stream: " + CertException.MessageOf(e3));
        }

        try
        {
          Stream source = uploadStream;
          bool closeSource = closeUploadStream;
          string sourceName = "UploadStream";
          if (source == null && attachedFile != null && attachedFile.Length > 0)
          {
            try
            {
              source = new FileStream(attachedFile, FileMode.Open, FileAccess.Read);
              sourceName = "AttachedFile";
              closeSource = true;
            }
            catch (IOException e1)
            {
              throw new CertException(e1, 151, "Cannot open AttachedFile: " + CertException.MessageOf(e1));
            }
          }

          bodyBytesSent = 0;
          transferProgress[0].total = 0;

          if (uploadData != null) transferProgress[0].total += uploadData.Length;
          if (source != null) transferProgress[0].total += source.Length;

          if (uploadData != null)
          {
            try
            {
              int remaining = uploadData.Length;
              int offset = 0;
              int count = Math.Min(remaining, 4096);
              while (count > 0)
              {
                CheckAborted(request);

                requestStream.Write(uploadData, offset, count);
                bodyBytesSent += count;

                RaiseTransfer(0, bodyBytesSent, uploadData);

                remaining -= count;
                offset += count;
                count = Math.Min(remaining, 4096);
              }
            }
            catch (IOException e2)
            {
              throw new CertException(e2, 151, "Cannot upload data: " + CertException.MessageOf(e2));
            }
          }

          if (source != null)
          {
            try
            {
              int count;
              byte[] buffer = new byte[4096];
              while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
              {
                CheckAborted(request);

                requestStream.Write(buffer, 0, count);
                bodyBytesSent += count;

                this.ReportBodySent(0, bodyBytesSent, buffer, 0, count);
              }
            }
            catch (System.IO.IOException e2)
            {
              throw new CertException(e2, 151, "Cannot upload " + sourceName + ": " + CertException.MessageOf(e2));
            }
            finally
            {
              if (closeSource) source.Close();
            }
          }
        }
        finally
        {
          if (requestStream != null) requestStream.Dispose();
        }
      }

      int statusCode = 0;
      string statusText = "";
      completed.done = false;
      HttpWebResponse response = null;

      try
      {
        asyncResult = request.BeginGetResponse(new AsyncCallback(OnAsyncCompleted), completed);
        while (!completed.done) { CheckAborted(request); ((ITimeoutSettings)this).WaitForData(); asyncResult.AsyncWaitHandle.WaitOne(); } // wait
        response = (HttpWebResponse)request.EndGetResponse(asyncResult);
      }
      catch (System.Net.WebException e3)
      {
        // An HTTP error status still carries a response, so it is read like any other; only
        // failures with no response are thrown.
        if (e3.Response != null)
        {
          response = (HttpWebResponse)e3.Response;
        }
        else
        {
          throw new CertException(e3, 151, "Cannot retrieve HTTP response: " + CertException.MessageOf(e3));
        }
      }
      catch (Exception e)
      {
        throw new CertException(e, 151, "Cannot retrieve HTTP response: " + CertException.MessageOf(e));
      }

      try
      {
        statusCode = (int)response.StatusCode;
        statusText = response.StatusDescription;
        RaiseStatusLine(GetHttpVersion(), statusCode, statusText);
        statusLine = "HTTP/" + GetHttpVersion() + " " + statusCode + " " + statusText;

        requestHeaders.Clear();
        foreach (string headerName in response.Headers.Keys)
        {
          string[] values = response.Headers.GetValues(headerName);
          foreach (string headerValue in values)
            ProcessHeader(headerName, headerValue);
        }

        try
        {

          Stream responseStream = response.GetResponseStream();
          try
          {
            base.CloseLocalFile();
            responseBody.Clear();

            if (base.HasDownloadTarget())
            {
              BodyMode = 2;
              if (base.localFileName != null && base.localFileName.Length > 0)
              { // if receiving a file
                OpenLocalFile(0L);
              }
            }
            else
              BodyMode = 1;

            int count = 0;
            byte[] buffer = new byte[4096];
            while ((count = responseStream.Read(buffer, 0, buffer.Length)) > 0)
            {
              CheckAborted(request);

              bytesTransferred += count;

              if (BodyMode == 1)
              { // downloading into memory
                if (transferLimit > 0)
                {
                  // Bytes beyond TransferredDataLimit are counted but not kept; e.g. limit 5000,
                  // 4096 already kept, a 4096-byte read keeps 904.
                  count = (int)Math.Max(0, Math.Min(count, transferLimit - (bytesTransferred - count)));
                }
                if (count > 0)
                {
                  responseBody.Append(buffer, 0, count);
                }
                RaiseTransfer(1, bytesTransferred, CertUtil.SubArray(buffer, 0, count));
              }
              else if (BodyMode == 2)
              {
                try
                {
                  WriteDownloadData(buffer, 0, count, IConfigSource.EmptyBytes);
                  RaiseTransfer(1, bytesTransferred, IConfigSource.EmptyBytes);
                }
                catch (CertException e)
                {
                  BodyMode = 0;
                  ReportError(e);
                  ReportNonFatalError(e);
                }
              }
            }

          }
          catch (Exception e3)
          {
            throw new CertException(e3, 151, "HTTP protocol error. Cannot read reply: " + CertException.MessageOf(e3));
          }
          finally
          {
            if (responseStream != null) responseStream.Dispose();
          }
        }
        finally
        {
          // Runs even when reading fails so the HTTP status still decides the result.
          CheckResponseStatus();
        }
      }
      finally
      {
        if (response != null) ((System.IDisposable)response).Dispose();
      }
    }

    private void OnAsyncCompleted(IAsyncResult result)
    {
      AsyncFlag flag = result.AsyncState as AsyncFlag;
      flag.done = true;
    }

    private void CheckAborted(HttpWebRequest request)
    {
      if (aborted)
      {
        request.Abort();
        ThrowPendingError();
      }
    }

    // generic send
    protected internal void SendRequest(string method, bool sendBody)
    {
      transferProgress[1].total = 0;

      statusLine = "";
      wwwAuthenticate = "";
      proxyAuthenticate = "";
      Headers.Clear();

      responseHeaders.Clear();

      // On a kept-alive connection the target is not worked out again; the open socket is reused.
      if (!IsConnected())
        PrepareConnection();

      if (methodOverride.Length > 0)
        method = methodOverride;

      if (usePlatformClient)
      {
        aborted = false;

        SendWithPlatformClient(method, sendBody);
      }
      else
      {

        if (!IsConnected())
          base.Connect();

        // The header block is built here, after PrepareConnection, because the request line
        // depends on whether a proxy is in use.
        SentHeaders = GetRequestBytes(method);

        Exception error = null;
        try
        {
          try
          {
            SendData(SentHeaders, 1);

            // While chunked mode is on, body writes go out in chunk framing; it is switched off
            // again in the finally below.
            if (chunkedEncoding)
              SetChunkedMode(true);

            long length = 0;
            if (sendBody && ShouldSendBody())
            {
              length = base.GetUploadSize() + uploadData.Length;
            }
            // With chunked encoding and a stream of unknown length the body is sent even though
            // the counted length is 0.
            if (length > 0 || (chunkedEncoding && uploadStream != null)) // or unknown length
            {
              transferProgress[0].total = length;
              bodyBytesSent = 0;

              // Upload progress events are raised only for the first request, not for repeats made
              // by a redirect.
              if (redirectLocation.Length == 0)
              {
                RaiseStatus(0);
              }

              if (uploadData.Length != 0)
                UploadSource(new ByteUploadSource(uploadData), "PostData", true);

              if (uploadStream != null)
              {
                UploadSource(uploadStream, "UploadStream", closeUploadStream);
                if (closeUploadStream) uploadStream = null;
              }
              else if (attachedFile != null && attachedFile.Length > 0)
              {
                try
                {
                  UploadSource(new BufferedUploadSource(new FileUploadSource(attachedFile)), "AttachedFile", true);
                }
                catch (IOException e1)
                {
                  throw new CertException(e1, 151, "Cannot open AttachedFile: " + CertException.MessageOf(e1));
                }
              }

              // The zero-length chunk followed by an empty line ends a chunked body.
              if (chunkedEncoding)
              {
                // send extra chunk to signify end of OutboundBuffer
                base.SendText("0" + IConfigSource.Crlf + IConfigSource.Crlf, 1);
              }

              if (redirectLocation.Length == 0)
              {
                RaiseProgress(0);
              }
            }
          }
          catch (Exception e)
          {
            error = e;
          }
        }
        finally
        {
          ReceiveResponse(error);
          SetChunkedMode(false);
        }

        if (error != null)
        {
          throw new CertException(error);
        }
      }

    }

    private void UploadSource(SplistStream source, string description, bool close)
    {
      try
      {
        int count = 0;
        byte[] buffer = null;
        // In chunked mode each read becomes one chunk, so ChunkSize sets the largest chunk; a
        // ChunkSize of 0 or less falls back to 8192.
        if (chunkedEncoding && chunkSize > 0)
          buffer = new byte[chunkSize];
        else
          buffer = new byte[8192];

        while ((count = source.ReadBlock(buffer, 0, buffer.Length)) > 0)
        {
          if (chunkedEncoding)
          {
            // Each chunk is its hex size line, then the data, then CRLF.
            base.SendText(CertUtil.ToHex(count) + IConfigSource.Crlf, 1);
          }
          SendBuffer(buffer, 0, count, 2);
          if (chunkedEncoding)
          {
            SendData(IConfigSource.CrlfBytes, 1);
          }
        }
      }
      catch (Exception e)
      {
        string message = "Cannot upload " + description + ": " + CertException.MessageOf(e);
        throw new CertException(e, 151, message);
      }
      finally
      {
        // Errors from closing the source are ignored so that they do not hide the outcome of the
        // upload.
        if (close)
        {
          try
          {
            source.CloseStream();
          }
          catch (IOException)
          {
          }
        }
      }
    }

    protected internal string ParseStatusCode(string line)
    {
      try
      {
        PathExpression tokens = new PathExpression(line);
        tokens.NextToken(); // http version
        return tokens.NextToken(); // response number
      }
      catch (Exception)
      {
        string message = (("Http protocol error. Cannot parse status line"));
        if (line != null)
        {
          message = message + " \"" + line + "\"";
        }
        message += ".";
        throw new CertException(151, message);
      }
    }

    protected internal string ParseStatusText(string line)
    {
      try
      {
        PathExpression tokens = new PathExpression(line);
        tokens.NextToken(); // http version
        string code = tokens.NextToken(); // response number
        // The reason phrase is everything after the code and one space, so "HTTP/1.1 404 Not
        // Found" gives "Not Found"; any parse failure yields an empty string.
        return CertUtil.SubstringFrom(line, line.IndexOf(code) + code.Length + 1);
      }
      catch (Exception)
      {
        return IConfigSource.Empty;
      }
    }

    private void ReceiveResponse(Exception error)
    {
      try
      {

        lineReceiver.SetReceiving(true);
        ResponseState = 0;
        ResetReceiver(true, 0);

        // Reads status lines until a final one is accepted; ProcessResponseData sets the state
        // back to 0 after an interim 1xx, and this loop then reads the next status line.
        while (IsConnected() && ResponseState == 0)
        {

          statusLine = ReadLine();
          try
          {
            string code = ParseStatusCode(statusLine);
            string text = ParseStatusText(statusLine);
            RaiseStatusLine(GetHttpVersion(), System.Convert.ToInt32(code, 10), text);
          }
          catch (System.FormatException)
          {
            string message = "Http protocol error. Cannot parse response code in \"" + lastLine + "\".";
            throw new CertException(151, message);
          }

          // The status line is replaced with the receive buffer's raw line, the same text shown in
          // the parse error above.
          statusLine = lastLine;
          responseHeaders.Clear();
          Headers.Clear();

          ResponseState = 1;
          SetAcceptData(true);

          while (IsConnected() && ResponseState == 1)
            ((ITimeoutSettings)this).WaitForData();
        }

        while (IsConnected())
        {
          // A HEAD response never has a body, so for HEAD reaching the body state counts as done.
          if (ResponseState == 3 || (currentAction == 3 && ResponseState == 2))
            break;
          ((ITimeoutSettings)this).WaitForData();
        }

        // A send error is rethrown only when no status line came back; if the server did answer,
        // its status is reported instead.
        if (error != null && CertUtil.IsNullOrEmpty(statusLine))
        {
          throw new CertException(error);
        }

        CheckResponseStatus();

      }
      finally
      {
        SetAcceptData(false);
        lineReceiver.SetReceiving(false);
      }

      if (redirectLocation.Length == 0)
      {
        RaiseProgress(1);
      }

    }

    private void CheckResponseStatus()
    {
      // Every status outside 2xx and 101 ends in exception 151, and PerformAction then decides on
      // redirect or auth retry from that code.
      string code = ParseStatusCode(statusLine);

      if (wwwAuthenticate.Length > 0 && authScheme == 3)
      {
        throw new CertException(160, "Server requires authentication and AuthScheme was set to authNone.");
      }

      if (proxyAuthenticate.Length > 0 && ProxySettings.GetAuthScheme() == 3)
      {
        throw new CertException(160, "Server requires proxy authentication and proxy AuthScheme was set to authNone.");
      }

      // A requested range needs a 206 answer; a 200 would deliver the whole entity, and this is
      // treated as an error. A redirect or challenge goes on to error 151 below, to be followed.
      if (range.Length > 0 && code.StartsWith("2") && !code.Equals("206"))
      {
        string message = "Range operation is not supported by server. Set range to empty to retrieve the entire page.";
        throw new CertException(155, message);
      }

      if (!(code.StartsWith("2") || code.Equals("101")))
      {

        // A 304 or 305 answer to GET or HEAD is not followed, even if it carries a Location
        // header.
        if ((currentAction == 1 || currentAction == 3) && (code.Equals("304") || code.Equals("305")))
          redirectLocation = "";

        // A 303, or a 302 when GetOn302Redirect is set, turns the next request into a GET without
        // a body; an owned upload stream is closed and dropped so it is not sent again.
        if (code.Equals("303") || (code.Equals("302") && getOn302Redirect))
        {
          currentAction = 1;
          uploadData = IConfigSource.EmptyBytes;
          if (closeUploadStream && uploadStream != null)
          {
            try
            {
              uploadStream.CloseStream();
            }
            catch (IOException)
            {
            }
          }
          uploadStream = null;
        }

        string message = ("HTTP protocol error. ") + CertUtil.SubstringFrom(statusLine, statusLine.IndexOf(' ') + 1) + ".";
        throw new CertException(151, message);
      }
    }


    /// <summary>
    /// Only non-negative values are accepted; a negative value, overflow, or text that is not a
    /// number ends in exception 151.
    /// </summary>
    private long ParseNumber(string value, int radix)
    {
      long number = -1;
      try
      {
        number = radix != 10 ? System.Convert.ToInt64(value, radix) : Int64.Parse(value);
        if (number >= 0)
          return number;
      }
      catch (Exception)
      {
      }

      string message = "HTTP protocol error. Value " + value + " not valid.";
      throw new CertException(151, message);
    }

    // given n=v attr, v may optionally be quoted
    internal static string GetHeaderParameter(string header, string name)
    {
      int start = 0;
      int end = -1;
      int quotes = 0;

      start = header.IndexOf(name + "=");
      if (start == -1) return IConfigSource.Empty;

      start += name.Length + 1;
      // The quotes counter starts at 1 for a quoted value and drops at each quote, so commas
      // inside quotes do not end the value.
      if (header[start] == '"') start += ++quotes;
      for (int i = start; end == -1 && i < header.Length; i++)
      {
        switch (header[i])
        {
          case ',':
            if (quotes == 0) end = i;
            if (end > 0 && header[end - 1] == '"') end--;
            break;
          case '"':
            quotes--;
            break;
        }
      }
      // With no ending comma the value runs to the end of the header, less a closing quote.
      if (end == -1) end = header.Length - (header[header.Length - 1] == '"' ? 1 : 0);

      return CertUtil.SubstringRange(header, start, end);
    }

    private void ParseAuthChallenge(string challenge)
    {
      if (challenge.Length == 0)
        return;

      // Any challenge keeps the connection open, so the authenticated retry goes over the same
      // socket, as NTLM and Negotiate require.
      holdConnection = true;
      string lower = challenge.ToLower();
      if (lower.StartsWith("ntlm") || lower.StartsWith("negotiate"))
      {
        PathExpression tokens = new PathExpression(challenge);
        ntlmScheme = tokens.NextToken(); // auth method
        // A bare "NTLM" or "Negotiate" with no token starts the handshake; the token only comes
        // with the next challenge.
        if (tokens.HasMoreTokens())
        {
          ntlmChallenge = tokens.NextToken();
        }
        else
        {
          ntlmChallenge = IConfigSource.Empty;
        }
      }
      else
      {
        digestQop = GetHeaderParameter(challenge, "qop");
        digestAlgorithm = GetHeaderParameter(challenge, "algorithm");
        if (digestAlgorithm.Length == 0)
          digestAlgorithm = "MD5";
        digestRealm = GetHeaderParameter(challenge, "realm");
        digestNonce = GetHeaderParameter(challenge, "nonce");
        digestOpaque = GetHeaderParameter(challenge, "opaque");

        // Of the qop options offered, the first of "auth" or "auth-int" is used; if there is
        // neither, qop is left out.
        if (digestQop.Length > 0)
        {
          string[] options = CertUtil.Split(digestQop, ",", true);
          digestQop = "";
          for (int i = 0; i < options.Length; i++)
          {
            if (options[i].Equals("auth") || options[i].Equals("auth-int"))
            {
              digestQop = options[i];
              break;
            }
          }
        }

        // A client nonce starting with '*' is kept across challenges; otherwise a new one is made
        // from the challenge fields and a varying value, and the nonce count starts again.
        if (digestQop.Length > 0 && !clientNonce.StartsWith("*"))
        {
          clientNonce = digestQop + "" + digestAlgorithm + "" + digestRealm + "" + digestNonce + "" + digestOpaque + "" + nonceSource.NextNonce();
          clientNonce = HashHex(6, clientNonce);
          nonceCount = 0;
        }
      }
    }

    /// <summary>
    /// While a redirect is pending its headers are not recorded or raised, but Location, auth and
    /// framing headers are still handled.
    /// </summary>
    private void ProcessHeader(string name, string value)
    {
      if (redirectLocation.Length == 0)
        AddHeader(name, value);

      name = name.ToLower();
      // Location is kept only for a 3xx status; a Location on another status is ignored.
      if (name.StartsWith("location") && followRedirects != 0)
      { // if redirecting, keep the new location
        try
        {
          string code = ParseStatusCode(statusLine);
          if (code.StartsWith("3"))
          {
            redirectLocation = value;
          }
        }
        catch (CertException e)
        {
          ReportError(e);
        }
      }
      else if (name.StartsWith("www-authenticate"))
      {
        string lower = value.ToLower();
        // Auth scheme 7 accepts any challenge; otherwise only the challenge for the chosen scheme
        // is recorded. The order of tests decides which scheme wins when several challenges come
        // in.
        if ((authScheme == 7 || authScheme == 0) && (lower.IndexOf("basic") > -1))
        {
          wwwAuthenticate = value;
          ParseAuthChallenge(wwwAuthenticate);
        }
        else if ((authScheme == 7 || authScheme == 1) && (lower.IndexOf("digest") > -1))
        {
          wwwAuthenticate = value;
          ParseAuthChallenge(wwwAuthenticate);
        }
        else if ((authScheme == 7 || authScheme == 4) && (lower.IndexOf("ntlm") > -1))
        {
          wwwAuthenticate = value;
          ParseAuthChallenge(wwwAuthenticate);
        }
        else if ((authScheme == 7 || authScheme == 5) && (lower.IndexOf("negotiate") > -1))
        {
          wwwAuthenticate = value;
          ParseAuthChallenge(wwwAuthenticate);
        }
      }
      else if (name.StartsWith("proxy-authenticate"))
      {
        int proxyScheme = ProxySettings.GetAuthScheme();
        string lower = value.ToLower();
        if ((proxyScheme == 6 || proxyScheme == 0) && (lower.IndexOf("basic") > -1))
        {
          proxyAuthenticate = value;
          ParseAuthChallenge(proxyAuthenticate);
        }
        else if ((proxyScheme == 6 || proxyScheme == 1) && (lower.IndexOf("digest") > -1))
        {
          proxyAuthenticate = value;
          ParseAuthChallenge(proxyAuthenticate);
        }
        else if ((proxyScheme == 6 || proxyScheme == 4) && (lower.IndexOf("ntlm") > -1 || lower.IndexOf("negotiate") > -1))
        {
          proxyAuthenticate = value;
          ParseAuthChallenge(proxyAuthenticate);
        }
      }
      else if (allowCompression && name.StartsWith("content-encoding"))
      {
        if (value.IndexOf("gzip") > -1)
        {
          compressionMethod = Flags.Gzip;
        }
        else if (value.IndexOf("deflate") > -1)
        {
          compressionMethod = Flags.Deflate;
        }
        if (compressionMethod != -1)
        {
          decompressor = new GzipDecompressor();
          decompressedBuffer = new ContentBuffer();
          inflateBuffer = new byte[65536];
          gzipHeaderRead = false;
        }
      }
      else if (name.StartsWith("content-length") && transferEncoding == 0)
      {
        try
        {
          remainingLength = ParseNumber(value.Trim(), 10);
          transferProgress[1].total = remainingLength;
          transferEncoding = 1;
        }
        catch (CertException e2)
        {
          ReportNonFatalError(e2);
          // A bad Content-Length leaves the body length unknown, so unless this is HEAD the
          // connection is shut down.
          if (currentAction != 3) // no body with head request
          {
            try
            {
              Disconnect(false, false);
            }
            catch (CertException)
            {
            }
          }
          ReportError(e2);
        }
      }
      else if (name.StartsWith("transfer-encoding"))
      {
        transferEncoding = 2;
      }
      else if (name.StartsWith("content-type"))
      {
        int end = value.IndexOf(";");
        if (end == -1)
        {
          end = value.Length;
        }
        returnedContentType = CertUtil.SubstringRange(value, 0, end);
      }
      else if (name.StartsWith("set-cookie"))
      {
        Cookie cookie = Cookie.Parse(value);
        if (cookie != null)
        {
          SetCookie(cookie);
        }
      }

    }

    // deencapsulates http content before calling component notification
    public override void ProcessResponseData(byte[] data, bool isLine)
    {

      // ResponseState: 0 waiting for a status line, 1 reading headers, 2 reading the body, 3
      // response complete.
      switch (ResponseState)
      {
        case 1:
          // receiving headers

          // ResponseHeader packets are CRLF-terminated
          if (data.Length > 0)
          {

            // Each header line is stored with CRLF appended, so GetResponseText returns the header
            // block as received.
            responseHeaders.Append(data).Append(IConfigSource.CrlfBytes);

            string line = CertUtil.DecodeLine(data);
            string name = headerParser.GetHeaderName(line);
            string value = headerParser.GetHeaderValue(line);
            ProcessHeader(name, value);
          }
          else
          {

            try
            {
              // An empty line ends the headers; for an interim 1xx response (other than 101) the
              // state goes back to 0 so the real status line that follows is read.
              if (!(statusLine.Length != 0 && (!ParseStatusCode(statusLine).StartsWith("1") || ParseStatusCode(statusLine).StartsWith("101"))))
              { // ignore interim 1xx responses
                transferEncoding = 0;
                ResponseState = 0;
                SetAcceptData(false);
                break;
              }
            }
            catch (CertException e)
            {
              ReportNonFatalError(e);
            }

            int status = Int32.Parse(ParseStatusCode(statusLine));

            // doc has no content
            if ((transferEncoding == 1 && remainingLength == 0) || status == 204 || status == 304 || status == 101)
            {
              ResponseState = 3;
              ResetReceiver(true, 0);
            }
            else
            {
              ResponseState = 2;
              if (redirectLocation.Length == 0)
              {

                bool toFile = base.HasDownloadTarget();
                switch (status)
                {
                  case 200:
                  case 206:
                    break;

                  // Only 200 and 206 bodies go to the local file; an error or redirect page is
                  // kept in memory unless a range was requested.
                  default:
                    if (range.Length == 0)
                      toFile = false;
                    break;
                }

                if (toFile)
                {
                  BodyMode = 2; // receiving file
                  if (base.localFileName.Length > 0)
                  {
                    try
                    {
                      OpenLocalFile(0L);
                    }
                    catch (CertException e)
                    {
                      ReportError(e);
                      ReportNonFatalError(e);
                    }
                  }
                }
                else
                {
                  BodyMode = 1; // keep in memory
                }

                RaiseStatus(1);

              }

              // Chunked bodies stay in line mode to read the first size line; otherwise the
              // receiver is switched to fixed-size reads, capped by the remaining Content-Length.
              if (transferEncoding != 2)
              {
                if (transferEncoding == 1 && remainingLength < GetReceiveBufferSize())
                {
                  ResetReceiver(false, remainingLength);
                }
                else
                {
                  ResetReceiver(false, GetReceiveBufferSize());
                }
              }

            }

          }

          break;

        case 2:
          // Chunked bodies alternate between size lines (state 2) and chunk data (state 3); state
          // 4 follows the zero-size chunk and collects trailer headers until an empty line.
          if (transferEncoding == 2 && isLine)
          {
            // expecting chunk size line
            if (data.Length > 0)
            {

              try
              {
                string sizeLine = CertUtil.DecodeLine(data).Trim();
                // Chunk extensions after ';' are dropped, so "1a;name=v" is read as hex 1a, i.e.
                // 26 bytes.
                int separator = sizeLine.IndexOf(";");
                if (separator > 0)
                {
                  sizeLine = CertUtil.SubstringRange(sizeLine, 0, separator);
                }
                remainingLength = ParseNumber(sizeLine, 16);

                // A zero-size chunk is the last chunk; what follows are optional trailers, ended
                // by an empty line.
                if (remainingLength == 0)
                {
                  transferEncoding = 4; // expecting trailer headers, etc.
                }
                else
                {
                  transferEncoding = 3;
                  ResetReceiver(false, remainingLength);
                }

              }
              catch (CertException e)
              {
                // An unparseable chunk size closes the connection, because the body framing can no
                // longer be followed.
                try
                {
                  Disconnect(false, false);
                }
                catch (CertException)
                {
                }
                ReportError(e);
              }
            }
          }
          else if (transferEncoding == 4)
          {
            // expecting empty line and/or trailer headers

            if (data.Length > 0)
            {
              responseHeaders.Append(data).Append(IConfigSource.CrlfBytes);

              string line = CertUtil.DecodeLine(data);
              string name = headerParser.GetHeaderName(line);
              string value = headerParser.GetHeaderValue(line);
              if (redirectLocation.Length == 0)
              {
                AddHeader(name, value);
              }
            }
            else
            {
              ResponseState = 3;
            }
          }
          else
          {
            // expecting content
            if (redirectLocation.Length == 0)
            {

              int count = data.Length;
              // With Content-Length or inside a chunk, only up to remainingLength bytes of this
              // packet belong to the body; the rest is left uncounted.
              if (transferEncoding == 3 || transferEncoding == 1)
              {
                count = (int)Math.Min(count, remainingLength);
                remainingLength -= count;
              }

              int received = count;
              if (decompressor != null)
              {
                // uncompress gzipped/deflated content
                int offset = 0;

                // Gzip member header parsing runs only once per response, on the first body
                // packet; the fixed part is 10 bytes (magic 31,139, method 8, flags, 4-byte mtime,
                // extra-flags, OS), so a first packet shorter than 10 bytes is rejected even if
                // the header would arrive in later packets.
                if (compressionMethod == Flags.Gzip // gzip
                   && !gzipHeaderRead)
                {
                  if (count < 10 || data.Length < count)
                  {
                    throw new CertException(102, "The GZIP header is invalid.");
                  }
                  if (!(data[offset++] == 31 && data[offset++] == 139 && data[offset++] == 8))
                  {
                    throw new CertException(102, "The GZIP header is invalid.");
                  }
                  byte flags = data[offset++];
                  // Bits 5 to 7 of the gzip flag byte are reserved; any of them set (mask 224)
                  // makes the stream invalid.
                  if ((flags & 224) != 0) // reserved bits must be zero
                  {
                    throw new CertException(102, "The GZIP header is invalid.");
                  }
                  // Skips the 4-byte modification time; the two increments that follow skip the
                  // extra-flags byte and the OS byte.
                  offset = offset + 4;
                  offset++;
                  offset++;
                  // FEXTRA: a little-endian 16-bit length then that many bytes, e.g. low 6 and
                  // high 1 give 6 + 256 = 262 bytes to skip.
                  if ((flags & 4) != 0)
                  { // extra field length is 2 bytes
                    if (count - offset < 2) throw new CertException(102, "The GZIP header is invalid.");
                    int low = data[offset++] & 0xff;
                    int high = data[offset++] & 0xff;

                    int extraLength = low + (high << 8);
                    if (extraLength > count - offset) throw new CertException(102, "The GZIP header is invalid.");
                    offset += extraLength;
                  }
                  // FNAME and FCOMMENT are zero-terminated strings; each loop consumes through the
                  // terminating zero and fails if the packet ends first.
                  if ((flags & 8) != 0)
                  {
                    do
                    {
                      if (offset >= count) throw new CertException(102, "The GZIP header is invalid.");
                    } while (data[offset++] != 0);
                  }
                  if ((flags & 16) != 0)
                  {
                    do
                    {
                      if (offset >= count) throw new CertException(102, "The GZIP header is invalid.");
                    } while (data[offset++] != 0);
                  }
                  // FHCRC adds a 2-byte header CRC that is skipped, not checked.
                  if ((flags & 2) != 0)
                  {
                    if (count - offset < 2) throw new CertException(102, "The GZIP header is invalid.");
                    offset++;
                    offset++;
                  }
                  gzipHeaderRead = true;
                }
                // Only the bytes after the header are fed to the decompressor; for deflate, or
                // after the first gzip packet, offset stays 0.
                decompressor.Feed(data, offset, count - offset);
                int inflated = 0;
                // Drains the decompressor in inflateBuffer-sized pieces until it reports nothing
                // pending, so one compressed packet may yield several 64 KB pieces.
                do
                {
                  inflated = decompressor.Inflate(inflateBuffer, 0, inflateBuffer.Length);
                  decompressedBuffer.Append(inflateBuffer, 0, inflated);
                } while (decompressor.GetMoreAvailable() > 0);
                data = decompressedBuffer.GetData();
                count = data.Length;
                decompressedBuffer.Clear();
              }

              // The limit is applied to the bytes kept in memory; because it uses bytesTransferred
              // before this packet is added, a packet that crosses the cap is truncated to what is
              // left.
              if (BodyMode == 1 && transferLimit > 0) // downloading into memory
              {
                count = Math.Min(count, (int)(transferLimit - bytesTransferred));
              }

              // The byte count advances by the compressed size actually taken from the wire, not
              // the inflated size, so BytesTransferred matches the transfer length.
              bytesTransferred += received;

              if (BodyMode == 1)
              { // downloading into memory

                if (count > 0)
                {
                  responseBody.Append(data, 0, count);
                }
                RaiseTransfer(1, bytesTransferred, data);
              }
              else if (BodyMode == 2)
              {
                try
                {
                  WriteDownloadData(data, 0, count, IConfigSource.EmptyBytes);
                  RaiseTransfer(1, bytesTransferred, IConfigSource.EmptyBytes);
                }
                catch (CertException e)
                {
                  BodyMode = 0;
                  ReportError(e);
                  ReportNonFatalError(e);
                }
              }

            }
            else
            {
              bytesTransferred += data.Length;
              // a redirect's chunk is counted down too, so its framing is followed to the end
              if (transferEncoding == 3)
                remainingLength -= data.Length;
            }

            // After body bytes are taken, the receiver is re-armed: at the end of a chunk it goes
            // back to line mode for the next size line, and at the end of a Content-Length body
            // the response is complete.
            switch (transferEncoding)
            {
              case 3: // express chunk
                if (remainingLength == 0)
                {
                  transferEncoding = 2;
                  ResetReceiver(true, 0);
                }
                else if (remainingLength < GetReceiveBufferSize())
                {
                  ResetReceiver(false, remainingLength);
                }
                break;

              case 1: // content-length
                if (remainingLength == 0)
                {
                  ResponseState = 3;
                  ResetReceiver(true, 0);
                }
                else if (remainingLength < GetReceiveBufferSize())
                {
                  ResetReceiver(false, remainingLength);
                }
                // while following a redirect, ignore additional data
                if (redirectLocation.Length > 0 && bytesTransferred + data.Length >= remainingLength)
                {
                  ResponseState = 3;
                }
                break;
            }
          }

          break;
      }
    }


    /// <summary>
    /// The receiver is paused while its mode changes so no data is handed over with a half-applied
    /// setting; line mode splits on CRLF, otherwise reads are of the given length.
    /// </summary>
    protected internal void ResetReceiver(bool lineMode, long length)
    {
      bool wasEnabled = GetAcceptData();
      SetAcceptData(false);
      SetLineMode(lineMode);
      SetEndOfLine(lineMode ? IConfigSource.CrlfBytes : IConfigSource.EmptyBytes);
      lineReceiver.SetLimit((int)length);
      SetAcceptData(wasEnabled);
    }

    // set members to default state
    protected internal virtual void ResetRequest()
    {
      ResetDefaults();
    }

    internal void ResetAuthState()
    {
      digestRealm = "";
      digestQop = "";
      digestAlgorithm = "md5";
      digestNonce = "";
      clientNonce = "";
      nonceCount = 0;
      digestOpaque = "";
    }

    // resets senders parameters to their defaults
    private void ResetDefaults()
    {
      urlPort = defaultPort;
      urlScheme = DefaultScheme;

      // reset data params
      uploadData = IConfigSource.EmptyBytes;

      string empty;
      requestMethod = empty = "";
      range = empty;
      redirectLocation = empty;
      methodOverride = empty;
      base.localFileName = empty;
      attachedFile = empty;
      statusLine = empty;
      extraHeaders = empty;
      pragma = empty;
      referer = empty;
      ifModifiedSince = empty;
      fromAddress = empty;
      accept = empty; // accept
      returnedContentType = empty;
      contentType = empty;
      urlPath = empty;
      urlHost = empty;
      requestedUrl = empty;
      ResetAuthState();
      // NTLM and Negotiate require the connection to persist across the handshake, so the hold
      // follows the scheme.
      holdConnection = authScheme == 4 || authScheme == 5;
      proxyAuthenticate = wwwAuthenticate = ntlmChallenge = "";
      authAttempts = 0;
      ProxySettings.authorization = "";
      authorization = password = userName = IConfigSource.Empty;
      cookies.Clear(); // cookies
      Headers.Clear(); // headers
      ResetCompression();
    }

    private void ResetCompression()
    {
      // gzip
      decompressor = null;
      compressionMethod = -1;
      decompressedBuffer = null;
      inflateBuffer = IConfigSource.EmptyBytes;
      gzipHeaderRead = false;
    }

    internal void ResetResponseState()
    {
      base.ResetBytesSent();
      remainingLength = 0;
      bytesTransferred = 0;
      transferEncoding = 0;
      BodyMode = 0;
      if (TransferLog != null)
      {
        TransferLog.Clear();
      }
    }

    public bool IsIdle()
    {
      return currentAction == 0;
    }

    /// <summary>
    /// Returns true when the request should be sent again to redirectLocation. Mode 1 always
    /// follows, mode 2 only when the scheme is unchanged, any other value never.
    /// </summary>
    private bool TryRedirect(int attemptsLeft)
    {

      if (redirectLocation.Length != 0)
      {
        bool follow = false;
        switch (followRedirects)
        {
          case 1: // always follow
            follow = true;
            break;
          case 2: // follow only when the scheme stays the same
            {
              string[] scheme = new string[1] { urlScheme };
              string[] host = new string[1] { urlHost };
              int[] port = new int[1] { urlPort };
              string[] path = new string[1] { urlPath };
              string[] user = new string[1] { userName };
              string[] pass = new string[1] { password };

              // The parse goes into copies, so the current URL fields are untouched when the
              // scheme check fails.
              ParseUrl(redirectLocation, scheme, host, path, user, pass, port, true);

              follow = CertUtil.EqualsIgnoreCase(urlScheme, scheme[0]);
            }
            break;
          default:
            follow = false;
            break;
        }

        if (follow)
        {
          if (attemptsLeft > 0)
          {
            bool[] proceed = new bool[1] { true };
            // The owner may veto the redirect; a vetoed redirect leaves the 3xx error in place.
            RaiseRedirectCheck(redirectLocation, proceed);
            if (proceed[0])
            {
              ReportError(null);
              ApplyUrl(redirectLocation, true); // connect to new url
            }
            return proceed[0];
          }
          else
          {
            // Once the redirect budget is spent, the 3xx error is replaced with error 310.
            ReportError(null);
            ReportError(new CertException(310, ("There were too many redirects.")));
          }
        }

      }
      return false;
    }

    /// <summary>
    /// Decides whether a 401/407 answer deserves a retry; the pending error is cleared where the
    /// handshake should go on, and the result is true only when no error is left.
    /// </summary>
    private bool ShouldRetryAuth(bool[] closeConnection)
    {

      if (wwwAuthenticate.Length != 0 || proxyAuthenticate.Length != 0)
      {
        // A server challenge takes precedence; the proxy challenge is used only when there is no
        // server challenge.
        bool proxy = wwwAuthenticate.Length == 0;
        string challenge = proxy ? proxyAuthenticate.ToLower() : wwwAuthenticate.ToLower();

        switch (proxy ? ProxySettings.GetAuthScheme() : authScheme)
        {

          case 0:
          case (2):
          case 6:
            break;

          case 1:
            if (challenge.StartsWith("digest"))
            {
              // Digest is retried once; a second 401 means the credentials were refused.
              if (authAttempts == 0) // try again with same credentials
              {
                ReportError(null);
              }
            }
            break;

          case (4):
          case (5):
            if (challenge.StartsWith("ntlm") || challenge.StartsWith("negotiate"))
            {
              if (proxy)
              {
                // The NTLM/Negotiate handshake goes on until credentials were sent and no new
                // token came back, which means they were refused.
                if (!(ProxySettings.authorization.Length != 0 && ntlmChallenge.Length == 0))
                {
                  ReportError(null);
                }
                HeaderEntry connection = headerParser.FindHeader(Headers, "Proxy-Connection");
                // A proxy that says it will close the connection forces a reconnect before the
                // next handshake step.
                closeConnection[0] = (connection != null && CertUtil.EqualsIgnoreCase(connection.GetValue(), "close"));
              }
              else
              {
                if (!(authorization.Length != 0 && ntlmChallenge.Length == 0))
                {
                  ReportError(null);
                  closeConnection[0] = false;
                }
              }
            }
            break;

          case 7: // may have set to auto but not yet specified any supported AuthScheme property
            break;

        }

      }

      return (pendingError == null);
    }

    public void ExecuteAction(int action)
    {
      try
      {
        PerformAction(action);
      }
      finally
      {
        authAttempts = 0;
      }
    }

    /// <summary>
    /// Runs one action to completion, repeating the request for redirects and auth handshakes.
    /// Actions: 1 GET, 2 POST, 3 HEAD, 4 reset, 5 PUT, 6 DELETE; 0 only lets pending events run.
    /// </summary>
    public void PerformAction(int action)
    {
      if (action == 0)
      {
        ((ITimeoutSettings)this).ProcessPending();
        return;
      }

      // Only one action may run at a time; currentAction is set to 0 again in the finally below.
      if (currentAction != 0)
      {
        // busy performing some other action
        throw new CertException(143, "Busy performing other action.");
      }

      // prepare to exec
      currentAction = action;

      int redirectsLeft = maxRedirectAttempts;

      try
      {

        // exec
        while (true)
        {

          // Response state is cleared on each pass so a redirect or retry starts with no leftover
          // headers, body or decompressor.
          ResetResponseState();
          // cleanup headers
          Headers.Clear();
          ResetCompression();

          statusLine = "";
          redirectLocation = "";
          returnedContentType = ""; // remote content-type
          ResponseState = 0;

          responseHeaders.Clear(); // returned headers
          responseBody.Clear(); // returned doc

          try
          {
            if (currentAction != 4)
            {
              BuildAuthorization();
              BuildProxyAuthorization();
            }

            // A challenge that came back with no usable credentials is turned into error 160
            // instead of sending the same request again.
            if (!(currentAction == 4 || wwwAuthenticate.Length == 0 || authorization.Length > 0))
            {
              string message = "Server requires authentication but valid authorization credentials could not be found.";
              ReportError(new CertException(160, message));
            }
            else if (!(currentAction == 4 || proxyAuthenticate.Length == 0 || ProxySettings.authorization.Length > 0))
            {
              string message = "Server requires proxy authentication but valid proxy authorization credentials could not be found.";
              ReportError(new CertException(160, message));
            }
            else
            {
              switch (currentAction)
              {
                case 1:
                  SendRequest("GET", false);
                  break;
                case 2: // doc POST
                  SendRequest("POST", true);
                  break;
                case 3: // head
                  SendRequest("HEAD", false);
                  break;
                case 4:
                  ResetRequest();
                  return;
                case 5:
                  SendRequest("PUT", true);
                  break;
                case 6:
                  SendRequest("DELETE", false);
                  break;
              }
            }
          }
          catch (CertException e)
          {
            ReportError(new CertException(e));
          }

          // With keep-alive off the connection is closed by default; ShouldRetryAuth may clear
          // this for an NTLM step.
          bool[] closeConnection = new bool[1] { (keepAlive == false) };
          bool retry = false; // following a redirect or an authorization response
          bool authRetry = false;

          if (pendingError != null)
          {
            switch (pendingError.GetErrorCode())
            {
              case 151: // client http errors
              case 32000:
                if (TryRedirect(redirectsLeft))
                {
                  redirectsLeft--; // count attempts to redirect
                  authAttempts = 0;
                  retry = true;
                }
                else if (ShouldRetryAuth(closeConnection))
                {
                  authAttempts++; // authorization attempts
                  retry = true;
                  authRetry = true;
                }
                break;
              case 201:
                closeConnection[0] = true;
                break;
            }
          }

          // if non-keep alive connection, then wait for it to close
          bool waitForClose = (keepAlive == false && closeConnection[0] == false && !authRetry);

          if (closeConnection[0] == true)
          {
            Disconnect(false, false);
            waitForClose = true;
          }

          if (waitForClose)
          {
            // Waits until both the socket and any proxy tunnel are closed, so the next request
            // starts from a clean connection.
            while (IsConnected() || (firewallSettings != null && firewallSettings.IsTunnelOpen()))
              ((ITimeoutSettings)this).WaitForData(); // wait for the connection to close
          }

          // redirect loop
          if (retry == false)
            break;
        }
      }
      finally
      {

        // done, reset params
        currentAction = 0;

        ResetLineMode();
        redirectLocation = IConfigSource.Empty;
        wwwAuthenticate = IConfigSource.Empty;
        proxyAuthenticate = IConfigSource.Empty;

        ResetCompression();

        base.CloseLocalFile();
      }

      // A stored error, if any, comes out only after the state was reset in the finally.
      ThrowPendingError();
    }

    // simple assignment of the url

    public void SetUrl(string url)
    {
      ApplyUrl(url, false);
    }

    /// <summary>
    /// Sets the target URL. A redirect Location is resolved against the current URL, and leaving
    /// host, port or scheme closes the current connection.
    /// </summary>
    private void ApplyUrl(string url, bool isRedirect)
    {
      int[] port = new int[1];
      string[] scheme = new string[1] { "" };
      string[] host = new string[1] { "" };
      string[] path = new string[1] { "" };
      string[] user = new string[1] { "" };
      string[] pass = new string[1] { "" };

      string oldHost = urlHost;
      int oldPort = urlPort;

      if (url.Length == 0)
      { // default by scratch
        requestedUrl = "";
        urlScheme = DefaultScheme;
        urlHost = "";
        urlPort = defaultPort;
        urlPath = "";
        userName = "";
        password = "";

      }
      else
      {
        if (isRedirect)
        { // server's location, possibly relative to the current url
          // A Location equal to the URL just asked for would loop, so the connection is dropped
          // and error 151 thrown unless identical redirects are allowed.
          if (!allowIdenticalRedirect && CertUtil.EqualsIgnoreCase(url, requestedUrl))
          { // prevent redirect to self
            Disconnect(false, false);
            string message = "Attempting to redirect to identical URL.  Aborting connection.";
            throw new CertException(151, message);
          }

          // Current parts are the defaults, so a relative Location keeps scheme, host, port and
          // the directory of the path.
          scheme[0] = urlScheme;
          host[0] = urlHost;
          port[0] = urlPort;
          path[0] = urlPath;
        }
        else
        { // user's URL
          string upper = url.ToUpper();
          if (upper.StartsWith(HttpScheme + ":"))
          {
            defaultPort = 80;
          }
          else if (upper.StartsWith(HttpsScheme + ":"))
          {
            defaultPort = 443;
          }
          port[0] = defaultPort;
          scheme[0] = DefaultScheme;
        }

        requestedUrl = url;

        ParseUrl(url, scheme, host, path, user, pass, port, isRedirect);

        urlPath = path[0];
        if (!(CertUtil.EqualsIgnoreCase(urlScheme, scheme[0])
          && CertUtil.EqualsIgnoreCase(urlHost, host[0])
          && urlPort == port[0]))
        {
          Disconnect(false, false);
        }

        if (scheme[0].Length > 0)
        {
          urlScheme = scheme[0]; // url
        }
        if (host[0].Length > 0)
        {
          urlHost = host[0]; // host
        }
        if (port[0] != 0)
        {
          urlPort = port[0]; // port
        }
        // Digest state belongs to the old URL's challenge and is cleared here.
        ResetAuthState();

        urlScheme = scheme[0];
        urlHost = host[0];
        urlPort = port[0];

        // Credentials in the URL replace the stored ones; for a user URL or always-follow mode an
        // URL with no credentials keeps the stored ones, while a limited redirect always takes
        // what the Location carries.
        if (!((!isRedirect || followRedirects == 1) && user[0].Length == 0
          && pass[0].Length == 0))
        {
          userName = user[0];
          password = pass[0];
        }

        if (isRedirect == false)
        {
          // Cookies are filtered only when a user-set URL goes to another host or port.
          if (!(urlPort == oldPort
            && CertUtil.EqualsIgnoreCase(urlHost, oldHost)))
          {
            RemoveExpiredCookies(); // clear cookies if needed
          }
        }

        BuildAuthorization();

        authAttempts = 0; // init. redirect/auth attempt count
      }
    }

    /// <summary>
    /// Splits a URL into parts written to the one-element arrays. Parts missing from the URL keep
    /// the values the caller put in; for a relative redirect path[0] must hold the current path.
    /// </summary>
    private void ParseUrl(string url, string[] scheme, string[] host, string[] path, string[] user, string[] pass, int[] port, bool isRedirect)
    {
      string query = "";
      string literalHost = null;
      // A bracketed IPv6 literal is taken out first so its colons are not read as a port
      // separator.
      int index = url.IndexOf("[");

      if (index > -1)
      {
        int end = url.IndexOf("]", index);
        literalHost = CertUtil.SubstringRange(url, index, end + 1);
        url = CertUtil.SubstringRange(url, 0, index) + CertUtil.SubstringFrom(url, end + 1);
      }

      index = url.IndexOf("?");
      if (index > -1)
      {
        query = CertUtil.SubstringFrom(url, index + 1);
        url = CertUtil.SubstringRange(url, 0, index);
      }

      index = url.IndexOf("://");
      if (index > -1)
      { // scheme is specified
        string givenScheme = scheme[0] = CertUtil.SubstringRange(url, 0, index);

        // An explicit http or https scheme resets the port to 80 or 443; an explicit port later
        // overrides this.
        if (CertUtil.EqualsIgnoreCase(givenScheme, HttpScheme))
        {
          port[0] = 80;
        }
        else if (CertUtil.EqualsIgnoreCase(givenScheme, HttpsScheme))
        {
          port[0] = 443;
        }

        url = CertUtil.SubstringFrom(url, index + 3);
        path[0] = "";

      }

      if (index < 0 && isRedirect)
      {
        // relative location

        if (url[0] == '/')
        {
          path[0] = url;
        }
        else
        {
          if (url[0] == '.' && url[1] == '/')
          {
            // trim file name of ./doc.html to doc.html
            url = CertUtil.SubstringFrom(url, 2);
          }

          // Relative paths replace the last path segment: current "/a/b.html" with "c.html" gives
          // "/a/c.html".
          int length = path[0].Length;
          while (length > 0 && path[0][length - 1] != '/') length--;

          if (length == 0)
          {
            path[0] = "/" + url;
          }
          else
          {
            path[0] = path[0].Substring(0, length) + url;
          }

        }

      }
      else
      { // parse host, port and credentials
        index = url.IndexOf("/");
        if (index > -1)
        {
          path[0] = CertUtil.SubstringFrom(url, index);
          url = CertUtil.SubstringRange(url, 0, index);
        }

        index = url.IndexOf(":");
        if (index > -1)
        {
          // With "user:pass@host:port" the first colon belongs to the credentials, so the search
          // moves to the colon after it.
          if (url.IndexOf("@", index) > -1)
          {
            index = url.IndexOf(":", index + 1);
          }
        }
        if (index > -1)
        {
          port[0] = Int32.Parse(CertUtil.SubstringFrom(url, index + 1));
          url = CertUtil.SubstringRange(url, 0, index);
        }
        host[0] = url;

        index = url.IndexOf("@");
        if (index > -1)
        {
          host[0] = CertUtil.SubstringFrom(url, index + 1);
          url = CertUtil.SubstringRange(url, 0, index);

          index = url.IndexOf(":");
          if (index > -1)
          {
            pass[0] = CertUtil.SubstringFrom(url, index + 1);
            url = CertUtil.SubstringRange(url, 0, index);
          }

          user[0] = url;
        }
      }

      if (literalHost != null)
      {
        host[0] = literalHost;
        SetPreferIPv6(true);
      }

      // encode the url
      bool encode = isRedirect ? encodeRedirectLocation : encodeUrl;
      // An empty path becomes "/" because a request line needs a path.
      if (path[0].Length == 0)
      {
        path[0] = "/";
      }
      if (encode)
      {
        if (path[0].Length > 0)
        {
          path[0] = EncodeUrlPart(path[0], false);
        }
        if (query.Length > 0)
        {
          if (encodeQueryString)
          {
            query = EncodeUrlPart(query, true);
          }
        }
      }
      if (query.Length > 0)
      {
        path[0] = path[0] + "?" + query;
      }

    } // parseurl

    // encodes passed in str based on url encoding rules
    protected internal string EncodeUrlPart(string value, bool isQuery)
    {
      // In a path '/' stays literal and '=' is encoded; in a query it is the other way round.
      urlEncoder.SetLiteral('/', !isQuery);
      urlEncoder.SetLiteral('=', isQuery);
      urlEncoder.SetInput(CertUtil.GetLatin1Bytes(value));
      urlEncoder.Encode(); // perform the encoding
      return CertUtil.GetLatin1String(urlEncoder.GetOutput());
    }


    public string GetRequestPath()
    {
      return urlPath;
    }

    public ProxySettings GetProxySettings()
    {
      return ProxySettings;
    }

    public void SetProxySettings(ProxySettings value)
    {
      ProxySettings = value;
    }

    public byte[] GetUploadData()
    {
      return uploadData;
    }

    public void SetUploadData(byte[] value)
    {
      uploadData = CertUtil.CopyOrEmpty(value);
    }

    public void SetContentType(string value)
    {
      contentType = value != null ? value : IConfigSource.Empty;
    }

    public string GetReturnedContentType()
    {
      return returnedContentType;
    }

    public bool IsTransferLogEnabled()
    {
      return TransferLog != null;
    }

    public void SetTransferLogEnabled(bool enable)
    {
      if (enable)
        TransferLog = new ByteBuffer();
      else
        TransferLog = null;
    }

    public string GetTransferLog()
    {
      if (TransferLog == null)
        return "";
      else
        return CertUtil.GetLatin1String(TransferLog.ToArray());
    }

    public bool GetAllowCompression()
    {
      return allowCompression;
    }

    public void SetAllowCompression(bool value)
    {
      allowCompression = value;
    }

    public bool GetChunkedEncoding()
    {
      return chunkedEncoding;
    }

    public void SetChunkedEncoding(bool value)
    {
      chunkedEncoding = value;
    }

    public string GetAuthorization()
    {
      BuildAuthorization();
      return authorization;
    }

    /// <summary>
    /// Builds the Proxy-Authorization value from the proxy scheme; digest needs a nonce from an
    /// earlier 407.
    /// </summary>
    private void BuildProxyAuthorization()
    {
      switch (ProxySettings.GetAuthScheme())
      {
        case 0:
          // basic firewall authorization
          ProxySettings.authorization = IConfigSource.Empty;
          if (ProxySettings.GetUser().Length > 0 || ProxySettings.GetPassword().Length > 0)
            ProxySettings.authorization = "Basic " + CertUtil.EncodeBase64(1, ProxySettings.GetUser() + IConfigSource.Colon + ProxySettings.GetPassword());
          break;

        case 1:
          // digest firewall authorization
          ProxySettings.authorization = IConfigSource.Empty;
          if ((ProxySettings.GetUser().Length > 0 || ProxySettings.GetPassword().Length > 0) && digestNonce.Length > 0)
            ProxySettings.authorization = BuildDigestHeader(ProxySettings.GetUser(), ProxySettings.GetPassword(), proxyAuthenticate);
          break;

        case 4:
          ProxySettings.authorization = IConfigSource.Empty;
          // NTLM with authenticate-after-header waits for the first challenge before sending a
          // token.
          if (!(proxyAuthenticateAfterHeader && proxyAuthenticate.Length == 0)) // if we're suppossedly authorizing after seeing a challenge
            ProxySettings.authorization = ntlmScheme + " " + BuildNtlmToken(ntlmScheme, ProxySettings.GetUser(), ProxySettings.GetPassword(), urlHost, ntlmChallenge);
          break;
      }
    }

    /// <summary>
    /// Rebuilds the Authorization value from the current scheme, so a set authorization string is
    /// overwritten here unless the scheme is one this switch does not handle.
    /// </summary>
    private void BuildAuthorization()
    {
      switch (authScheme)
      {
        case 0:
          // basic authorization
          authorization = IConfigSource.Empty;
          if (userName.Length > 0 || password.Length > 0)
            authorization = "Basic " + CertUtil.EncodeBase64(1, userName + IConfigSource.Colon + password);
          break;

        case 1:
          // digest authorization
          authorization = IConfigSource.Empty;
          if ((userName.Length > 0 || password.Length > 0) && wwwAuthenticate.Length > 0 && digestNonce.Length > 0)
            authorization = BuildDigestHeader(userName, password, wwwAuthenticate);
          break;

        case 4: // NTLM
          authorization = IConfigSource.Empty;
          if (!(authenticateAfterHeader && wwwAuthenticate.Length == 0)) // if we're suppossedly authorizing after seeing a challenge
            authorization = ntlmScheme + " " + BuildNtlmToken(ntlmScheme, userName, password, urlHost, ntlmChallenge);
          break;

        case 5: // NEGOTIATE
          authorization = IConfigSource.Empty;
          if (!(authenticateAfterHeader && wwwAuthenticate.Length == 0))
          {
            string spn = GetServicePrincipalName();
            // With no SPN configured, "HTTP/host" is used.
            if (spn == null || spn.Length == 0) spn = "HTTP/" + urlHost; // backstop for SPN
            authorization = "Negotiate " + BuildNtlmToken("Negotiate", userName, password, spn, ntlmChallenge);
          }
          break;
      }
    }

    /// <summary>
    /// Builds the Digest Authorization value; the nonce count goes up on each call, so each header
    /// has a fresh nc.
    /// </summary>
    private string BuildDigestHeader(string user, string pass, string challenge)
    {
      if (challenge.Length == 0)
      {
        return IConfigSource.Empty;
      }

      RequestBuilder header = new RequestBuilder("Digest username=\"" + user + "\"");

      header.Append(", realm=\"" + digestRealm + "\"");
      if (digestQop.Length > 0)
      {
        header.Append(", qop=\"" + digestQop + "\"");
      }
      header.Append(", algorithm=\"" + digestAlgorithm + "\"");
      header.Append(", uri=\"" + GetRequestPath() + "\"");
      header.Append(", nonce=\"" + digestNonce + "\"");
      // nc is the count as 4 big-endian bytes in hex, e.g. 1 gives "00000001".
      byte[] count = CertUtil.Encode(8, CertUtil.ToBigEndian(++nonceCount, 4));
      header.Append(", nc=" + CertUtil.GetLatin1String(count));

      string cnonce = clientNonce;
      if (cnonce.StartsWith("*"))
      {
        cnonce = CertUtil.SubstringFrom(cnonce, 1); // trim magic leading char
      }
      header.Append(", cnonce=\"" + cnonce + "\"");
      header.Append(", response=\"" + ComputeDigestResponse(user, pass, cnonce) + "\"");
      if (digestOpaque.Length > 0)
      {
        header.Append(", opaque=\"" + digestOpaque + "\"");
      }

      return header.GetText();
    }

    // generates digest authorization hash

    private string ComputeDigestResponse(string user, string pass, string cnonce)
    {
      int method = -1;
      string a1 = IConfigSource.Empty;
      if (digestAlgorithm.StartsWith("MD5"))
      {
        method = 6; // method 'MD5'
        a1 = user + IConfigSource.Colon + digestRealm + IConfigSource.Colon + pass;
        if (digestAlgorithm.Equals("MD5-sess"))
        {
          a1 = HashHex(method, a1) + IConfigSource.Colon + digestNonce + IConfigSource.Colon + cnonce;
        }
      }
      string a2 = requestMethod + IConfigSource.Colon + GetRequestPath();

      if (CertUtil.EqualsIgnoreCase(digestQop, "auth-int"))
      {
        a2 = a2 + IConfigSource.Colon + HashHex(method, CertUtil.GetLatin1String(GetUploadData()));
      }

      string response = digestNonce + IConfigSource.Colon;
      if (digestQop.Length > 0)
      {
        string nc = CertUtil.GetLatin1String(CertUtil.Encode(8, CertUtil.ToBigEndian(nonceCount, 4)));

        response = response + nc + IConfigSource.Colon + cnonce + IConfigSource.Colon + digestQop + IConfigSource.Colon;
      }
      response = response + HashHex(method, a2);

      response = HashPair(method, HashHex(method, a1), response);
      return response;
    }

    private static string HashHex(int method, string value)
    {
      byte[] bytes = CertUtil.GetLatin1Bytes(value);
      bytes = CertUtil.Encode(method, bytes);
      bytes = CertUtil.Encode(8, bytes);
      return CertUtil.GetLatin1String(bytes);
    }

    private static string HashPair(int method, string first, string second)
    {
      return (HashHex(method, first + IConfigSource.Colon + second));
    }

    public void SetUserName(string value)
    {
      userName = CertUtil.EmptyIfNull(value);
    }

    public void SetPassword(string value)
    {
      password = CertUtil.EmptyIfNull(value);
    }

    public void SetAuthorization(string value)
    {
      authorization = CertUtil.EmptyIfNull(value);
      // A given Authorization header is sent as it stands, so the scheme is moved to 2, where
      // BuildAuthorization leaves it alone.
      if (authScheme != 2 && authScheme != 6)
        authScheme = 2; // basic (to allow piping authentication)
    }

    public int GetAuthScheme()
    {
      return authScheme;
    }

    public void SetAuthScheme(int scheme)
    {
      // Changing the scheme drops credentials that were set for the old one.
      if (authScheme != scheme)
      {
        authScheme = scheme;
        authorization = userName = password = "";
      }
      holdConnection = (authScheme == 4 || authScheme == 5);
    }

    public string GetUserAgent()
    {
      return userAgent;
    }

    public void SetUserAgent(string value)
    {
      userAgent = value != null ? value : IConfigSource.Empty;
    }

    public string GetIfModifiedSince()
    {
      return ifModifiedSince;
    }

    public void SetIfModifiedSince(string value)
    {
      ifModifiedSince = value != null ? value : IConfigSource.Empty;
    }

    public void SetExtraHeaders(string value)
    {
      extraHeaders = HttpClientBase.FormatHeaderLines(value);
    }

    public string GetResponseStatusLine()
    {
      return statusLine;
    }

    public bool GetUsePlatformClient()
    {
      return usePlatformClient;
    }

    public void SetUsePlatformClient(bool enable)
    {
      usePlatformClient = enable;
    }

    public string GetHttpVersion()
    {
      return httpVersion;
    }

    public void SetHttpVersion(string value)
    {
      httpVersion = value != null ? value : IConfigSource.Empty;
    }

    public int GetFollowRedirects()
    {
      return followRedirects;
    }

    public void SetFollowRedirects(int value)
    {
      followRedirects = value;
    }

    public void SetTransferredDataLimit(long value)
    {
      transferLimit = value >= 0 ? value : 0;
    }

    public int GetCookieCount()
    {
      return cookies.GetCount();
    }

    public Cookie GetCookie(int index)
    {
      ValidateCookieIndex(index);
      return (Cookie)cookies.GetItem(index);
    }

    internal void ValidateCookieIndex(int index)
    {
      if (!(index >= 0 && index < cookies.GetCount()))
      {
        throw new CertException(156, "Invalid cookie index.");
      }

      if (cookies.GetItem(index) == null)
      {
        cookies.SetItem(new Cookie(), index);
      }

    }

    public byte[] GetTransferredData()
    {
      return responseBody.ToArray();
    }

    public string GetResponseText()
    {
      return responseHeaders.GetText();
    }

    /// <summary>
    /// Gets or sets the value of the given configuration setting.
    /// </summary>
    /// <param name="option">The configuration setting to read or write.</param>
    protected internal override string GetConfig(IRequestOptions option)
    {
      if (option.Matches("UsePlatformHTTPClient"))
      {
        if (option.IsGet())
          return (GetUsePlatformClient() ? "-1" : "0");
        else
        {
          SetUsePlatformClient(option.GetBool());
        }
      }
      else if (option.Matches("HttpVersion"))
      {
        if (option.IsGet())
          return GetHttpVersion();
        else
        {
          SetHttpVersion(option.GetValue());
        }
      }
      else if (option.Matches("UseChunkedEncoding"))
      {
        if (option.IsGet())
          return (GetChunkedEncoding() ? "-1" : "0");
        else
        {
          SetChunkedEncoding(option.GetBool());
        }
      }
      else if (option.Matches("IgnoreInvalidChunkHeaders"))
      {
        // do nothing
      }
      else if (option.Matches("AllowHTTPCompression"))
      {
        if (option.IsGet())
          return (GetAllowCompression() ? "-1" : "0");
        else
        {
          SetAllowCompression(option.GetBool());
        }
      }
      else if (option.Matches("UserAgent"))
      {
        if (option.IsGet())
          return (GetUserAgent());
        else
        {
          SetUserAgent(option.GetValue());
        }
      }
      else if (option.Matches("Authorization"))
      {
        if (option.IsGet())
          return (GetAuthorization());
        else
        {
          SetAuthorization(option.GetValue());
        }
      }
      else if (option.Matches("TransferredDataLimit") || option.Matches("MaxTransferredData"))
      {
        if (option.IsGet())
          return "" + transferLimit;
        else
        {
          transferLimit = option.GetLong();
        }
      }
      else if (option.Matches("TransferredData") && option.IsGet())
      {
        return CertUtil.GetLatin1String(GetTransferredData());
      }
      else if (option.Matches("TransferredRequest"))
      {
        if (option.IsGet())
          return ("" + GetTransferLog());
        else
        {
          SetTransferLogEnabled(CertUtil.EqualsIgnoreCase(option.GetValue(), "On"));
        }
      }
      else if (option.Matches("SentHeaders") && option.IsGet())
      {
        return CertUtil.GetLatin1String(SentHeaders);
      }
      else if (option.Matches("ReturnedContentType") && option.IsGet())
      {
        return GetReturnedContentType();
      }

      else if (option.Matches("KeepAlive"))
      {
        if (option.IsGet())
          return "" + GetKeepAlive();
        else
        {
          SetKeepAlive(option.GetBool());
        }
      }
      else if (option.Matches("ProxyAuthScheme"))
      {
        if (option.IsGet())
          return "" + ProxySettings.GetAuthScheme();
        else
        {
          ProxySettings.SetAuthScheme(option.GetInt());
        }
      }
      else if (option.Matches("ProxyAuthorization"))
      {
        if (option.IsGet())
          return (ProxySettings.GetAuthorization());
        else
        {
          ProxySettings.SetAuthorization(option.GetValue());
        }
      }
      else if (option.Matches("ProxyPassword"))
      {
        if (option.IsGet())
          return (ProxySettings.GetPassword());
        else
        {
          ProxySettings.SetPassword(option.GetValue());
        }
      }
      else if (option.Matches("ProxyUser"))
      {
        if (option.IsGet())
          return (ProxySettings.GetUser());
        else
        {
          ProxySettings.SetUser(option.GetValue());
        }
      }
      else if (option.Matches("ProxyServer"))
      {
        if (option.IsGet())
          return (ProxySettings.GetServer());
        else
        {
          ProxySettings.SetServer(option.GetValue());
        }
      }
      else if (option.Matches("ProxyPort"))
      {
        if (option.IsGet())
          return "" + ProxySettings.GetPort();
        else
        {
          ProxySettings.SetPort(option.GetInt());
        }
      }
      else if (option.Matches("ProxySSL") && sslAvailable)
      {
        if (option.IsGet())
          return "" + ProxySettings.GetSslType();
        else
        {
          ProxySettings.SetSslType(option.GetInt());
        }
      }
      else if (option.Matches("IfModifiedSince"))
      {
        if (option.IsGet())
          return GetIfModifiedSince();
        else
        {
          SetIfModifiedSince(option.GetValue());
        }
      }
      else if (option.Matches("LocalFile"))
      {
        if (option.IsGet())
          return base.GetLocalFile();
        else
        {
          SetLocalFile(option.GetValue());
        }
      }
      else if (option.Matches("MaxHTTPCookies"))
      {
        if (option.IsGet())
          return "" + maxCookies;
        else
        {
          maxCookies = option.GetInt();
        }
      }
      else if (option.Matches("MaxHeaders"))
      {
        if (option.IsGet())
          return "" + maxHeaders;
        else
        {
          maxHeaders = option.GetInt();
        }
      }
      else if (option.Matches("AcceptEncoding"))
      {
        if (option.IsGet())
          return "" + acceptEncoding;
        else
        {
          acceptEncoding = option.GetValue();
        }
      }
      else if (option.Matches("EncodeURL"))
      {
        if (option.IsGet())
          return "" + encodeUrl;
        else
        {
          encodeUrl = option.GetBool();
        }
      }
      else if (option.Matches("EncodeQueryString"))
      {
        if (option.IsGet())
          return "" + encodeQueryString;
        else
        {
          encodeQueryString = option.GetBool();
        }
      }
      else if (option.Matches("EncodeRedirectLocation"))
      {
        if (option.IsGet())
          return "" + encodeRedirectLocation;
        else
        {
          encodeRedirectLocation = option.GetBool();
        }
      }
      else if (option.Matches("GetOn302Redirect"))
      {
        if (option.IsGet())
          return "" + getOn302Redirect;
        else
        {
          getOn302Redirect = option.GetBool();
        }
      }
      else if (option.Matches("AbsoluteURI"))
      {
        if (option.IsGet())
          return "" + absoluteUri;
        else
        {
          absoluteUri = option.GetBool();
        }
      }
      else if (option.Matches("AuthenticateAfterHeader"))
      {
        if (option.IsGet())
          return "" + authenticateAfterHeader;
        else
        {
          authenticateAfterHeader = option.GetBool();
        }
      }
      else if (option.Matches("PostDataAfterNegotiate"))
      {
        if (option.IsGet())
          return "" + postDataAfterNegotiate;
        else
        {
          postDataAfterNegotiate = option.GetBool();
        }
      }
      else if (option.Matches("DontClearCookiesOnUrlChange"))
      {
        if (option.IsGet())
          return "" + dontClearCookies;
        else
        {
          dontClearCookies = option.GetBool();
        }
      }
      else if (option.Matches("FollowRedirects"))
      {
        if (option.IsGet())
          return "" + GetFollowRedirects();
        else
        {
          SetFollowRedirects(option.GetInt());
        }
      }
      else if (option.Matches("MaxRedirectAttempts"))
      {
        if (option.IsGet())
          return "" + maxRedirectAttempts;
        else
        {
          maxRedirectAttempts = option.GetInt();
        }
      }
      else if (option.Matches("HttpCookies"))
      {
        if (option.IsGet())
          return ("" + cookieHeader);
        else
        {
          cookieHeader = option.GetValue();
        }
      }
      else if (option.Matches("BytesTransferred") && option.IsGet())
      {
        return "" + bytesTransferred;
      }

      else if (option.Matches("ChunkSize"))
      {
        if (option.IsGet())
          return "" + chunkSize;
        else
        {
          chunkSize = option.GetInt();
        }
      }
      else if (option.Matches("AllowIdenticalRedirectURL"))
      {
        if (option.IsGet())
          return "" + allowIdenticalRedirect;
        else
        {
          allowIdenticalRedirect = option.GetBool();
        }
      }
      else if (option.Matches("ProxyAuthenticateAfterHeader"))
      {
        if (option.IsGet())
          return "" + proxyAuthenticateAfterHeader;
        else
        {
          proxyAuthenticateAfterHeader = option.GetBool();
        }
      }
      else
      {
        // let base class try
        return base.GetConfig(option);
      }

      return IConfigSource.Empty;
    }


    public override void RaiseMessage(int code, string text)
    {
      if (events != null)
      {
        events.OnConnected(code, text);
      }
    }

    public override void RaiseRedirect(string location, int code, string text, string extra)
    {
      if (events != null)
      {
        events.OnConnectionStatus(location, code, text);
      }
    }

    public override void RaiseError(int code, string text)
    {
      if (events != null)
      {
        events.OnError(code, text);
      }
    }

    public override void RaiseStatus(int direction)
    {
      if (events != null)
      {
        events.OnStartTransfer(direction);
      }
    }

    public override void RaiseTransfer(int direction, long transferred, byte[] data)
    {
      // Percentages come from the expected length for this direction: 0 upload, 1 download.
      RaiseTransferData(direction, transferred, transferProgress[direction].GetPercentDone(transferred), data);
    }

    public virtual void RaiseTransferData(int direction, long transferred, int percent, byte[] data)
    {
      if (events != null)
      {
        events.OnTransfer(direction, transferred, percent, data);
      }
    }

    public override void ProcessData(int direction, byte[] data)
    {
      if (TransferLog != null)
      {
        // if transfer capturing is true
        TransferLog.Append(data, 0, data.Length);
      }
      base.ProcessData(direction, data);
    }

    public override void RaiseProgress(int direction)
    {
      if (events != null)
      {
        events.OnEndTransfer(direction);
      }
    }

    public override void RaiseWarning(int code, string text)
    {
      if (events != null)
      {
        events.OnDisconnected(code, text);
      }
    }

    public void AddHeader(string name, string value)
    {
      // An empty name means a continuation line, which adds to the last header; headers past
      // MaxHeaders are raised but not kept.
      if (name.Length == 0 && (maxHeaders == -1 || !(Headers.GetCount() > maxHeaders)))
      {
        ((HeaderEntry)Headers.GetLast()).AppendValue(value);
      }
      else if (maxHeaders == -1 || !(Headers.GetCount() >= maxHeaders))
      {
        Headers.Add(new HeaderEntry(name, value));
      }
      RaiseHeader(name, value);
    }

    public virtual void RaiseHeader(string name, string value)
    {
      if (events != null && this.pendingError == null)
      {
        events.OnHeader(name, value);
      }
    }

    public virtual void RaiseStatusLine(string version, int code, string text)
    {
      if (events != null)
      {
        events.OnStatus(version, code, text);
      }
    }

    public void SetCookie(Cookie cookie)
    {
      int index = IndexOfCookie(cookie);
      if (index != -1)
      {
        // A cookie that matches one already stored replaces it in place; new cookies past
        // MaxHTTPCookies are dropped but still raised.
        cookies.SetItem(cookie, index);
      }
      else if (!(maxCookies != -1 && cookies.GetCount() >= maxCookies))
      {
        cookies.Add(cookie);
      }
      RaiseCookie(cookie.GetName(), cookie.GetValue(), cookie.GetExpires(), cookie.GetDomain(), cookie.GetPath(), cookie.IsSecure());
    }

    public virtual void RaiseCookie(string name, string value, string expiration, string domain, string path, bool secure)
    {
      if (events != null && this.pendingError == null)
      {
        events.OnSetCookie(name, value, expiration, domain, path, secure);
      }
    }

    public virtual void RaiseRedirectCheck(string location, bool[] accept)
    {
      if (events != null)
      {
        events.OnRedirect(location, accept);
      }
    }

    static internal string Http10Version = "1.0";
    static internal string Http11Version = "1.1";
    static internal string ProxyHeaderPrefix = "x-nsproxy-";

  }
}
