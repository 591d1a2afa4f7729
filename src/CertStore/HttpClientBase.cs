using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Mono.Security.Protocol.Ntlm;

namespace CertStore
{
  /// <summary>Timeout and event pumping of a client, as the components reach them.</summary>
  internal interface ITimeoutSettings
  {
    // handles what has already arrived, without waiting
    void ProcessPending();
    // waits up to the timeout for data and hands it on
    void WaitForData();
    void DoEvents();
    int GetTimeout();
  }

  /// <remarks>
  /// The TCP client under HttpRequestClient: TLS through SslStream, tunnels through a firewall. It is
  /// pumped, not threaded: ITimeoutSettings.WaitForData() reads the socket and hands the data to
  /// ProcessResponseData a line or a block at a time, and the mode is read again after every
  /// callback, since the callback may change it.
  /// </remarks>
  internal class HttpClientBase : IConfigSource, ITimeoutSettings
  {
    public int remotePort; // remote port
    public int authScheme; // auth scheme
    public long bodyBytesSent; // body bytes sent
    /// <summary>
    /// Index 0 is upload and 1 is download, matching the direction argument of the hooks.
    /// </summary>
    public TransferProgress[] transferProgress = { new TransferProgress(), new TransferProgress() }; // upload, download
    public FirewallSettings firewallSettings = new FirewallSettings();
    public string proxyRegistryKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings"; // system proxy list
    public bool sslAvailable = true; // SSL available
    public string lastLine = ""; // last line read by ReadLine()
    public string localFileName = ""; // LocalFile
    public string attachedFile = ""; // AttachedFile
    public SplistStream uploadStream; // upload stream
    public SplistStream downloadStream; // download stream
    public bool closeUploadStream = true; // close the upload stream after use
    public string credentialDomain = ""; // domain for the platform client
    public bool useUtf8; // request text in UTF-8
    public RequestEncoder requestEncoder;
    public HeaderParser headerParser = new HeaderParser();
    public LineReceiver lineReceiver = new LineReceiver();
    public NonceSource nonceSource = new NonceSource();
    protected internal CertificateData SslAcceptServerCert; // accepted even when it does not verify
    protected internal CertificateData SslCert; // client certificate
    protected internal CertificateData SslServerCert; // server certificate of the last connection

    private string remoteHost = "";
    private string localHost = "";
    private bool preferIPv6;
    private int sslMode = 3; // 1 TLS right after connecting, 3 plain
    private int timeout = 60;
    private int inSize = 65536;
    private int outSize = 65536;
    private Socket socket;
    private Stream stream;
    private bool connected;
    private bool interrupted;
    private bool acceptData;
    private bool lineMode = true;
    private byte[] eol = CrlfBytes;
    private byte[] inBuf = new byte[0];
    /// <summary>
    /// The unread bytes are inBuf[inStart .. inStart + inCount).
    /// </summary>
    private int inStart, inCount;
    private Stream localFile;

    public HttpClientBase(object owner, object syncRoot) : base(syncRoot)
    {
      requestEncoder = new RequestEncoder(this);
    }

    // extra headers as CRLF-ended lines
    public static string FormatHeaderLines(string headers)
    {
      StringBuilder text = new StringBuilder();
      // Both CRLF and bare LF split lines. Blank lines are dropped, and each kept line ends in
      // CRLF, so "A: 1\n\nB: 2" gives "A: 1\r\nB: 2\r\n".
      foreach (string line in (headers == null ? Empty : headers).Replace("\r\n", "\n").Split('\n'))
        if (line.Trim().Length > 0)
          text.Append(line).Append(Crlf);
      return text.ToString();
    }

    public void SetRemoteHost(string host) { remoteHost = host == null ? Empty : host; }
    public void SetRemotePort(int port) { remotePort = port; }
    public void SetPreferIPv6(bool ipv6) { preferIPv6 = ipv6; }
    public void SetSslMode(int mode) { sslMode = mode; }
    public int GetSslMode() { return sslMode; }
    // service principal name for Negotiate: none is set, so HTTP/host is used
    public string GetServicePrincipalName() { return Empty; }
    public string GetLocalHost() { return localHost; }
    public void SetLocalHost(string host) { localHost = host == null ? Empty : host; }
    public void SetReceiveBufferSize(int size) { inSize = size; }
    public void SetSendBufferSize(int size) { outSize = size; }
    public long GetReceiveBufferSize() { return inSize; }
    public void SetTimeout(int seconds)
    {
      timeout = seconds;
      if (socket != null)
        socket.ReceiveTimeout = socket.SendTimeout = timeout > 0 ? timeout * 1000 : 0;
    }

    int ITimeoutSettings.GetTimeout() { return timeout; }
    public string GetCharset() { return "utf-8"; }
    public void Interrupt() { Abort(); }
    public FirewallSettings GetFirewall() { return firewallSettings; }
    public void SetFirewall(FirewallSettings value) { firewallSettings = value != null ? value : new FirewallSettings(); }
    public CertificateData GetSslAcceptServerCert() { return SslAcceptServerCert; }
    public void SetSslAcceptServerCert(CertificateData value) { SslAcceptServerCert = value; }
    public CertificateData GetSslCert() { return SslCert; }
    public void SetSslCert(CertificateData value) { SslCert = value; }
    public CertificateData GetSslServerCert() { return SslServerCert; }

    // receiver
    public void SetAcceptData(bool enable) { acceptData = enable; }
    public bool GetAcceptData() { return acceptData; }
    public void SetLineMode(bool line) { lineMode = line; }
    public void SetEndOfLine(byte[] eol) { this.eol = eol; }
    // back to CRLF lines, as a response starts
    public void ResetLineMode() { lineMode = true; eol = CrlfBytes; lineReceiver.SetLimit(0); }

    public bool IsConnected()
    {
      // Between responses a socket the server has closed is noticed here, so it is not reused.
      if (socket != null && !lineReceiver.receiving && inCount == 0)
      {
        try
        {
          if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
            Close(0, "Connection closed by the server.", true);
        }
        catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
        {
          Close(0, ex.Message, true);
        }
      }
      return socket != null;
    }

    // connect to SetRemoteHost/SetRemotePort, through the firewall when one is set, then TLS when GetSslMode() is 1
    public void Connect()
    {
      // An open socket is kept as it is, so host, port and TLS settings changed since then apply
      // only after Close.
      if (socket != null)
        return;
      interrupted = false;
      inCount = 0;
      int type = firewallSettings == null ? 0 : firewallSettings.GetFirewallType();
      // Only types 1 to 5 tunnel; 0 and 6 or more connect straight to the host.
      bool firewall = type > 0 && type < 6;
      try
      {
        // When the firewall port is 0, SOCKS (types 2 and 3) uses 1080 and the HTTP CONNECT types
        // use 80.
        socket = Open(firewall ? firewallSettings.GetHost() : remoteHost, firewall ? (firewallSettings.GetPort() != 0 ? firewallSettings.GetPort() : (type == 2 || type == 3 ? 1080 : 80)) : remotePort);
        stream = new NetworkStream(socket, true);
        RaiseRedirect("Remote host connection complete", 0, "OK", Empty);
        if (firewall)
        {
          // Brackets of an IPv6 literal are stripped, so "[::1]" becomes "::1", both for the
          // tunnel target and the TLS host name.
          ThroughFirewall(type, remoteHost.Trim('[', ']'), remotePort);
          RaiseRedirect("Firewall connection complete", 0, "OK", Empty);
        }
        if (sslMode == 1)
        {
          FireSSLStatus("Starting TLS negotiation.");
          // leaveInnerStreamOpen is false, so closing the SslStream closes the NetworkStream,
          // which owns the socket.
          SslStream ssl = new SslStream(stream, false, CheckServerCertificate);
          X509CertificateCollection certificates = new X509CertificateCollection();
          if (SslCert != null)
            certificates.Add(SslCert.ToX509());
          ssl.AuthenticateAsClient(remoteHost.Trim('[', ']'), certificates, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
          stream = ssl;
          FireSSLStatus("TLS negotiation complete: " + ssl.SslProtocol + ", " + ssl.CipherAlgorithm + ".");
          RaiseRedirect("SSL handshake complete", 0, "OK", Empty);
        }
      }
      catch (Exception ex) when (ex is CertException || ex is IOException || ex is SocketException || ex is AuthenticationException || ex is ObjectDisposedException)
      {
        CertException error = ex as CertException;
        // connected is still false here, so Close raises no warning. The failure reaches the
        // caller through RaiseMessage and the throw.
        if (error == null)
          error = ex is AuthenticationException ? new CertException(ex, 270, "SSL handshake failed: " + ex.Message) : Failure(ex, "Cannot connect");
        Close(error.GetErrorCode(), error.GetErrorMessage(), true);
        RaiseMessage(error.GetErrorCode(), error.GetErrorMessage());
        throw error;
      }
      // connected is set only after the tunnel and TLS succeed, and Close raises RaiseWarning only
      // when it is set.
      connected = true;
      RaiseMessage(0, "Connected.");
    }

    private Socket Open(string host, int port)
    {
      IPAddress[] addresses = Dns.GetHostAddresses(host.Trim('[', ']'));
      // IPv6 addresses are moved first. Array.Sort is not stable, so the order within one family
      // may change.
      if (preferIPv6)
        Array.Sort(addresses, (a, b) => (b.AddressFamily == AddressFamily.InterNetworkV6).CompareTo(a.AddressFamily == AddressFamily.InterNetworkV6));
      // An empty address list throws HostNotFound; otherwise the last connect error is thrown.
      SocketException last = new SocketException((int)SocketError.HostNotFound);
      foreach (IPAddress address in addresses)
      {
        Socket s = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        try
        {
          s.ReceiveBufferSize = inSize;
          s.SendBufferSize = outSize;
          s.ReceiveTimeout = s.SendTimeout = timeout > 0 ? timeout * 1000 : 0;
          if (localHost.Length > 0)
            s.Bind(new IPEndPoint(IPAddress.Parse(localHost), 0));
          IAsyncResult pending = s.BeginConnect(address, port, null, null);
          // A timeout of 0 or less waits without limit. A connect timeout throws CertException
          // 201, which is not caught below, so no further address is tried.
          if (!pending.AsyncWaitHandle.WaitOne(timeout > 0 ? timeout * 1000 : -1))
          {
            s.Close();
            throw new CertException(201, "Timeout while connecting to " + host + ".");
          }
          s.EndConnect(pending);
          return s;
        }
        catch (SocketException ex)
        {
          s.Close();
          last = ex;
        }
      }
      throw last;
    }

    private bool CheckServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
    {
      byte[] raw = certificate.GetRawCertData();
      // The server certificate is recorded on every handshake, including rejected ones.
      SslServerCert = new CertificateData(raw);
      // This is a one-element array so the FireSSLServerAuthentication handler can override the
      // decision.
      bool[] accept = { errors == SslPolicyErrors.None
        || (SslAcceptServerCert != null && CertUtil.BytesEqual(SslAcceptServerCert.GetRawData(), raw)) };
      FireSSLServerAuthentication(CertUtil.GetLatin1Bytes(Convert.ToBase64String(raw)), SslServerCert.GetSubject(), SslServerCert.GetIssuer(),
        errors == SslPolicyErrors.None ? "OK" : errors.ToString(), accept);
      return accept[0];
    }

    // HTTP CONNECT (types 1, 4 NTLM, 5 Negotiate) or SOCKS (2, 3) to host:port
    private void ThroughFirewall(int type, string host, int port)
    {
      string user = firewallSettings.GetUser(), password = firewallSettings.GetPassword();
      // The port is sent in network byte order: 443 becomes { 1, 187 }.
      byte[] portBytes = { (byte)(port >> 8), (byte)port };
      if (type == 2)
      {
        IPAddress ip = Array.Find(Dns.GetHostAddresses(host), a => a.AddressFamily == AddressFamily.InterNetwork);
        if (ip == null)
          throw new CertException(118, "Firewall error: SOCKS4 needs an IPv4 address for " + host + ".");
        // The SOCKS4 request carries version 4, command 1, port, IPv4 address and a
        // zero-terminated user id. The 8-byte reply grants access when its second byte is 90.
        Send(new byte[] { 4, 1 }, portBytes, ip.GetAddressBytes(), CertUtil.GetLatin1Bytes(user), new byte[1]);
        if (Receive(8)[1] != 90)
          throw new CertException(118, "Firewall error: the SOCKS4 server refused the connection.");
        return;
      }
      if (type == 3)
      {
        // The client offers user/password (method 2) only when a user is set; no authentication
        // (method 0) is always offered.
        Send(user.Length > 0 ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 });
        byte method = Receive(2)[1];
        if (method == 2)
        {
          byte[] name = CertUtil.GetLatin1Bytes(user), secret = CertUtil.GetLatin1Bytes(password);
          Send(new byte[] { 1, (byte)name.Length }, name, new byte[] { (byte)secret.Length }, secret);
          if (Receive(2)[1] != 0)
            throw new CertException(118, "Firewall error: the SOCKS5 server refused the user name and password.");
        }
        else if (method != 0)
          throw new CertException(118, "Firewall error: no SOCKS5 authentication method was accepted.");
        byte[] target = CertUtil.GetLatin1Bytes(host);
        // Address type 3 sends the host name, so the proxy resolves it.
        Send(new byte[] { 5, 1, 0, 3, (byte)target.Length }, target, portBytes);
        byte[] reply = Receive(4);
        if (reply[1] != 0)
          throw new CertException(118, "Firewall error: the SOCKS5 server answered " + reply[1] + ".");
        // This drains the bound address and port. Type 1 is 4 + 2 bytes, type 4 is 16 + 2, and a
        // name is its length byte's value + 2.
        Receive(reply[3] == 1 ? 6 : reply[3] == 4 ? 18 : Receive(1)[0] + 2);
        return;
      }
      string scheme = type == 4 ? "NTLM" : type == 5 ? "Negotiate" : "Basic";
      string token = type == 4 || type == 5 ? BuildNtlmToken(scheme, user, password, host, Empty) : user.Length > 0 ? CertUtil.EncodeBase64(1, user + Colon + password) : Empty;
      // Only round 0 may answer a 407 with a new NTLM/Negotiate token; a second refusal throws.
      for (int round = 0; ; round++)
      {
        string target = host + ":" + port;
        Send(CertUtil.GetLatin1Bytes("CONNECT " + target + " HTTP/1.1" + Crlf + "Host: " + target + Crlf
          + (token.Length > 0 ? "Proxy-Authorization: " + scheme + " " + token + Crlf : Empty) + Crlf));
        string status = ReadLine(), challenge = Empty;
        long length = 0;
        for (string line = ReadLine(); line.Length > 0; line = ReadLine())
        {
          string name = headerParser.GetHeaderName(line), value = headerParser.GetHeaderValue(line);
          if (CertUtil.EqualsIgnoreCase(name, "Content-Length"))
            long.TryParse(value, out length);
          else if (CertUtil.EqualsIgnoreCase(name, "Proxy-Authenticate") && value.StartsWith(scheme + " ", StringComparison.OrdinalIgnoreCase))
            challenge = value.Substring(scheme.Length + 1).Trim();
        }
        // The proxy's reply body is drained so that the next bytes read belong to the tunnel. A
        // missing Content-Length counts as 0.
        Receive((int)length);
        string[] parts = status.Split(' ');
        // The status line is split on spaces, so "HTTP/1.1 200 Connection established" gives
        // parts[1] = "200".
        if (parts.Length > 1 && parts[1] == "200")
          return;
        if (parts.Length > 1 && parts[1] == "407" && round == 0 && challenge.Length > 0 && (type == 4 || type == 5))
          token = BuildNtlmToken(scheme, user, password, host, challenge);
        else
          throw new CertException(118, "Firewall error: " + status);
      }
    }

    private void Send(params byte[][] parts)
    {
      foreach (byte[] part in parts)
        SendData(part, 1);
    }

    private byte[] Receive(int count)
    {
      // This blocks until count bytes are buffered; a closed connection gives code 118.
      while (inCount < count)
        if (!ReadMore())
          throw new CertException(118, "Firewall error: the connection was closed.");
      return Take(count, 0);
    }

    // NTLM token (Type 1 without a challenge, Type 3 answering one); Negotiate carries the same
    public string BuildNtlmToken(string scheme, string user, string password, string host, string challenge)
    {
      string domain = Empty;
      int slash = user.IndexOf('\\');
      if (slash >= 0)
      {
        domain = user.Substring(0, slash);
        user = user.Substring(slash + 1);
      }
      if (user.Length == 0)
        throw new CertException(160, scheme + " authentication with the logged-on user's credentials is not available here: set a user name.");
      try
      {
        // With no challenge a Type 1 message opens the exchange; otherwise the decoded Type 2 is
        // answered with Type 3.
        if (challenge.Length == 0)
        {
          Type1Message type1 = new Type1Message();
          type1.Domain = domain;
          type1.Host = Environment.MachineName;
          return Convert.ToBase64String(type1.GetBytes());
        }
        Type3Message type3 = new Type3Message(new Type2Message(Convert.FromBase64String(challenge)));
        type3.Domain = domain;
        type3.Host = Environment.MachineName;
        type3.Username = user;
        type3.Password = password;
        return Convert.ToBase64String(type3.GetBytes());
      }
      catch (Exception ex) when (ex is FormatException || ex is ArgumentException)
      {
        throw new CertException(ex, 160, "Invalid " + scheme + " challenge: " + ex.Message);
      }
    }

    // close the connection (all callers close at once)
    public void Disconnect(bool graceful, bool wait)
    {
      // graceful and wait are ignored.
      Close(0, "Connection closed.", true);
    }

    private void Close(int code, string text, bool clear)
    {
      Socket s = socket;
      // The socket is cleared before anything is closed, so a hook that runs during Close sees it
      // closed and a second Close returns at once. clear = false keeps buffered bytes for later
      // delivery.
      socket = null;
      if (clear)
        inCount = 0;
      if (s == null)
        return;
      try
      {
        if (stream != null)
          stream.Close();
        s.Close();
      }
      catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
      {
      }
      stream = null;
      if (connected)
      {
        connected = false;
        RaiseWarning(code, text);
      }
    }

    private CertException Failure(Exception ex, string what)
    {
      Exception cause = ex;
      // This finds a SocketException anywhere in the inner chain; NetworkStream wraps it in
      // IOException.
      while (cause != null && !(cause is SocketException))
        cause = cause.InnerException;
      SocketException socketError = cause as SocketException;
      CertException error;
      // After Abort, the I/O that fails because the socket was closed is reported as 301, not as a
      // socket error.
      if (interrupted)
        error = new CertException(301, "Interrupted.");
      else if (socketError != null && (socketError.SocketErrorCode == SocketError.TimedOut || socketError.SocketErrorCode == SocketError.WouldBlock))
        error = new CertException(ex, 201, "Timeout.");
      else
        error = new CertException(ex, socketError != null ? socketError.ErrorCode : 10054, what + ": " + ex.Message);
      Close(error.GetErrorCode(), error.GetErrorMessage(), true);
      return error;
    }

    public virtual void Abort()
    {
      // This is set before Close so that Failure maps the resulting I/O error to 301.
      interrupted = true;
      ReportError(new CertException(301, "Interrupted."));
      Close(301, "Interrupted.", true);
    }

    // sending; flag 1 marks protocol bytes, 2 body bytes, which are counted and reported
    public void SendData(byte[] data, int flag)
    {
      SendBuffer(data, 0, data.Length, flag);
    }

    public void SendText(string text, int flag)
    {
      SendData(requestEncoder.Encode(text), flag);
    }

    public void SendBuffer(byte[] buffer, int offset, int count, int flag)
    {
      if (stream == null)
        throw new CertException(10057, "Not connected.");
      try
      {
        stream.Write(buffer, offset, count);
      }
      catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException || ex is NotSupportedException)
      {
        throw Failure(ex, "Cannot send data");
      }
      // Only body bytes (flag 2) are counted, and RaiseTransfer receives the total including this
      // slice.
      if (flag == 2)
      {
        bodyBytesSent += count;
        ProcessData(0, CertUtil.SubArray(buffer, offset, count));
      }
    }

    // a body slice the platform client has sent itself
    public void ReportBodySent(int direction, long total, byte[] buffer, int offset, int count)
    {
      ProcessData(direction, CertUtil.SubArray(buffer, offset, count));
    }

    // The body is framed in chunks by the caller, so chunked mode changes nothing here.
    public void SetChunkedMode(bool chunked)
    {
    }

    // receiving
    private bool ReadMore()
    {
      if (stream == null)
        return false;
      // This keeps inSize free bytes after the unread window. It shifts the window to the front
      // when inCount + inSize fits, or else grows the buffer. For example, inStart 60000 and
      // inCount 1000 in 65536 bytes grows it to 66536.
      if (inStart + inCount + inSize > inBuf.Length)
      {
        byte[] grown = inCount + inSize > inBuf.Length ? new byte[inCount + inSize] : inBuf;
        Buffer.BlockCopy(inBuf, inStart, grown, 0, inCount);
        inBuf = grown;
        inStart = 0;
      }
      int n;
      try
      {
        // Mono restarts a receive that a signal (as its garbage collector sends) interrupts, and the
        // socket's receive timeout with it, so the wait is timed by Poll, which counts down.
        if (stream is NetworkStream && timeout > 0 && !socket.Poll((int)Math.Min(timeout * 1000000L, int.MaxValue), SelectMode.SelectRead))
          throw new SocketException((int)SocketError.TimedOut);
        n = stream.Read(inBuf, inStart + inCount, inSize);
      }
      catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
      {
        throw Failure(ex, "Cannot receive data");
      }
      inCount += n;
      // A read of 0 bytes means the peer has closed.
      return n > 0;
    }

    private int Find(byte[] pattern)
    {
      // The result is an offset from inStart, or -1 when the pattern is not fully buffered.
      for (int i = inStart, last = inStart + inCount - pattern.Length; i <= last; i++)
      {
        int j = 0;
        while (j < pattern.Length && inBuf[i + j] == pattern[j])
          j++;
        if (j == pattern.Length)
          return i - inStart;
      }
      return -1;
    }

    private byte[] Take(int count, int skip)
    {
      byte[] data = CertUtil.SubArray(inBuf, inStart, count);
      // skip drops the delimiter after the returned bytes.
      inStart += count + skip;
      inCount -= count + skip;
      return data;
    }

    // hands buffered data to ProcessResponseData while it is accepted
    private bool Deliver()
    {
      bool delivered = false;
      while (acceptData && inCount > 0)
      {
        bool line = lineMode && eol.Length > 0;
        int end = line ? Find(eol) : -1;
        // A partial line waits for more data until inSize bytes are buffered. Then it is delivered
        // whole, so a line longer than the buffer cannot stall.
        if (line && end < 0 && inCount < inSize)
          break; // the rest of the line has not come yet
        // In block mode at most limit bytes are delivered, or inSize when limit is 0. An overlong
        // line goes out whole.
        int count = !line ? Math.Min(inCount, lineReceiver.limit > 0 ? lineReceiver.limit : inSize) : end < 0 ? inCount : end;
        byte[] data = Take(count, end < 0 ? 0 : eol.Length);
        delivered = true;
        ProcessResponseData(data, line);
      }
      return delivered;
    }

    // reads one CRLF line, which is not handed to ProcessResponseData
    public string ReadLine()
    {
      int end;
      // ReadLine always splits on CRLF and ignores lineMode, eol and acceptData.
      while ((end = Find(CrlfBytes)) < 0 && ReadMore())
      {
      }
      lastLine = CertUtil.DecodeLine(end < 0 ? Take(inCount, 0) : Take(end, CrlfBytes.Length));
      // When the connection ends mid-line, the partial text is returned. An empty result also ends
      // the header loop of the CONNECT exchange.
      if (end < 0)
        Close(0, "Connection closed by the server.", true);
      return lastLine;
    }

    void ITimeoutSettings.WaitForData()
    {
      // Buffered data is handed on first; the socket is read only when nothing was delivered.
      if (Deliver() || stream == null)
        return;
      if (ReadMore())
        Deliver();
      else
        Close(0, "Connection closed by the server.", false);
    }

    void ITimeoutSettings.ProcessPending()
    {
      // Poll(0) does not block, so WaitForData runs only when the socket is readable or closed.
      if (!Deliver() && socket != null && socket.Poll(0, SelectMode.SelectRead))
        ((ITimeoutSettings)this).WaitForData();
    }

    void ITimeoutSettings.DoEvents()
    {
      ((ITimeoutSettings)this).ProcessPending();
    }

    // upload sources and download targets
    public void SetUploadSource(Stream source) { uploadStream = Wrap(source); }
    public void SetDownloadTarget(Stream target) { downloadStream = Wrap(target); }
    public void SetAttachedFile(string path) { attachedFile = path == null ? Empty : path; }
    public void SetLocalFile(string path) { localFileName = path == null ? Empty : path; }
    public string GetLocalFile() { return localFileName; }
    public bool HasDownloadTarget() { return localFileName.Length > 0 || downloadStream != null; }

    private static SplistStream Wrap(Stream plain)
    {
      // A null stays null, and a SplistStream is not wrapped twice.
      return plain == null || plain is SplistStream ? (SplistStream)plain : new SplistStream(plain);
    }

    // size of the upload stream or AttachedFile, 0 when unknown
    public long GetUploadSize()
    {
      if (uploadStream != null)
        return uploadStream.CanSeek ? uploadStream.Length - uploadStream.Position : 0;
      try
      {
        return attachedFile.Length > 0 ? new FileInfo(attachedFile).Length : 0;
      }
      catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
      {
        throw new CertException(ex, 151, "Cannot open AttachedFile: " + ex.Message);
      }
    }

    public void OpenLocalFile(long offset)
    {
      CloseLocalFile();
      try
      {
        // An offset above 0 resumes into the existing file and keeps its content; offset 0
        // truncates it.
        localFile = new FileStream(localFileName, offset > 0 ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write);
        localFile.Seek(offset, SeekOrigin.Begin);
      }
      catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
      {
        throw new CertException(ex, 303, "Cannot open LocalFile: " + ex.Message);
      }
    }

    public void WriteDownloadData(byte[] buffer, int offset, int count, byte[] extra)
    {
      // An open LocalFile takes precedence over the download stream; with neither, the data is
      // dropped.
      Stream target = localFile != null ? localFile : downloadStream;
      if (target == null)
        return;
      try
      {
        target.Write(buffer, offset, count);
        target.Write(extra, 0, extra.Length);
      }
      catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is NotSupportedException)
      {
        throw new CertException(ex, 303, "Cannot write the downloaded data: " + ex.Message);
      }
    }

    // closes the LocalFile opened for this response
    public void CloseLocalFile()
    {
      if (localFile != null)
      {
        try
        {
          localFile.Close();
        }
        catch (IOException)
        {
        }
        localFile = null;
      }
    }

    public void ResetBytesSent()
    {
      bodyBytesSent = 0;
    }

    // reports an error that does not end the operation
    public void ReportNonFatalError(CertException error)
    {
      RaiseError(error.GetErrorCode(), error.GetErrorMessage());
    }

    public override void Dispose(bool disposing)
    {
      // The connection and LocalFile are closed before the base class is disposed.
      Close(0, "Connection closed.", true);
      CloseLocalFile();
      base.Dispose(disposing);
    }

    // hooks: Connected, ConnectionStatus, Error, Disconnected, transfers
    public virtual void RaiseMessage(int code, string text) { }
    public virtual void RaiseRedirect(string name, int code, string text, string extra) { }
    public virtual void RaiseError(int code, string text) { }
    public virtual void RaiseWarning(int code, string text) { }
    public virtual void RaiseStatus(int direction) { }
    public virtual void RaiseProgress(int direction) { }
    public virtual void RaiseTransfer(int direction, long transferred, byte[] data) { }
    public virtual void ProcessData(int direction, byte[] data) { RaiseTransfer(direction, bodyBytesSent, data); }
    public virtual void ProcessResponseData(byte[] data, bool isLine) { }
    public virtual void FireSSLStatus(string message) { }
    // accept[0] holds the default decision (the chain verifies, or it is SslAcceptServerCert)
    public virtual void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { }
  }

  internal class TransferProgress
  {
    public long total; // expected total

    public int GetPercentDone(long transferred)
    {
      // Total 200 with 50 transferred gives 25. The result is capped at 100, and an unknown total
      // (0 or less) gives 0.
      return total > 0 ? (int)Math.Min(100, transferred * 100 / total) : 0;
    }
  }

  internal class LineReceiver
  {
    public bool receiving; // a response is being read
    public int limit; // most bytes handed over at once, 0 for the buffer size

    public void SetReceiving(bool receiving) { this.receiving = receiving; }
    public void SetLimit(int length) { limit = length; }
  }

  internal class RequestEncoder
  {
    private HttpClientBase owner;

    public RequestEncoder(HttpClientBase owner) { this.owner = owner; }
    public byte[] Encode(string text) { return owner.useUtf8 ? CertUtil.GetUtf8Bytes(text) : CertUtil.GetLatin1Bytes(text); }
  }

  internal class HeaderParser
  {
    public void ParseHeaders(ObjectList headers, string text)
    {
      foreach (string line in text.Replace("\r\n", "\n").Split('\n'))
      {
        if (line.Length == 0)
          continue;
        // A continuation line is appended to the previous header. With no previous header it
        // becomes a header with an empty name.
        if (GetHeaderName(line).Length == 0 && headers.GetCount() > 0)
          ((HeaderEntry)headers.GetLast()).AppendValue(GetHeaderValue(line));
        else
          headers.Add(new HeaderEntry(GetHeaderName(line), GetHeaderValue(line)));
      }
    }

    // a continuation line, starting with a blank, has no name
    public string GetHeaderName(string line)
    {
      int colon = line.IndexOf(':');
      // The name ends at the first colon, so "Host: a:b" gives name "Host" and value "a:b".
      return colon < 0 || line[0] == ' ' || line[0] == '\t' ? IConfigSource.Empty : line.Substring(0, colon).Trim();
    }

    public string GetHeaderValue(string line)
    {
      return (GetHeaderName(line).Length == 0 ? line : line.Substring(line.IndexOf(':') + 1)).Trim();
    }

    public HeaderEntry FindHeader(ObjectList headers, string name)
    {
      foreach (HeaderEntry header in headers)
        if (CertUtil.EqualsIgnoreCase(header.GetName(), name))
          return header;
      return null;
    }
  }

  internal class NonceSource
  {
    public long NextNonce()
    {
      byte[] bytes = new byte[8];
      // A new generator is created and disposed on each call. All 64 bits are random, so the nonce
      // may be negative.
      using (RandomNumberGenerator random = RandomNumberGenerator.Create())
        random.GetBytes(bytes);
      return BitConverter.ToInt64(bytes, 0);
    }
  }
}
