using System;

namespace CertStore {
	// The certificate and key interfaces, moved from Interfaces.cs: they build with the certificate side.
	internal interface ITransportProvider {
		IAuthorizationProvider GetAuthorizationProvider();
	}

	/// <summary>
	/// The X/Y and P/Q/G accessors form a key-pair contract. The signing side exposes X, the
	/// verifying side exposes Y, and both share the parameters from the authorization provider.
	/// </summary>
	internal interface IStreamTransport : ITransportProvider, KeySigner, IByteSource {
		KeyParameter GetX();
	}

	internal interface IStreamTransportAsync : ITransportProvider, KeyVerifier, IByteSource {
		KeyParameter GetY();
	}

	internal interface IAuthorizationProvider {
		KeyParameter GetP();
		KeyParameter GetQ();
		KeyParameter GetG();
	}

	internal interface ISessionClient {
		/// <summary>
		/// AddCertificate and AddWithKey take the same arguments. The serial number is a string and
		/// validity is given in days.
		/// </summary>
		void AddCertificate(string subject, int keyType, int keyLength, CertificateData issuer, CertificateBag bag, ObjectList extensions, string algorithm, int validityDays, string serialNumber);
		void ExportTo(CertStoreReader reader);
		void Remove(string name);
		CertificateBag FindCertificateByKey(string store, byte[] key);
		CertificateBag FindCertificate(string store, string subject);
		void Update(string name, string value);
		CertificateData[] GetCertificateChain(string name);
		IntPtr GetHandle();
		int GetPrivateKeyType();
		string ExportPrivateKey(string name, string password);
		bool HasPrivateKey(string name);
		string GetStoreName(string name);
		KeyVerifier GetPrivateKey(string name, string password);
		string ExportPublicKey(string name, byte[] key);
		KeySigner FindPublicKey(string name, byte[] key);
		void Import(string path, string password, string subject, int flags);
		void ImportBlob(byte[] data, string password, string subject, int flags);
		void AddWithKey(string subject, int keyType, int keyLength, CertificateData issuer, CertificateBag bag, ObjectList extensions, string algorithm, int validityDays, string serialNumber);
		/// <summary>
		/// StoreType is one of the CertStoreTypes values as an int. The store is raw bytes whose
		/// meaning depends on that type, such as a path or a blob.
		/// </summary>
		void Open(int storeType, byte[] store, string password);
		void Close();
		void SetHandle(IntPtr handle);
		/// <summary>
		/// The length is a long separate from data.Length, so callers may sign a prefix. The
		/// algorithm is an int code.
		/// </summary>
		string SignData(byte[] data, long length, int algorithm);
	}

	internal interface IAuthorizedStream : KeyVerifier, IByteSource, IAuthorizationSource {
		KeyParameter GetPublicExponent();
	}

	internal interface IAuthorizationSource {
		KeyParameter GetModulus();
	}

	internal interface IByteSource {
		byte[] GetEncoded();
	}

	internal interface IFullStream : IAuthorizedStream, KeyVerifier, IByteSource, IAuthorizationSource {
		KeyParameter GetPrivateExponent();
		KeyParameter GetPrimeP();
		KeyParameter GetPrimeQ();
		KeyParameter GetExponentP();
		KeyParameter GetExponentQ();
		KeyParameter GetCoefficient();
	}

	internal interface IAuthorizedSource : KeySigner, IByteSource, IAuthorizationSource {
		KeyParameter GetPrivateExponent();
	}
}
