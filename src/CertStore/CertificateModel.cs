using System;
using System.Text;
using Mono.Security;

namespace CertStore {
	// The ASN.1 trees the certificate stores read (X.509 certificate, names, extensions, key parameters,
	// PKCS#7), under the field names they use; the decoding is Mono.Security's.
	internal class Asn1Element {
		// the key element of a SubjectPublicKeyInfo: RSA (modulus, exponent) or a DSA y value
		internal static Asn1Element Key(string algorithm, byte[] bits) {
			ASN1 key = new ASN1(bits);
			if (algorithm == ObjectIdentifiers.RsaEncryptionOid) {
				aK rsa = new aK();
				rsa.V = new Blob(key[0].Value);
				rsa.F = new Blob(key[1].Value);
				return rsa;
			}
			if (algorithm == ObjectIdentifiers.DsaKeyOid) {
				NullElement y = new NullElement();
				y.abv = key.Value;
				return y;
			}
			return new Asn1Element();
		}
	}

	// RSA public key: modulus V, exponent F
	internal class aK : Asn1Element {
		public Blob V;
		public Blob F;
	}

	// DSA public key: the y value
	internal class NullElement : Asn1Element {
		public byte[] abv;
	}

	internal class IntegerTag : Asn1Element {
		public int V;
	}

	internal class Blob {
		public byte[] abv;
		public Blob(byte[] value) { abv = value; }
	}

	internal class StringHolder {
		public string V;
		public StringHolder(string value) { V = value; }
	}

	// an AlgorithmIdentifier: its OID and parameters
	internal class AlgIdTree {
		public StringHolder V;
		public ParamsTree aeb;
		public AlgIdTree(ASN1 a) {
			V = new StringHolder(ASN1Convert.ToOid(a[0]));
			aeb = new ParamsTree(a.Count > 1 ? a[1].GetBytes() : IConfigSource.EmptyBytes);
		}
	}

	internal class ParamsTree {
		private byte[] encoded;
		public ParamsTree(byte[] encoded) { this.encoded = encoded; }
		public byte[] IQ() { return encoded; }
	}

	internal class X509Tree {
		public TbsTree V;
		public AlgIdTree aez;
		public X509Tree(ASN1 certificate) {
			V = new TbsTree(certificate[0]);
			aez = new AlgIdTree(certificate[1]);
		}
	}

	// TBSCertificate: version V, serial aep, issuer aer, validity aes, subject F, public key aet, extensions N
	internal class TbsTree {
		public VersionTree V = new VersionTree();
		public Blob aep;
		public NameHolder aer;
		public ValidityTree aes;
		public NameHolder F;
		public PublicKeyTree aet;
		public OptionalBlob N = new OptionalBlob();
		public TbsTree(ASN1 tbs) {
			int i = 0;
			IntegerTag version = new IntegerTag();
			if (tbs[0].Tag == 0xA0)
				version.V = ASN1Convert.ToInt32(tbs[i++][0]);
			V.V = version;
			aep = new Blob(tbs[i].Value);
			aer = new NameHolder(tbs[i + 2]);
			aes = new ValidityTree(tbs[i + 3]);
			F = new NameHolder(tbs[i + 4]);
			aet = new PublicKeyTree(tbs[i + 5]);
			for (int j = i + 6; j < tbs.Count; j++)
				if (tbs[j].Tag == 0xA3) {
					N.F = true;
					N.abv = tbs[j][0].GetBytes();
				}
		}
	}

	internal class VersionTree {
		public Asn1Element V;
	}

	internal class ValidityTree {
		public StringHolder V;
		public StringHolder F;
		public ValidityTree(ASN1 validity) {
			V = new StringHolder(Encoding.ASCII.GetString(validity[0].Value));
			F = new StringHolder(Encoding.ASCII.GetString(validity[1].Value));
		}
	}

	internal class OptionalBlob {
		public bool F;
		public byte[] abv;
	}

	internal class NameHolder {
		public NameTree V = new NameTree();
		public NameHolder(ASN1 name) {
			for (int i = 0; i < name.Count; i++)
				V.aca.Add(new RdnSet(name[i]));
		}
	}

	internal class NameTree {
		public ObjectList aca = new ObjectList();
	}

	internal class RdnSet {
		public ObjectList aca = new ObjectList();
		public RdnSet(ASN1 set) {
			for (int i = 0; i < set.Count; i++)
				aca.Add(new AttributeTypeAndValue(set[i]));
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
		public int V;
		public byte[] abv;
		public TaggedValue(int tag, byte[] value) { V = tag; abv = value; }
	}

	// SubjectPublicKeyInfo: algorithm V, key element aeo; IQ() the key's bits
	internal class PublicKeyTree {
		public AlgIdTree V;
		public Asn1Element aeo;
		private byte[] bits;
		public PublicKeyTree(ASN1 info) {
			V = new AlgIdTree(info[0]);
			bits = CertUtil.SubArray(info[1].Value, 1, info[1].Value.Length - 1);
			aeo = Asn1Element.Key(V.V.V, bits);
		}
		public byte[] IQ() { return bits; }
	}

	// Extensions
	internal class rB {
		private ObjectList items = new ObjectList();
		public void IF(byte[] encoded) {
			ASN1 extensions = new ASN1(encoded);
			for (int i = 0; i < extensions.Count; i++)
				items.Add(new rY(extensions[i]));
		}
		public int Id() { return items.GetCount(); }
		public object NZ(int i) { return items.GetItem(i); }
	}

	// Extension: OID V, critical flag afz, value aga
	internal class rY {
		public StringHolder V;
		public Flag afz = new Flag();
		public Blob aga;
		public rY(ASN1 extension) {
			V = new StringHolder(ASN1Convert.ToOid(extension[0]));
			if (extension.Count > 2) {
				afz.present = true;
				afz.abv = extension[1].Value;
			}
			aga = new Blob(extension[extension.Count - 1].Value);
		}
	}

	internal class Flag {
		internal bool present;
		public byte[] abv = IConfigSource.EmptyBytes;
		public bool Id() { return present; }
	}

	// an extension of a found certificate
	internal class El {
		public string Oid;
		public byte[] Value;
		public bool Critical;
		public El(string oid, byte[] value, bool critical) { Oid = oid; Value = value; Critical = critical; }
	}

	// Dss-Parms: p V, q F, g N
	internal class DsaParameterReader {
		public Blob V, F, N;
		public void IF(byte[] encoded) {
			ASN1 parameters = new ASN1(encoded);
			V = new Blob(parameters[0].Value);
			F = new Blob(parameters[1].Value);
			N = new Blob(parameters[2].Value);
		}
	}

	// PKCS#7 ContentInfo; ael.V is an rG when it holds SignedData
	internal class SafeBag {
		public ContentHolder ael = new ContentHolder();
		public void IF(byte[] encoded) {
			try {
				ASN1 info = new ASN1(encoded);
				if (ASN1Convert.ToOid(info[0]) == "1.2.840.113549.1.7.2")
					ael.V = new rG(info[1][0]);
			} catch (Exception ex) {
				throw new CertException(ex, 271, "Blob is not a correct PKCS7 structure.");
			}
		}
	}

	internal class ContentHolder {
		public object V;
	}

	// SignedData: its certificates afq
	internal class rG {
		public CertificateSet afq = new CertificateSet();
		public rG(ASN1 signedData) {
			for (int i = 0; i < signedData.Count; i++)
				if (signedData[i].Tag == 0xA0)
					for (int j = 0; j < signedData[i].Count; j++) {
						CertificateData certificate = new CertificateData();
						certificate.LoadDer(signedData[i][j].GetBytes());
						afq.items.Add(certificate);
					}
		}
	}

	internal class CertificateSet {
		internal ObjectList items = new ObjectList();
		public int Id() { return items.GetCount(); }
		public object NZ(int i) { return items.GetItem(i); }
	}
}
