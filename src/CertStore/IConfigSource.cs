using System;
using System.Text;

namespace CertStore
{
	/// <summary>
	/// Root of the engines and stores: shared constants, the lock object, the pending error and the
	/// configuration entry point.
	/// </summary>
	internal class IConfigSource : IDisposable
	{
		public static string Empty = "";
		public static byte[] EmptyBytes = new byte[0];
		public static string Crlf = "\r\n";
		public static byte[] CrlfBytes = new byte[] { 13, 10 };
		public static string Colon = ":";
		// Native CryptoAPI is used only where the platform has it.
		public static bool UseCryptoApi = Environment.OSVersion.Platform == PlatformID.Win32NT && Type.GetType("Mono.Runtime") == null;

		public object lockObject;
		public CertException pendingError;

		public IConfigSource(object owner)
		{
			lockObject = owner != null ? owner : new object();
		}

		/// <summary>The licence is never taken as already verified: every component validates its key.</summary>
		public static bool IsLicenseVerified()
		{
			return false;
		}

		public string Config(string configurationString)
		{
			lock (lockObject)
			{
				string result = GetConfig(new IRequestOptions(configurationString));
				ThrowPendingError();
				return result == null ? Empty : result;
			}
		}

		// settings no class in the chain knows read as empty and are ignored when set
		protected internal virtual string GetConfig(IRequestOptions option)
		{
			return Empty;
		}

		public virtual void ReportEvent(int code, string message)
		{
		}

		public object GetSyncRoot()
		{
			return lockObject;
		}

		public void SetSyncRoot(object syncRoot)
		{
			lockObject = syncRoot;
		}

		// The first pending error wins; ReportError(null) clears it.
		public void ReportError(CertException e)
		{
			if (e == null || pendingError == null)
				pendingError = e;
		}

		public void ThrowPendingError()
		{
			CertException e = pendingError;
			if (e != null)
			{
				pendingError = null;
				throw e;
			}
		}

		public int LengthOf(string s)
		{
			return s == null ? 0 : s.Length;
		}

		public int CompareIgnoreCase(string a, string b)
		{
			return string.Compare(a == null ? Empty : a, b == null ? Empty : b, StringComparison.OrdinalIgnoreCase);
		}

		public int ParseInt(string s)
		{
			int n;
			return int.TryParse(s == null ? Empty : s.Trim(), out n) ? n : 0;
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		public virtual void Dispose(bool disposing)
		{
		}
	}
}
