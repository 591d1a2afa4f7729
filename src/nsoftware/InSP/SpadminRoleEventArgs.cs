namespace nsoftware.InSP {
using CertStore;
using System;

// **** Start Docs setup ****
///<summary>EventArgs subclass for an event in the InSP.Spadmin class. See the Spadmin <see cref="InSP.Spadmin.RoleFound">RoleFound</see> event for more details.
///</summary>
public class SpadminRoleEventArgs : EventArgs
{
  ///<summary>Copy of the Role.Description property.
  ///
  /// <para> A description of the role.</para>
  ///</summary>
  public string Description {
    get { return _Description; }
  }

  ///<summary>Copy of the Role.Hidden property.
  ///
  /// <para> Indicates whether the role is hidden from the list of assignable roles in the SharePoint UI.</para>
  ///</summary>
  public bool Hidden {
    get { return _Hidden; }
  }

  ///<summary>Copy of the Role.Id property.
  ///
  /// <para> The ID of the role.</para>
  ///</summary>
  public string Id {
    get { return _Id; }
  }

  ///<summary>Copy of the Role.Name property.
  ///
  /// <para> The name of the role.</para>
  ///</summary>
  public string Name {
    get { return _Name; }
  }

  ///<summary>Copy of the Role.Permissions property.
  ///
  /// <para> The permissions for the role that will be assigned to users or groups affiliated with the role.</para>
  ///</summary>
  public long Permissions {
    get { return _Permissions; }
  }

  ///<summary>Copy of the Role.RoleType property.
  ///
  /// <para> The type of role.</para>
  ///</summary>
  public string RoleType {
    get { return _RoleType; }
  }

// **** End Docs setup ****
  internal string Charset = null;
  internal string _Description = null;
  internal bool _Hidden = false;
  internal string _Id = null;
  internal string _Name = null;
  internal long _Permissions = 0;
  internal string _RoleType = null;

  public SpadminRoleEventArgs()
  {
  }
}

}
