using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

// **** Start Docs setup ****
namespace nsoftware.InSP {
///<summary>Exception thrown by the InSP.Spsearch class.</summary>
  [Serializable()]
    public class InSPSpsearchException : InSPException {
  public InSPSpsearchException() : base() {}
  public InSPSpsearchException(string msg) : base(msg) {}
  public InSPSpsearchException(string msg, System.Exception e) : base(msg, e) {}
  protected InSPSpsearchException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  /// <summary>
  /// Only the serialization permission demand is added; the base writes the data.
  /// </summary>
  [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
  public override void GetObjectData(SerializationInfo info, StreamingContext context)
  {
    base.GetObjectData(info, context);
  }

  /// <summary>
  /// Wraps an engine error, keeping it as InnerException and taking its message.
  /// </summary>
  internal InSPSpsearchException(CertStore.CertException e) : base(e){}
}
// **** End Docs setup ****
}
