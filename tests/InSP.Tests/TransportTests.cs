using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using CertStore;
using Mono.Security.Protocol.Ntlm;
using Xunit;

namespace InSP.Tests
{
  // HttpRequestClient over HttpClientBase, against a loopback server that answers raw HTTP.
  public class TransportTests
  {
    [Fact]
    public void GetAndPostCarryTheBodiesAndRaiseTheEvents()
    {
      using (Server server = new Server(r => Reply("200 OK", "Content-Type: text/plain; charset=utf-8\r\n",
        r.Head.StartsWith("POST") ? "got " + r.Body : "hello")))
      {
        Events events = new Events();
        HttpRequestClient http = new HttpRequestClient(events, new object());
        http.Get(server.Url + "/a");
        Assert.Equal("hello", Text(http.GetTransferredData()));
        Assert.Equal("text/plain", http.GetReturnedContentType());
        // Header events are filtered out; only the Content-Type line is checked below. A GET has
        // no upload phase, so only direction 1 appears, and 5 is the length of "hello".
        Assert.Equal(new[] { "Connected 0", "Status 200 OK", "Start 1", "Transfer 1 5 100", "End 1", "Disconnected 0" }, events.Without("Header"));
        Assert.Contains("Header Content-Type: text/plain; charset=utf-8", events.Log);

        events.Log.Clear();
        http.SetUploadData(Encoding.ASCII.GetBytes("x=1&y=2"));
        http.SetContentType("application/x-www-form-urlencoded");
        http.Post(server.Url + "/p");
        Assert.Equal("got x=1&y=2", Text(http.GetTransferredData()));
        // Requests accumulate across calls on one server, so index 0 is the earlier GET.
        Assert.StartsWith("POST /p HTTP/1.1\r\n", server.Requests[1].Head);
        Assert.Contains("Content-Length: 7\r\n", server.Requests[1].Head);
        // The upload events for the 7 bytes of "x=1&y=2" come before the status. The 11 is the
        // length of "got x=1&y=2".
        Assert.Equal(new[] { "Connected 0", "Start 0", "Transfer 0 7 100", "End 0", "Status 200 OK", "Start 1", "Transfer 1 11 100", "End 1", "Disconnected 0" }, events.Without("Header"));
      }
    }

    [Fact]
    public void ChunkedAndCompressedBodiesAreDecoded()
    {
      StringBuilder text = new StringBuilder();
      // Builds roughly 200 KB of varied text, mostly four-digit numbers, each followed by a space.
      for (int i = 0; i < 40000; i++)
        text.Append(i * 7919 % 10007).Append(' ');
      byte[] plain = Encoding.ASCII.GetBytes(text.ToString());
      MemoryStream gzip = new MemoryStream(), deflate = new MemoryStream();
      using (GZipStream z = new GZipStream(gzip, CompressionMode.Compress))
        z.Write(plain, 0, plain.Length);
      using (DeflateStream z = new DeflateStream(deflate, CompressionMode.Compress))
        z.Write(plain, 0, plain.Length);
      // zlib: header, deflate data, Adler-32 of the plain text
      uint a = 1, b = 0;
      // Adler-32 over the uncompressed bytes: a starts at 1, b at 0, both modulo 65521. For the
      // single byte 97 this gives a = 98 and b = 98.
      foreach (byte x in plain) { a = (a + x) % 65521; b = (b + a) % 65521; }
      // DeflateStream writes raw deflate, so a zlib frame is built by hand. 0x78 0x9C is a valid
      // header because 0x789C = 30876 = 31 × 996. The trailer stores b and then a, high byte
      // first.
      byte[] zlib = Concat(new byte[] { 0x78, 0x9C }, deflate.ToArray(), new byte[] { (byte)(b >> 8), (byte)b, (byte)(a >> 8), (byte)a });

      using (Server server = new Server(r =>
        r.Head.StartsWith("GET /chunked") ? Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n5;x=y\r\nhello\r\n6\r\n world\r\n0\r\nX-Trailer: t\r\n\r\n")
        : r.Head.StartsWith("GET /gzip") ? Reply("200 OK", "Content-Encoding: gzip\r\n", gzip.ToArray())
        : Reply("200 OK", "Content-Encoding: deflate\r\n", zlib)))
      {
        HttpRequestClient http = new HttpRequestClient(null, new object());
        http.Get(server.Url + "/chunked");
        Assert.Equal("hello world", Text(http.GetTransferredData()));
        http.Get(server.Url + "/gzip");
        Assert.Equal(plain, http.GetTransferredData());
        Assert.Contains("Accept-Encoding: gzip, deflate\r\n", server.Requests[1].Head);
        http.Get(server.Url + "/deflate");
        Assert.Equal(plain, http.GetTransferredData());
      }
    }

    [Fact]
    public void RedirectIsFollowedOnlyWhenAsked()
    {
      using (Server server = new Server(r => r.Head.StartsWith("GET /old")
        ? Reply("302 Found", "Location: /new\r\n", "moved") : Reply("200 OK", "", "here")))
      {
        Events events = new Events();
        HttpRequestClient http = new HttpRequestClient(events, new object());
        CertException e = Assert.Throws<CertException>(() => http.Get(server.Url + "/old"));
        // Without following, a redirect fails with the same code as a 404.
        Assert.Equal(151, e.GetErrorCode());
        Assert.Contains("302 Found", e.GetErrorMessage());

        http.SetFollowRedirects(1);
        http.Get(server.Url + "/old");
        Assert.Equal("here", Text(http.GetTransferredData()));
        // Index 0 is the refused /old, index 1 the followed /old and index 2 the /new it led to.
        Assert.StartsWith("GET /new HTTP/1.1", server.Requests[2].Head);
        Assert.Contains("Redirect /new", events.Log);
      }
    }

    [Fact]
    public void BasicAndDigestCredentialsAreAccepted()
    {
      using (Server server = new Server(r =>
      {
        string auth = r.Header("Authorization");
        if (r.Head.StartsWith("GET /basic"))
          return auth == "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:pa ss")) ? Reply("200 OK", "", "basic ok") : Reply("401 Unauthorized", "WWW-Authenticate: Basic realm=\"r\"\r\n", "");
        if (auth == null)
          return Reply("401 Unauthorized", "WWW-Authenticate: Digest realm=\"r@h\", qop=\"auth,auth-int\", nonce=\"n0nce\", opaque=\"0p\", algorithm=MD5\r\n", "");
        // The password contains a space, so trimming or splitting it would change HA1 and fail the
        // check.
        string ha1 = Md5("user:r@h:pa ss"), ha2 = Md5("GET:/digest");
        // With qop=auth the response is MD5(HA1:nonce:nc:cnonce:auth:HA2). The server offers both
        // auth and auth-int but accepts only auth.
        string expected = Md5(ha1 + ":n0nce:" + Param(auth, "nc") + ":" + Param(auth, "cnonce") + ":auth:" + ha2);
        return Param(auth, "response") == expected && Param(auth, "opaque") == "0p" && Param(auth, "uri") == "/digest"
          ? Reply("200 OK", "", "digest ok") : Reply("401 Unauthorized", "", "");
      }))
      {
        HttpRequestClient http = new HttpRequestClient(null, new object());
        http.SetAuthScheme(0);
        http.SetUserName("user");
        http.SetPassword("pa ss");
        http.Get(server.Url + "/basic");
        Assert.Equal("basic ok", Text(http.GetTransferredData()));

        http.SetAuthScheme(1); // a new scheme drops the credentials
        http.SetUserName("user");
        http.SetPassword("pa ss");
        http.Get(server.Url + "/digest");
        Assert.Equal("digest ok", Text(http.GetTransferredData()));
        // nc is eight hex digits and starts at 00000001 for the first use of a nonce.
        Assert.Equal("00000001", Param(server.Requests[server.Requests.Count - 1].Header("Authorization"), "nc"));
      }
    }

    [Fact]
    public void KeptAliveConnectionEndsEachAnswerAtItsFraming()
    {
      // The 302 body is chunked and the 304 has neither a body nor a Content-Length. On a
      // kept-alive connection, reading past either answer would swallow the next one.
      using (Server server = new Server(r => r.Head.StartsWith("GET /old")
        ? Encoding.ASCII.GetBytes("HTTP/1.1 302 Found\r\nLocation: /new\r\nTransfer-Encoding: chunked\r\n\r\n5\r\nmoved\r\n0\r\n\r\n")
        : r.Head.StartsWith("GET /cached") ? Encoding.ASCII.GetBytes("HTTP/1.1 304 Not Modified\r\n\r\n") : Reply("200 OK", "", "here")))
      {
        HttpRequestClient http = new HttpRequestClient(null, new object());
        http.SetKeepAlive(true);
        http.SetFollowRedirects(1);
        http.Get(server.Url + "/old");
        Assert.Equal("here", Text(http.GetTransferredData()));

        CertException e = Assert.Throws<CertException>(() => http.Get(server.Url + "/cached"));
        Assert.Equal("HTTP protocol error. 304 Not Modified.", e.GetErrorMessage());
        http.Get(server.Url + "/new");
        Assert.Equal("here", Text(http.GetTransferredData()));
        // Requests are /old, /new, /cached and /new, so index 3 is the last /new. Connection 0
        // means all four came over the first accepted connection.
        Assert.Equal(0, server.Requests[3].Connection);
      }
    }

    [Theory]
    [InlineData(4, "NTLM")]
    [InlineData(5, "Negotiate")]
    public void NtlmHandshakeRunsOnOneConnection(int authScheme, string scheme)
    {
      using (Server server = new Server(r =>
      {
        string auth = r.Header("Authorization");
        if (auth == null)
          return Reply("401 Unauthorized", "WWW-Authenticate: " + scheme + "\r\n", "");
        // Skips the scheme name and its space. Byte 8 follows the 8-byte NTLMSSP signature and
        // holds the message type, where 1 is the negotiate message.
        byte[] token = Convert.FromBase64String(auth.Substring(scheme.Length + 1));
        if (token[8] == 1)
        {
          Type2Message challenge = new Type2Message();
          challenge.Nonce = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
          return Reply("401 Unauthorized", "WWW-Authenticate: " + scheme + " " + Convert.ToBase64String(challenge.GetBytes()) + "\r\n", "");
        }
        Type3Message answer = new Type3Message(token);
        return answer.Username == "user" && answer.Domain == "DOM" ? Reply("200 OK", "", "signed in") : Reply("403 Forbidden", "", "");
      }))
      {
        HttpRequestClient http = new HttpRequestClient(null, new object());
        http.SetAuthScheme(authScheme);
        // The server expects the part before the backslash as the domain and the rest as the user.
        http.SetUserName("DOM\\user");
        http.SetPassword("secret");
        http.Get(server.Url + "/");
        Assert.Equal("signed in", Text(http.GetTransferredData()));
        int n = server.Requests.Count;
        // NTLM authenticates the connection, so the final request must reuse the one that got the
        // challenge.
        Assert.Equal(server.Requests[n - 2].Connection, server.Requests[n - 1].Connection);
      }
    }

    [Fact]
    public void ErrorStatusAndDroppedConnectionFail()
    {
      using (Server server = new Server(r => r.Head.StartsWith("GET /drop") ? null
        : r.Head.StartsWith("GET /slow") ? Slow() : Reply("404 Not Found", "", "nope")))
      {
        Events events = new Events();
        HttpRequestClient http = new HttpRequestClient(events, new object());
        CertException e = Assert.Throws<CertException>(() => http.Get(server.Url + "/missing"));
        Assert.Equal(151, e.GetErrorCode());
        Assert.Equal("HTTP protocol error. 404 Not Found.", e.GetErrorMessage());
        Assert.Equal("nope", Text(http.GetTransferredData()));

        events.Log.Clear();
        e = Assert.Throws<CertException>(() => http.Get(server.Url + "/drop"));
        Assert.Equal(151, e.GetErrorCode());
        // A connection closed with no answer raises no status, transfer or error event.
        Assert.Equal(new[] { "Connected 0", "Disconnected 0" }, events.Log);

        // Slow holds its answer for 3000 ms, longer than this timeout.
        http.SetTimeout(1);
        e = Assert.Throws<CertException>(() => http.Get(server.Url + "/slow"));
        Assert.Equal(201, e.GetErrorCode());

        // Stopping the listener makes the next connection to the same port be refused.
        server.Dispose();
        e = Assert.Throws<CertException>(() => http.Get(server.Url + "/refused"));
        Assert.Equal(10061, e.GetErrorCode());
      }
    }

    [Fact]
    public void TlsServerCertificateIsCheckedAndCanBeAccepted()
    {
      X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(SelfSigned), "");
      using (Server server = new Server(r => Reply("200 OK", "", "secret"), certificate))
      {
        TlsClient http = new TlsClient();
        // The certificate names localhost, so the host must be localhost, not 127.0.0.1. That
        // leaves only the chain error of a self-signed certificate.
        string url = server.Url.Replace("http://127.0.0.1", "https://localhost") + "/s";
        CertException e = Assert.Throws<CertException>(() => http.Get(url));
        Assert.Equal(270, e.GetErrorCode());
        // With chain errors accept[0] arrives false, and leaving it unchanged fails the handshake.
        Assert.Equal("CN=localhost RemoteCertificateChainErrors False", http.Seen);

        http.Answer = true;
        http.Get(url);
        Assert.Equal("secret", Text(http.GetTransferredData()));

        http.Answer = null;
        // Naming the exact certificate in advance makes accept[0] arrive true.
        http.SslAcceptServerCert = new CertificateData(certificate.RawData);
        http.Get(url);
        Assert.Equal("CN=localhost RemoteCertificateChainErrors True", http.Seen);
        Assert.Equal(certificate.RawData, http.SslServerCert.GetRawData());
      }
    }

    [Fact]
    public void PlatformClientGetsTheSameAnswer()
    {
      MemoryStream gzip = new MemoryStream();
      using (GZipStream z = new GZipStream(gzip, CompressionMode.Compress))
        z.Write(Encoding.ASCII.GetBytes("hello"), 0, 5);
      using (Server server = new Server(r => r.Head.StartsWith("GET /gzip") ? Reply("200 OK", "Content-Encoding: gzip\r\n", gzip.ToArray())
        : Reply("200 OK", "Content-Type: text/plain\r\n", "hello")))
      {
        Events events = new Events();
        HttpRequestClient http = new HttpRequestClient(events, new object());
        http.Config("UsePlatformHTTPClient=true");
        http.Get(server.Url + "/a");
        Assert.Equal("hello", Text(http.GetTransferredData()));
        Assert.Equal("text/plain", http.GetReturnedContentType());
        Assert.Contains("Status 200 OK", events.Log);
        Assert.Contains("Transfer 1 5 100", events.Log);
        Assert.Contains("Header Content-Type: text/plain", events.Log);

        http.Get(server.Url + "/gzip");
        Assert.Equal("hello", Text(http.GetTransferredData()));

        http.SetAuthScheme(4); // NTLM, which the platform client runs itself
        http.SetUploadData(Encoding.ASCII.GetBytes("x=1"));
        http.Post(server.Url + "/p");
        // Index 2 is the POST, after the two GETs.
        Assert.Equal("x=1", server.Requests[2].Body);
      }
    }

    // the server's answer to the request is slower than the timeout
    static byte[] Slow()
    {
      // Run serves one connection at a time, so nothing else is accepted while this sleeps.
      Thread.Sleep(3000);
      return null;
    }

    static string Text(byte[] data)
    {
      return Encoding.UTF8.GetString(data);
    }

    static byte[] Concat(params byte[][] parts)
    {
      MemoryStream all = new MemoryStream();
      foreach (byte[] part in parts)
        all.Write(part, 0, part.Length);
      return all.ToArray();
    }

    static byte[] Reply(string status, string headers, string body)
    {
      return Reply(status, headers, Encoding.UTF8.GetBytes(body));
    }

    static byte[] Reply(string status, string headers, byte[] body)
    {
      // Content-Length counts the encoded bytes, not the characters of the string.
      return Concat(Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\n" + headers + "Content-Length: " + body.Length + "\r\n\r\n"), body);
    }

    static string Md5(string s)
    {
      // Lower-case hex without dashes, as Digest hashes are compared.
      using (MD5 md5 = MD5.Create())
        return BitConverter.ToString(md5.ComputeHash(Encoding.ASCII.GetBytes(s))).Replace("-", "").ToLowerInvariant();
    }

    // a field of a Digest Authorization value, quoted or not
    static string Param(string header, string name)
    {
      // The leading space keeps " nonce=" from matching inside "cnonce=". The +2 steps over that
      // space and the '='. The field must be present.
      int start = header.IndexOf(" " + name + "=") + name.Length + 2;
      bool quoted = header[start] == '"';
      // A quoted value ends at the next quote. An unquoted one, such as nc=00000001, ends at a
      // comma, a space or the end of the header.
      int end = header.IndexOfAny(quoted ? new[] { '"' } : new[] { ',', ' ' }, start + (quoted ? 1 : 0));
      return header.Substring(start + (quoted ? 1 : 0), (end < 0 ? header.Length : end) - start - (quoted ? 1 : 0));
    }

    class TlsClient : HttpRequestClient
    {
      public bool? Answer;
      public string Seen;

      public TlsClient() : base(null, new object()) { }

      public override void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
      {
        // Records accept[0] before any override, so the tests see what the client proposed.
        Seen = certSubject + " " + status + " " + accept[0];
        if (Answer.HasValue)
          accept[0] = Answer.Value;
      }
    }

    class Events : IProgressEvents
    {
      public List<string> Log = new List<string>();

      public string[] Without(string prefix) { return Log.FindAll(s => !s.StartsWith(prefix)).ToArray(); }
      public void OnConnected(int code, string description) { Log.Add("Connected " + code); }
      public void OnConnectionStatus(string eventName, int code, string description) { }
      public void OnDisconnected(int code, string description) { Log.Add("Disconnected " + code); }
      public void OnStartTransfer(int direction) { Log.Add("Start " + direction); }
      public void OnError(int code, string description) { Log.Add("Error " + code); }
      public void OnHeader(string field, string value) { Log.Add("Header " + field + ": " + value); }
      public void OnRedirect(string location, bool[] accept) { Log.Add("Redirect " + location); }
      public void OnSetCookie(string name, string value, string expires, string domain, string path, bool secure) { }
      public void OnStatus(string httpVersion, int statusCode, string description) { Log.Add("Status " + statusCode + " " + description); }
      public void OnEndTransfer(int direction) { Log.Add("End " + direction); }
      public void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { Log.Add("Transfer " + direction + " " + bytesTransferred + " " + percentDone); }
    }

    class Request
    {
      public string Head, Body;
      public int Connection;

      public string Header(string name)
      {
        // The name match is case-insensitive and returns the first matching line, or null when
        // none matches.
        foreach (string line in Head.Split(new[] { "\r\n" }, StringSplitOptions.None))
          if (line.StartsWith(name + ": ", StringComparison.OrdinalIgnoreCase))
            return line.Substring(name.Length + 2);
        return null;
      }
    }

    // Answers each request with what the handler gives; null closes the connection unanswered.
    class Server : IDisposable
    {
      /// <summary>
      /// Port 0 lets the system pick a free port, which is read back after Start.
      /// </summary>
      private TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      private Func<Request, byte[]> handler;
      private X509Certificate2 certificate;
      public List<Request> Requests = new List<Request>();
      public string Url;

      public Server(Func<Request, byte[]> handler, X509Certificate2 certificate = null)
      {
        this.handler = handler;
        this.certificate = certificate;
        listener.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        // Background, so a thread still blocked in Accept does not keep the test process alive.
        new Thread(Run) { IsBackground = true }.Start();
      }

      public void Dispose()
      {
        listener.Stop();
      }

      private void Run()
      {
        // Counts accepted connections, which tests compare to tell whether requests shared one.
        for (int connection = 0; ; connection++)
        {
          TcpClient client;
          try { client = listener.AcceptTcpClient(); }
          catch (Exception) { return; }
          try
          {
            using (client)
            {
              Stream stream = client.GetStream();
              if (certificate != null)
              {
                SslStream ssl = new SslStream(stream);
                // TLS 1.2 only, with no client certificate and no revocation check.
                ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                stream = ssl;
              }
              for (Request request; (request = Read(stream, connection)) != null; )
              {
                // The list is filled on this thread while the test thread reads it.
                lock (Requests) Requests.Add(request);
                byte[] answer = handler(request);
                if (answer == null)
                  break;
                stream.Write(answer, 0, answer.Length);
                // Otherwise the next request is read from the same connection.
                if (request.Head.IndexOf("Connection: close", StringComparison.OrdinalIgnoreCase) >= 0)
                  break;
              }
            }
          }
          catch (Exception ex) when (ex is IOException || ex is AuthenticationException)
          {
          }
        }
      }

      private static Request Read(Stream stream, int connection)
      {
        MemoryStream head = new MemoryStream();
        // Reads one byte at a time so no body bytes are taken while looking for the blank line.
        while (!Encoding.ASCII.GetString(head.ToArray()).EndsWith("\r\n\r\n"))
        {
          int b = stream.ReadByte();
          if (b < 0)
            return null;
          head.WriteByte((byte)b);
        }
        Request request = new Request { Head = Encoding.ASCII.GetString(head.ToArray()), Connection = connection };
        // The body length comes only from Content-Length; without it the body is empty.
        byte[] body = new byte[int.Parse(request.Header("Content-Length") ?? "0")];
        for (int n = 0; n < body.Length; )
          n += stream.Read(body, n, body.Length - n);
        request.Body = Encoding.UTF8.GetString(body);
        return request;
      }
    }

    // a self-signed certificate for CN=localhost, with its key (PKCS#12, no password)
    const string SelfSigned = "MIIJSQIBAzCCCQ8GCSqGSIb3DQEHAaCCCQAEggj8MIII+DCCA68GCSqGSIb3DQEHBqCCA6AwggOcAgEAMIIDlQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQYwDgQIGlAeU7xOy7wCAggAgIIDaIFs+0blcVGYFujXO3ETzM+xdlJkEDNfBwu6wKWEh1rbiEjtukKnii/dsgHSYgJCK8EQam1/c/p1qAJmbM0t2DgKp1bX/WQrZ5/Gujh7oJWkNTeC3zHdNs/SardYmiRzXJE2BWbEiNw38XI7h98bt/q6PpHhPQjuN4B2i+X2NL0SWStBofnFAUTAk7Wk9JanMQoJDGz50tUNPu1WiLzVp+AMVx9od5hYi0Q8PoKdocZx1rDzBp+ZHLGmU6hbPVGWolyCvTmLoX0b9Bhukm2DWN7qcEnvugQr1vWDvDo6iM3Cqk/lXEB3KGHpMqB38IGrjBkAX46TB7sEAw3T2ioJ8OLrwkb82WgF+COuPVG3FFVh8C5h4PUIcDw+7Tyer+gur6iADRP7kvUeeuEQblgrrmrwgh+bGlEWrSW5xUWn1RoCw1bs8uC/doLP+kiC3PPfQdICdHCEqESsd4kwSXegHeEnocKtyelPSy+Fz62QU235jj0EDzmnGknqURMlK23hMBfrwZXEW6VAWWtj2tA4lnng2b8nIsQtEzWR1YUyawPBP4VYZPOD0ZddbbV8m03C7VD9cJGVmuMb+iSciCIboNw/myQA/90DGDOyOq1E/mgBZvv6DJu/hwmd7CB+u7ofwI3/9cArXjLwCqxQABMQsZF35RgPJKSBL5mDSoodovE4enEfoFHAExVPBA44fOrSGSi32BdlYXEx842QIch0neq45KIv1v9n1K56tYAK3op4Ht9nAu3LbEjWGCsBT2mABDrGnhU9K5QBsdU+/fWOm7w0rf2XaK4nQT5AEwVY7Ex5LYi22ZrTHHJtGNaYEzdFm5nhQ/1/ylGF/Jd20ll8TLXeohJ8Fth1D1RfsdcZOvhiIqMo60+yyqSyg7zlS/kVwUVTH3hggbj3fYnFnoePGPOJ5OS1pA8d4sIEvrT7R2ijMi/sciDoRilF0ROD7zWgg58M8uRP+Ui5HbdKIvovY4GawjfkuRQ9my6dpWNyRK7nzwnBnIyT79VrsemmwSg8679XecH3DzjsPr6aQRj7Dsj7BjGBSMPg2IOpXGgWPS5HuHplLWJFFzlckp+ig0D2nEYSdNQTv1sAdI60GFjNVrytYmlQGfWkM+OnaOCHLAsGJ69RV1eooN5dLRfMBqkZ+7j5YP1Xte2HMIIFQQYJKoZIhvcNAQcBoIIFMgSCBS4wggUqMIIFJgYLKoZIhvcNAQwKAQKgggTuMIIE6jAcBgoqhkiG9w0BDAEDMA4ECE++JYGRbsMyAgIIAASCBMh0foZ5K9cm0fOpZbeX7xAzFvNvC98pFN1+vCRsfYyLjOCUTgkbs/3DsfSObMUGWCuQvfeYNbB67krQLl6k1Bwq1XgwzNfcxi4QkFCUE/o98NYRzEnOzcsXotZRvjqGJjQEQYMgVtZsT+jx7XvKiy2/TITvv3xlgtmf+Vk4MqGPHCawTK2cJqS7gCZzzYR/v77qjHJs7wNpOGwHnr5G8BTrOM9hhHk+I2WUmMrwCN3eMe8D5rckfvX4ZwfUIv0avB6puqSRNhsbPwOjy7eF1tAgmBMl/LlQnXEU93z06eLZw1ETfq5gME7rHJANU9r4V1RxK38sw/uOun5bz2fawNIWd6OCgGBiikTUvVU5WLUhtNPWiKKQH4VIAEgH8PR1wzX9HxrzV4c9EE55L0QejOU7o235nF3BKEH0kEJtlogrlWAQ/ir3/RaHfP0s3oAqMoYcf6jnOGdH+gbqBZJ/K8KwtA8e59QpgVCgYYsvr9DwIVMKcQEe6fw/bQvxk35XZ3BgX/Lc3v20DXGLzGhizLQG6gOmSoshK1YQP1RTnN9/3XvWzpvZ4uWpM6dk6mg0v/RkXneDyRTeNOGw/0nddpzuX8srHLtNPsBN2edNraIkn40nJvivnp0tTSLQG8K801+prSv3D2m9t43GbbBuusqaNutv2J6GGPK9ZQgEFuVy0K9yrP/b2xNCKtW+YIDPDeviwX52k1VVUeaHB/ImHVlm4RVK6ppBwFwClJKBnYHfUqngyu95woT9peUe4+KhDBAXzS3OHGeYmTn6MB4Far1IQw7zANIzq8hmhjgI0qKkQeFDaHAPiGGe/f/tLit0WeG+JrRAYV5PH61GBa+Kk09F0VLk2bxHDwr6Bjvi5+LdFdHrRgcMkmahz0/gIKtHRYj4vYGqukIQByPmsHdQZ6AJlv5uKvsM7sWPR2WL6XDPfB7pXAYAt+54O8ZLiuyEgIbBSPKtVIyZq7eBhv4V2GVxi7TFXn3DPybym0mT9rA7WtcxhjMAoyD8pe9EyoN3jKckZlcQLafk5VcB66Rznu7I2jO8zgrr1g//y6wKyGsDoQmDoSGqpY+GW1KMaZUlnJtAsS4144v4o0WFQdQVB9d2evRqBsb4Qi5vclxwcLiEXyJVEehewHLROI7tjh61Yuv9Q2CgWU3mGEOXKQ9T64JxnxCI4fBOY1sF7FzyCTUSWD//EWud6LMlDrOuD5zCeO6dcbr3TjWH3vK3RCuV7Dd4T2cF7HVuy+1PzIQ+Skq609AZGg5GqLVgAS/3P3+dSt5kVtCQY+cRdT3Z87QSxnCnD+eHqDFw949diFnO/Tx9MZCDUjh0hcFsriQ4vsiHKkrgHRQuKEr2G/+uEwYN8ZK/GJ9BBNCac0roY8naeGlbF+zbGQvNvzC+OCJacCESHAoiU4JVgBQzdlN2zrn3Mihx6ruAcJ4KT6b3R6i+qpG8qOhx5X4xhoIqyXhAnrL1PkR39q6F4+OnEsUWE61iiTzE0JWFru4xhLYf+61esaQ17Y7h5qPyTGhX09BA/j5dHeB/9I6DZwsDZX/JN+sSKhkohx89JHeoUQPSXvoun7IVWjrtWP9Tb2e7tiWEj3tVO4VYRPFhSS/lMmXy0ZleWhaYW/4rhyzFyF8xJTAjBgkqhkiG9w0BCRUxFgQU3uZBrSfF1UyxPFrHxNv5a7L/etIwMTAhMAkGBSsOAwIaBQAEFEZ3uyg5DB2Q6pqzqDf+0MPi81SIBAjI5f15zy2NbAICCAA=";
  }
}
