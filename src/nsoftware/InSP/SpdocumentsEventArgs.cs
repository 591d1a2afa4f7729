using System;
using CertStore;

namespace nsoftware.InSP {

/// <summary>
/// Fields are filled internally before the event is raised; handlers only read them.
/// </summary>
public class SpdocumentsConnectedEventArgs : EventArgs
{
  /// <summary>
  /// Used only to decode byte fields into text; null is handed to TextCodec as is.
  /// </summary>
  internal String Charset = null;
  
  public int StatusCode
  {
    get
    {
      return _StatusCode;
    }
  }
  internal int _StatusCode;
  public String Description
  {
    get
    {
      return _Description;
    }
  }
  internal String _Description;
}

public class SpdocumentsDisconnectedEventArgs : EventArgs
{
  internal String Charset = null;
  
  public int StatusCode
  {
    get
    {
      return _StatusCode;
    }
  }
  internal int _StatusCode;
  public String Description
  {
    get
    {
      return _Description;
    }
  }
  internal String _Description;
}

public class SpdocumentsDocumentEventArgs : EventArgs
{
  internal String Charset = null;
  
  public String FileName
  {
    get
    {
      return _FileName;
    }
  }
  internal String _FileName;
  public String FileReference
  {
    get
    {
      return _FileReference;
    }
  }
  internal String _FileReference;
  public String Created
  {
    get
    {
      return _Created;
    }
  }
  internal String _Created;
  public String Modified
  {
    get
    {
      return _Modified;
    }
  }
  internal String _Modified;
  public String Author
  {
    get
    {
      return _Author;
    }
  }
  internal String _Author;
  public String CheckedOutBy
  {
    get
    {
      return _CheckedOutBy;
    }
  }
  internal String _CheckedOutBy;
  public String SourceControlVersion
  {
    get
    {
      return _SourceControlVersion;
    }
  }
  internal String _SourceControlVersion;
  public bool IsFolder
  {
    get
    {
      return _IsFolder;
    }
  }
  internal bool _IsFolder;
}

public class SpdocumentsEndTransferEventArgs : EventArgs
{
  internal String Charset = null;
  
  /// <summary>
  /// Passed as a raw int; no mapping to a named direction is done here.
  /// </summary>
  public int Direction
  {
    get
    {
      return _Direction;
    }
  }
  internal int _Direction;
}

public class SpdocumentsErrorEventArgs : EventArgs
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

public class SpdocumentsSSLServerAuthenticationEventArgs : EventArgs
{
  internal String Charset = null;
  
  /// <summary>
  /// The raw certificate bytes; the getter returns the stored array itself, not a copy.
  /// </summary>
  public byte[] CertEncodedB
  {
    get
    {
      return _CertEncodedB;
    }
  }
  internal byte[] _CertEncodedB;
  public String CertEncoded
  {
    get
    {
      // Decoded again on every read using Charset.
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
  /// The only writable member; a handler sets it to decide whether the server certificate is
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

public class SpdocumentsSSLStatusEventArgs : EventArgs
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

public class SpdocumentsStartTransferEventArgs : EventArgs
{
  internal String Charset = null;
  
  public int Direction
  {
    get
    {
      return _Direction;
    }
  }
  internal int _Direction;
}

public class SpdocumentsTransferEventArgs : EventArgs
{
  internal String Charset = null;
  
  public int Direction
  {
    get
    {
      return _Direction;
    }
  }
  internal int _Direction;
  public long BytesTransferred
  {
    get
    {
      return _BytesTransferred;
    }
  }
  internal long _BytesTransferred;
  /// <summary>
  /// Given as an int exactly as filled in; no range is enforced here.
  /// </summary>
  public int PercentDone
  {
    get
    {
      return _PercentDone;
    }
  }
  internal int _PercentDone;
  /// <summary>
  /// The raw bytes of this transfer step; Text decodes them on each read.
  /// </summary>
  public byte[] TextB
  {
    get
    {
      return _TextB;
    }
  }
  internal byte[] _TextB;
  public String Text
  {
    get
    {
      // Decoded from TextB on every read; a null Charset is passed to TextCodec unchanged.
      return TextCodec.Decode(TextB, Charset);
    }
  }
}

public class SpdocumentsVersionEventArgs : EventArgs
{
  internal String Charset = null;
  
  public String Comments
  {
    get
    {
      return _Comments;
    }
  }
  internal String _Comments;
  public String CreatedBy
  {
    get
    {
      return _CreatedBy;
    }
  }
  internal String _CreatedBy;
  public String Date
  {
    get
    {
      return _Date;
    }
  }
  internal String _Date;
  /// <summary>
  /// A long, so sizes beyond the int range are kept.
  /// </summary>
  public long Size
  {
    get
    {
      return _Size;
    }
  }
  internal long _Size;
  public String URL
  {
    get
    {
      return _URL;
    }
  }
  internal String _URL;
  public String Version
  {
    get
    {
      return _Version;
    }
  }
  internal String _Version;
}
}
