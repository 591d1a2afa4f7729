using System;

namespace CertStore
{
	/// <summary>Splits a text into tokens at any of the separator characters; empty tokens are skipped.</summary>
	internal class PathExpression
	{
		private string[] tokens;
		private int next;

		public PathExpression(string text) : this(text, " \t\n\r\f")
		{
		}

		public PathExpression(string text, string separators)
		{
			tokens = (text == null ? "" : text).Split(separators.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		}

		// has more tokens
		public bool HasMoreTokens()
		{
			return next < tokens.Length;
		}

		// next token; throws when there is none
		public string NextToken()
		{
			if (next >= tokens.Length)
				throw new InvalidOperationException("No more tokens.");
			return tokens[next++];
		}
	}
}
