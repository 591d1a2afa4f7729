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
			byte[] little = new byte[magnitude.Length + 1];
			for (int i = 0; i < magnitude.Length; i++)
				little[i] = magnitude[magnitude.Length - 1 - i];
			value = new BigInteger(little);
			if (sign < 0) value = -value;
		}

		// bit length
		public int u() {
			int bits = 0;
			for (BigInteger v = BigInteger.Abs(value); v > 0; v >>= 1) bits++;
			return bits;
		}

		// as text in the radix (16)
		public string FE(int radix) {
			if (radix != 16) throw new CertException(280, "Unsupported radix.");
			string hex = BigInteger.Abs(value).ToString("x").TrimStart('0');
			return (value.Sign < 0 ? "-" : "") + (hex.Length == 0 ? "0" : hex);
		}

		// unsigned, most significant byte first, at least length bytes
		internal byte[] Unsigned(int length) {
			byte[] little = BigInteger.Abs(value).ToByteArray();
			int n = little.Length;
			while (n > 1 && little[n - 1] == 0) n--;
			byte[] b = new byte[Math.Max(n, length)];
			for (int i = 0; i < n; i++)
				b[b.Length - 1 - i] = little[i];
			return b;
		}

		// a DER INTEGER
		internal ASN1 Der() {
			byte[] little = value.ToByteArray();
			Array.Reverse(little);
			return new ASN1(0x02, little);
		}

		// the DER SEQUENCE of the integers, after a version 0 when versioned
		internal static byte[] Sequence(bool versioned, params KeyParameter[] values) {
			ASN1 sequence = new ASN1(0x30);
			if (versioned) sequence.Add(new ASN1(0x02, new byte[1]));
			foreach (KeyParameter v in values) sequence.Add(v.Der());
			return sequence.GetBytes();
		}
	}

	internal interface IKeyPair {
		KeyParameter IC();
		KeyParameter Ix();
	}

	// a public key; NH() its DER encoding
	internal interface KeySigner {
		byte[] NH();
	}

	// a private key; NH() its DER encoding
	internal interface KeyVerifier {
		byte[] NH();
		AsymmetricAlgorithm ToAlgorithm();
	}

	// DSA key components: y (IC), p (Ix), q, g, and x for a private key
	internal sealed class EC : IKeyPair {
		internal KeyParameter y, p, q, g, x;
		public EC(KeyParameter y, KeyParameter p, KeyParameter q, KeyParameter g) {
			this.y = y; this.p = p; this.q = q; this.g = g;
		}
		public KeyParameter IC() { return y; }
		public KeyParameter Ix() { return p; }
	}

	internal sealed class RsaKey : PrivateKeyFactory {
		public RsaKey(string data) : base("RSA") {}

		public override KeySigner CreateSigner(IKeyPair parameters) {
			return new RsaPublicKey(parameters.IC(), parameters.Ix());
		}

		public override KeyVerifier CreateVerifier(IKeyPair parameters) {
			return new RsaPrivateKey((ExtendedKeyComponents)parameters);
		}
	}

	internal sealed class DsaKey : PrivateKeyFactory {
		public DsaKey(string data) : base("DSA") {}

		public override KeySigner CreateSigner(IKeyPair parameters) {
			return new DsaPublicKey((EC)parameters);
		}

		public override KeyVerifier CreateVerifier(IKeyPair parameters) {
			return new DsaPrivateKey((EC)parameters);
		}
	}

	internal sealed class RsaPublicKey : KeySigner {
		private KeyParameter modulus, exponent;
		public RsaPublicKey(KeyParameter modulus, KeyParameter exponent) { this.modulus = modulus; this.exponent = exponent; }
		// RSAPublicKey
		public byte[] NH() {
			return KeyParameter.Sequence(false, modulus, exponent);
		}
	}

	internal sealed class RsaPrivateKey : KeyVerifier {
		private ExtendedKeyComponents k;
		public RsaPrivateKey(ExtendedKeyComponents k) { this.k = k; }
		// RSAPrivateKey: version, n, e, d, p, q, dp, dq, qinv
		public byte[] NH() {
			return KeyParameter.Sequence(true, Parts());
		}
		private KeyParameter[] Parts() {
			IKeyPair pair = k;
			return new KeyParameter[] { pair.IC(), k.IC(), pair.Ix(), k.Ix(), k.GetComponentFour(), k.GetComponentFive(), k.GetComponentSix(), k.GetComponentSeven() };
		}
		public AsymmetricAlgorithm ToAlgorithm() {
			KeyParameter[] p = Parts();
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
		private EC k;
		public DsaPublicKey(EC k) { this.k = k; }
		// y, p, q, g
		public byte[] NH() {
			return KeyParameter.Sequence(false, k.y, k.p, k.q, k.g);
		}
	}

	internal sealed class DsaPrivateKey : KeyVerifier {
		private EC k;
		public DsaPrivateKey(EC k) { this.k = k; }
		// version, p, q, g, y, x
		public byte[] NH() {
			return KeyParameter.Sequence(true, k.p, k.q, k.g, k.y, k.x);
		}
		public AsymmetricAlgorithm ToAlgorithm() {
			DSAParameters d = new DSAParameters { P = k.p.Unsigned(0), Q = k.q.Unsigned(20), G = k.g.Unsigned(0), Y = k.y.Unsigned(0), X = k.x.Unsigned(20) };
			d.G = k.g.Unsigned(d.P.Length);
			d.Y = k.y.Unsigned(d.P.Length);
			DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();
			dsa.ImportParameters(d);
			return dsa;
		}
	}

	// A key loaded by a store: Iu() 1 RSA, 2 DSA; IQ() the public key; Id() the private key, or null.
	internal abstract class CertificateKey {
		protected int type;
		protected KeySigner publicKey;
		protected KeyVerifier privateKey;
		public int Iu() { return type; }
		public KeySigner IQ() { return publicKey; }
		public KeyVerifier Id() { return privateKey; }

		protected void Rsa(KeyParameter n, KeyParameter e, KeyParameter d, KeyParameter p, KeyParameter q, KeyParameter dp, KeyParameter dq, KeyParameter qinv) {
			type = 1;
			PrivateKeyFactory factory = PrivateKeyFactory.CreateFromAlgorithm("RSA");
			publicKey = factory.CreateSigner(new KeyPair(n, e));
			if (d != null)
				privateKey = factory.CreateVerifier(new ExtendedKeyComponents(n, e, d, p, q, dp, dq, qinv));
		}

		protected void Dsa(EC k) {
			type = 2;
			PrivateKeyFactory factory = PrivateKeyFactory.CreateFromAlgorithm("DSA");
			publicKey = factory.CreateSigner(k);
			if (k.x != null)
				privateKey = factory.CreateVerifier(k);
		}

		protected static KeyParameter[] Integers(byte[] der) {
			try {
				ASN1 sequence = new ASN1(der);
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
				EC k = new EC(new KeyParameter(d.Y), new KeyParameter(d.P), new KeyParameter(d.Q), new KeyParameter(d.G));
				k.x = new KeyParameter(d.X);
				Dsa(k);
			}
		}
	}

	// the private key of a store held by .NET (PFX, the user's store)
	internal sealed class StoredKey : CertificateKey {
		public StoredKey(AsymmetricAlgorithm key) { From(key); }
	}

	// RSA private key (RSAPrivateKey)
	internal sealed class GF : CertificateKey {
		public GF(byte[] der, string provider) {
			KeyParameter[] v = Integers(der);
			Rsa(v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8]);
		}
	}

	// RSA public key (RSAPublicKey)
	internal sealed class GN : CertificateKey {
		public GN(byte[] der, string provider) {
			KeyParameter[] v = Integers(der);
			Rsa(v[0], v[1], null, null, null, null, null, null);
		}
	}

	// DSA private key: version, p, q, g, y, x
	internal sealed class GT : CertificateKey {
		public GT(byte[] der, string provider) {
			KeyParameter[] v = Integers(der);
			EC k = new EC(v[4], v[1], v[2], v[3]);
			k.x = v[5];
			Dsa(k);
		}
	}

	// DSA public key: y, p, q, g
	internal sealed class GE : CertificateKey {
		public GE(byte[] der, string provider) {
			KeyParameter[] v = Integers(der);
			Dsa(new EC(v[0], v[1], v[2], v[3]));
		}
	}

	// SSH RSA public key: e, n after the algorithm name
	internal sealed class GC : CertificateKey {
		public GC(IE blob, string provider) {
			KeyParameter e = new KeyParameter(blob.W()), n = new KeyParameter(blob.W());
			Rsa(n, e, null, null, null, null, null, null);
		}
	}

	// SSH DSA public key: p, q, g, y after the algorithm name
	internal sealed class Ga : CertificateKey {
		public Ga(IE blob, string provider) {
			KeyParameter p = new KeyParameter(blob.W()), q = new KeyParameter(blob.W()), g = new KeyParameter(blob.W());
			Dsa(new EC(new KeyParameter(blob.W()), p, q, g));
		}
	}

	// SSH2 (ssh.com) RSA private key body: e, d, n, u, p, q
	internal sealed class GI : CertificateKey {
		public GI(byte[] body, string provider) {
			IE blob = new IE(body);
			blob.o();
			KeyParameter e = blob.Bits(), d = blob.Bits(), n = blob.Bits(), u = blob.Bits(), p = blob.Bits(), q = blob.Bits();
			BigInteger bd = Big(d);
			Rsa(n, e, d, p, q, Of(bd % (Big(p) - 1)), Of(bd % (Big(q) - 1)), u);
		}
		private static BigInteger Big(KeyParameter k) {
			byte[] b = k.Unsigned(0);
			Array.Reverse(b);
			Array.Resize(ref b, b.Length + 1);
			return new BigInteger(b);
		}
		private static KeyParameter Of(BigInteger v) {
			byte[] b = v.ToByteArray();
			Array.Reverse(b);
			return new KeyParameter(b);
		}
	}

	// SSH2 (ssh.com) DSA private key body: 0, p, g, q, y, x
	internal sealed class GG : CertificateKey {
		public GG(byte[] body, string provider) {
			IE blob = new IE(body);
			blob.o();
			blob.o();
			KeyParameter p = blob.Bits(), g = blob.Bits(), q = blob.Bits();
			EC k = new EC(blob.Bits(), p, q, g);
			k.x = blob.Bits();
			Dsa(k);
		}
	}

	// Reads an SSH blob: o() a uint32, H() a string, W() a byte string.
	internal sealed class IE {
		private byte[] data;
		private int at;
		public IE(byte[] data) { this.data = data; }

		public int o() {
			if (at + 4 > data.Length) throw new CertException(271, "Truncated SSH data.");
			int v = (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
			at += 4;
			return v;
		}

		public byte[] W() {
			int n = o();
			if (n < 0 || at + n > data.Length) throw new CertException(271, "Truncated SSH data.");
			byte[] b = CertUtil.SubArray(data, at, n);
			at += n;
			return b;
		}

		public string H() {
			return CertUtil.GetLatin1String(W());
		}

		// an ssh.com multiple-precision integer: its bit count, then its bytes
		internal KeyParameter Bits() {
			int bytes = (o() + 7) / 8;
			if (at + bytes > data.Length) throw new CertException(271, "Truncated SSH data.");
			byte[] b = CertUtil.SubArray(data, at, bytes);
			at += bytes;
			return new KeyParameter(b);
		}
	}
}
