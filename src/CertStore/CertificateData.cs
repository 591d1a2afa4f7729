using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CertStore
{
  /// <summary>
  /// A certificate: its encoding and ASN.1 tree (V), or a public key a store held; with its private key when
  /// the store had one.
  /// </summary>
  internal class CertificateData
  {
    // the key algorithm names
    public static string RsaAlgorithm = "RSA";
    public static string DsaAlgorithm = "DSA";

    public X509Tree Tree;
    private byte[] encoded = IConfigSource.EmptyBytes;
    private X509Certificate2 certificate;
    private string subject = IConfigSource.Empty, issuer = IConfigSource.Empty, thumbprint = IConfigSource.Empty, friendlyName = IConfigSource.Empty;
    private KeyVerifier privateKey;

    public CertificateData()
    {
    }

    // DER or PEM
    public CertificateData(byte[] encoded)
    {
      LoadDer(PbeEngine.DecodePem(encoded));
    }

    /// <summary>
    /// From a store of a CertStoreTypes type (a file name or a blob) opened with its password, as CertStoreReader
    /// chooses the store: the certificate (or key) the subject names, "*" for the first.
    /// </summary>
    public CertificateData(int storeType, byte[] store, string password, string subject)
    {
      CertStoreReader reader = new CertStoreReader(null, null);
      reader.SetStoreType(storeType);
      reader.SetData(store);
      reader.SetStoreName(password);
      ISessionClient opened = reader.CreateStore();
      try
      {
        CertificateBag bag = opened.FindCertificateByKey(subject, null);
        try
        {
          LoadDer(bag.GetPayload());
        }
        catch (CertException)
        {
          encoded = bag.GetPayload();
        }
        this.subject = bag.GetSubject();
        issuer = bag.Issuer();
        thumbprint = bag.Sha1();
        friendlyName = bag.FriendlyName();
        privateKey = opened.GetPrivateKey(subject, password);
      }
      finally
      {
        opened.Close();
      }
    }

    // decode a DER certificate
    public void LoadDer(byte[] der)
    {
      try
      {
        Tree = new X509Tree(new Mono.Security.ASN1(der));
      }
      catch (Exception ex)
      {
        throw new CertException(ex, 271, "Invalid certificate.");
      }
      encoded = der;
      certificate = new X509Certificate2(der);
      // formed as the stores form them, so a subject read here finds the certificate in a store
      subject = CertificateStoreBase.GetSubjectName(this);
      issuer = CertificateStoreBase.GetIssuerName(this);
      thumbprint = PbeEngine.Fingerprint("SHA1", der);
    }

    // encoded
    public byte[] GetEncoded()
    {
      return encoded;
    }

    public byte[] GetRawData()
    {
      return encoded;
    }

    // subject, issuer, thumbprint, friendly name
    public string GetSubject() { return subject; }
    public string GetIssuer() { return issuer; }
    public string GetThumbprint() { return thumbprint; }
    public string GetFriendlyName() { return friendlyName; }

    // the chain: this certificate
    public CertificateData[] GetChain()
    {
      return new CertificateData[] { this };
    }

    public ObjectList GetChainList()
    {
      ObjectList list = new ObjectList();
      list.Add(this);
      return list;
    }

    // native context: none off CryptoAPI
    public IntPtr GetCertContext()
    {
      return IntPtr.Zero;
    }

    // with its private key, where the store held one
    public X509Certificate2 ToX509()
    {
      if (certificate == null)
        throw new CertException(271, "Not a certificate: " + subject);
      if (privateKey != null && !certificate.HasPrivateKey)
      {
        // the certificate and its key as a PKCS#12 blob, which .NET reads with the key
        Mono.Security.X509.PKCS12 pfx = new Mono.Security.X509.PKCS12();
        pfx.Password = "key";
        pfx.AddCertificate(new Mono.Security.X509.X509Certificate(encoded));
        pfx.AddPkcs8ShroudedKeyBag(privateKey.ToAlgorithm());
        certificate = new X509Certificate2(pfx.GetBytes(), "key", X509KeyStorageFlags.Exportable);
      }
      return certificate;
    }
  }
}
