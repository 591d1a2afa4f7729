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
		public static string kb = "";
		public static byte[] jz = new byte[0];
		public static string kd = "\r\n";
		public static byte[] kg = new byte[] { 13, 10 };
		public static string C = ":";
		// Native CryptoAPI is used only where the platform has it.
		public static bool kj = Environment.OSVersion.Platform == PlatformID.Win32NT && Type.GetType("Mono.Runtime") == null;

		public object kq;
		public CertException kn;

		public IConfigSource(object owner)
		{
			kq = owner != null ? owner : new object();
		}

		/// <summary>The licence is never taken as already verified: every component validates its key.</summary>
		public static bool IsLicenseVerified()
		{
			return false;
		}

		public string Config(string configurationString)
		{
			lock (kq)
			{
				string result = GetConfig(new IRequestOptions(configurationString));
				Y();
				return result == null ? kb : result;
			}
		}

		// settings no class in the chain knows read as empty and are ignored when set
		protected internal virtual string GetConfig(IRequestOptions option)
		{
			return kb;
		}

		public virtual void ReportEvent(int code, string message)
		{
		}

		public object GetSyncRoot()
		{
			return kq;
		}

		public void SetSyncRoot(object syncRoot)
		{
			kq = syncRoot;
		}

		// The first pending error wins; ReportError(null) clears it.
		public void ReportError(CertException e)
		{
			if (e == null || kn == null)
				kn = e;
		}

		public void Y()
		{
			CertException e = kn;
			if (e != null)
			{
				kn = null;
				throw e;
			}
		}

		public int NJ(string s)
		{
			return s == null ? 0 : s.Length;
		}

		public int Q(string a, string b)
		{
			return string.Compare(a == null ? kb : a, b == null ? kb : b, StringComparison.OrdinalIgnoreCase);
		}

		public int ParseInt(string s)
		{
			int n;
			return int.TryParse(s == null ? kb : s.Trim(), out n) ? n : 0;
		}

		public void Dispose()
		{
			Dispose2(true);
			System.GC.SuppressFinalize(this);
		}

		public virtual void Dispose2(bool disposing)
		{
		}
	}
}
