using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace CertStore {
	// The text and crypto helpers of the certificate stores: PEM blocks, base64, key decryption, hashes, names.
	internal static class PbeEngine {
		// PEM blocks: 0 raw, 3 type, 5 label ("RSA PRIVATE"), 7 PRIVATE or PUBLIC, 8 headers, 9 body
		public static TextPattern PemBlockPattern = new TextPattern(@"-{4,5} ?BEGIN (?:(?<3>(?<5>(?:[A-Z0-9]+ )*?(?<7>PRIVATE|PUBLIC)) KEY|CERTIFICATE)|[A-Z0-9 ]*?) ?-{4,5}\r?\n"
			+ @"(?<8>(?:[A-Za-z-]+: ?.*\r?\n)*)(?<9>[A-Za-z0-9+/=\s]*?)-{4,5} ?END [A-Z0-9 ]*?-{4,5}");
		// PEM headers: 1 name, 2 value
		public static TextPattern PemHeaderPattern = new TextPattern(@"(?m)^(?<1>[A-Za-z-]+): ?(?<2>.*?)\r?$");
		// an OpenSSH public key line: 1 algorithm, 2 base64 blob
		public static TextPattern SshPublicKeyPattern = new TextPattern(@"(?<1>ssh-rsa|ssh-dss) (?<2>[A-Za-z0-9+/=]+)");

		// the file of the given name
		public static byte[] ReadFile(string path) {
			if (!File.Exists(path)) throw new CertException(303, "Could not open file (" + path + ").");
			return File.ReadAllBytes(path);
		}

		// base64 text decoded; anything else as it is
		public static byte[] DecodeBase64(byte[] data) {
			string text = Regex.Replace(CertUtil.GetLatin1String(data), @"\s", "");
			if (text.Length == 0 || !Regex.IsMatch(text, "^[A-Za-z0-9+/]+={0,2}$")) return data;
			try {
				return Convert.FromBase64String(text);
			} catch (FormatException) {
				return data;
			}
		}

		// the body of the first PEM block, decoded
		public static byte[] DecodePem(byte[] pem) {
			StoreReader reader = PemBlockPattern.Find(CertUtil.DecodeLine(pem));
			return reader.Found() ? DecodeBase64(CertUtil.GetLatin1Bytes(reader.Group(9))) : pem;
		}

		// decrypts a PEM key (cipher and IV of DEK-Info) or an SSH2 key body; unencrypted data comes back as it is
		public static byte[] DecryptKey(byte[] data, string password, string cipher, byte[] iv, bool ssh) {
			if (cipher == null || cipher.Length == 0 || CertUtil.EqualsIgnoreCase(cipher, "none")) return data;
			if (password == null || password.Length == 0) throw new CertException(271, "Cannot open certificate store: the key is encrypted and no password was given.");
			SymmetricAlgorithm algorithm;
			string name = cipher.ToUpperInvariant();
			if (name.StartsWith("DES-EDE3") || name == "3DES-CBC") algorithm = TripleDES.Create();
			else if (name.StartsWith("DES-")) algorithm = DES.Create();
			else if (name.StartsWith("AES-")) { algorithm = Aes.Create(); algorithm.KeySize = int.Parse(name.Substring(4, 3)); }
			else throw new CertException(271, "Cannot open certificate store: unsupported cipher " + cipher + ".");
			byte[] secret = CertUtil.GetLatin1Bytes(password);
			if (ssh) iv = new byte[algorithm.BlockSize / 8];
			algorithm.Key = DeriveKey(secret, ssh ? null : CertUtil.SubArray(iv, 0, 8), algorithm.KeySize / 8);
			algorithm.IV = iv;
			algorithm.Mode = CipherMode.CBC;
			algorithm.Padding = ssh ? PaddingMode.None : PaddingMode.PKCS7;
			try {
				using (ICryptoTransform decryptor = algorithm.CreateDecryptor())
					return decryptor.TransformFinalBlock(data, 0, data.Length - data.Length % (algorithm.BlockSize / 8));
			} catch (CryptographicException ex) {
				throw new CertException(ex, 271, "Cannot open certificate store: wrong password or corrupt key.");
			}
		}

		// OpenSSL's EVP_BytesToKey with MD5: MD5(last, password, salt); SSH2 keys (no salt): MD5(password, last)
		private static byte[] DeriveKey(byte[] password, byte[] salt, int length) {
			MemoryStream key = new MemoryStream();
			byte[] last = IConfigSource.EmptyBytes;
			using (MD5 md5 = MD5.Create())
				while (key.Length < length) {
					MemoryStream input = new MemoryStream();
					if (salt != null) input.Write(last, 0, last.Length);
					input.Write(password, 0, password.Length);
					if (salt != null) input.Write(salt, 0, salt.Length);
					else input.Write(last, 0, last.Length);
					last = md5.ComputeHash(input.ToArray());
					key.Write(last, 0, last.Length);
				}
			return CertUtil.SubArray(key.ToArray(), 0, length);
		}

		// fingerprint (MD5 or SHA1) as colon-separated hex
		public static string Fingerprint(string algorithm, byte[] data) {
			byte[] hash;
			using (HashAlgorithm h = CertUtil.EqualsIgnoreCase(algorithm, "MD5") ? (HashAlgorithm)MD5.Create() : SHA1.Create())
				hash = h.ComputeHash(data);
			return BitConverter.ToString(hash).Replace('-', ':').ToLowerInvariant();
		}

		// the short name of a name attribute, or null
		public static string GetAttributeShortName(string oid) {
			switch (oid) {
				case "2.5.4.3": return "CN";
				case "2.5.4.6": return "C";
				case "2.5.4.7": return "L";
				case "2.5.4.8": return "S";
				case "2.5.4.9": return "STREET";
				case "2.5.4.10": return "O";
				case "2.5.4.11": return "OU";
				case "2.5.4.12": return "T";
				case "2.5.4.5": return "SERIALNUMBER";
				case "1.2.840.113549.1.9.1": return "E";
				case "0.9.2342.19200300.100.1.25": return "DC";
			}
			return null;
		}

		// the name of a signature algorithm
		public static string GetAlgorithmName(string oid) {
			string name = new Oid(oid).FriendlyName;
			return name != null && name.Length > 0 ? name : oid;
		}
	}

	internal sealed class TextPattern {
		private Regex regex;
		public TextPattern(string pattern) { regex = new Regex(pattern); }
		public StoreReader Find(string text) { return new StoreReader(regex.Match(text)); }
	}

	// The matches of a pattern: Found() whether one was found, Group(n) its group n, MoveNext() moves to the next.
	internal sealed class StoreReader {
		private Match match;
		public StoreReader(Match match) { this.match = match; }
		public bool Found() { return match.Success; }
		public string Group(int group) { return match.Groups[group].Value; }
		public bool MoveNext() {
			match = match.NextMatch();
			return match.Success;
		}
	}

	// ASN.1 times
	internal static class Asn1Time {
		// UTCTime (yyMMddHHmmssZ; years under 50 are 20yy) or GeneralizedTime (yyyyMMddHHmmssZ)
		public static DateTime ParseTime(string time) {
			string text = time.TrimEnd('Z');
			if (text.Length == 12) text = (int.Parse(text.Substring(0, 2)) < 50 ? "20" : "19") + text;
			return DateTime.ParseExact(text, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
		}

		public static string FormatDate(DateTime date, string format) {
			return date.ToString(format, CultureInfo.InvariantCulture);
		}
	}

	internal static class ObjectIdentifiers {
		public const string RsaEncryptionOid = "1.2.840.113549.1.1.1";
		public const string DsaKeyOid = "1.2.840.10040.4.1";
		public const string DesCbcSha1Oid = "1.2.840.113549.1.1.5";
		public const string Sha1RsaOid = "1.3.14.3.2.29";
		public const string DsaSignatureOid = "1.2.840.10040.4.3";
		public const string Md5RsaOid = "1.2.840.113549.1.1.4";
	}

	// What a store search found: the encoded certificate (or public key) and what it tells.
	internal sealed class CertificateBag {
		private byte[] encoded = IConfigSource.EmptyBytes;
		private string keyAlgorithm = "", md5 = "", sha1 = "", notBefore = "", notAfter = "", issuer = "", subject = "", serial = "";
		private string friendlyName = "", signatureAlgorithm = "", version = "", tag = "";
		private int keySize;
		private ObjectList extensions = new ObjectList();

		public void SetPayload(byte[] value) { encoded = value; }
		public byte[] GetPayload() { return encoded; }
		public void SetOwner(string value) { keyAlgorithm = value; }
		public void SetNonce(string value) { md5 = value; }
		public void SetComment(string value) { sha1 = value; }
		public void SetLabel(string value) { notBefore = value; }
		public void SetIssuer(string value) { notAfter = value; }
		public void SetAttributes(ObjectList value) { extensions = value; }
		public void SetSerial(string value) { issuer = value; }
		public void SetThumbprint(string value) { friendlyName = value; }
		public void SetFlags(int value) { keySize = value; }
		public void EmptyValues(string value) { serial = value; }
		public void SetEndpoint(string value) { signatureAlgorithm = value; }
		public void ByteUtil(string value) { subject = value; }
		public void SetRevision(string value) { version = value; }
		public void SetSignature(string value) { tag = value; }
		// subject
		public string GetSubject() { return subject; }
		internal string Issuer() { return issuer; }
		internal string Sha1() { return sha1; }
		internal string FriendlyName() { return friendlyName; }
	}
}
