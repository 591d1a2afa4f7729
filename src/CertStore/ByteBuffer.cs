using System;
using System.IO;
using System.Text;

namespace CertStore
{
	/// <summary>A growing byte buffer.</summary>
	internal class ByteBuffer
	{
		private MemoryStream data = new MemoryStream();

		public void Append(byte[] b, int off, int count)
		{
			data.Write(b, off, count);
		}

		public ByteBuffer Append(byte[] b)
		{
			data.Write(b, 0, b.Length);
			return this;
		}

		public byte[] ToArray()
		{
			return data.ToArray();
		}

		// contents as text, one byte a character
		public string GetText()
		{
			return Encoding.GetEncoding(28591).GetString(data.ToArray());
		}

		// clear
		public void Clear()
		{
			data.SetLength(0);
		}
	}
}
