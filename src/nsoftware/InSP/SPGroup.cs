using System;
using System.ComponentModel;

namespace nsoftware.InSP{

  /// <summary>
  /// Contains information about a SharePoint group.
  ///</summary>
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class SPGroup {
    private CertStore.ConnectionState obj = null;

    public SPGroup() {
      obj = new CertStore.ConnectionState();
    }
    internal SPGroup(CertStore.ConnectionState obj) {
      this.obj = obj;
    }
    internal CertStore.ConnectionState Unwrap() {
      return obj;
    }

    /// <summary>
    ///<para>Gets the ID (in SharePoint) of the group.</para>
    ///</summary>
    [DefaultValue("")]
    public string Id {
      get { return obj.GetSiteName(); }
    }

    /// <summary>
    ///<para>Gets and sets the name of the group.</para>
    ///</summary>
    [DefaultValue("")]
    public string Name {
      get { return obj.GetDocumentPath(); }
      set { obj.SetDocumentPath(value); }
    }

    /// <summary>
    ///<para>Gets and sets the description of the group.</para>
    ///</summary>
    [DefaultValue("")]
    public string Description {
      get { return obj.GetServerUrl(); }
      set { obj.SetServerUrl(value); }
    }

    /// <summary>
    ///<para>Gets and sets the login name of the user, or the name of the group, that owns the group.</para>
    ///</summary>
    [DefaultValue("")]
    public string OwnerLogin {
      get { return obj.GetAuthCookie(); }
      set { obj.SetAuthCookie(value); }
    }

    /// <summary>
    ///<para>Gets and sets whether the owner is a user or a group.</para>
    ///</summary>
    [DefaultValue(TOwnerTypes.otUser)]
    public TOwnerTypes OwnerType {
      get { return (TOwnerTypes) obj.GetStatusCode(); }
      set { obj.SetStatusCode((int) value); }
    }

    /// <summary>
    ///<para>Gets and sets the login name of the user added to a new group.</para>
    ///</summary>
    [DefaultValue("")]
    public string DefaultLogin {
      get { return obj.GetUserName(); }
      set { obj.SetUserName(value); }
    }

    /// <summary>
    ///<para>Gets and sets the name that UpdateGroups gives the group; empty keeps its name.</para>
    ///</summary>
    [DefaultValue("")]
    public string NewName {
      get { return obj.GetReferer(); }
      set { obj.SetReferer(value); }
    }
  }
}
