using System;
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
