using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace nsoftware.InSP {
///<summary>Exception thrown by the InSP components.</summary>
  [Serializable()]
    public class InSPException : Exception {
  public InSPException() : base() {}
  public InSPException(string msg) : base(msg) {}
  public InSPException(string msg, System.Exception e) : base(msg, e) {}
  protected InSPException(SerializationInfo info, StreamingContext context) : base(info, context) { }

  /// <summary>
  /// The message comes from the engine error, which is kept as InnerException.
  /// </summary>
  internal InSPException(CertStore.CertException e) : base(e.GetErrorMessage(), e) {}
}
}
