using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

// **** Start Docs setup ****
namespace nsoftware.InSP {
///<summary>Exception thrown by the InSP.Spview class.</summary>
  [Serializable()]
    public class InSPSpviewException : InSPException {
  public InSPSpviewException() : base() {}
  public InSPSpviewException(string msg) : base(msg) {}
  public InSPSpviewException(string msg, System.Exception e) : base(msg, e) {}
  protected InSPSpviewException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  /// <summary>
  /// Only adds the serialization permission demand; all data comes from the base.
  /// </summary>
  [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
  public override void GetObjectData(SerializationInfo info, StreamingContext context)
  {
    base.GetObjectData(info, context);
  }

  /// <summary>
  /// Wraps an engine error, taking its message and keeping it as InnerException.
  /// </summary>
  internal InSPSpviewException(CertStore.CertException e) : base(e){}
}
// **** End Docs setup ****
}
