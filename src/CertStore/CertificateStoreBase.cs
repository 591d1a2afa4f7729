/*
 * Loads certificates and keys from text store data (PEM blocks, a bare base64 certificate or an
 * SSH public key line) into Entries and Key, then answers lookups and exports over them. Open
 * records Password and Format and then calls LoadStore. LoadStore sends each PEM block either to
 * ParseCertificate or to LoadKey and DecodeKey. SearchEntries, FindPublicKey and ExportPublicKey
 * scan Entries with similar subject-matching rules, while GetPrivateKey, ExportPrivateKey and
 * HasPrivateKey read only Key. SearchEntries also writes Subject and Thumbprint, so those fields
 * reflect the most recent lookup.
 */
using System;
using System.Net.Sockets;

namespace CertStore
{
    internal class CertificateStoreBase : IConfigSource, ISessionClient

    {
		/// <summary>
		/// Set by LoadStore when a key block or SSH public key line is read; with several key
		/// blocks, the last one read wins. Null means only certificates or nothing were loaded,
		/// which GetPrivateKeyType reports as -1 or 0.
		/// </summary>
		protected internal CertificateKey Key = null;
		
		protected internal string Provider = Empty;
		protected internal string Password = Empty;
		protected internal ObjectList Entries = new ObjectList();
		protected internal string Subject = Empty;
		protected internal int Format = 0;
		/// <summary>
		/// Overwritten by every successful SearchEntries call with the payload of the bag it
		/// returns.
		/// </summary>
		protected internal byte[] Thumbprint = EmptyBytes;
		protected internal byte[] Identity = EmptyBytes;

		/// <summary>
		/// Non-empty only when the store held a public key (a PEM block of kind PUBLIC, or an SSH
		/// line for types 10 and 13). SearchEntries then builds its result from these bytes instead
		/// of from a certificate.
		/// </summary>
		protected internal byte[] PublicKeyData = EmptyBytes;

		protected internal CertificateStoreBase() : base(new object())
        {}
		
		/// <summary>
		/// Password must be stored before LoadStore runs, because LoadStore reads the field to
		/// decide whether an untyped block is private or public.
		/// </summary>
		public virtual void Open(int storeType, byte[] storeData, string password) {
			Password = password;
			Format = storeType;
			LoadStore(storeType, storeData);
		}
		
		public virtual void Close() {}

		private void LoadStore(int storeType, byte[] storeData){
			// Latin-1 maps each byte to one char, so the patterns can search the text and
			// GetLatin1Bytes recovers the same bytes.
			string text = CertUtil.GetLatin1String(storeData);
			// For these three types the data is replaced by the result of PbeEngine.ReadFile on
			// its text, and the text is rebuilt from that result.
			if (storeType == 6 || storeType == 8 || storeType == 13) {
				storeData = PbeEngine.ReadFile(text);
				text = CertUtil.GetLatin1String(storeData);
			}
			// As used below, group 0 is the whole match, 3 the block type, 5 the label, 7 the key
			// kind, 8 the header lines and 9 the base64 body.
			StoreReader reader = PbeEngine.PemBlockPattern.Find(text);
			if (reader.Found()) {
				do{
					string rawData = reader.Group(0);
					string blockType = reader.Group(3);
					string label = reader.Group(5);
					string keyKind = reader.Group(7);
					string headers = reader.Group(8);
					string body = reader.Group(9);
					// A block with no type: store types 6 to 9 reject it, and types 10 and 13
					// relabel it as an SSH2 key of the matched kind. The kind is then forced from
					// the password: a non-empty one gives PRIVATE, otherwise PUBLIC.
					if (blockType == null || blockType.Length == 0) {
						switch (storeType) {
                            case 6: 
							case 7: 
							case 8: 
							case 9: 
								throw new CertException(271, "Cannot open certificate store: public key encoding method is unknown.");
							case 10: 
							case 13: 
								label = "SSH2 " + keyKind;
								break;
						}
						if (Password != null && Password.Length > 0) {
							keyKind = "PRIVATE";
						}
						else {
							keyKind = "PUBLIC";
						}
					}
					
					// A block of type CERTIFICATE, in any case, becomes an entry aliased by its
					// subject name. Every other block replaces Key.
					if (blockType != null && CertUtil.EqualsIgnoreCase(blockType, "CERTIFICATE"))
					{
						CertificateEntry entry = new CertificateEntry();
						entry.Certificate = ParseCertificate(PbeEngine.DecodeBase64(CertUtil.GetLatin1Bytes(body)));
						entry.Alias = GetSubjectName(entry.Certificate);
						Entries.Add(entry);
					}
					else if (CertUtil.EqualsIgnoreCase(keyKind, "PUBLIC"))
					{
						// The whole matched PEM text, with its markers, is kept so that
						// SearchEntries can decode and fingerprint it later.
						PublicKeyData = CertUtil.GetLatin1Bytes(rawData);
						Key = LoadKey(body, Password, headers, keyKind, label, Provider);
					}
					else
					{
						Key = LoadKey(body, Password, headers, keyKind, label, Provider);
					}
					
				}
				while (reader.MoveNext());
			}
			else if (storeType == 8 || storeType == 9) {
				// With no PEM block, types 8 and 9 treat the whole data as one base64 DER
				// certificate, and a parse failure is rewrapped as code 271.
				try {
					CertificateEntry entry = new CertificateEntry();
					entry.Certificate = ParseCertificate(PbeEngine.DecodeBase64(storeData));
					entry.Alias = GetSubjectName(entry.Certificate);
					Entries.Add(entry);
				}catch (CertException ex) {
					throw new CertException(ex, 271, "Invalid certificate.");
				}
			}
			else if (storeType == 13 || storeType == 10) {
				// For types 10 and 13, group 2 of the SSH public key pattern is used when it
				// matches. Otherwise the whole data goes to DecodeKey unchanged.
				reader = PbeEngine.SshPublicKeyPattern.Find(text);
				if (reader.Found()){
					text = reader.Group(2);
					storeData = CertUtil.GetLatin1Bytes(text);
				}
					
				PublicKeyData = storeData;
				Key = DecodeKey(storeData, "", "", "PUBLIC", "SSH2 PUBLIC", Provider);
				
			}
			else 
			{
				// Any other store type whose data holds no PEM block fails with code 271.
				string message = "Cannot open certificate store: could not read store data.";
				throw new CertException(271, message);
			}
			
		}
		
		private CertificateData ParseCertificate(byte[] data){
			CertificateData certificate = new CertificateData();
			certificate.LoadDer(data);
			return certificate;
		}
		
		/// <summary>
		/// Only turns the PEM body text back into bytes; DecodeKey does the base64 decoding.
		/// </summary>
		private static CertificateKey LoadKey(string keyText, string password, string headers, string keyKind, string label, string provider) {
			return DecodeKey(CertUtil.GetLatin1Bytes(keyText), password, headers, keyKind, label, provider);	
		}
		
		/// <summary>
		/// After base64 decoding, the label picks the parser in this order: SSH2 ENCRYPTED PRIVATE,
		/// then SSH2 PUBLIC, then RSA or DSA PRIVATE when the kind is PRIVATE, otherwise RSA or DSA
		/// PUBLIC. A label that matches none of these, or an encrypted SSH2 key type that is
		/// neither RSA nor DSA, ends in code 271.
		/// </summary>
		private static CertificateKey DecodeKey(byte[] keyData, string password, string headers, string keyKind, string label, string provider) {
			byte[] iv = null;
			string cipher = null;
			bool isPrivate = (keyKind != null) && CertUtil.EqualsIgnoreCase(keyKind, "PRIVATE");
			CertificateKey key = null;
			
			// If encrypted, get the cipher and iv from the DEK-Info header
			if (headers != null && headers.Length > 0)
			{
				StoreReader headerReader = PbeEngine.PemHeaderPattern.Find(headers);
				if (headerReader.Found()){
					do {
						string headerName = headerReader.Group(1);
						string headerValue = headerReader.Group(2);
						if (headerValue != null && headerValue.Length > 0) {
							headerValue = headerValue.Trim();
							if (CertUtil.EqualsIgnoreCase(headerName, "DEK-Info"))
							{
								// The DEK-Info value is split at the comma: the part before it is
								// the cipher name, and the part after it is decoded into the IV
								// bytes.
								string[] parts = CertUtil.Split(headerValue, ",", true);
								cipher = parts[0];
								iv = CertUtil.Decode(8, CertUtil.GetLatin1Bytes(parts[1]));
							}
						}
					}
					while (headerReader.MoveNext());
				}
			}
			
			keyData = PbeEngine.DecodeBase64(keyData);
			if (CertUtil.EqualsIgnoreCase(label, "SSH2 ENCRYPTED PRIVATE"))
			{
				SshBlobReader blobReader = new SshBlobReader(keyData);
				// The first 32-bit value must equal this fixed number, otherwise the data is
				// rejected with code 271.
				if (blobReader.ReadInt32() != 1064303083)
				{
					string message = "Cannot open certificate store: invalid header in \"" + label + "\" data.";
					throw new CertException(271, message);
				}
				// Length, key type and cipher name are read in this order, and the byte string
				// that follows holds the encrypted key.
				int blobLength = blobReader.ReadInt32();
				string keyType = blobReader.ReadString();
				cipher = blobReader.ReadString();
				keyData = blobReader.ReadBytes();
				// Here DecryptKey gets a null IV and true as its last argument, unlike the PEM
				// private path further down.
				keyData = PbeEngine.DecryptKey(keyData, password, cipher, null, true);
				// The key type is compared in lowercase and by prefix only.
				keyType = keyType.ToLower();
				if (keyType.StartsWith("if-modn{sign{rsa"))
				{
					key = new Ssh2RsaPrivateKey(keyData, provider);
				}
				else if (keyType.StartsWith("dl-modp{sign{dsa"))
				{
					key = new Ssh2DsaPrivateKey(keyData, provider);
				}
			}
			else if (CertUtil.EqualsIgnoreCase(label, "SSH2 PUBLIC"))
			{
				SshBlobReader blobReader = new SshBlobReader(keyData);
				string algorithm = "";
				// A failure to read the algorithm name is rewrapped as code 271 with a hint about
				// the PEM encoding.
				try {
					algorithm = blobReader.ReadString();
				}catch (CertException ex) {
					string message = "Cannot open certificate store: unknown key structure. Please verify that the PEM data is correctly encoded.";
					throw new CertException(ex, 271, message);
				}
				
				if (CertUtil.EqualsIgnoreCase(algorithm, "ssh-rsa"))
				{
					// The reader is passed on positioned just after the algorithm name, so the key
					// class reads the remaining fields from there.
					key = new SshRsaPublicKey(blobReader, provider);
				}else if (CertUtil.EqualsIgnoreCase(algorithm, "ssh-dss"))
				{
					key = new SshDsaPublicKey(blobReader, provider);
				}else {
					string message = "Cannot open certificate store: unrecognized SSH public key algorithm.";
					throw new CertException(271, message);
				}
				
			}
			else if (isPrivate)
			{
				// When no DEK-Info header was present, cipher and iv are still null and are passed
				// to DecryptKey as they are.
				keyData = PbeEngine.DecryptKey(keyData, password, cipher, iv, false);
				if (CertUtil.EqualsIgnoreCase(label, "RSA PRIVATE"))
				{
					key = new DerRsaPrivateKey(keyData, provider);
				}else if (CertUtil.EqualsIgnoreCase(label, "DSA PRIVATE"))
				{
					key = new DerDsaPrivateKey(keyData, provider);
				}

			}else {
				if (CertUtil.EqualsIgnoreCase(label, "RSA PUBLIC"))
				{
					key = new DerRsaPublicKey(keyData, provider);
				}else if (CertUtil.EqualsIgnoreCase(label, "DSA PUBLIC"))
				{
					key = new DerDsaPublicKey(keyData, provider);
				}
				
			}
			
			// Reached whenever no branch built a key, whatever the label was.
			if (key == null) {
				string message = "Cannot open certificate store: the private key format is unknown.";
				throw new CertException(271, message);
			}
			return key;
		}

		/// <summary>
		/// Both issuer and serial must be non-empty for SearchEntries to compare them. Otherwise it
		/// falls back to subject matching with an empty subject, which matches the first entry,
		/// because IndexOf returns 0 for an empty string.
		/// </summary>
		public virtual CertificateBag FindCertificate(string issuer, string serialNumber) {
			return SearchEntries(issuer, serialNumber, "", null);
		}

		public virtual CertificateBag FindCertificateByKey(string subject, byte[] keyData) {
			return SearchEntries("", "", subject, keyData);
		}
		
		/// <summary>
		/// With issuer and serial given, the last entry whose issuer name matches exactly and whose
		/// serial matches ignoring case wins. Otherwise, for each entry, "*" or an exact subject
		/// match ignoring case stops the scan. A substring match is kept only if nothing was found
		/// yet. An entry whose encoding equals keyData replaces the earlier choice.
		/// </summary>
		protected internal virtual CertificateBag SearchEntries(string issuer, string serialNumber, string subject, byte[] keyData) {
			CertificateEntry found = null;
			int index = 0;
			for (; index < Entries.GetCount(); index++) {
				CertificateEntry entry = (CertificateEntry) Entries.GetItem(index);
				if (issuer.Length > 0 && serialNumber.Length > 0) {
					string entryIssuer = GetIssuerName(entry.Certificate);
					string entrySerial = GetSerialNumber(entry.Certificate);
					if (entryIssuer.Equals(issuer) && entrySerial.ToUpper().Equals(serialNumber.ToUpper())) {
						found = entry;
					}
				}else {
					string entrySubject = GetSubjectName(entry.Certificate);
					if (subject.Equals("*")) {
						found = entry;
						break;
					}
					if (CertUtil.EqualsIgnoreCase(entrySubject, subject)) {
						found = entry;
						break;
					}
					if (found == null && entrySubject.ToLower().IndexOf(subject.ToLower()) > - 1) {
						found = entry;
					}
					if (CertUtil.BytesEqual(keyData, GetRawPublicKey(entry.Certificate))) {
						found = entry;
					}
				}
			}
			// The bag is built from PublicKeyData whenever a public key was loaded, even if an
			// entry matched. Otherwise it is built from the found certificate. With neither, code
			// 272 is thrown only if Key is also null; if not, an empty bag is returned.
			CertificateBag bag = new CertificateBag();
			if (PublicKeyData != null && PublicKeyData.Length > 0) {
				bag.SetPayload(PublicKeyData);
				// Key types 1 and 2 map to the RSA and DSA algorithm names; any other type leaves
				// the owner unset.
				if (Key.GetKeyType() == 1) {
					bag.SetOwner(CertificateData.RsaAlgorithm);
				} else if (Key.GetKeyType() == 2) {
					bag.SetOwner(CertificateData.DsaAlgorithm);
				}
				//set the fingerprints
				byte[] keyBytes = EmptyBytes;
				// PEM text is PEM-decoded; an SSH key line, which has no PEM markers, is
				// base64-decoded. The MD5 and SHA1 fingerprints are then taken over the decoded
				// bytes.
				StoreReader reader = PbeEngine.PemBlockPattern.Find(CertUtil.DecodeLine(PublicKeyData));
				if (!reader.Found()) {
					keyBytes =  PbeEngine.DecodeBase64(PublicKeyData);
				}else {
					keyBytes =  PbeEngine.DecodePem(PublicKeyData);
				}
				bag.SetNonce(PbeEngine.Fingerprint("MD5", keyBytes));
				bag.SetComment(PbeEngine.Fingerprint("SHA1", keyBytes));
			}else {
				if (found != null) {
					// Subject is set here as a side effect, so it keeps the subject of the last
					// certificate found.
					Subject = GetSubjectName(found.Certificate);
					byte[] rawKey = GetRawPublicKey(found.Certificate);
					bag.SetPayload(rawKey);
					bag.SetLabel(GetNotBefore(found.Certificate));
					bag.SetIssuer(GetNotAfter(found.Certificate));
					bag.SetAttributes(GetExtensions(found.Certificate));
					bag.SetSerial(GetIssuerName(found.Certificate));
					bag.SetThumbprint(found.Alias);
					bag.SetOwner(GetKeyAlgorithm(found.Certificate));
					bag.SetFlags(GetKeySize(found.Certificate));
					bag.EmptyValues(GetSerialNumber(found.Certificate));
					bag.SetEndpoint(GetSignatureAlgorithm(found.Certificate));
					bag.ByteUtil(Subject);
					bag.SetNonce(PbeEngine.Fingerprint("MD5", rawKey));
					bag.SetComment(PbeEngine.Fingerprint("SHA1", rawKey));
					bag.SetRevision(GetVersion(found.Certificate));
					bag.SetSignature(found.Tag);
				}else {
					if (Key == null) {
						throw new CertException(272, "Cannot find specified certificate.");
					}
				}
			}
			Thumbprint = bag.GetPayload();
			return bag;
		}


		public virtual void Remove(string subject) {
			throw new CertException(702, "Not implemented.");
		}
		
		/// <summary>
		/// The certificate's encoding, passed through CertUtil.CopyOrEmpty. It serves as the bag
		/// payload, as the source for PEM exports and as the value compared with keyData.
		/// </summary>
		protected internal byte[] GetRawPublicKey(CertificateData certificate) {
			return CertUtil.CopyOrEmpty(certificate.GetEncoded());
		}
		
		protected internal string GetNotBefore(CertificateData certificate) {
			DateTime date = Asn1Time.ParseTime(certificate.Tree.TbsCertificate.Validity.NotBefore.Value);
			return Asn1Time.FormatDate(date, "dd-MMM-yyyy HH:mm:ss");
		}
		
		protected internal string GetNotAfter(CertificateData certificate) {
			string value = certificate.Tree.TbsCertificate.Validity.NotAfter.Value;
			// A 13-character value has a two-digit year, and years below 50 get the prefix 20. For
			// example, 491231235959Z becomes 20491231235959Z, while 991231235959Z is passed on
			// unchanged.
			if (value.Length == 13) {
				int year = CertUtil.ParseInt(CertUtil.SubstringRange(value, 0, 2));
				if (year < 50)
					value = "20" + value;
			}
			DateTime date = Asn1Time.ParseTime(value);
			return Asn1Time.FormatDate(date, "dd-MMM-yyyy HH:mm:ss");
		}
		
		protected internal ObjectList GetExtensions(CertificateData certificate) {
			ObjectList result = new ObjectList();
			if (certificate.Tree.TbsCertificate.Extensions.Present) {
				ExtensionList extensions = new ExtensionList();
				extensions.Decode(certificate.Tree.TbsCertificate.Extensions.Value);
				for (int i = 0; i < extensions.GetCount(); i++) {
					ExtensionTree extension = (ExtensionTree)extensions.GetItem(i);
					// The extension counts as critical only when the flag is present and its first
					// byte is non-zero.
					result.Add(new CertificateExtension(extension.Oid.Value, extension.Value.Value, (extension.Critical.IsPresent() && extension.Critical.Value[0] != 0)));
				}
			}
			return result;
		}
		
		/// <summary>
		/// Joins type=value pairs with ", " in RDN order. For example, CN=Test followed by O=Unit,
		/// Two gives CN=Test, O="Unit, Two", if both types have short names.
		/// </summary>
		protected internal static string GetIssuerName(CertificateData certificate) {
			ObjectList rdns = certificate.Tree.TbsCertificate.Issuer.RdnSequence.Rdns;
			string name = Empty;
			for (int i = 0; i < rdns.GetCount(); i++) {
				RdnSet rdn = (RdnSet) rdns.GetItem(i);
				ObjectList values = rdn.Attributes;
				for (int j = 0; j < values.GetCount(); j++) {
					AttributeTypeAndValue attribute = (AttributeTypeAndValue) values.GetItem(j);
					string type = attribute.TypeId.Value;
					string value = Empty;
					// Tag 30 is BMPString, so it is read as UTF-16BE; all other string types are
					// read by GetLatin1String.
					if (attribute.Value.Tag == 30) {
						value = CertUtil.GetString(attribute.Value.Value, "UTF-16BE");
					}else {
						value = CertUtil.GetLatin1String(attribute.Value.Value);
					}
					// Values containing a comma are wrapped in double quotes, so the joined name
					// stays readable.
					if (value.IndexOf(",") >= 0) {value = '\"' + value + '\"';}
					// Types with no short name keep their raw type string.
					if (PbeEngine.GetAttributeShortName(type) != null) {
						type = PbeEngine.GetAttributeShortName(type);
					}
					name = name + ((name.Length > 0) ? ", " : Empty) + type + "=" + value;
				}
			}
			return name;
		}
		
		/// <summary>
		/// The public key bits are wrapped in an RSA or DSA PEM block when the algorithm matches.
		/// For any other algorithm the raw bits are returned as Latin-1 text.
		/// </summary>
		protected internal static string GetPublicKeyData(CertificateData certificate)
		{
			byte[] keyBytes = certificate.Tree.TbsCertificate.PublicKeyInfo.GetKeyBits();
			string algorithm = certificate.Tree.TbsCertificate.PublicKeyInfo.Algorithm.Oid.Value;
			if (algorithm.Equals(ObjectIdentifiers.RsaEncryptionOid))
			{
				keyBytes = CertUtil.ToPem(keyBytes, "RSA PUBLIC KEY");
			}else if (algorithm.Equals(ObjectIdentifiers.DsaKeyOid))
			{
				keyBytes = CertUtil.ToPem(keyBytes, "DSA PUBLIC KEY");
			}
			
			return CertUtil.GetLatin1String(keyBytes);

		}
		
		protected internal string GetKeyAlgorithm(CertificateData certificate) {
			string algorithm = certificate.Tree.TbsCertificate.PublicKeyInfo.Algorithm.Oid.Value;
			if (algorithm.Equals(ObjectIdentifiers.RsaEncryptionOid)) {
				return CertificateData.RsaAlgorithm;
			}else if (algorithm.Equals(ObjectIdentifiers.DsaKeyOid)) {
				return CertificateData.DsaAlgorithm;
			}else {
				return "";
			}
			
		}
		
		protected internal int GetKeySize(CertificateData certificate) {
			Asn1Element element = certificate.Tree.TbsCertificate.PublicKeyInfo.KeyElement;
			if (element is RsaKeyElement) {
				return RoundToKeySize(((RsaKeyElement) element).Modulus.Value);
			}else if (element is NullElement) {
				// For this element the public value is measured instead of a modulus.
				return RoundToKeySize(((NullElement) element).PublicValue);
			}
			else return 0;
			
		}
		
		private int RoundToKeySize(byte[] value) {
			int bits = new KeyParameter(value).BitLength();
			// Rounds the bit length up to a multiple of 8. For example, 2047 bits gives
			// (2047+7)/8*8 = 2048, and 1024 stays 1024.
			return (bits + 7) / 8 * 8;
		}
		
		protected internal string GetSerialNumber(CertificateData certificate) {
			byte[] serial = certificate.Tree.TbsCertificate.SerialNumber.Value;
			// The serial is read as a positive integer in uppercase hex and then left-padded to
			// two digits per byte. For example, the bytes 00 0A give "A", padded to "000A".
			string hex = new KeyParameter(1, serial).ToRadixString(16).ToUpper();
			for (int i = hex.Length; i < (serial.Length * 2); i++) {
				hex = "0" + hex;
			}
			
			return hex;
		}
		
		protected internal string GetSignatureAlgorithm(CertificateData certificate) {
			string algorithm = certificate.Tree.SignatureAlgorithm.Oid.Value;
			// Each known OID maps to a fixed display name; any other OID is passed to
			// PbeEngine.GetAlgorithmName.
			if (algorithm.Equals(ObjectIdentifiers.DesCbcSha1Oid)) {
				return "sha1RSA";
			}else if (algorithm.Equals(ObjectIdentifiers.Sha1RsaOid)) {
				return "RSA_SHA1RSA";
			}else if (algorithm.Equals(ObjectIdentifiers.DsaSignatureOid)) {
				return "DATA_STRUCTURE";
			}else if (algorithm.Equals(ObjectIdentifiers.Md5RsaOid)) {
				return "RSA_MD5";
			}else {
				return PbeEngine.GetAlgorithmName(algorithm);
			}
			
		}
		
		/// <summary>
		/// Formats the subject the same way GetIssuerName formats the issuer. Entry aliases and
		/// every subject match in this class use this string.
		/// </summary>
		protected internal static string GetSubjectName(CertificateData certificate) {
			ObjectList rdns = certificate.Tree.TbsCertificate.Subject.RdnSequence.Rdns;
			string name = Empty;
			for (int i = 0; i < rdns.GetCount(); i++) {
				RdnSet rdn = (RdnSet) rdns.GetItem(i);
				ObjectList values = rdn.Attributes;
				for (int j = 0; j < values.GetCount(); j++) {
					AttributeTypeAndValue attribute = (AttributeTypeAndValue) values.GetItem(j);
					string type = attribute.TypeId.Value;
					string value = Empty;
					if (attribute.Value.Tag == 30) {
						value = CertUtil.GetString(attribute.Value.Value, "UTF-16BE");
					}else {
						value = CertUtil.GetLatin1String(attribute.Value.Value);
					}
					if (value.IndexOf(",") >= 0) {value = '\"' + value + '\"';}
					if (PbeEngine.GetAttributeShortName(type) != null) {
						type = PbeEngine.GetAttributeShortName(type);
					}
					name = name + ((name.Length > 0) ? ", " : Empty) + type + "=" + value;
				}
			}
			
			return name;
		}
		
		protected internal string GetVersion(CertificateData certificate) {
			// The stored version is zero-based: 0, 1 and 2 map to V1, V2 and V3, and any other
			// value gives an empty string.
			switch (((IntegerTag) certificate.Tree.TbsCertificate.Version.Value).Value) {
				case 0: 
					return "V1";
				case 1: 
					return "V2";
				case 2: 
					return "V3";
				default: 
					return "";
			}
			
		}

		/// <summary>
		/// Subject and password are ignored, so the single loaded Key answers every call.
		/// </summary>
		public virtual KeyVerifier GetPrivateKey(string subject, string password) {
			if (Key != null) 
				return Key.GetPrivateKey();
			else return null;
		}

		/// <summary>
		/// A loaded Key takes priority over certificates. In the scan, "*" and exact matches are
		/// case-sensitive and don't stop it, so the last such entry wins. An entry whose encoding
		/// equals keyData still replaces the earlier choice.
		/// </summary>
		public virtual KeySigner FindPublicKey(string subject, byte[] keyData) {
			CertificateEntry found;
			if (Key != null) {
				return Key.GetPublicKey();
			}else {
				found = null;
				for (int index = 0; index < Entries.GetCount(); index++) {
					CertificateEntry entry = (CertificateEntry) Entries.GetItem(index);
					if (subject.Equals("*")) {
						found = entry;
					}else if (GetSubjectName(entry.Certificate).Equals(subject)) {
						found = entry;
					}else if (found == null && GetSubjectName(entry.Certificate).IndexOf(subject) > - 1) {
						found = entry;
					}
					if (CertUtil.BytesEqual(keyData, GetRawPublicKey(entry.Certificate))) {
						found = entry;
					}
				}
				// CreatePublicKey returns null for a null certificate, so when nothing matched the
				// result is null.
				return CreatePublicKey(found != null ? found.Certificate : null);
			}
		}
		
		protected internal KeySigner CreatePublicKey(CertificateData certificate) {
			if (certificate == null) {
				return null;
			}
			KeySigner publicKey = null;
			Asn1Element element = certificate.Tree.TbsCertificate.PublicKeyInfo.KeyElement;
			// An RsaKeyElement element is read as RSA (modulus, exponent); a NullElement is read as a DSA y
			// value, with p, q and g taken from the algorithm parameters. Any failure is reported
			// as code 280.
			if (element is RsaKeyElement) {
				try {
					PrivateKeyFactory factory = PrivateKeyFactory.CreateFromAlgorithm("RSA");
					KeyParameter modulus = new KeyParameter(1, ((RsaKeyElement) element).Modulus.Value);
					KeyParameter exponent = new KeyParameter(1, ((RsaKeyElement) element).Exponent.Value);
					publicKey = factory.CreateSigner(new KeyPair(modulus, exponent));
				}catch (Exception) {
					string message = "Could not validate key data.";
					throw new CertException(280, message);
				}
			}else if (element is NullElement) {
				try {
					DsaParameterReader parameters = new DsaParameterReader();
					parameters.Decode(certificate.Tree.TbsCertificate.PublicKeyInfo.Algorithm.Parameters.GetEncoded());
					KeyParameter y = new KeyParameter(1, ((NullElement) element).PublicValue);
					KeyParameter p = new KeyParameter(1, parameters.P.Value);
					KeyParameter q = new KeyParameter(1, parameters.Q.Value);
					KeyParameter g = new KeyParameter(1, parameters.G.Value);
					IKeyPair keyParameters = new DsaKeyComponents(y, p, q, g);
					PrivateKeyFactory factory = PrivateKeyFactory.CreateFromAlgorithm("DSA");
					publicKey = factory.CreateSigner(keyParameters);
				}catch (Exception) {
					string message = "Could not validate key data.";
					throw new CertException(280, message);
				}
			}else {
				throw new CertException(280, "Unrecognized public key format.");
			}
			return publicKey;
		}

		/// <summary>
		/// Matches entries by the same rules as FindPublicKey, but a matched certificate is
		/// preferred over Key. With neither, both the encoding and the algorithm stay at their
		/// empty defaults.
		/// </summary>
		public virtual string ExportPublicKey(string subject, byte[] keyData) {
			CertificateEntry found = null;
			int index = 0;
			for (; index < Entries.GetCount(); index++) {
				CertificateEntry entry = (CertificateEntry) Entries.GetItem(index);
				if (subject.Equals("*")) {
					found = entry;
				}else if (GetSubjectName(entry.Certificate).Equals(subject)) {
					found = entry;
				}else if (found == null && GetSubjectName(entry.Certificate).IndexOf(subject) > - 1) {
					found = entry;
				}
				if (CertUtil.BytesEqual(keyData, GetRawPublicKey(entry.Certificate))) {
					found = entry;
				}
			}
			
			byte[] encoded = EmptyBytes;
			KeySigner publicKey = null;
			string algorithm = Empty;

			if (found != null && found.Certificate != null) {
				publicKey = CreatePublicKey(found.Certificate);
				algorithm = GetKeyAlgorithm(found.Certificate);
			}
			else if (Key != null) {
				publicKey = Key.GetPublicKey();
				
				if (Key.GetKeyType() == 1) {
					algorithm = CertificateData.RsaAlgorithm;
				}else if (Key.GetKeyType() == 2) {
					algorithm = CertificateData.DsaAlgorithm;
				}
			}

			if (publicKey != null) {
				encoded = publicKey.GetEncoded();
			}
			// Only RSA and DSA get a PEM wrapper; any other algorithm returns the raw encoding as
			// Latin-1 text.
			if (algorithm.Equals(CertificateData.RsaAlgorithm)) {
				encoded = CertUtil.ToPem(encoded, "RSA PUBLIC KEY");
			}else if (algorithm.Equals(CertificateData.DsaAlgorithm)) {
				encoded = CertUtil.ToPem(encoded, "DSA PUBLIC KEY");
			}
			
			return CertUtil.GetLatin1String(encoded);
		}

		/// <summary>
		/// Any exception while getting, encoding or wrapping the key gives null instead of an
		/// error.
		/// </summary>
		public virtual string ExportPrivateKey(string subject, string password) {
			try {
				KeyVerifier privateKey;
				if (Key == null)
					return null;
				else {
					privateKey = Key.GetPrivateKey();
					byte[] encoded = EmptyBytes;
					if (privateKey != null) {
						encoded = privateKey.GetEncoded();
					}
					// Key is non-null here, so GetPrivateKeyType returns Key.GetKeyType().
					switch (this.GetPrivateKeyType()) {
						case 1: 
							encoded = CertUtil.ToPem(encoded, "RSA PRIVATE KEY");
							break;
						case 2: 
							encoded = CertUtil.ToPem(encoded, "DSA PRIVATE KEY");
							break;
					}

					return CertUtil.GetLatin1String(encoded);
				}
			}catch (Exception) {
				return null;
			}
		}

		/// <summary>
		/// An exception from GetPrivateKey counts as having no private key.
		/// </summary>
		public virtual bool HasPrivateKey(string subject) {
			try {
				if (Key == null)
					return false;
				else return Key.GetPrivateKey() != null;
			}catch (Exception) {
				return false;
			}
		}

		public virtual string GetStoreName(string subject) {
			return Empty;
		}

		/// <summary>
		/// 0 means nothing was loaded, -1 means certificates only, and any other value is the key's
		/// own type, read as 1 for RSA and 2 for DSA elsewhere in this class.
		/// </summary>
		public virtual int GetPrivateKeyType() {
			if (Key == null) {
				if (Entries.GetCount() > 0) {
					return -1;
				}else {
					return 0;
				}
			}else return Key.GetKeyType();
		}

		/// <summary>
		/// The last entry with the given alias becomes the first certificate in the chain, or the
		/// first entry if no alias matches. Each certificate is re-created from a PEM wrapping of
		/// its encoding before AddIssuerChain appends its issuers.
		/// </summary>
		public virtual CertificateData[] GetCertificateChain(string alias) {
			ObjectList chain = new ObjectList();
			CertificateData certificate = null;
			for (int i = 0; i < Entries.GetCount(); i++) {
				CertificateEntry entry = (CertificateEntry) Entries.GetItem(i);
				if (entry.Alias.Equals(alias)) {
					certificate = entry.Certificate;
				}
			}
			if (certificate == null && Entries.GetCount() > 0) {
				certificate = ((CertificateEntry) Entries.GetItem(0)).Certificate;
			}
			if (certificate != null) {
				chain.Add(new CertificateData(CertUtil.ToPem(GetRawPublicKey(certificate), "CERTIFICATE")));
				AddIssuerChain(GetSubjectName(certificate), GetIssuerName(certificate), chain);
			}
			return (CertificateData[]) chain.ToArray(typeof(CertificateData));
		}
		
		private void AddIssuerChain(string subject, string issuer, ObjectList chain) {
			// The chain stops at a self-issued certificate, when the issuer is not found, or when
			// the issuer is already in the chain, as with two cross-issued certificates.
			for (int i = 0; i < chain.GetCount(); i++) {
				if (issuer.Equals(GetSubjectName((CertificateData) chain.GetItem(i))))
					return;
			}
			if (!subject.Equals(issuer)) {
				// An issuer is found by exact comparison of formatted subject strings, and the
				// first matching entry wins.
				for (int i = 0; i < Entries.GetCount(); i++) {
					CertificateEntry entry = (CertificateEntry) Entries.GetItem(i);
					string entrySubject = GetSubjectName(entry.Certificate);
					if (issuer.Equals(entrySubject)) {
						chain.Add(new CertificateData(CertUtil.ToPem(GetRawPublicKey(entry.Certificate), "CERTIFICATE")));
						AddIssuerChain(GetSubjectName(entry.Certificate), GetIssuerName(entry.Certificate), chain);
						break;
					}
				}
			}
		}

		public virtual void ExportTo(CertStoreReader reader) {
			for (int i = 0; i < Entries.GetCount(); i++) {
				CertificateData certificate = ((CertificateEntry) Entries.GetItem(i)).Certificate;
				// Each entry is written as a PEM certificate with its subject, issuer and serial,
				// and false is passed as the last argument.
				reader.WriteCertificateInfo(CertUtil.ToPem(GetRawPublicKey(certificate), "CERTIFICATE"), GetSubjectName(certificate), GetIssuerName(certificate), GetSerialNumber(certificate), false);
			}
		}

		public virtual void AddCertificate(string subject, int storeType, int flags, CertificateData certificate, CertificateBag bag, ObjectList attributes, string password, int keyType, string provider){
			throw new CertException(702, "Functionality not available");
		}

		public virtual void Update(string subject, string value) {
			throw new CertException(702, "Functionality not available");
		}

		public virtual void Import(string fileName, string password, string subject, int storeType) {
			throw new CertException(702, "Functionality not available");
		}

		public virtual void ImportBlob(byte[] data, string password, string subject, int storeType) {
			throw new CertException(702, "Functionality not available");
		}

		public virtual void AddWithKey(string subject, int storeType, int flags, CertificateData certificate, CertificateBag bag, ObjectList attributes, string password, int keyType, string provider) {
			throw new CertException(702, "Functionality not available");
		}

		public virtual string SignData(byte[] data, long offset, int length){
			throw new CertException(702, "Functionality not available");
		}

		public virtual IntPtr GetHandle() {
			throw new CertException(702, "Functionality not available");
		}

		public virtual void SetHandle(IntPtr handle) {
			throw new CertException(702, "Functionality not available");
		}
		
    }
    
    /// <summary>
    /// Pairs a parsed certificate with the alias that GetCertificateChain compares against.
    /// </summary>
    internal sealed class CertificateEntry {
        internal string Alias = IConfigSource.Empty;
        internal string Tag = IConfigSource.Empty;
        internal CertificateData Certificate = null;
        public CertificateEntry() {
            }
    }
}
