using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

// **** Start Docs setup ****
namespace nsoftware.InSP {
///<summary>Exception thrown by the InSP.Splist class.</summary>
  [Serializable()]
    public class InSPSplistException : InSPException {
  public InSPSplistException() : base() {}
  public InSPSplistException(string msg) : base(msg) {}
  public InSPSplistException(string msg, System.Exception e) : base(msg, e) {}
  protected InSPSplistException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  /// <summary>
  /// Adds only the serialization permission demand; the base writes all the data.
  /// </summary>
  [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
  public override void GetObjectData(SerializationInfo info, StreamingContext context)
  {
    base.GetObjectData(info, context);
  }

  /// <summary>
  /// Wraps an engine error; the message comes from it and it becomes InnerException.
  /// </summary>
  internal InSPSplistException(CertStore.CertException e) : base(e){}
}
// **** End Docs setup ****
}
