using System;
using CertStore;

namespace nsoftware.InSP {

public class SpworkflowErrorEventArgs : EventArgs
{
  /// <summary>
  /// Spworkflow fills Charset from the client before raising each event; the error event that Trap
  /// builds for a handler failure leaves it null.
  /// </summary>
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

public class SpworkflowSSLServerAuthenticationEventArgs : EventArgs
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
  /// This is the byte array passed to FireSSLServerAuthentication, not a copy; CertEncodedB returns
  /// it as is, so changes to its bytes show in CertEncoded.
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

public class SpworkflowSSLStatusEventArgs : EventArgs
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

/// <summary>
/// Filled in by Spworkflow.FireWorkflow, which passes its arguments through unchanged.
/// </summary>
public class SpworkflowWorkflowEventArgs : EventArgs
{
  internal String Charset = null;
  
  public String BaseId
  {
    get
    {
      return _BaseId;
    }
  }
  internal String _BaseId;
  public String Description
  {
    get
    {
      return _Description;
    }
  }
  internal String _Description;
  public String TemplateId
  {
    get
    {
      return _TemplateId;
    }
  }
  internal String _TemplateId;
  public String InstantiationURL
  {
    get
    {
      return _InstantiationURL;
    }
  }
  internal String _InstantiationURL;
  public String Name
  {
    get
    {
      return _Name;
    }
  }
  internal String _Name;
}

}
