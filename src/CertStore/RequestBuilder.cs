using System.Text;

namespace CertStore
{
	/// <summary>A string builder whose appends chain.</summary>
	internal class RequestBuilder
	{
		private StringBuilder sb;

		public RequestBuilder()
		{
			sb = new StringBuilder();
		}

		public RequestBuilder(int capacity)
		{
			sb = new StringBuilder(capacity);
		}

		public RequestBuilder(string s)
		{
			sb = new StringBuilder(s);
		}

		// append
		public RequestBuilder Append(string s)
		{
			sb.Append(s);
			// Returning this lets calls chain: Append("a").Append('b') followed by GetText() gives
			// "ab".
			return this;
		}

		public RequestBuilder Append(char c)
		{
			sb.Append(c);
			return this;
		}

		// text
		public string GetText()
		{
			return sb.ToString();
		}

		// length
		public int Length()
		{
			return sb.Length;
		}
	}
}
