namespace nsoftware.InSP {
using CertStore;
using System;

// **** Start Docs setup ****
///<summary>EventArgs subclass for an event in the InSP.Spadmin class. See the Spadmin <see cref="nsoftware.InSP.Spadmin.SSLServerAuthentication">SSLServerAuthentication</see> event for more details.
///</summary>
public class SpadminSSLServerAuthenticationEventArgs : EventArgs
{
  ///<summary>Copy of the CertEncoded property (as bytes).
  ///
  /// <para> This is the base64-encoded certificate (PEM/base64 format). </para>
  ///</summary>
  public byte[] CertEncodedB {
    get { return _CertEncodedB; }
  }

  ///<summary>The certificate received from the server.
  ///
  /// <para> This is the base64-encoded certificate (PEM/base64 format). </para>
  ///</summary>
  public string CertEncoded {
    get { return TextCodec.Decode(CertEncodedB, Charset); }
  }

  ///<summary>Copy of the CertSubject property.
  ///
  /// <para> The name of the subject of the certificate.</para>
  ///</summary>
  public string CertSubject {
    get { return _CertSubject; }
  }

  ///<summary>Copy of the CertIssuer property.
  ///
  /// <para> The name of the issuer of the certificate.</para>
  ///</summary>
  public string CertIssuer {
    get { return _CertIssuer; }
  }

  ///<summary>Copy of the Status property.
  ///
  /// <para> This describes the status of the certificate.</para>
  ///</summary>
  public string Status {
    get { return _Status; }
  }

  ///<summary>Indicates whether the server is to be treated as a valid SSL Server or not.
  ///
  /// <para>The application should inspect the server's certificate and set the Accept parameter accordingly.</para>
  ///</summary>
  public bool Accept {
    get { return _Accept; }
    set { _Accept = value; }
  }

// **** End Docs setup ****
  internal string Charset = null;
  internal byte[] _CertEncodedB = null;
  internal string _CertSubject = null;
  internal string _CertIssuer = null;
  internal string _Status = null;
  internal bool _Accept = false;

  public SpadminSSLServerAuthenticationEventArgs()
  {
  }
}

}
