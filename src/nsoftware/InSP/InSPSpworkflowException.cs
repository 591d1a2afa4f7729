using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

// **** Start Docs setup ****
namespace nsoftware.InSP {
///<summary>Exception thrown by the InSP.Spworkflow class.</summary>
  [Serializable()]
    public class InSPSpworkflowException : InSPException {
  public InSPSpworkflowException() : base() {}
  public InSPSpworkflowException(string msg) : base(msg) {}
  public InSPSpworkflowException(string msg, System.Exception e) : base(msg, e) {}
  protected InSPSpworkflowException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  /// <summary>
  /// Overridden only to demand the serialization permission; the base writes the data.
  /// </summary>
  [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
  public override void GetObjectData(SerializationInfo info, StreamingContext context)
  {
    base.GetObjectData(info, context);
  }

  /// <summary>
  /// Wraps an engine error; the base takes its message and keeps it as InnerException.
  /// </summary>
  internal InSPSpworkflowException(CertStore.CertException e) : base(e){}
}
// **** End Docs setup ****
}
