using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

// **** Start Docs setup ****
namespace nsoftware.InSP {
///<summary>Exception thrown by the InSP.Spdocuments class.</summary>
  [Serializable()]
    public class InSPSpdocumentsException : InSPException {
  public InSPSpdocumentsException() : base() {}
  public InSPSpdocumentsException(string msg) : base(msg) {}
  public InSPSpdocumentsException(string msg, System.Exception e) : base(msg, e) {}
  protected InSPSpdocumentsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  /// <summary>
  /// Overridden only to add the serialization permission demand; the data written is the base's.
  /// </summary>
  [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
  public override void GetObjectData(SerializationInfo info, StreamingContext context)
  {
    base.GetObjectData(info, context);
  }

  /// <summary>
  /// Wraps an engine error; the base takes its message and keeps it as InnerException.
  /// </summary>
  internal InSPSpdocumentsException(CertStore.CertException e) : base(e){}
}
// **** End Docs setup ****
}
