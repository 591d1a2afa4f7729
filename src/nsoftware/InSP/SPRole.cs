using System;
using System.ComponentModel;

namespace nsoftware.InSP{

  /// <summary>
  /// Contains information about a SharePoint role definition.
  ///</summary>
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class SPRole {
    private CertStore.ListItemRecord obj = null;

    public SPRole() {
      obj = new CertStore.ListItemRecord();
    }
    internal SPRole(CertStore.ListItemRecord obj) {
      this.obj = obj;
    }
    internal CertStore.ListItemRecord Unwrap() {
      return obj;
    }

    /// <summary>
    ///<para>Gets the ID (in SharePoint) of the role.</para>
    ///</summary>
    [DefaultValue("")]
    public string Id {
      get { return obj.GetUrl(); }
    }

    /// <summary>
    ///<para>Gets and sets the name of the role.</para>
    ///</summary>
    [DefaultValue("")]
    public string Name {
      get { return obj.GetTitle(); }
      set { obj.SetTitle(value); }
    }

    /// <summary>
    ///<para>Gets and sets the description of the role.</para>
    ///</summary>
    [DefaultValue("")]
    public string Description {
      get { return obj.GetItemId(); }
      set { obj.SetItemId(value); }
    }

    /// <summary>
    ///<para>Gets whether the role is hidden.</para>
    ///</summary>
    [DefaultValue(false)]
    public bool Hidden {
      get { return obj.IsFolder(); }
    }

    /// <summary>
    ///<para>Gets and sets the role's permission mask; -1 is full control.</para>
    ///</summary>
    [DefaultValue(0L)]
    public long Permissions {
      get { return obj.GetSize(); }
      set { obj.SetSize(value); }
    }

    /// <summary>
    ///<para>Gets the type of the role (Reader, Administrator...).</para>
    ///</summary>
    [DefaultValue("")]
    public string RoleType {
      // The engine stores Type with SetCreated.
      get { return obj.GetCreated(); }
    }

    /// <summary>
    ///<para>Gets and sets the name that UpdateRoles gives the role; empty keeps its name.</para>
    ///</summary>
    [DefaultValue("")]
    public string NewName {
      // Read by the engine through GetOwner.
      get { return obj.GetOwner(); }
      set { obj.SetOwner(value); }
    }
  }
}
