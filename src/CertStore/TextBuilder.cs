using System;
using System.Text;

namespace CertStore
{
	/// <summary>
	/// A mutable string. Bytes written with SetBytes/Write are kept as they are, so that GetBytes() gives back
	/// the same bytes; text is otherwise encoded as UTF-8.
	/// </summary>
	internal class TextBuilder
	{
		private StringBuilder sb = new StringBuilder();
		private byte[] raw;

		private void Changed()
		{
			raw = null;
		}

		// get text
		public string GetText()
		{
			return sb.ToString();
		}

		public override string ToString()
		{
			return sb.ToString();
		}

		// assign
		public void SetText(string s)
		{
			Changed();
			sb.Length = 0;
			sb.Append(s);
		}

		public void CopyFrom(TextBuilder other)
		{
			SetText(other.GetText());
			raw = other.raw;
		}

		// a new builder holding the same text, for the deep copies of Clone
		public TextBuilder Copy()
		{
			TextBuilder copy = new TextBuilder();
			copy.CopyFrom(this);
			return copy;
		}

		// parse the text as an integer
		public int ToInt()
		{
			int n;
			return int.TryParse(sb.ToString().Trim(), out n) ? n : 0;
		}

		// append
		public void Append(string s)
		{
			Changed();
			sb.Append(s);
		}

		public void Append(char c)
		{
			Changed();
			sb.Append(c);
		}

		// content as bytes
		public byte[] GetBytes()
		{
			return raw != null ? (byte[])raw.Clone() : Encoding.UTF8.GetBytes(sb.ToString());
		}

		public int Length()
		{
			return sb.Length;
		}

		public void Append(int n)
		{
			Changed();
			sb.Append(n);
		}

		public void Append(long n)
		{
			Changed();
			sb.Append(n);
		}

		// clear
		public void Clear()
		{
			Changed();
			sb.Length = 0;
		}

		// trim
		public void Trim()
		{
			SetText(sb.ToString().Trim());
		}

		public char CharAt(int index)
		{
			return sb[index];
		}

		public void Replace(string oldText, string newText)
		{
			Changed();
			sb.Replace(oldText, newText);
		}

		// append, URL-encoded
		public void AppendUrlEncoded(string s)
		{
			Append(Uri.EscapeDataString(s == null ? "" : s));
		}

		// append, escaping every character whose entry in allowed is not true
		public void AppendEscaped(string s, bool[] allowed)
		{
			Changed();
			foreach (byte b in Encoding.UTF8.GetBytes(s == null ? "" : s))
			{
				// the table starts at the space character
				if (b >= 32 && b - 32 < allowed.Length && allowed[b - 32])
					sb.Append((char)b);
				else
					sb.Append('%').Append(b.ToString("X2"));
			}
		}

		// equals, ignoring case
		public bool EqualsIgnoreCase(string s)
		{
			return string.Equals(sb.ToString(), s, StringComparison.OrdinalIgnoreCase);
		}

		// equals
		public bool EqualsExact(string s)
		{
			return string.Equals(sb.ToString(), s, StringComparison.Ordinal);
		}

		public int IndexOf(string s)
		{
			return sb.ToString().IndexOf(s, StringComparison.Ordinal);
		}

		public int IndexOf(string s, int start)
		{
			return sb.ToString().IndexOf(s, start, StringComparison.Ordinal);
		}

		public int IndexOf(char c, int start)
		{
			return sb.ToString().IndexOf(c, start);
		}

		public int LastIndexOf(string s)
		{
			return sb.ToString().LastIndexOf(s, StringComparison.Ordinal);
		}

		public int LastIndexOf(char c)
		{
			return sb.ToString().LastIndexOf(c);
		}

		public bool StartsWith(string s)
		{
			return sb.ToString().StartsWith(s, StringComparison.Ordinal);
		}

		public bool EndsWith(string s)
		{
			return sb.ToString().EndsWith(s, StringComparison.Ordinal);
		}

		// remove the first count characters
		public void RemoveFirst(int count)
		{
			Changed();
			sb.Remove(0, Math.Min(count, sb.Length));
		}

		// truncate to length
		public void Truncate(int length)
		{
			Changed();
			if (length < sb.Length)
				sb.Length = length;
		}

		// keep the characters from start up to end
		public void KeepRange(int start, int end)
		{
			SetText(sb.ToString().Substring(start, end - start));
		}

		// append, escaped for XML text and attribute values
		public void AppendXmlEscaped(string s)
		{
			Append(System.Security.SecurityElement.Escape(s == null ? "" : s));
		}

		// assign from bytes, kept as they are
		public void SetBytes(byte[] data)
		{
			SetText(Encoding.GetEncoding(28591).GetString(data == null ? new byte[0] : data));
			raw = data == null ? new byte[0] : (byte[])data.Clone();
		}

		// assign the base64 form of the first length bytes
		public void SetBase64(byte[] data, int length)
		{
			SetText(Convert.ToBase64String(data, 0, Math.Min(length, data.Length)));
		}
	}
}
