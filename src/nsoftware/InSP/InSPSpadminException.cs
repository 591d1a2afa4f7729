/*
 * Exception type for the Spadmin class, deriving from InSPException. Its constructors, including
 * the serialization one, and GetObjectData forward to the base unchanged. An internal constructor
 * wraps a CertStore CertException.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

// **** Start Docs setup ****
namespace nsoftware.InSP {
///<summary>Exception thrown by the InSP.Spadmin class.</summary>
  [Serializable()]
    public class InSPSpadminException : InSPException {
  public InSPSpadminException() : base() {}
  public InSPSpadminException(string msg) : base(msg) {}
  public InSPSpadminException(string msg, System.Exception e) : base(msg, e) {}
  protected InSPSpadminException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
  public override void GetObjectData(SerializationInfo info, StreamingContext context)
  {
    base.GetObjectData(info, context);
  }

  internal InSPSpadminException(CertStore.CertException e) : base(e){}
}
// **** End Docs setup ****
}
