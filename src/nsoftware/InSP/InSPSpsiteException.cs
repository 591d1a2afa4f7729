using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

// **** Start Docs setup ****
namespace nsoftware.InSP {
///<summary>Exception thrown by the InSP.Spsite class.</summary>
  [Serializable()]
    public class InSPSpsiteException : InSPException {
  public InSPSpsiteException() : base() {}
  public InSPSpsiteException(string msg) : base(msg) {}
  public InSPSpsiteException(string msg, System.Exception e) : base(msg, e) {}
  protected InSPSpsiteException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  /// <summary>
  /// Present only to demand the serialization permission; the base writes the data.
  /// </summary>
  [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
  public override void GetObjectData(SerializationInfo info, StreamingContext context)
  {
    base.GetObjectData(info, context);
  }

  /// <summary>
  /// Wraps an engine error; its message is used and it becomes InnerException.
  /// </summary>
  internal InSPSpsiteException(CertStore.CertException e) : base(e){}
}
// **** End Docs setup ****
}
