/*
 * Presents a CertStore.KeyedRowTable as a single query result item whose field properties read and
 * write that table. FieldIndex gets and sets a position in the table. FieldName, FieldValue and
 * FieldRawXML go to the table's current key, current value and current extra text. Every accessor
 * turns CertStore.CertException into InSPException, and the internal constructor and Unwrap hand
 * the table itself in and out.
 */
using System;
using System.ComponentModel;

namespace nsoftware.InSP{

  /// <summary>
  /// Represents an SP query result item
  ///</summary>
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class SPItem: ICloneable, IDisposable, CertStore.IPropertyDescriber {
    /// <summary>
    /// The field is null after Dispose, and accessors catch only CertException, so using an
    /// accessor on a disposed item throws NullReferenceException.
    /// </summary>
    private CertStore.KeyedRowTable obj = null;

    public SPItem() {
      // A default item starts with a new, empty table.
      obj = new CertStore.KeyedRowTable();
    }
    internal SPItem(CertStore.KeyedRowTable obj) {
      // The given table is shared by reference, not copied.
      this.obj = obj;
    }
    internal CertStore.KeyedRowTable Unwrap() {
      return obj;
    }


    /// <summary>
    ///<para>Gets the field count.</para>
    ///</summary>
    [DefaultValue(0)]
    
    public int FieldCount {
      get {
        try {
          return obj.GetRowCount();
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
      set {
        try {
          // Assigning a value calls RemoveRow with that value; it does not store a count.
          obj.RemoveRow(value);
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
    }

    /// <summary>
    ///<para>Gets/sets the field index.</para>
    ///</summary>
    [DefaultValue(0)]
    
    public int FieldIndex {
      get {
        try {
          return obj.GetPosition();
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
      set {
        try {
          // Other errors thrown by SetPosition are not converted; only CertException is wrapped.
          obj.SetPosition(value);
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
    }

    /// <summary>
    ///<para>Gets/sets the field name.</para>
    ///</summary>
    [DefaultValue("")]
    
    public string FieldName {
      get {
        try {
          return obj.GetCurrentKey();
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
      set {
        try {
          obj.SetCurrentKey(value);
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
    }

    /// <summary>
    ///<para>Gets/sets the field raw XML.</para>
    ///</summary>
    [DefaultValue("")]
    
    public string FieldRawXML {
      get {
        try {
          return obj.GetCurrentExtra();
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
      set {
        try {
          obj.SetCurrentExtra(value);
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
    }

    /// <summary>
    ///<para>Gets/sets the field value.</para>
    ///</summary>
    [DefaultValue("")]
    
    public string FieldValue {
      get {
        try {
          return obj.GetCurrentValue();
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
      set {
        try {
          obj.SetCurrentValue(value);
        } catch (CertStore.CertException ex) { throw new InSPException(ex); } 
      }
    }


    /// <summary> 
    /// Release all resources associated with the SPItem type.
    /// </summary>
    public void Dispose() {
      // The table is disposed only when it implements IDisposable. The reference is then cleared,
      // so a second Dispose call does nothing.
      if(obj != null && obj is IDisposable)
                obj.Dispose();
      obj = null;
    }

    /// <summary>
    /// Clones this instance of the SPItem class.
    /// </summary>
    public object Clone() {
      // The cast requires the table's Clone to return a KeyedRowTable; any other type throws
      // InvalidCastException.
      return new SPItem((CertStore.KeyedRowTable)obj.Clone());
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public string[] GetDescriptiveProps() {
      // If the table does not describe its properties, an empty array is returned.
      if (obj is CertStore.IPropertyDescriber)
        return obj.GetDescriptiveProps();
      return new string[0];
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool GetShouldSerialize() {
      // If the table does not describe its properties, serialization is reported as not needed.
      if (obj is CertStore.IPropertyDescriber)
        return obj.GetShouldSerialize();
      return false;
    }

  }
}
