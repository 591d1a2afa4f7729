/*
 * Reads a PKCS #7 signed-data blob and loads every certificate it carries into Entries, reusing
 * the base class lookups. For store type 11, Open treats the data as Latin-1 text naming a file
 * and reads it in 64 KB chunks; other types are decoded directly by LoadPkcs7. No key is loaded,
 * so lookups work from certificates only.
 */
using System;

namespace CertStore
{
    internal sealed class Pkcs7CertificateStore : CertificateStoreBase, ISessionClient {
		protected internal Pkcs7CertificateStore() : base() {}
		
		public override void Open(int storeType, byte[] storeData, string password) {
			
			// A missing file gives code 303, and any failure while reading gives 305.
			if (storeType == 11) {
				FileSource file = new FileSource(CertUtil.GetLatin1String(storeData));
				if (!file.FileExists()) {
					throw new CertException(303, "Could not open file (" + file.GetPath() + ").");
				}
				ByteBuffer buffer = new ByteBuffer();
				byte[] chunk = new byte[65536];
				int count = 0;
				try {
					FileUploadSource reader = new FileUploadSource(file);
					for (; (count = reader.ReadChunk(chunk)) > 0; ) {
						buffer.Append(chunk, 0, count);
					}
					reader.CloseFile();
				}catch (Exception) {
					throw new CertException(305, "Could not read file (" + file.GetPath() + ").");
				}
				storeData = buffer.ToArray();
			}
			LoadPkcs7(storeData);
		}
		
		private void LoadPkcs7(byte[] data) {
			SafeBag bag = new SafeBag();
			bag.Decode(data);
			// Content other than signed data is rejected with code 271. The certificates are added
			// in the order the blob lists them.
			if (!(bag.Content.Value is SignedDataTree)) {
				throw new CertException(271, "Blob is not a correct PKCS7 structure.");
			}
			SignedDataTree signedData = (SignedDataTree) bag.Content.Value;
			for (int i = 0; i < signedData.Certificates.GetCount(); i++) {
				CertificateEntry entry = new CertificateEntry();
				entry.Certificate = (CertificateData) signedData.Certificates.GetItem(i);
				Entries.Add(entry);
			}
		}
		
		/// <summary>
		/// Same subject rules as FindPublicKey, but exact matches ignore case. Unlike the base
		/// lookup, no issuer or serial is compared, no stored public key is used, and when nothing
		/// matches it always throws 272.
		/// </summary>
		public override CertificateBag FindCertificateByKey(string subject, byte[] keyData) {
			CertificateEntry found = null;
			int index = 0;
			for (; index < Entries.GetCount(); index++) {
				CertificateEntry entry = (CertificateEntry) Entries.GetItem(index);
				string entrySubject = GetSubjectName(entry.Certificate);
				if (subject.Equals("*")) {
					found = entry;
				}else if (CertUtil.EqualsIgnoreCase(entrySubject, subject)) {
					found = entry;
				}else if (found == null && entrySubject.ToLower().IndexOf(subject.ToLower()) > - 1) {
					found = entry;
				}
				if (CertUtil.BytesEqual(keyData, GetRawPublicKey(entry.Certificate))) {
					found = entry;
				}
			}
			CertificateBag result = new CertificateBag();
			if (found != null) {
				Subject = GetSubjectName(found.Certificate);
				byte[] rawKey = GetRawPublicKey(found.Certificate);
				result.SetPayload(rawKey);
				result.SetLabel(GetNotBefore(found.Certificate));
				result.SetIssuer(GetNotAfter(found.Certificate));
				result.SetAttributes(GetExtensions(found.Certificate));
				result.SetSerial(GetIssuerName(found.Certificate));
				result.SetThumbprint(found.Alias);
				result.SetOwner(GetKeyAlgorithm(found.Certificate));
				result.SetFlags(GetKeySize(found.Certificate));
				result.EmptyValues(GetSerialNumber(found.Certificate));
				result.SetEndpoint(GetSignatureAlgorithm(found.Certificate));
				result.ByteUtil(Subject);
				result.SetNonce(PbeEngine.Fingerprint("MD5", rawKey));
				result.SetComment(PbeEngine.Fingerprint("SHA1", rawKey));
				result.SetRevision(GetVersion(found.Certificate));
				result.SetSignature(found.Tag);
			}else {
				throw new CertException(272, "Cannot find specified certificate.");
			}
			Thumbprint = result.GetPayload();
			return result;
		}
	}
}
