using System;
using System.Security.Cryptography;
using System.Text;

namespace CertStore
{
  /// <summary>String, byte and codec helpers the engines use.</summary>
  internal static class CertUtil
  {
    private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

    // substring [start, end)
    public static string SubstringRange(string s, int start, int end)
    {
      return s.Substring(start, end - start);
    }

    // substring from start
    public static string SubstringFrom(string s, int start)
    {
      return s.Substring(start);
    }

    // equal, ignoring case
    public static bool EqualsIgnoreCase(string a, string b)
    {
      return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    public static string EmptyIfNull(string s)
    {
      return s == null ? "" : s;
    }

    public static bool IsNullOrEmpty(string s)
    {
      return string.IsNullOrEmpty(s);
    }

    public static string[] Split(string s, string separator, bool trim)
    {
      string[] parts = s.Split(new string[] { separator }, StringSplitOptions.None);
      if (trim)
        for (int i = 0; i < parts.Length; i++)
          parts[i] = parts[i].Trim();
      return parts;
    }

    // 1: base64 of the text, one byte a character
    public static string EncodeBase64(int kind, string s)
    {
      if (kind != 1)
        throw new ArgumentException("Unknown encoding " + kind + ".");
      return Convert.ToBase64String(GetLatin1Bytes(s));
    }

    // text and bytes, one byte a character
    public static byte[] GetLatin1Bytes(string s)
    {
      return Latin1.GetBytes(s);
    }

    public static string GetLatin1String(byte[] b)
    {
      return Latin1.GetString(b);
    }

    // a received line
    public static string DecodeLine(byte[] b)
    {
      return Latin1.GetString(b);
    }

    // UTF-8
    public static byte[] GetUtf8Bytes(string s)
    {
      return Encoding.UTF8.GetBytes(s);
    }

    public static string GetUtf8String(byte[] b)
    {
      return Encoding.UTF8.GetString(b);
    }

    public static byte[] SubArray(byte[] b, int offset, int count)
    {
      byte[] part = new byte[count];
      Buffer.BlockCopy(b, offset, part, 0, count);
      return part;
    }

    // a copy; empty for null
    public static byte[] CopyOrEmpty(byte[] b)
    {
      return b == null ? new byte[0] : (byte[])b.Clone();
    }

    // 6: MD5; 8: lowercase hex text
    public static byte[] Encode(int kind, byte[] b)
    {
      switch (kind)
      {
        case 6:
          using (MD5 md5 = MD5.Create())
            return md5.ComputeHash(b);
        case 8:
          StringBuilder hex = new StringBuilder(b.Length * 2);
          foreach (byte x in b)
            hex.Append(x.ToString("x2"));
          return GetLatin1Bytes(hex.ToString());
      }
      throw new CertException(160, "Unsupported hash algorithm.");
    }

    // value as width bytes, most significant first
    public static byte[] ToBigEndian(int value, int width)
    {
      byte[] b = new byte[width];
      for (int i = width - 1; i >= 0; i--, value >>= 8)
        b[i] = (byte)value;
      return b;
    }

    // hex, as a chunk size
    public static string ToHex(int n)
    {
      return n.ToString("x");
    }

    public static char CharAt(RequestBuilder b, int index)
    {
      return b.GetText()[index];
    }

    // the certificate stores' helpers

    // parse an integer
    public static int ParseInt(string s)
    {
      return int.Parse(s);
    }

    // decode with the named encoding
    public static string GetString(byte[] b, string encoding)
    {
      return (encoding == "UTF-16BE" ? Encoding.BigEndianUnicode : Encoding.GetEncoding(encoding)).GetString(b);
    }

    // 8: hex text of the string's bytes
    public static string EncodeString(int kind, string s)
    {
      return GetLatin1String(Encode(kind, GetLatin1Bytes(s)));
    }

    // 8: bytes of hex text
    public static byte[] Decode(int kind, byte[] hex)
    {
      if (kind != 8)
        throw new ArgumentException("Unknown encoding " + kind + ".");
      byte[] b = new byte[hex.Length / 2];
      for (int i = 0; i < b.Length; i++)
        b[i] = Convert.ToByte(GetLatin1String(SubArray(hex, 2 * i, 2)), 16);
      return b;
    }

    public static string Join(string[] parts, string separator)
    {
      return string.Join(separator, parts);
    }

    // a store name, from its registry key name
    public static string ToStoreName(string s)
    {
      return s;
    }

    // the bytes are the same (none is never the same)
    public static bool BytesEqual(byte[] x, byte[] y)
    {
      if (x == null || y == null || x.Length != y.Length)
        return false;
      for (int i = 0; i < x.Length; i++)
        if (x[i] != y[i])
          return false;
      return true;
    }

    // PEM armour
    public static byte[] ToPem(byte[] der, string label)
    {
      return GetLatin1Bytes("-----BEGIN " + label + "-----\r\n" + Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks) + "\r\n-----END " + label + "-----\r\n");
    }
  }
}
