using System;

namespace CertStore
{
	/// <summary>An error with a numeric code, as the components report it.</summary>
	internal class CertException : Exception
	{
		private int code;

		public CertException(int code, string message) : base(message)
		{
			this.code = code;
		}

		public CertException(Exception inner, int code, string message) : base(message, inner)
		{
			this.code = code;
		}

		public CertException(Exception inner) : base(MessageOf(inner), inner)
		{
			CertException c = inner as CertException;
			// Wrapping another CertException keeps its code; any other inner exception gets -1,
			// and a null inner gets an empty message.
			code = c != null ? c.code : -1;
		}

		public static string MessageOf(Exception e)
		{
			return e == null ? "" : e.Message;
		}

		public int GetErrorCode()
		{
			return code;
		}

		public string GetErrorMessage()
		{
			return Message;
		}
	}
}
