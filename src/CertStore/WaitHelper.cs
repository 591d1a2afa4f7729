using System;
using System.Threading;

namespace CertStore
{
	internal static class WaitHelper
	{
		/// <summary>Waits up to ms milliseconds on syncObj, whose lock the caller holds.</summary>
		public static void Wait(object syncObj, int ms)
		{
			Monitor.Wait(syncObj, ms);
		}
	}

	internal static class ComponentInfo
	{
		/// <summary>Identifies this machine for the components' node-id query.</summary>
		public static string GetNodeId()
		{
			return Environment.MachineName;
		}
	}

	internal static class TextCodec
	{
		/// <summary>Decodes bytes in the given charset; UTF-8 when none is given.</summary>
		public static string Decode(byte[] data, string charset)
		{
			if (data == null)
				return null;
			System.Text.Encoding enc = System.Text.Encoding.UTF8;
			if (!string.IsNullOrEmpty(charset))
			{
				try { enc = System.Text.Encoding.GetEncoding(charset); } catch (ArgumentException) { }
			}
			return enc.GetString(data);
		}
	}
}
