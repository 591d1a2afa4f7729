using System;
using System.ComponentModel;

namespace nsoftware.InSP{

  /// <summary>
  /// Contains information about a SharePoint user.
  ///</summary>
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class SPUser: ICloneable, IDisposable, CertStore.IPropertyDescriber {
    /// <summary>
    /// All state lives in the engine object. The properties below only forward to it and translate
    /// its errors.
    /// </summary>
    private CertStore.ColumnDetails obj = null;

    /// <summary>
    /// A standalone user gets its own empty engine object, not one taken from any list.
    /// </summary>
    public SPUser() {
      obj = new CertStore.ColumnDetails();
    }
    /// <summary>
    /// Shares the given engine object, so edits through this wrapper change the list entry it came
    /// from.
    /// </summary>
    internal SPUser(CertStore.ColumnDetails obj) {
      this.obj = obj;
    }
    internal CertStore.ColumnDetails Unwrap() {
      return obj;
    }


    /// <summary>
    ///<para>Gets and sets the email address belonging to the user.</para>
    ///</summary>
    [DefaultValue("")]
    
    public string Email {
      get {
        try {
          // A CertException from the engine surfaces as InSPException, with the original passed to
          // its constructor.
          return obj.GetColumnName();
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
      set {
        try {
          obj.SetColumnName(value);
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
    }

    /// <summary>
    ///<para>Gets the ID (in SharePoint) of the user.</para>
    ///</summary>
    [DefaultValue("")]
    
    public string Id {
      // Read-only; there is no setter for Id.
      get {
        try {
          return obj.GetColumnType();
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
    }

    /// <summary>
    ///<para>Returns true if the user is actually a domain group, false otherwise.</para>
    ///</summary>
    [DefaultValue(false)]
    
    public bool IsDomainGroup {
      get {
        try {
          return obj.IsRequired();
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
    }

    /// <summary>
    ///<para>Returns true if the user is a site administrator.</para>
    ///</summary>
    [DefaultValue(false)]
    
    public bool IsSiteAdmin {
      get {
        try {
          return obj.IsHidden();
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
    }

    /// <summary>
    ///<para>Gets the login name of the user.</para>
    ///</summary>
    [DefaultValue("")]
    
    public string LoginName {
      get {
        try {
          return obj.GetDisplayName();
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
      set {
        try {
          obj.SetDisplayName(value);
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
    }

    /// <summary>
    ///<para>Gets the display name of the user.</para>
    ///</summary>
    [DefaultValue("")]
    
    public string Name {
      get {
        try {
          return obj.GetGroup();
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
      set {
        try {
          obj.SetGroup(value);
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
    }

    /// <summary>
    ///<para>Gets the notes of the user.</para>
    ///</summary>
    [DefaultValue("")]
    
    public string Notes {
      get {
        try {
          return obj.GetDescription();
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
      set {
        try {
          obj.SetDescription(value);
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
    }

    /// <summary>
    ///<para>Gets a value indicating the security ID of the user.</para>
    ///</summary>
    [DefaultValue("")]
    
    public string SecurityId {
      get {
        try {
          return obj.GetTitle();
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
    }


    /// <summary> 
    /// Release all resources associated with the SPUser type.
    /// </summary>
    public void Dispose() {
      // Objects that are not IDisposable are just released. Calling Dispose again is harmless, but
      // any property access after Dispose fails because obj is null.
      if(obj != null && obj is IDisposable)
                obj.Dispose();
      obj = null;
    }

    /// <summary>
    /// Clones this instance of the SPUser class.
    /// </summary>
    public object Clone() {
      // The engine object is cloned, so the copy shares no state with this user.
      return new SPUser((CertStore.ColumnDetails)obj.Clone());
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public string[] GetDescriptiveProps() {
      // Engines that do not describe their properties yield an empty array, never null.
      if (obj is CertStore.IPropertyDescriber)
        return obj.GetDescriptiveProps();
      return new string[0];
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool GetShouldSerialize() {
      // The default is false when the engine object gives no answer.
      if (obj is CertStore.IPropertyDescriber)
        return obj.GetShouldSerialize();
      return false;
    }

  }
}
