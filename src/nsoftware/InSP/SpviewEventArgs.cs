using System;
using CertStore;

namespace nsoftware.InSP {

/// <summary>
/// Read-only to handlers: the internal fields are filled in inside this assembly before the event
/// is raised, and members not filled in stay null, 0 or false.
/// </summary>
public class SpviewErrorEventArgs : EventArgs
{
  internal String Charset = null;
  
  public int ErrorCode
  {
    get
    {
      return _ErrorCode;
    }
  }
  internal int _ErrorCode;
  public String Description
  {
    get
    {
      return _Description;
    }
  }
  internal String _Description;
}

public class SpviewSSLServerAuthenticationEventArgs : EventArgs
{
  internal String Charset = null;
  public byte[] CertEncodedB
  {
    get
    {
      return _CertEncodedB;
    }
  }
  /// <summary>
  /// CertEncodedB hands out this array itself, not a copy, so a handler that changes its bytes also
  /// changes what CertEncoded decodes afterwards.
  /// </summary>
  internal byte[] _CertEncodedB;
  public String CertEncoded
  {
    get
    {
      // Decoded on each read from the raw bytes using Charset; a null Charset is passed through as
      // is.
      return TextCodec.Decode(CertEncodedB, Charset);
    }
  }
  public String CertSubject
  {
    get
    {
      return _CertSubject;
    }
  }
  internal String _CertSubject;
  public String CertIssuer
  {
    get
    {
      return _CertIssuer;
    }
  }
  internal String _CertIssuer;
  public String Status
  {
    get
    {
      return _Status;
    }
  }
  internal String _Status;
  /// <summary>
  /// The only writable member; handlers set it to decide whether the server certificate is
  /// accepted.
  /// </summary>
  public bool Accept
  {
    get
    {
      return _Accept;
    }
    set
    {
      _Accept = value;
    }
  }
  internal bool _Accept;
}

public class SpviewSSLStatusEventArgs : EventArgs
{
  internal String Charset = null;
  
  public String Message
  {
    get
    {
      return _Message;
    }
  }
  internal String _Message;
}

public class SpviewViewListEventArgs : EventArgs
{
  internal String Charset = null;
  
  public String ViewId
  {
    get
    {
      return _ViewId;
    }
  }
  internal String _ViewId;
  public String ViewName
  {
    get
    {
      return _ViewName;
    }
  }
  internal String _ViewName;
  public String ViewType
  {
    get
    {
      return _ViewType;
    }
  }
  internal String _ViewType;
  public String ViewURL
  {
    get
    {
      return _ViewURL;
    }
  }
  internal String _ViewURL;
  public bool ViewIsDefault
  {
    get
    {
      return _ViewIsDefault;
    }
  }
  internal bool _ViewIsDefault;
}

}
