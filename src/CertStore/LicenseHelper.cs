using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace CertStore
{
	/// <summary>
	/// Runtime licence checks. This build holds no licence key and no data to verify one, so no key
	/// is found and every key is refused.
	/// </summary>
	internal static class LicenseHelper
	{
		public static void ValidateRuntimeKey(int productId, Type type, string key)
		{
			throw new LicenseException(type, null, "The runtime license key for " + type.Name + " could not be verified.");
		}

		public static string GetLicenseKey(int productId, Type type, ref int location)
		{
			location = 0;
			return null;
		}
	}

	/// <summary>A licence carrying the key bytes it was made from, if any.</summary>
	internal class LicenseBlob : License
	{
		private string key;

		public LicenseBlob(byte[] key)
		{
			this.key = key == null ? "" : System.Text.Encoding.Default.GetString(key).TrimEnd('\0');
		}

		public override string LicenseKey
		{
			get { return key; }
		}

		public override void Dispose()
		{
		}
	}

	/// <summary>A runtime licence context with no saved keys.</summary>
	internal class RuntimeLicenseContext : LicenseContext
	{
		public override LicenseUsageMode UsageMode
		{
			get { return LicenseUsageMode.Runtime; }
		}

		public override string GetSavedLicenseKey(Type type, System.Reflection.Assembly resourceAssembly)
		{
			return null;
		}
	}
}
