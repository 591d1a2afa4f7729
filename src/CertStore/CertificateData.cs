using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CertStore
{
  /// <summary>A certificate, held as an X509Certificate2 (with its private key when it came with one).</summary>
  internal class CertificateData
  {
    private X509Certificate2 certificate;

    public CertificateData(byte[] encoded)
    {
      certificate = new X509Certificate2(encoded);
    }

    // from a store of CertStoreTypes (a file name or a blob), with its password: the certificate whose subject is
    // the given one, else the first that contains it ("*" takes the first); with its private key where the store holds one
    public CertificateData(int storeType, byte[] store, string password, string subject)
    {
      X509Certificate2Collection found = new X509Certificate2Collection();
      try
      {
        if (storeType == 2)
          found.Import(CertUtil.Fx(store), password, X509KeyStorageFlags.Exportable);
        else if (storeType == 3)
          found.Import(store, password, X509KeyStorageFlags.Exportable);
        else
          throw new CertException(271, "Store type not supported.");
      }
      catch (CryptographicException ex)
      {
        throw new CertException(ex, 271, "Cannot open certificate store: " + ex.Message);
      }
      foreach (X509Certificate2 c in found)
        if (subject == "*" || CertUtil.W(c.Subject, subject) || certificate == null && c.Subject.ToLower().IndexOf(subject.ToLower()) >= 0)
        {
          certificate = c;
          if (subject == "*" || CertUtil.W(c.Subject, subject))
            break;
        }
      if (certificate == null)
        throw new CertException(272, "Cannot find specified certificate.");
    }

    // encoded
    public byte[] Io()
    {
      return certificate.RawData;
    }

    public X509Certificate2 ToX509()
    {
      return certificate;
    }
  }
}
