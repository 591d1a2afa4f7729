namespace nsoftware.InSP {
using CertStore;
using System;

// **** Start Docs setup ****
///<summary>EventArgs subclass for an event in the InSP.Spadmin class. See the Spadmin <see cref="InSP.Spadmin.ErrorReceived">ErrorReceived</see> event for more details.
///</summary>
public class SpadminErrorEventArgs : EventArgs
{
  ///<summary>The error code.
  ///</summary>
  public int ErrorCode {
    get { return _ErrorCode; }
  }

  ///<summary>The text describing the error.
  ///</summary>
  public string Description {
    get { return _Description; }
  }

// **** End Docs setup ****
  internal string Charset = null;
  internal int _ErrorCode = 0;
  internal string _Description = null;

  public SpadminErrorEventArgs()
  {
  }
}

}
