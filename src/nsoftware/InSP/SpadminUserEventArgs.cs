namespace nsoftware.InSP {
using CertStore;
using System;

// **** Start Docs setup ****
///<summary>EventArgs subclass for an event in the InSP.Spadmin class. See the Spadmin <see cref="InSP.Spadmin.UserFound">UserFound</see> event for more details.
///</summary>
public class SpadminUserEventArgs : EventArgs
{
  ///<summary>Copy of the User.Email property.
  ///
  /// <para> The email address.</para>
  ///</summary>
  public string Email {
    get { return _Email; }
  }

  ///<summary>Copy of the User.Id property.
  ///
  /// <para> The ID assigned to the user. If the IsDomainGroup value is True, this is equivalent to the LoginName property.</para>
  ///</summary>
  public string Id {
    get { return _Id; }
  }

  ///<summary>Copy of the User.IsDomainGroup property.
  ///
  /// <para> Indicates whether the entity is a domain group.</para>
  ///</summary>
  public bool IsDomainGroup {
    get { return _IsDomainGroup; }
  }

  ///<summary>Copy of the User.IsSiteAdmin property.
  ///
  /// <para> Indicates whether the user is a site administrator.</para>
  ///</summary>
  public bool IsSiteAdmin {
    get { return _IsSiteAdmin; }
  }

  ///<summary>Copy of the User.LoginName property.
  ///
  /// <para> The pre-Windows 2000 username. If IsDomainGroup is True, this is equivalent to the Id property.</para>
  ///</summary>
  public string LoginName {
    get { return _LoginName; }
  }

  ///<summary>Copy of the User.Name property.
  ///
  /// <para> The descriptive name of the user.</para>
  ///</summary>
  public string Name {
    get { return _Name; }
  }

  ///<summary>Copy of the User.Notes property.
  ///
  /// <para> Notations associated with the user.</para>
  ///</summary>
  public string Notes {
    get { return _Notes; }
  }

  ///<summary>Copy of the User.Sid property.
  ///
  /// <para> The security identifier (SID) of the user.</para>
  ///</summary>
  public string Sid {
    get { return _Sid; }
  }

// **** End Docs setup ****
  internal string Charset = null;
  internal string _Email = null;
  internal string _Id = null;
  internal bool _IsDomainGroup = false;
  internal bool _IsSiteAdmin = false;
  internal string _LoginName = null;
  internal string _Name = null;
  internal string _Notes = null;
  internal string _Sid = null;

  public SpadminUserEventArgs()
  {
  }
}

}
