using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace CertStore
{
  /// <summary>Percent-encodes bytes; characters marked to be kept stay literal.</summary>
  internal class UrlEncoder : IConfigSource
  {
    private bool[] keep = new bool[256];
    private byte[] input = EmptyBytes;
    private byte[] output = EmptyBytes;

    public UrlEncoder(object owner, object syncRoot) : base(syncRoot)
    {
      SetMode(0);
    }

    // mode 3 keeps the characters that delimit the parts of a URL; others keep unreserved ones only
    public void SetMode(int mode)
    {
      // Only ASCII is kept here; bytes 128 to 255 stay %XX unless SetLiteral marks them. On ASCII,
      // IsLetterOrDigit covers just A-Z, a-z and 0-9.
      for (int c = 0; c < 256; c++)
        keep[c] = c < 128 && (char.IsLetterOrDigit((char)c) || "-_.~".IndexOf((char)c) >= 0
          || (mode == 3 && ":/?@!$&'()*+,;=".IndexOf((char)c) >= 0));
    }

    public void SetLiteral(char c, bool literal)
    {
      keep[c & 255] = literal;
    }

    public void SetInput(byte[] data)
    {
      input = data;
    }

    public void Encode()
    {
      StringBuilder text = new StringBuilder();
      // Each byte is encoded on its own, in upper-case hex: UTF-8 bytes C3 A9 give "%C3%A9". Empty
      // input gives empty output.
      foreach (byte b in input)
        text.Append(keep[b] ? ((char)b).ToString() : "%" + b.ToString("X2"));
      output = CertUtil.GetLatin1Bytes(text.ToString());
    }

    public byte[] GetOutput()
    {
      return output;
    }
  }

  /// <summary>An HTTP cookie, as a Set-Cookie header gives it.</summary>
  internal class Cookie
  {
    private string name = "";
    private string value = "";
    private string expires = "";
    private string domain = "";
    private string path = "";
    private bool secure;

    // parses a Set-Cookie value; null when it has no name
    public static Cookie Parse(string header)
    {
      string[] parts = header.Split(';');
      int eq = parts[0].IndexOf('=');
      // No '=' at all, or an empty name before it as in "=abc", yields null.
      if (eq <= 0)
        return null;
      Cookie cookie = new Cookie();
      cookie.name = parts[0].Substring(0, eq).Trim();
      // Only the first '=' splits, so "a=b=c" has value "b=c", and "a=" has an empty value.
      cookie.value = parts[0].Substring(eq + 1).Trim();
      for (int i = 1; i < parts.Length; i++)
      {
        eq = parts[i].IndexOf('=');
        // Attribute names match case-insensitively. Unknown ones such as Max-Age are dropped, and
        // a repeated one keeps its last value.
        string key = (eq < 0 ? parts[i] : parts[i].Substring(0, eq)).Trim().ToLowerInvariant();
        string v = eq < 0 ? "" : parts[i].Substring(eq + 1).Trim();
        if (key == "expires")
          cookie.expires = v;
        else if (key == "domain")
          cookie.domain = v;
        else if (key == "path")
          cookie.path = v;
        else if (key == "secure")
          cookie.secure = true;
      }
      return cookie;
    }

    // not expired
    public bool IsNotExpired()
    {
      DateTime time;
      // A missing or unparsable Expires counts as not expired, and a date without a zone is taken
      // as UTC.
      return expires.Length == 0 || !DateTime.TryParse(expires, CultureInfo.InvariantCulture,
        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time) || time > DateTime.UtcNow;
    }

    // the same cookie: name, domain and path
    public override bool Equals(object other)
    {
      Cookie cookie = other as Cookie;
      // Value and expiry are not compared. Only the domain ignores case.
      return cookie != null && cookie.name == name && CertUtil.EqualsIgnoreCase(cookie.domain, domain) && cookie.path == path;
    }

    public override int GetHashCode()
    {
      // Equal cookies share a name, so hashing on the name alone stays consistent with Equals.
      return name.GetHashCode();
    }

    public override string ToString()
    {
      return name + "=" + value;
    }

    public string GetName() { return name; }
    public string GetValue() { return value; }
    public string GetExpires() { return expires; }
    public string GetDomain() { return domain; }
    public string GetPath() { return path; }
    public bool IsSecure() { return secure; }
  }

  internal class HeaderEntry
  {
    private string name;
    private string value;

    public HeaderEntry(string name, string value)
    {
      this.name = name;
      this.value = value;
    }

    public string GetName() { return name; }
    public string GetValue() { return value; }

    // a continuation line
    public void AppendValue(string more)
    {
      value = value + " " + more;
    }
  }

  internal static class Flags
  {
    public const int Gzip = 1; // gzip
    public const int Deflate = 2; // deflate
  }

  /// <summary>
  /// Inflates raw deflate data fed piece by piece (a zlib header in front is skipped): Feed feeds,
  /// Inflate takes out what the input so far gives.
  /// </summary>
  internal class GzipDecompressor
  {
    private Input input = new Input();
    private DeflateStream inflater;
    private bool full;

    public void Feed(byte[] buffer, int offset, int count)
    {
      input.Add(buffer, offset, count);
    }

    public int Inflate(byte[] buffer, int offset, int count)
    {
      full = false;
      if (inflater == null)
      {
        // The header test needs two bytes. Until they arrive, nothing is consumed and 0 is
        // returned. The choice is made once, when the inflater is created.
        if (input.Available() < 2)
          return 0;
        if (input.IsZlibHeader())
          input.Skip(2);
        inflater = new DeflateStream(input, CompressionMode.Decompress);
      }
      try
      {
        int n = inflater.Read(buffer, offset, count);
        // A filled buffer is the only sign that more output may be pending, and GetMoreAvailable
        // reports it.
        full = n == count;
        return n;
      }
      catch (Exception ex) when (ex is InvalidDataException || ex is IOException)
      {
        throw new CertException(ex, 102, "The compressed data is invalid: " + ex.Message);
      }
    }

    // more may be waiting while the last read filled the buffer
    public int GetMoreAvailable()
    {
      return full ? 1 : 0;
    }

    // bytes fed and not yet read; reads return 0 when it runs dry, and go on when more is fed
    private class Input : Stream
    {
      private byte[] data = new byte[0];
      private int start, count;

      public void Add(byte[] buffer, int offset, int n)
      {
        if (start + count + n > data.Length)
        {
          // Unread bytes move to the front and capacity doubles past what is needed. Starting from
          // empty, adding 10 bytes gives a 20-byte array.
          byte[] grown = new byte[Math.Max(data.Length, count + n) * 2];
          Buffer.BlockCopy(data, start, grown, 0, count);
          data = grown;
          start = 0;
        }
        Buffer.BlockCopy(buffer, offset, data, start + count, n);
        count += n;
      }

      public int Available() { return count; }
      /// <summary>
      /// The low nibble must be 8, and the first two bytes read big-endian must be a multiple of
      /// 31. For example, 78 9C is 30876, which is 31 x 996.
      /// </summary>
      public bool IsZlibHeader() { return (data[start] & 15) == 8 && ((data[start] << 8) | data[start + 1]) % 31 == 0; }
      public void Skip(int n) { start += n; count -= n; }

      public override int Read(byte[] buffer, int offset, int n)
      {
        n = Math.Min(n, count);
        Buffer.BlockCopy(data, start, buffer, offset, n);
        Skip(n);
        return n;
      }

      public override bool CanRead { get { return true; } }
      public override bool CanSeek { get { return false; } }
      public override bool CanWrite { get { return false; } }
      public override long Length { get { throw new NotSupportedException(); } }
      public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
      public override void Flush() { }
      public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
      public override void SetLength(long value) { throw new NotSupportedException(); }
      public override void Write(byte[] buffer, int offset, int n) { throw new NotSupportedException(); }
    }
  }

  internal class ContentBuffer
  {
    private MemoryStream data = new MemoryStream();

    public void Append(byte[] buffer, int offset, int count) { data.Write(buffer, offset, count); }
    public byte[] GetData() { return data.ToArray(); }
    /// <summary>
    /// SetLength(0) also pulls the position back to 0, so the next Append starts over at the front.
    /// </summary>
    public void Clear() { data.SetLength(0); }
  }

  internal class AsyncFlag
  {
    public volatile bool done;
  }

  /// <summary>Formats the current UTC time.</summary>
  internal class DateFormatter
  {
    public string Format(string pattern)
    {
      return DateTime.UtcNow.ToString(pattern, CultureInfo.InvariantCulture);
    }
  }

  internal class LineReader
  {
    private PathExpression tokens = new PathExpression("");

    public void Tokenize(string text, string separators) { tokens = new PathExpression(text, separators); }
    public bool HasMoreTokens() { return tokens.HasMoreTokens(); }
    public string NextToken() { return tokens.NextToken(); }
  }

  internal class LibraryInfo
  {
    private string value = "";

    public void SetText(string s) { value = s == null ? "" : s; }
    public string GetText() { return value; }
    public int GetLength() { return value.Length; }
  }
}
