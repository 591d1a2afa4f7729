using System;
using System.ComponentModel;

namespace nsoftware.InSP{

  /// <summary>
  /// Contains information about a document version.
  ///</summary>
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class SPVersion: ICloneable, IDisposable, CertStore.IPropertyDescriber {
    /// <summary>
    /// All version data lives in the engine ListInfo object. The properties only forward to it.
    /// </summary>
    private CertStore.ListInfo obj = null;

    /// <summary>
    /// A new SPVersion owns a fresh, empty ListInfo.
    /// </summary>
    public SPVersion() {
      obj = new CertStore.ListInfo();
    }
    /// <summary>
    /// Wraps without copying, so edits change the entry in the list that produced it.
    /// </summary>
    internal SPVersion(CertStore.ListInfo obj) {
      this.obj = obj;
    }
    internal CertStore.ListInfo Unwrap() {
      return obj;
    }


    /// <summary>
    ///<para>Gets and sets the comments of this version.</para>
    ///</summary>
    [DefaultValue("")]
    
    public string Comments {
      get {
        try {
          // Engine CertException is rethrown as InSPException with the original passed to its
          // constructor.
          return obj.GetTitle();
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
      set {
        try {
          obj.SetTitle(value);
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
    }

    /// <summary>
    ///<para>Gets the person who created this version.</para>
    ///</summary>
    [DefaultValue("")]
    
    public string CreatedBy {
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
    ///<para>Gets the creation time of this version.</para>
    ///</summary>
    [DefaultValue("")]
    
    public string Date {
      get {
        try {
          return obj.GetCreated();
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
      set {
        try {
          obj.SetCreated(value);
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
    }

    /// <summary>
    ///<para>Gets the size of this version in bytes.</para>
    ///</summary>
    [DefaultValue(0)]
    
    public int Size {
      // The value is an int, so sizes beyond int.MaxValue cannot be represented.
      get {
        try {
          return obj.GetItemCount();
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
      set {
        try {
          obj.SetItemCount(value);
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
    }

    /// <summary>
    ///<para>Gets the URL of this version of the document.</para>
    ///</summary>
    [DefaultValue("")]
    
    public string URL {
      get {
        try {
          return obj.GetModified();
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
      set {
        try {
          obj.SetModified(value);
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
    }

    /// <summary>
    ///<para>Gets the version of the document.</para>
    ///</summary>
    [DefaultValue("")]
    
    public string Version {
      get {
        try {
          return obj.GetDefaultViewUrl();
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
      set {
        try {
          obj.SetDefaultViewUrl(value);
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
    }


    /// <summary> 
    /// Release all resources associated with the SPVersion type.
    /// </summary>
    public void Dispose() {
      // Only disposable engine objects are disposed. obj is nulled either way, so later property
      // access fails.
      if(obj != null && obj is IDisposable)
                obj.Dispose();
      obj = null;
    }

    /// <summary>
    /// Clones this instance of the SPVersion class.
    /// </summary>
    public object Clone() {
      // Clones the engine object, so the copy is fully detached.
      return new SPVersion((CertStore.ListInfo)obj.Clone());
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public string[] GetDescriptiveProps() {
      // This returns an empty array rather than null when the engine gives no description.
      if (obj is CertStore.IPropertyDescriber)
        return obj.GetDescriptiveProps();
      return new string[0];
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool GetShouldSerialize() {
      // The value is false unless the engine object reports otherwise.
      if (obj is CertStore.IPropertyDescriber)
        return obj.GetShouldSerialize();
      return false;
    }

  }
}
