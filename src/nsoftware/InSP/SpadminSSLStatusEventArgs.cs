namespace nsoftware.InSP {
using CertStore;
using System;

// **** Start Docs setup ****
///<summary>EventArgs subclass for an event in the InSP.Spadmin class. See the Spadmin <see cref="nsoftware.InSP.Spadmin.SSLStatus">SSLStatus</see> event for more details.
///</summary>
public class SpadminSSLStatusEventArgs : EventArgs
{
  ///<summary>Copy of the Message property.
  ///
  /// <para> This is the message sent by the server.</para>
  ///</summary>
  public string Message {
    get { return _Message; }
  }

// **** End Docs setup ****
  internal string Charset = null;
  internal string _Message = null;

  public SpadminSSLStatusEventArgs()
  {
  }
}

}
