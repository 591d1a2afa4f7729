namespace nsoftware.InSP {
using CertStore;
using System;

// **** Start Docs setup ****
///<summary>EventArgs subclass for an event in the InSP.Spadmin class. See the Spadmin <see cref="InSP.Spadmin.GroupFound">GroupFound</see> event for more details.
///</summary>
public class SpadminGroupEventArgs : EventArgs
{
  ///<summary>Copy of the Group.Description property.
  ///
  /// <para> A description of the group.</para>
  ///</summary>
  public string Description {
    get { return _Description; }
  }

  ///<summary>Copy of the Group.Id property.
  ///
  /// <para> The ID of the group.</para>
  ///</summary>
  public string Id {
    get { return _Id; }
  }

  ///<summary>Copy of the Group.Name property.
  ///
  /// <para> The name of the group.</para>
  ///</summary>
  public string Name {
    get { return _Name; }
  }

  ///<summary>Copy of the Group.OwnerId property.
  ///
  /// <para> The ID of either an SSIUser or SSIGroup which owns the group.</para>
  ///</summary>
  public string OwnerId {
    get { return _OwnerId; }
  }

  ///<summary>Copy of the Group.OwnerType property.
  ///
  /// <para> The type of the entity represented by OwnerID.</para>
  ///</summary>
  public string OwnerType {
    get { return _OwnerType; }
  }

// **** End Docs setup ****
  internal string Charset = null;
  internal string _Description = null;
  internal string _Id = null;
  internal string _Name = null;
  internal string _OwnerId = null;
  internal string _OwnerType = null;

  public SpadminGroupEventArgs()
  {
  }
}

}
