using System;
using System.Text;
using Mono.Security;

namespace CertStore {
	// The ASN.1 trees the certificate stores read (X.509 certificate, names, extensions, key parameters,
	// PKCS#7), under the field names they use; the decoding is Mono.Security's.
	internal class Asn1Element {
		// the key element of a SubjectPublicKeyInfo: RSA (modulus, exponent) or a DSA y value
		internal static Asn1Element Key(string algorithm, byte[] bits) {
			// An RSA key is a SEQUENCE of modulus and exponent, and a DSA key is one INTEGER whose
			// content bytes are taken whole. Any other OID gives a bare Asn1Element, so callers
			// must type-test the result.
			ASN1 key = new ASN1(bits);
			if (algorithm == ObjectIdentifiers.RsaEncryptionOid) {
				RsaKeyElement rsa = new RsaKeyElement();
				rsa.Modulus = new Blob(key[0].Value);
				rsa.Exponent = new Blob(key[1].Value);
				return rsa;
			}
			if (algorithm == ObjectIdentifiers.DsaKeyOid) {
				NullElement y = new NullElement();
				y.PublicValue = key.Value;
				return y;
			}
			return new Asn1Element();
		}
	}

	// RSA public key: Modulus, Exponent
	internal class RsaKeyElement : Asn1Element {
		public Blob Modulus;
		public Blob Exponent;
	}

	// DSA public key: the y value
	internal class NullElement : Asn1Element {
		public byte[] PublicValue;
	}

	internal class IntegerTag : Asn1Element {
		public int Value;
	}

	internal class Blob {
		public byte[] Value;
		public Blob(byte[] value) { Value = value; }
	}

	internal class StringHolder {
		public string Value;
		public StringHolder(string value) { Value = value; }
	}

	// an AlgorithmIdentifier: its OID and parameters
	internal class AlgIdTree {
		public StringHolder Oid;
		public ParamsTree Parameters;
		public AlgIdTree(ASN1 a) {
			Oid = new StringHolder(ASN1Convert.ToOid(a[0]));
			// An AlgorithmIdentifier with no parameters gives IConfigSource.EmptyBytes here, not
			// null.
			Parameters = new ParamsTree(a.Count > 1 ? a[1].GetBytes() : IConfigSource.EmptyBytes);
		}
	}

	internal class ParamsTree {
		private byte[] encoded;
		public ParamsTree(byte[] encoded) { this.encoded = encoded; }
		public byte[] GetEncoded() { return encoded; }
	}

	internal class X509Tree {
		public TbsTree TbsCertificate;
		public AlgIdTree SignatureAlgorithm;
		public X509Tree(ASN1 certificate) {
			TbsCertificate = new TbsTree(certificate[0]);
			SignatureAlgorithm = new AlgIdTree(certificate[1]);
		}
	}

	// TBSCertificate: Version, SerialNumber, Issuer, Validity, Subject, PublicKeyInfo, Extensions
	internal class TbsTree {
		public VersionTree Version = new VersionTree();
		public Blob SerialNumber;
		public NameHolder Issuer;
		public ValidityTree Validity;
		public NameHolder Subject;
		public PublicKeyTree PublicKeyInfo;
		public OptionalBlob Extensions = new OptionalBlob();
		public TbsTree(ASN1 tbs) {
			int i = 0;
			IntegerTag version = new IntegerTag();
			// The [0] version is optional. Without it Value stays 0 and i stays 0, so the serial
			// is tbs[0] and the issuer tbs[2]. With it they are tbs[1] and tbs[3].
			if (tbs[0].Tag == 0xA0)
				version.Value = ASN1Convert.ToInt32(tbs[i++][0]);
			Version.Value = version;
			SerialNumber = new Blob(tbs[i].Value);
			// tbs[i + 1], the inner signature AlgorithmIdentifier, is skipped.
			Issuer = new NameHolder(tbs[i + 2]);
			Validity = new ValidityTree(tbs[i + 3]);
			Subject = new NameHolder(tbs[i + 4]);
			PublicKeyInfo = new PublicKeyTree(tbs[i + 5]);
			// The optional [1] and [2] unique IDs are skipped, and only [3] is taken. Its explicit
			// tag is unwrapped, and the whole SEQUENCE encoding is kept for ExtensionList.Decode.
			for (int j = i + 6; j < tbs.Count; j++)
				if (tbs[j].Tag == 0xA3) {
					Extensions.Present = true;
					Extensions.Value = tbs[j][0].GetBytes();
				}
		}
	}

	internal class VersionTree {
		public Asn1Element Value;
	}

	internal class ValidityTree {
		public StringHolder NotBefore;
		public StringHolder NotAfter;
		public ValidityTree(ASN1 validity) {
			// The time text is kept as it is encoded (UTCTime or GeneralizedTime) and is not
			// parsed.
			NotBefore = new StringHolder(Encoding.ASCII.GetString(validity[0].Value));
			NotAfter = new StringHolder(Encoding.ASCII.GetString(validity[1].Value));
		}
	}

	internal class OptionalBlob {
		public bool Present;
		public byte[] Value;
	}

	internal class NameHolder {
		public NameTree RdnSequence = new NameTree();
		public NameHolder(ASN1 name) {
			for (int i = 0; i < name.Count; i++)
				RdnSequence.Rdns.Add(new RdnSet(name[i]));
		}
	}

	internal class NameTree {
		public ObjectList Rdns = new ObjectList();
	}

	internal class RdnSet {
		public ObjectList Attributes = new ObjectList();
		public RdnSet(ASN1 set) {
			for (int i = 0; i < set.Count; i++)
				Attributes.Add(new AttributeTypeAndValue(set[i]));
		}
	}

	internal class AttributeTypeAndValue {
		public StringHolder TypeId;
		public TaggedValue Value;
		public AttributeTypeAndValue(ASN1 pair) {
			TypeId = new StringHolder(ASN1Convert.ToOid(pair[0]));
			Value = new TaggedValue(pair[1].Tag, pair[1].Value);
		}
	}

	// a value with its ASN.1 tag (30 = BMPString)
	internal class TaggedValue {
		public int Tag;
		public byte[] Value;
		public TaggedValue(int tag, byte[] value) { Tag = tag; Value = value; }
	}

	// SubjectPublicKeyInfo: Algorithm, KeyElement; GetKeyBits() the key's bits
	internal class PublicKeyTree {
		public AlgIdTree Algorithm;
		public Asn1Element KeyElement;
		private byte[] bits;
		public PublicKeyTree(ASN1 info) {
			Algorithm = new AlgIdTree(info[0]);
			// The first byte of a BIT STRING's content counts the unused bits, so it is dropped.
			// The rest is taken as whole bytes.
			bits = CertUtil.SubArray(info[1].Value, 1, info[1].Value.Length - 1);
			KeyElement = Asn1Element.Key(Algorithm.Oid.Value, bits);
		}
		public byte[] GetKeyBits() { return bits; }
	}

	// Extensions
	internal class ExtensionList {
		private ObjectList items = new ObjectList();
		public void Decode(byte[] encoded) {
			ASN1 extensions = new ASN1(encoded);
			for (int i = 0; i < extensions.Count; i++)
				items.Add(new ExtensionTree(extensions[i]));
		}
		public int GetCount() { return items.GetCount(); }
		public object GetItem(int i) { return items.GetItem(i); }
	}

	// Extension: Oid, Critical, Value
	internal class ExtensionTree {
		public StringHolder Oid;
		public Flag Critical = new Flag();
		public Blob Value;
		public ExtensionTree(ASN1 extension) {
			Oid = new StringHolder(ASN1Convert.ToOid(extension[0]));
			// critical is a BOOLEAN DEFAULT FALSE, so it is present only when there are three
			// children. extnValue is always the last child.
			if (extension.Count > 2) {
				Critical.present = true;
				Critical.Value = extension[1].Value;
			}
			Value = new Blob(extension[extension.Count - 1].Value);
		}
	}

	internal class Flag {
		internal bool present;
		public byte[] Value = IConfigSource.EmptyBytes;
		public bool IsPresent() { return present; }
	}

	// an extension of a found certificate
	internal class CertificateExtension {
		public string Oid;
		public byte[] Value;
		public bool Critical;
		public CertificateExtension(string oid, byte[] value, bool critical) { Oid = oid; Value = value; Critical = critical; }
	}

	// Dss-Parms: P, Q, G
	internal class DsaParameterReader {
		public Blob P, Q, G;
		public void Decode(byte[] encoded) {
			ASN1 parameters = new ASN1(encoded);
			P = new Blob(parameters[0].Value);
			Q = new Blob(parameters[1].Value);
			G = new Blob(parameters[2].Value);
		}
	}

	// PKCS#7 ContentInfo; Content.Value is a SignedDataTree when it holds SignedData
	internal class SafeBag {
		public ContentHolder Content = new ContentHolder();
		public void Decode(byte[] encoded) {
			try {
				ASN1 info = new ASN1(encoded);
				// Only signedData is decoded; any other content type leaves Content.Value null.
				// Every parse failure, including one from a certificate inside, becomes code 271.
				if (ASN1Convert.ToOid(info[0]) == "1.2.840.113549.1.7.2")
					Content.Value = new SignedDataTree(info[1][0]);
			} catch (Exception ex) {
				throw new CertException(ex, 271, "Blob is not a correct PKCS7 structure.");
			}
		}
	}

	internal class ContentHolder {
		public object Value;
	}

	// SignedData: its certificates Certificates
	internal class SignedDataTree {
		public CertificateSet Certificates = new CertificateSet();
		public SignedDataTree(ASN1 signedData) {
			for (int i = 0; i < signedData.Count; i++)
				if (signedData[i].Tag == 0xA0)
					for (int j = 0; j < signedData[i].Count; j++) {
						CertificateData certificate = new CertificateData();
						certificate.LoadDer(signedData[i][j].GetBytes());
						Certificates.items.Add(certificate);
					}
		}
	}

	internal class CertificateSet {
		internal ObjectList items = new ObjectList();
		public int GetCount() { return items.GetCount(); }
		public object GetItem(int i) { return items.GetItem(i); }
	}
}
