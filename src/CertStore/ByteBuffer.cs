using System;
using System.IO;
using System.Text;

namespace CertStore
{
	/// <summary>A growing byte buffer.</summary>
	internal class ByteBuffer
	{
		private MemoryStream data = new MemoryStream();

		public void N(byte[] b, int off, int count)
		{
			data.Write(b, off, count);
		}

		public ByteBuffer K(byte[] b)
		{
			data.Write(b, 0, b.Length);
			return this;
		}

		public byte[] e()
		{
			return data.ToArray();
		}

		public byte[] ToArray()
		{
			return data.ToArray();
		}

		// contents as text, one byte a character
		public string g()
		{
			return Encoding.GetEncoding(28591).GetString(data.ToArray());
		}

		// clear
		public void k()
		{
			data.SetLength(0);
		}
	}
}
