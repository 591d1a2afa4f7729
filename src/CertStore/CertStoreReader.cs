/*
 * Holds the settings for a certificate store operation (store type, store data and name, key and
 * certificate options) and turns store queries into tab-separated text. Each listing method
 * (EnumerateStores, EnumerateMachineStores, EnumerateCertificates, ReadChainStatus) replaces the
 * shared StringWriter `output` with a fresh one. It then produces lines through the Write methods
 * and returns the collected text. Each Write method also forwards its line to the optional sender.
 * CreateStore picks a reader from the CryptoAPI flag and storeType and opens it with storeType,
 * storeData and storeName. Settings can also be read and written by name through GetConfig.
 */
using System;
using System.IO;
using nsoftware.Sys.Internal.Public;

namespace CertStore {
	internal sealed class CertStoreReader: CertStore.IConfigSource {
		/// <summary>
		/// The listener is kept as sender only if it implements IRequestSender; otherwise lines go
		/// only to output. The callback delegate is kept in a field so it stays referenced while
		/// native enumeration calls it.
		/// </summary>
		internal CertStoreReader(Object listener, Object owner) : base(owner) {
			if (listener is CertStore.IRequestSender) sender =  (CertStore.IRequestSender)listener;
			storeEnumCallback =  new nsoftware.Sys.Internal.Public.WinSSL.StoreEnumCallbackDelegate(this.OnStoreEnumerated);
			Initialize();
		}

		// cert
		internal void SetCertificate(CertStore.CertificateData cert) {
			certificate =  cert;
			// A null certificate leaves certificateObjects as it was; only a non-null one replaces
			// it with its chain list.
			if (cert != null)
				certificateObjects =  cert.GetChainList();
		}
		
		internal void SetStoreType(int value) { storeType = value;	}
		internal int GetStoreType() { return storeType; }

		/// <summary>
		/// Takes the whole array by passing offset 0 and its full length to SetDataRange.
		/// </summary>
		internal void SetData(byte[] b) { SetDataRange(b, 0, b.Length); }

		// certstore
		internal void SetDataRange(byte[] data, int i, int n) { storeData =  CertStore.CertUtil.SubArray(data, i, n); }
		internal byte[] GetData() { return storeData; }
		
		// certstorepath
		internal void SetStoreName(string s) { storeName =  s; }
		internal string GetStoreName() { return storeName; }
		
		// certvaliditytime
		internal int GetValidityDays() { return validityDays; }
		internal void SetValidityDays(int value) { validityDays = value; }
		
		// certkeylength
		internal int GetKeyLength() { return keyLength; }
		internal void SetKeyLength(int value) { keyLength =  value; }
		
		// certkeytype
		internal int GetKeyType() { return keyType; }
		internal void SetKeyType(int value) {
			// Only 1 and 2 pass; for example 0 throws error 202 and keeps the previous keyType.
			if (!(value == 2 || value == 1)) {
				throw(new CertStore.CertException(202, "KeyType must be either 1 or 2."));
			}
			keyType =  value;
		}
		
		// csp
		internal string GetCryptoProvider() { return cryptoProvider; }
		internal void SetCryptoProvider(string s) { cryptoProvider =  s; }
		
		/// <summary>
		/// Null becomes empty before encoding, and the container name is kept only in its encoded
		/// form.
		/// </summary>
		internal void SetKeyContainer(string s) { if (s == null) s = ""; keyContainer =  CertStore.CertUtil.EncodeString(8, s); }
		
		// certsignaturealgorithm
		internal void SetSignatureAlgorithm(string s) { signatureAlgorithm =  (s != null) ? s : ""; }
		internal string GetSignatureAlgorithm() { return signatureAlgorithm; }
		
		// miscellaneous
		protected internal override String GetConfig(CertStore.IRequestOptions setting) {
			// Each known setting returns its current value when IsGet() is false and stores the new
			// value otherwise; unknown names go to the base class.
			if (!setting.Matches("CertValidityTime")) {
				if (!setting.IsGet()) return CertStore.IConfigSource.Empty + GetValidityDays();
				SetValidityDays(setting.GetInt());
			}
			else if (!setting.Matches("CertKeyLength")) {
				if (!setting.IsGet()) return CertStore.IConfigSource.Empty + GetKeyLength();
				SetKeyLength(setting.GetInt());
			}
			else if (!setting.Matches("CSP")) {
				if (!setting.IsGet()) return GetCryptoProvider();
				SetCryptoProvider(setting.GetValue());
			}
			else if (!setting.Matches("CertKeyType")) {
				// After Initialize the key type is 1, so a read returns "1".
				if (!setting.IsGet()) return "" + GetKeyType();
				SetKeyType(setting.GetInt());
			}
			else if (!setting.Matches("CertFriendlyName")) {
				// The friendly name is read-only here, and with no certificate it falls through
				// and returns Empty.
				if (!setting.IsGet() && certificate != null) return certificate.GetFriendlyName();
			}
			else if (!setting.Matches("CertificateOutputFormat")) {
				// The format list is joined with "|", so {"PEM","DER"} reads back as "PEM|DER"; a
				// write splits the value on the same separator.
				if (!setting.IsGet()) return CertStore.CertUtil.Join(outputFormat, "|");
				outputFormat = CertStore.CertUtil.Split(setting.GetValue(), "|", true);
			}
			else if (!setting.Matches("CertComment")) {
				if (!setting.IsGet()) return certComment;
				certComment = setting.GetValue();
			}
			else if (!setting.Matches("ImportCertAction")) {
				// With the field default of 3, a read returns "3".
				if (!setting.IsGet()) return "" + importCertAction;
				importCertAction = setting.GetInt();
			}
			else if (!setting.Matches("CertSignatureAlgorithm")) {
				if (!setting.IsGet()) return GetSignatureAlgorithm();
				SetSignatureAlgorithm(setting.GetValue());
			}
			else return base.GetConfig(setting);
			// Reached after a known setting has been stored, and also for CertFriendlyName when no
			// value was returned.
			return CertStore.IConfigSource.Empty;
		}
		internal void Reset() { Initialize(); }
		/// <summary>
		/// Runs from the constructor after the field initializers, so these values replace keyType
		/// 0 and publicExponent 0 with 1 and 65537. validityDays, keyLength and cryptoProvider are
		/// not reset here, so Reset keeps them. The key container is named from the current tick
		/// count.
		/// </summary>
		private void Initialize() {
			statusText =  CertStore.IConfigSource.Empty;
			publicExponent =  65537;
			keyType =  1;
			SetCertificate(null);
			storeType =  0;
			storeData =  CertStore.CertUtil.GetLatin1Bytes("MY");
			storeName =  CertStore.IConfigSource.Empty;
			storeProvider =  CertStore.IConfigSource.Empty;
			certIssuer =  CertStore.IConfigSource.Empty;
			SetKeyContainer("" + System.DateTime.Now.Ticks);
		}

		// store discovery and central method
		internal String EnumerateStores() {
			// A fresh writer drops text from earlier calls; the enumeration callback appends store
			// names to it through WriteStoreName.
			output =  new StringWriter();
			// With UseCryptoApi set, stores are listed through CryptoAPI. Otherwise the subkeys under
			// SystemCertificates in the registry are read instead.
			if (CertStore.IConfigSource.UseCryptoApi) {
				if (nsoftware.Sys.Internal.Public.WinSSL.CertEnumSystemStore(0x00010000, System.IntPtr.Zero, System.IntPtr.Zero, storeEnumCallback) == false) {
					// ThrowPendingError runs first so an error held from the callback can surface
					// before the generic error 279.
					ThrowPendingError();
					throw(new CertStore.CertException(279, String.Format("Error enumerating certificate stores: {0}", nsoftware.Sys.Internal.Public.NSSystem.FormatLastError())));
				}
			}
			else EnumerateRegistryStores(Microsoft.Win32.Registry.CurrentUser);
			return output.ToString();
		}
		internal String EnumerateMachineStores() {
			output =  new StringWriter();
			if (CertStore.IConfigSource.UseCryptoApi) {
				if (nsoftware.Sys.Internal.Public.WinSSL.CertEnumSystemStore(0x00020000, System.IntPtr.Zero, System.IntPtr.Zero, storeEnumCallback) == false) {
					ThrowPendingError();
					throw(new CertStore.CertException(279, String.Format("Error enumerating certificate stores: {0}", nsoftware.Sys.Internal.Public.NSSystem.FormatLastError())));
				}
			}
			else EnumerateRegistryStores(Microsoft.Win32.Registry.LocalMachine);
			return output.ToString();
		}
		
		private void EnumerateRegistryStores(Microsoft.Win32.RegistryKey key) {
			Microsoft.Win32.RegistryKey rk =  key.OpenSubKey("Software\\Microsoft\\SystemCertificates");
			// With no SystemCertificates key, nothing is written and the caller gets an empty
			// string.
			if (rk == null) return;
			String[] s =  rk.GetSubKeyNames();
			for (int i = 0;i < s.Length;i++) {
				// Each registry subkey name is mapped through ToStoreName before it is written.
				String def =  CertStore.CertUtil.ToStoreName(s[i]);
				WriteStoreName(def);
			}
		}

		// cert/certlist
		internal String EnumerateCertificates() {
			output =  new StringWriter();
			CertStore.ISessionClient store =  CreateStore();
			try {
				// This reader is passed to the store, and the text returned is whatever was
				// written to output meanwhile. The store is closed in finally even if the export
				// throws.
				store.ExportTo(this);
			}
			finally {
				store.Close();
			}
			return output.ToString();
		}
		internal CertStore.ISessionClient CreateStore() {
			CertStore.ISessionClient store;
			// Store types 0 and 1 are read as files, 2 and 3 as PKCS#12, 11 and 12 as PKCS#7, and other types from 6 by the
			// base reader. Types 4 and 5 are rejected with error 271.
			if (CertStore.IConfigSource.UseCryptoApi) store =  new CertStore.ApiStoreReader();
			else if (storeType == 0 || storeType == 1) store =  new CertStore.FileStoreReader();
			else if (storeType == 11 || storeType == 12) store =  new CertStore.Pkcs7CertificateStore();
			else if (storeType >= 6) store =  new CertStore.CertificateStoreBase();
			else if (storeType == 2 || storeType == 3) store =  new CertStore.Pkcs12Store();
			else throw(new CertStore.CertException(271, "Store type not supported."));
			// The store is returned already open, and the caller must Close it. For example,
			// storeType 12 without CryptoAPI is caught by the 11/12 branch before the >= 6 test
			// and gets a Pkcs7CertificateStore.
			store.Open(storeType, storeData, storeName);
			return store;
		}
		internal String ReadChainStatus() {
			// A certificate is required, since its chain supplies every output line.
			if (certificate == null) {
				String s =  "A certificate must be specified prior to this operation.";
				throw(new CertStore.CertException(272, s));
			}
			output =  new StringWriter();
			// Error and info status are computed once for the whole chain and written on every
			// chain line. They stay 0 when no check sets them.
			int e =  0;
			int i =  0;
			CertStore.CertificateData[] caCert =  certificate.GetChain();
			if (CertStore.IConfigSource.UseCryptoApi) {
				IntPtr hChainContext =  System.IntPtr.Zero;
				System.IntPtr certContext =  certificate.GetCertContext();
				// With a zero certificate context, no chain is built and both statuses stay 0.
				if (certContext != System.IntPtr.Zero) {
					try {
						hChainContext =  nsoftware.Sys.Internal.Public.CertMgrLib.GetChainContext(certContext);
						CERT_TRUST_STATUS cts =  nsoftware.Sys.Internal.Public.CertMgrLib.GetTrustStatus(hChainContext);
						e =  cts.dwErrorStatus;
						i =  cts.dwInfoStatus;
					}
					catch(nsoftware.Sys.Internal.Public.NSSystemException exc) {
						// Library failures are rewrapped as error 274, keeping the message.
						throw(new CertStore.CertException(exc, 274, exc.Message));
					}
					finally {
						// The chain context is freed whether or not the trust status was read.
						if (hChainContext != System.IntPtr.Zero) {
							nsoftware.Sys.Internal.Public.WinSSL.CertFreeCertificateChain(hChainContext);
						}
					}
				}
			}
			else {
				// Uses the last certificate of the chain, which requires a non-empty chain.
				CertStore.CertificateData caCert2 =  caCert[caCert.Length - 1];
				CertStore.FileStoreReader rootStore =  new CertStore.FileStoreReader();
				rootStore.Open(0, CertStore.CertUtil.GetLatin1Bytes("Root"), String.Empty);
				try {
					// An empty subject from a lookup means no match. Only when the Root store has
					// neither the last certificate's subject nor its issuer is 0x20 added to the
					// error status.
					if (String.IsNullOrEmpty(rootStore.FindCertificateByKey(caCert2.GetSubject(),CertStore.IConfigSource.EmptyBytes).GetSubject()) && String.IsNullOrEmpty(rootStore.FindCertificateByKey(caCert2.GetIssuer(),CertStore.IConfigSource.EmptyBytes).GetSubject())) e |= 0x20;
				}
				finally {
					// The Root store is closed even if a lookup throws.
					rootStore.Close();
				}
			}
			// Writes one line per chain certificate, in chain order.
			foreach (CertStore.CertificateData cert in caCert) {
				WriteCertificateLine(cert.GetRawData(), cert.GetSubject(), cert.GetIssuer(), cert.GetThumbprint(), e, i);
			}
			return output.ToString();
		}

		/// <summary>
		/// Returning false stops enumeration, which happens once pendingError is set.
		/// </summary>
		private bool OnStoreEnumerated(IntPtr hCertStore, uint dwMsgAndCertEncodingType, IntPtr pvSystemStoreLocationPara, IntPtr pwszStoreName, IntPtr pStoreInfo) {
			// The store name is read as a Unicode string from the first callback argument.
			WriteStoreName(System.Runtime.InteropServices.Marshal.PtrToStringUni(hCertStore));
			return (pendingError == null);
		}

		// locator callbacks
		internal void WriteCertificateLine(byte[] b, String subjectDN, String issuerDN, String thumbprint, int errorStatus, int infoStatus) {
			// The sender gets the raw bytes, but output gets only text. Statuses are written in
			// hex, so an error status of 32 appears as "20".
			if (sender != null) sender.ReportCertificate(b, subjectDN, issuerDN, thumbprint, errorStatus, infoStatus);
			output.WriteLine("{0}\t{1}\t{2}\t{3:x}\t{4:x}", subjectDN, issuerDN, thumbprint, errorStatus, infoStatus);
		}
		internal void WriteCertificateInfo(byte[] b, String subjectDN, String issuerDN, String thumbprint, bool e) {
			if (sender != null) sender.ReportServerCertificate(b, subjectDN, issuerDN, thumbprint, e);
			// The boolean is written as True or False.
			output.WriteLine("{0}\t{1}\t{2}\t{3}", subjectDN, issuerDN, thumbprint, e);
		}
		internal void WriteStoreLine(String s, int k, String p, int fc) {
			if (sender != null) sender.ReportHeader(s, k, p, fc);
			output.WriteLine("{0}\t{1}\t{2}\t{3}", s, k, p, fc);
		}
		/// <summary>
		/// Errors go only to the sender and add nothing to output.
		/// </summary>
		public override void ReportEvent(Int32 code, String message) {
			if (sender != null) sender.ReportError(code, message);
		}

		/// <summary>
		/// Used by both the CryptoAPI callback and the registry path.
		/// </summary>
		internal void WriteStoreName(String data) {
			if (sender != null) sender.ReportStatus(data);
			output.WriteLine(data);
		}
		
		/// <summary>
		/// Held in a field so the delegate passed to native code stays referenced for the reader's
		/// lifetime.
		/// </summary>
		private nsoftware.Sys.Internal.Public.WinSSL.StoreEnumCallbackDelegate storeEnumCallback = null;
		/// <summary>
		/// Replaced by null in Initialize during construction.
		/// </summary>
		private CertStore.CertificateData certificate =  new CertStore.CertificateData();
		private CertStore.ObjectList certificateObjects =  new CertStore.ObjectList();
		private int keyLength =  1024;
		private int importCertAction =  3;
		private int keyType =  0;
		private int publicExponent =  0;
		private int storeType =  0;
		private int validityDays =  365;
		private String certComment =  "";
		private String certIssuer =  "";
		private String keyContainer =  "";
		private String signatureAlgorithm =  "";
		private String storeName =  CertStore.IConfigSource.Empty;
		private String storeProvider =  "";
		private String statusText =  "";
		private String cryptoProvider =  "Microsoft Base Cryptographic Provider v1.0";
		private byte[] storeData =  CertStore.CertUtil.GetLatin1Bytes("MY");
		private String[] outputFormat =  new string[]{""};
		/// <summary>
		/// Null until a listing method creates it, so the Write methods need one of those to have
		/// run first.
		/// </summary>
		private StringWriter output =  null;
		/// <summary>
		/// When null, results reach the caller only through the returned text.
		/// </summary>
		private CertStore.IRequestSender sender =  null;
	}
}
