using System;
using System.Numerics;
using System.Security.Cryptography;
using Mono.Security;

namespace CertStore {
	// A big integer key component.
	internal class KeyParameter {
		private BigInteger value;

		// unsigned, most significant byte first
		public KeyParameter(byte[] magnitude) : this(1, magnitude) {}

		public KeyParameter(int sign, byte[] magnitude) {
			// Bytes are reversed to little-endian with a zero byte on top, so BigInteger reads
			// them as unsigned: {0x80} is 128, not -128.
			byte[] little = new byte[magnitude.Length + 1];
			for (int i = 0; i < magnitude.Length; i++)
				little[i] = magnitude[magnitude.Length - 1 - i];
			value = new BigInteger(little);
			if (sign < 0) value = -value;
		}

		// bit length
		public int BitLength() {
			int bits = 0;
			// This is the bit length of the absolute value: 255 gives 8, 256 gives 9 and zero
			// gives 0.
			for (BigInteger v = BigInteger.Abs(value); v > 0; v >>= 1) bits++;
			return bits;
		}

		// as text in the radix (16)
		public string ToRadixString(int radix) {
			if (radix != 16) throw new CertException(280, "Unsupported radix.");
			// ToString("x") can start with 0 when the top bit is set, so 128 becomes "080".
			// Trimming yields "80", and zero comes back as "0".
			string hex = BigInteger.Abs(value).ToString("x").TrimStart('0');
			return (value.Sign < 0 ? "-" : "") + (hex.Length == 0 ? "0" : hex);
		}

		// unsigned, most significant byte first, at least length bytes
		internal byte[] Unsigned(int length) {
			byte[] little = BigInteger.Abs(value).ToByteArray();
			int n = little.Length;
			while (n > 1 && little[n - 1] == 0) n--;
			// Pads with leading zeros up to length and never truncates: 128 with length 2 gives
			// {0x00, 0x80}.
			byte[] b = new byte[Math.Max(n, length)];
			for (int i = 0; i < n; i++)
				b[b.Length - 1 - i] = little[i];
			return b;
		}

		// a DER INTEGER
		internal ASN1 Der() {
			// Signed big-endian bytes are the DER INTEGER content. The sign byte supplies the
			// leading zero 128 needs, giving 02 02 00 80.
			byte[] little = value.ToByteArray();
			Array.Reverse(little);
			return new ASN1(0x02, little);
		}

		// the DER SEQUENCE of the integers, after a version 0 when versioned
		internal static byte[] Sequence(bool versioned, params KeyParameter[] values) {
			ASN1 sequence = new ASN1(0x30);
			// The version is encoded as 02 01 00.
			if (versioned) sequence.Add(new ASN1(0x02, new byte[1]));
			foreach (KeyParameter v in values) sequence.Add(v.Der());
			return sequence.GetBytes();
		}
	}

	internal interface IKeyPair {
		KeyParameter GetModulus();
		KeyParameter GetExponent();
	}

	// a public key; GetEncoded() its DER encoding
	internal interface KeySigner {
		byte[] GetEncoded();
	}

	// a private key; GetEncoded() its DER encoding
	internal interface KeyVerifier {
		byte[] GetEncoded();
		AsymmetricAlgorithm ToAlgorithm();
	}

	// DSA key components: y (GetModulus), p (GetExponent), q, g, and x for a private key
	internal sealed class DsaKeyComponents : IKeyPair {
		internal KeyParameter publicValue, prime, subprime, generator, privateValue;
		public DsaKeyComponents(KeyParameter y, KeyParameter p, KeyParameter q, KeyParameter g) {
			this.publicValue = y; this.prime = p; this.subprime = q; this.generator = g;
		}
		public KeyParameter GetModulus() { return publicValue; }
		public KeyParameter GetExponent() { return prime; }
	}

	internal sealed class RsaKey : PrivateKeyFactory {
		public RsaKey(string data) : base("RSA") {}

		public override KeySigner CreateSigner(IKeyPair parameters) {
			return new RsaPublicKey(parameters.GetModulus(), parameters.GetExponent());
		}

		public override KeyVerifier CreateVerifier(IKeyPair parameters) {
			return new RsaPrivateKey((ExtendedKeyComponents)parameters);
		}
	}

	internal sealed class DsaKey : PrivateKeyFactory {
		public DsaKey(string data) : base("DSA") {}

		public override KeySigner CreateSigner(IKeyPair parameters) {
			return new DsaPublicKey((DsaKeyComponents)parameters);
		}

		public override KeyVerifier CreateVerifier(IKeyPair parameters) {
			return new DsaPrivateKey((DsaKeyComponents)parameters);
		}
	}

	internal sealed class RsaPublicKey : KeySigner {
		private KeyParameter modulus, exponent;
		public RsaPublicKey(KeyParameter modulus, KeyParameter exponent) { this.modulus = modulus; this.exponent = exponent; }
		// RSAPublicKey
		public byte[] GetEncoded() {
			return KeyParameter.Sequence(false, modulus, exponent);
		}
	}

	internal sealed class RsaPrivateKey : KeyVerifier {
		private ExtendedKeyComponents components;
		public RsaPrivateKey(ExtendedKeyComponents k) { this.components = k; }
		// RSAPrivateKey: version, n, e, d, p, q, dp, dq, qinv
		public byte[] GetEncoded() {
			return KeyParameter.Sequence(true, Parts());
		}
		private KeyParameter[] Parts() {
			IKeyPair pair = components;
			// This order must match both the indexes ToAlgorithm reads and the sequence GetEncoded
			// writes.
			return new KeyParameter[] { pair.GetModulus(), components.GetPublicExponent(), pair.GetExponent(), components.GetPrimeP(), components.GetComponentFour(), components.GetComponentFive(), components.GetComponentSix(), components.GetComponentSeven() };
		}
		public AsymmetricAlgorithm ToAlgorithm() {
			KeyParameter[] p = Parts();
			// D is padded to the modulus length and the CRT values to half of it, rounded up: a
			// 256-byte modulus gives 128.
			int n = p[0].Unsigned(0).Length, half = (n + 1) / 2;
			RSAParameters r = new RSAParameters {
				Modulus = p[0].Unsigned(n), Exponent = p[1].Unsigned(0), D = p[2].Unsigned(n), P = p[3].Unsigned(half),
				Q = p[4].Unsigned(half), DP = p[5].Unsigned(half), DQ = p[6].Unsigned(half), InverseQ = p[7].Unsigned(half) };
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			rsa.ImportParameters(r);
			return rsa;
		}
	}

	internal sealed class DsaPublicKey : KeySigner {
		private DsaKeyComponents components;
		public DsaPublicKey(DsaKeyComponents k) { this.components = k; }
		// y, p, q, g
		public byte[] GetEncoded() {
			return KeyParameter.Sequence(false, components.publicValue, components.prime, components.subprime, components.generator);
		}
	}

	internal sealed class DsaPrivateKey : KeyVerifier {
		private DsaKeyComponents components;
		public DsaPrivateKey(DsaKeyComponents k) { this.components = k; }
		// version, p, q, g, y, x
		public byte[] GetEncoded() {
			return KeyParameter.Sequence(true, components.prime, components.subprime, components.generator, components.publicValue, components.privateValue);
		}
		public AsymmetricAlgorithm ToAlgorithm() {
			DSAParameters d = new DSAParameters { P = components.prime.Unsigned(0), Q = components.subprime.Unsigned(20), G = components.generator.Unsigned(0), Y = components.publicValue.Unsigned(0), X = components.privateValue.Unsigned(20) };
			// G and Y can be padded only once P's length is known, so they are set again here.
			d.G = components.generator.Unsigned(d.P.Length);
			d.Y = components.publicValue.Unsigned(d.P.Length);
			DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();
			dsa.ImportParameters(d);
			return dsa;
		}
	}

	// A key loaded by a store: GetKeyType() 1 RSA, 2 DSA; GetPublicKey() the public key; GetPrivateKey() the private key, or null.
	internal abstract class CertificateKey {
		protected int type;
		protected KeySigner publicKey;
		protected KeyVerifier privateKey;
		public int GetKeyType() { return type; }
		public KeySigner GetPublicKey() { return publicKey; }
		public KeyVerifier GetPrivateKey() { return privateKey; }

		protected void Rsa(KeyParameter n, KeyParameter e, KeyParameter d, KeyParameter p, KeyParameter q, KeyParameter dp, KeyParameter dq, KeyParameter qinv) {
			type = 1;
			PrivateKeyFactory factory = PrivateKeyFactory.CreateFromAlgorithm("RSA");
			publicKey = factory.CreateSigner(new KeyPair(n, e));
			// A null d marks a public-only key, and no private key is built.
			if (d != null)
				privateKey = factory.CreateVerifier(new ExtendedKeyComponents(n, e, d, p, q, dp, dq, qinv));
		}

		protected void Dsa(DsaKeyComponents k) {
			type = 2;
			PrivateKeyFactory factory = PrivateKeyFactory.CreateFromAlgorithm("DSA");
			publicKey = factory.CreateSigner(k);
			if (k.privateValue != null)
				privateKey = factory.CreateVerifier(k);
		}

		protected static KeyParameter[] Integers(byte[] der) {
			try {
				ASN1 sequence = new ASN1(der);
				// Every element is read as an unsigned magnitude, the version included, so callers
				// index past it. Any parse failure becomes error 271.
				KeyParameter[] values = new KeyParameter[sequence.Count];
				for (int i = 0; i < values.Length; i++)
					values[i] = new KeyParameter(sequence[i].Value);
				return values;
			} catch (Exception ex) {
				throw new CertException(ex, 271, "Cannot open certificate store: invalid key data.");
			}
		}

		// a key from a .NET algorithm
		protected void From(AsymmetricAlgorithm key) {
			if (key is RSA) {
				RSAParameters r = ((RSA)key).ExportParameters(true);
				Rsa(new KeyParameter(r.Modulus), new KeyParameter(r.Exponent), new KeyParameter(r.D), new KeyParameter(r.P), new KeyParameter(r.Q),
					new KeyParameter(r.DP), new KeyParameter(r.DQ), new KeyParameter(r.InverseQ));
			} else {
				DSAParameters d = ((DSA)key).ExportParameters(true);
				DsaKeyComponents k = new DsaKeyComponents(new KeyParameter(d.Y), new KeyParameter(d.P), new KeyParameter(d.Q), new KeyParameter(d.G));
				k.privateValue = new KeyParameter(d.X);
				Dsa(k);
			}
		}
	}

	// the private key of a store held by .NET (PFX, the user's store)
	internal sealed class StoredKey : CertificateKey {
		public StoredKey(AsymmetricAlgorithm key) { From(key); }
	}

	// RSA private key (RSAPrivateKey)
	internal sealed class DerRsaPrivateKey : CertificateKey {
		public DerRsaPrivateKey(byte[] der, string provider) {
			KeyParameter[] v = Integers(der);
			// v[0] is the version.
			Rsa(v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8]);
		}
	}

	// RSA public key (RSAPublicKey)
	internal sealed class DerRsaPublicKey : CertificateKey {
		public DerRsaPublicKey(byte[] der, string provider) {
			KeyParameter[] v = Integers(der);
			Rsa(v[0], v[1], null, null, null, null, null, null);
		}
	}

	// DSA private key: version, p, q, g, y, x
	internal sealed class DerDsaPrivateKey : CertificateKey {
		public DerDsaPrivateKey(byte[] der, string provider) {
			KeyParameter[] v = Integers(der);
			// The constructor takes y first, while the DER order puts it fourth.
			DsaKeyComponents k = new DsaKeyComponents(v[4], v[1], v[2], v[3]);
			k.privateValue = v[5];
			Dsa(k);
		}
	}

	// DSA public key: y, p, q, g
	internal sealed class DerDsaPublicKey : CertificateKey {
		public DerDsaPublicKey(byte[] der, string provider) {
			KeyParameter[] v = Integers(der);
			Dsa(new DsaKeyComponents(v[0], v[1], v[2], v[3]));
		}
	}

	// SSH RSA public key: e, n after the algorithm name
	internal sealed class SshRsaPublicKey : CertificateKey {
		public SshRsaPublicKey(SshBlobReader blob, string provider) {
			// SSH stores e before n, but Rsa takes n first.
			KeyParameter e = new KeyParameter(blob.ReadBytes()), n = new KeyParameter(blob.ReadBytes());
			Rsa(n, e, null, null, null, null, null, null);
		}
	}

	// SSH DSA public key: p, q, g, y after the algorithm name
	internal sealed class SshDsaPublicKey : CertificateKey {
		public SshDsaPublicKey(SshBlobReader blob, string provider) {
			KeyParameter p = new KeyParameter(blob.ReadBytes()), q = new KeyParameter(blob.ReadBytes()), g = new KeyParameter(blob.ReadBytes());
			// p, q and g are read into locals first. Arguments run left to right, so an inline
			// read would take y from the first field.
			Dsa(new DsaKeyComponents(new KeyParameter(blob.ReadBytes()), p, q, g));
		}
	}

	// SSH2 (ssh.com) RSA private key body: e, d, n, u, p, q
	internal sealed class Ssh2RsaPrivateKey : CertificateKey {
		public Ssh2RsaPrivateKey(byte[] body, string provider) {
			SshBlobReader blob = new SshBlobReader(body);
			// The leading uint32 is read and dropped without a check.
			blob.ReadInt32();
			KeyParameter e = blob.Bits(), d = blob.Bits(), n = blob.Bits(), u = blob.Bits(), p = blob.Bits(), q = blob.Bits();
			BigInteger bd = Big(d);
			// dp and dq are d mod (p-1) and d mod (q-1). For example, d 7 and p 5 give 3.
			Rsa(n, e, d, p, q, ToKeyParameter(bd % (Big(p) - 1)), ToKeyParameter(bd % (Big(q) - 1)), u);
		}
		private static BigInteger Big(KeyParameter k) {
			byte[] b = k.Unsigned(0);
			Array.Reverse(b);
			// A zero byte on top keeps the value non-negative for BigInteger.
			Array.Resize(ref b, b.Length + 1);
			return new BigInteger(b);
		}
		private static KeyParameter ToKeyParameter(BigInteger v) {
			// Any sign byte ToByteArray adds ends up in front, which does not change the value
			// KeyParameter reads.
			byte[] b = v.ToByteArray();
			Array.Reverse(b);
			return new KeyParameter(b);
		}
	}

	// SSH2 (ssh.com) DSA private key body: 0, p, g, q, y, x
	internal sealed class Ssh2DsaPrivateKey : CertificateKey {
		public Ssh2DsaPrivateKey(byte[] body, string provider) {
			SshBlobReader blob = new SshBlobReader(body);
			blob.ReadInt32();
			// A second uint32 is read and dropped as well.
			blob.ReadInt32();
			KeyParameter p = blob.Bits(), g = blob.Bits(), q = blob.Bits();
			// y is read here, after p, g and q, and x is read after it.
			DsaKeyComponents k = new DsaKeyComponents(blob.Bits(), p, q, g);
			k.privateValue = blob.Bits();
			Dsa(k);
		}
	}

	// Reads an SSH blob: ReadInt32() a uint32, ReadString() a string, ReadBytes() a byte string.
	internal sealed class SshBlobReader {
		private byte[] data;
		private int position;
		public SshBlobReader(byte[] data) { this.data = data; }

		public int ReadInt32() {
			if (position + 4 > data.Length) throw new CertException(271, "Truncated SSH data.");
			// Big-endian. A set top bit yields a negative value, which ReadBytes rejects.
			int v = (data[position] << 24) | (data[position + 1] << 16) | (data[position + 2] << 8) | data[position + 3];
			position += 4;
			return v;
		}

		public byte[] ReadBytes() {
			int n = ReadInt32();
			if (n < 0 || position + n > data.Length) throw new CertException(271, "Truncated SSH data.");
			byte[] b = CertUtil.SubArray(data, position, n);
			position += n;
			return b;
		}

		public string ReadString() {
			return CertUtil.GetLatin1String(ReadBytes());
		}

		// an ssh.com multiple-precision integer: its bit count, then its bytes
		internal KeyParameter Bits() {
			// The bit count rounds up to whole bytes: 1024 bits is 128 bytes and 1025 is 129.
			int bytes = (ReadInt32() + 7) / 8;
			if (position + bytes > data.Length) throw new CertException(271, "Truncated SSH data.");
			byte[] b = CertUtil.SubArray(data, position, bytes);
			position += bytes;
			return new KeyParameter(b);
		}
	}
}
