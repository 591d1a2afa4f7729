using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
	// The Windows calls the certificate side makes (crypt32, secur32), declared as its callers expect. They are
	// reached only where CryptoAPI is there (IConfigSource.UseCryptoApi).
	internal static class WinSSL {
		public delegate bool StoreEnumCallbackDelegate(IntPtr pvSystemStore, uint dwFlags, IntPtr pStoreInfo, IntPtr pvReserved, IntPtr pvArg);

		[DllImport("crypt32.dll", SetLastError = true)]
		public static extern bool CertEnumSystemStore(int dwFlags, IntPtr pvSystemStoreLocationPara, IntPtr pvArg, StoreEnumCallbackDelegate pfnEnum);

		[DllImport("crypt32.dll")]
		public static extern void CertFreeCertificateChain(IntPtr pChainContext);
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct CERT_TRUST_STATUS {
		public int dwErrorStatus;
		public int dwInfoStatus;
	}

	internal static class CertMgrLib {
		[StructLayout(LayoutKind.Sequential)]
		private struct CERT_CHAIN_PARA {
			public int cbSize;
			public int dwType;
			public int cUsageIdentifier;
			public IntPtr rgpszUsageIdentifier;
		}

		/// <summary>
		/// SetLastError lets FormatLastError read the error code of this call.
		/// </summary>
		[DllImport("crypt32.dll", SetLastError = true)]
		private static extern bool CertGetCertificateChain(IntPtr hChainEngine, IntPtr pCertContext, IntPtr pTime, IntPtr hAdditionalStore,
			ref CERT_CHAIN_PARA pChainPara, int dwFlags, IntPtr pvReserved, out IntPtr ppChainContext);

		// the chain of a certificate context, to be freed with WinSSL.CertFreeCertificateChain
		public static IntPtr GetChainContext(IntPtr certContext) {
			CERT_CHAIN_PARA para = new CERT_CHAIN_PARA();
			// cbSize must hold the size of the structure. The other fields stay zero, so no usage
			// is required of the chain.
			para.cbSize = Marshal.SizeOf(typeof(CERT_CHAIN_PARA));
			IntPtr chain;
			// A zero engine handle selects the default chain engine, and a zero time means the
			// current time.
			if (!CertGetCertificateChain(IntPtr.Zero, certContext, IntPtr.Zero, IntPtr.Zero, ref para, 0, IntPtr.Zero, out chain))
				throw new NSSystemException(NSSystem.FormatLastError());
			return chain;
		}

		// CERT_CHAIN_CONTEXT.TrustStatus, after its cbSize
		public static CERT_TRUST_STATUS GetTrustStatus(IntPtr chainContext) {
			// TrustStatus starts 4 bytes in, right after the 32-bit cbSize. The structure is
			// copied out, so it must be read before the chain is freed.
			return (CERT_TRUST_STATUS)Marshal.PtrToStructure(new IntPtr(chainContext.ToInt64() + 4), typeof(CERT_TRUST_STATUS));
		}
	}

	internal static class NSSystem {
		public static string FormatLastError() {
			// This must run right after the failing call, before any other call can overwrite the
			// last error.
			return new Win32Exception(Marshal.GetLastWin32Error()).Message;
		}
	}

	internal class NSSystemException : Exception {
		public NSSystemException(string message) : base(message) { }
	}

	// an SSPI handle
	[StructLayout(LayoutKind.Sequential)]
	internal class SecHandle {
		/// <summary>
		/// The fields are pointer-sized, so the layout follows the bitness of the process.
		/// </summary>
		public IntPtr dwLower;
		public IntPtr dwUpper;
	}

	internal static class SecurityBase {
		[DllImport("secur32.dll")]
		public static extern int FreeCredentialsHandle(SecHandle phCredential);
	}
}
