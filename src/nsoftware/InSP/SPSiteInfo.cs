using System;
using System.ComponentModel;

namespace nsoftware.InSP{

  /// <summary>
  /// Describes the site that Spadmin.AddSite creates. The engine object's field names differ from
  /// these properties (see SiteDirectoryManager.CreateSite).
  ///</summary>
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class SPSiteInfo {
    private CertStore.ColumnInfo obj = null;

    public SPSiteInfo() {
      obj = new CertStore.ColumnInfo();
    }
    internal SPSiteInfo(CertStore.ColumnInfo obj) {
      this.obj = obj;
    }
    internal CertStore.ColumnInfo Unwrap() {
      return obj;
    }

    /// <summary>
    ///<para>Gets and sets the URL of the new site.</para>
    ///</summary>
    [DefaultValue("")]
    public string URL {
      get { return obj.GetTitle(); }
      set { obj.SetTitle(value); }
    }

    /// <summary>
    ///<para>Gets and sets the title of the new site.</para>
    ///</summary>
    [DefaultValue("")]
    public string Title {
      get { return obj.GetDescription(); }
      set { obj.SetDescription(value); }
    }

    /// <summary>
    ///<para>Gets and sets the description of the new site.</para>
    ///</summary>
    [DefaultValue("")]
    public string Description {
      get { return obj.GetColumnName(); }
      set { obj.SetColumnName(value); }
    }

    /// <summary>
    ///<para>Gets and sets the template the new site is made from.</para>
    ///</summary>
    [DefaultValue(TWebTemplates.wtTeamSite)]
    public TWebTemplates WebTemplate {
      get { return (TWebTemplates) obj.GetPosition(); }
      set { obj.SetPosition((int) value); }
    }

    /// <summary>
    ///<para>Gets and sets the login name of the site's owner.</para>
    ///</summary>
    [DefaultValue("")]
    public string OwnerLogin {
      get { return obj.GetDisplayName(); }
      set { obj.SetDisplayName(value); }
    }

    /// <summary>
    ///<para>Gets and sets the display name of the site's owner.</para>
    ///</summary>
    [DefaultValue("")]
    public string OwnerName {
      get { return obj.GetGroup(); }
      set { obj.SetGroup(value); }
    }

    /// <summary>
    ///<para>Gets and sets the email address of the site's owner.</para>
    ///</summary>
    [DefaultValue("")]
    public string OwnerEmail {
      get { return obj.GetColumnType(); }
      set { obj.SetColumnType(value); }
    }
  }
}
