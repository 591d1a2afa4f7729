// Stand-in for a SharePoint server, used for tests and examples: checks the credentials of each request
// (Basic and Digest per RFC 2617, NTLM and Negotiate carrying NTLM through Mono.Security's messages).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Security.Protocol.Ntlm;

namespace SharePointStandIn {
	internal sealed class Authenticator {
		private const string Realm = "stand-in";
		private static readonly Regex DigestParam = new Regex("(\\w+)\\s*=\\s*(?:\"((?:[^\"\\\\]|\\\\.)*)\"|([^\\s,]*))");
		private readonly string fullUser, user, domain, password, opaque;
		private readonly object sync = new object();
		private readonly RandomNumberGenerator random = RandomNumberGenerator.Create();
		private readonly HashSet<string> nonces = new HashSet<string>();
		private readonly Dictionary<string, Type2Message> challenges = new Dictionary<string, Type2Message>();
		private readonly HashSet<string> ntlmConnections = new HashSet<string>();

		public Authenticator(string user, string password) {
			int slash = user.IndexOf('\\');
			this.fullUser = user;
			this.domain = slash < 0 ? "" : user.Substring(0, slash);
			this.user = user.Substring(slash + 1);
			this.password = password;
			this.opaque = Hex(RandomBytes(16));
		}

		/// <summary>Returns null when the request may go on, else the WWW-Authenticate values for a 401 answer.</summary>
		public string[] Check(HttpListenerRequest request, AuthMode mode) {
			string header = (request.Headers["Authorization"] ?? "").Trim();
			int space = header.IndexOf(' ');
			string scheme = space < 0 ? header : header.Substring(0, space);
			string token = space < 0 ? "" : header.Substring(space + 1).Trim();
			switch (mode) {
				case AuthMode.None:
					return null;
				case AuthMode.Basic:
					return Same(scheme, "Basic") && CheckBasic(token) ? null : new string[] { "Basic realm=\"" + Realm + "\"" };
				case AuthMode.Digest:
					return Same(scheme, "Digest") && CheckDigest(token, request) ? null : new string[] { DigestChallenge() };
				default:
					return CheckNtlm(scheme, token, request.RemoteEndPoint.ToString(), mode);
			}
		}

		/// <summary>Forgets the connections that NTLM authenticated and the challenges sent.</summary>
		public void Reset() {
			lock (sync) {
				challenges.Clear();
				ntlmConnections.Clear();
			}
		}

		private bool CheckBasic(string token) {
			try {
				string pair = Encoding.UTF8.GetString(Convert.FromBase64String(token));
				int colon = pair.IndexOf(':');
				return colon >= 0 && Same(pair.Substring(0, colon), fullUser) && pair.Substring(colon + 1) == password;
			} catch (FormatException) {
				return false;
			}
		}

		private string DigestChallenge() {
			string nonce = Hex(RandomBytes(16));
			lock (sync) {
				if (nonces.Count > 1000) {
					nonces.Clear();
				}
				nonces.Add(nonce);
			}
			return "Digest realm=\"" + Realm + "\", qop=\"auth\", nonce=\"" + nonce + "\", algorithm=MD5, opaque=\"" + opaque + "\"";
		}

		private bool CheckDigest(string token, HttpListenerRequest request) {
			Dictionary<string, string> p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (Match m in DigestParam.Matches(token)) {
				p[m.Groups[1].Value] = m.Groups[2].Success ? Regex.Replace(m.Groups[2].Value, "\\\\(.)", "$1") : m.Groups[3].Value;
			}
			string name = Param(p, "username"), nonce = Param(p, "nonce"), uri = Param(p, "uri"), qop = Param(p, "qop");
			string algorithm = Param(p, "algorithm");
			lock (sync) {
				if (!nonces.Contains(nonce)) {
					return false;
				}
			}
			if (!Same(name, fullUser) || Param(p, "realm") != Realm || uri != request.RawUrl || (algorithm.Length > 0 && !Same(algorithm, "MD5"))) {
				return false;
			}
			string ha1 = Md5Hex(name + ":" + Realm + ":" + password);
			string ha2 = Md5Hex(request.HttpMethod + ":" + uri);
			string expected;
			if (qop.Length == 0) {
				expected = Md5Hex(ha1 + ":" + nonce + ":" + ha2);
			} else if (qop == "auth") {
				expected = Md5Hex(ha1 + ":" + nonce + ":" + Param(p, "nc") + ":" + Param(p, "cnonce") + ":auth:" + ha2);
			} else {
				return false;
			}
			return expected == Param(p, "response").ToLowerInvariant();
		}

		// NTLM is bound to the connection: the Type2 challenge waits for its Type3 on the same client end
		// point, and once a Type3 is good the rest of the connection's requests need no header.
		private string[] CheckNtlm(string scheme, string token, string connection, AuthMode mode) {
			string[] bare = mode == AuthMode.Ntlm ? new string[] { "NTLM" } : new string[] { "Negotiate", "NTLM" };
			bool known = Same(scheme, "NTLM") || (mode == AuthMode.Negotiate && Same(scheme, "Negotiate"));
			lock (sync) {
				if (!known) {
					return scheme.Length == 0 && ntlmConnections.Contains(connection) ? null : bare;
				}
				ntlmConnections.Remove(connection);
				try {
					byte[] message = Convert.FromBase64String(token);
					int type = Encoding.ASCII.GetString(message, 0, 8) == "NTLMSSP\0" ? BitConverter.ToInt32(message, 8) : 0;
					Type2Message sent;
					if (type == 1) {
						Type1Message type1 = new Type1Message(message);
						Type2Message type2 = new Type2Message();
						type2.Nonce = RandomBytes(8);
						type2.Flags = ((type1.Flags & NtlmFlags.NegotiateUnicode) != 0 ? NtlmFlags.NegotiateUnicode : NtlmFlags.NegotiateOem)
							| NtlmFlags.RequestTarget | NtlmFlags.NegotiateNtlm | NtlmFlags.NegotiateAlwaysSign | (type1.Flags & NtlmFlags.NegotiateNtlm2Key);
						challenges[connection] = type2;
						return new string[] { scheme + " " + Convert.ToBase64String(Type2Bytes(type2)) };
					} else if (type == 3 && challenges.TryGetValue(connection, out sent) && challenges.Remove(connection) && VerifyNtlm(sent, new Type3Message(message))) {
						ntlmConnections.Add(connection);
						return null;
					}
				} catch (Exception) {
					// a token that is not base64 or not a well-formed message is refused like a wrong one
				}
				return bare;
			}
		}

		private bool VerifyNtlm(Type2Message sent, Type3Message type3) {
			if (!Same(type3.Username, user) || (domain.Length > 0 && !Same(type3.Domain, domain))) {
				return false;
			}
			byte[] nt = type3.NT;
			if (nt == null || nt.Length < 24) {
				return false;
			}
			if (nt.Length > 24) {
				// NTLMv2: HMAC-MD5 over the server challenge and the client's blob, keyed by NTOWFv2.
				byte[] ntHash = Mono.Security.Cryptography.MD4.Create().ComputeHash(Encoding.Unicode.GetBytes(password));
				byte[] key = new HMACMD5(ntHash).ComputeHash(Encoding.Unicode.GetBytes(type3.Username.ToUpperInvariant() + type3.Domain));
				byte[] proof = new HMACMD5(key).ComputeHash(sent.Nonce.Concat(nt.Skip(16)).ToArray());
				return proof.SequenceEqual(nt.Take(16));
			}
			// NTLMv1, or NTLM2 session security when the LM field holds the client nonce and zeros.
			byte[] challenge = sent.Nonce;
			byte[] lm = type3.LM;
			if ((sent.Flags & NtlmFlags.NegotiateNtlm2Key) != 0 && lm != null && lm.Length == 24 && lm.Skip(8).All(b => b == 0)) {
				challenge = MD5.Create().ComputeHash(sent.Nonce.Concat(lm.Take(8)).ToArray()).Take(8).ToArray();
			}
			Type2Message plain = new Type2Message();
			plain.Flags = NtlmFlags.NegotiateNtlm | NtlmFlags.NegotiateUnicode;
			plain.Nonce = challenge;
			byte[] lmExpected, ntExpected;
			ChallengeResponse2.Compute(plain, NtlmAuthLevel.NTLM_only, type3.Username, password, type3.Domain, out lmExpected, out ntExpected);
			return ntExpected.SequenceEqual(nt);
		}

		// The Type2 message as real servers send it, with the target name and the target information (AV pairs)
		// that NTLMv2 clients need; Mono.Security's Type2Message writes neither.
		private static byte[] Type2Bytes(Type2Message type2) {
			byte[] av = Encoding.Unicode.GetBytes("STANDIN");
			byte[] name = (type2.Flags & NtlmFlags.NegotiateUnicode) != 0 ? av : Encoding.ASCII.GetBytes("STANDIN");
			MemoryStream bytes = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(bytes);
			writer.Write(Encoding.ASCII.GetBytes("NTLMSSP\0"));
			writer.Write(2);
			writer.Write((short)name.Length);
			writer.Write((short)name.Length);
			writer.Write(48);
			writer.Write((int)type2.Flags | 0x10000 | 0x800000); // target type domain, target info present
			writer.Write(type2.Nonce);
			writer.Write(0L);
			writer.Write((short)(2 * av.Length + 12));
			writer.Write((short)(2 * av.Length + 12));
			writer.Write(48 + name.Length);
			writer.Write(name);
			foreach (short avId in new short[] { 2, 1 }) { // NetBIOS domain name, NetBIOS computer name
				writer.Write(avId);
				writer.Write((short)av.Length);
				writer.Write(av);
			}
			writer.Write(0); // end of the list
			return bytes.ToArray();
		}

		private byte[] RandomBytes(int count) {
			byte[] bytes = new byte[count];
			lock (random) random.GetBytes(bytes);
			return bytes;
		}

		private static string Param(Dictionary<string, string> p, string name) {
			string value;
			return p.TryGetValue(name, out value) ? value : "";
		}

		private static bool Same(string a, string b) {
			return string.Equals(a ?? "", b, StringComparison.OrdinalIgnoreCase);
		}

		private static string Md5Hex(string text) {
			return Hex(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text)));
		}

		private static string Hex(byte[] bytes) {
			return string.Concat(bytes.Select(b => b.ToString("x2")));
		}
	}
}
