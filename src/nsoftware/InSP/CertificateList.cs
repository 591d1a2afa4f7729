/*
 * Presents a list of CertStore.CertificateData entries as a list of Certificate objects,
 * implementing both the generic and non-generic list interfaces over a wrapped IList. Values going
 * in pass through UnwrapHelper, so the inner list stores only the underlying data objects. Values
 * coming out pass through WrapHelper, which builds a new Certificate around the stored data.
 * Mutating members check the readOnly flag fixed at construction and throw NotSupportedException
 * when it is set, while reads, Count and the synchronization properties delegate straight to the
 * inner list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace nsoftware.InSP{

  public sealed class CertificateList: ICloneable, IList<Certificate>, IList{

    // Internal reference to wrapped list.
    private IList m_List = null;

    // Internal flag that controls whether this list is read-only.
    private bool readOnly = false;

    // Create a new list, wrapping around specified list.
    internal CertificateList(IList list, bool readOnly) {
      // The caller's list is kept by reference, so changes made through this wrapper and through
      // that list are visible to both.
      m_List = list;
      this.readOnly = readOnly;
    }

    public void Add(Certificate value) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(Certificate value) {
      // The search runs on the unwrapped data, so a match depends on how the inner list compares
      // CertificateData objects, not on the Certificate wrappers.
      return m_List.Contains(UnwrapHelper(value));
    }

    public int IndexOf(Certificate value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, Certificate value) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    public bool Remove(Certificate value) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      // IList.Remove returns nothing, so membership is checked first to produce the bool result
      // required by the generic interface.
      bool ret = m_List.Contains(UnwrapHelper(value));
      m_List.Remove(UnwrapHelper(value));
      return ret;
    }

    public void CopyTo(Certificate[] array, int index) {
      // Copying stops without error once the array is full; for example, five items copied into a
      // length-4 array at index 2 fill slots 2 and 3 and the rest are dropped. Items from this
      // enumerator are already Certificates, so WrapHelper returns them unchanged.
      IEnumerator enumerator = GetEnumerator();
      while (enumerator.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(enumerator.Current), index++);
    }

    public IEnumerator<Certificate> GetEnumerator() {
      // Elements are wrapped one at a time as Current is read, not all at once when enumeration
      // starts.
      return new CertificateEnumerator(m_List.GetEnumerator(), new CertStore.WrapDelegate(Wrap));
    }

    /// <summary>
    /// Returns the position reported by the inner list's own Add.
    /// </summary>
    public int Add(object value) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      return m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(object value) {
      return m_List.Contains(UnwrapHelper(value));
    }

    public int IndexOf(object value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, object value) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    object IList.this[int index] {
      get { return WrapHelper(m_List[index]); }
      set {
        if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
        m_List[index] = UnwrapHelper(value);
      }
    }

    public void Remove(object value) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Remove(UnwrapHelper(value));
    }

    public void CopyTo(Array array, int index) {
      // Reads the raw inner list and wraps each element itself, with the same stop-when-full
      // behaviour as the typed CopyTo.
      IEnumerator enumerator = m_List.GetEnumerator();
      while (enumerator.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(enumerator.Current), index++);
    }

    // Static methods to wrap and unwrap arbitrary objects.
    private static object Wrap(object o) {
      // Each call on a stored element creates a new Certificate, so two reads of the same index
      // give different wrapper objects over the same data. An element of any other type fails the
      // cast with InvalidCastException.
      if (o is Certificate) return o;
      else return new Certificate((CertStore.CertificateData)o);
    }
    private static object Unwrap(object o) {
      // Raw data passes through as is, so it can be stored directly; anything else must be a
      // Certificate, and its unwrapped data is stored.
      if (o is CertStore.CertificateData) return o;
      else return ((Certificate)o).Unwrap();
    }

    private object WrapHelper(object o) {
      // Null passes through both helpers, so null entries can be stored and read back as null.
      return o == null ? null : Wrap(o);
    }

    private object UnwrapHelper(object o) {
      return o == null ? null : Unwrap(o);
    }

    public int Count {
      get { return m_List.Count; }
    }

    public bool IsSynchronized {
      get { return m_List.IsSynchronized; }
    }

    public object SyncRoot {
      get { return m_List.SyncRoot; }
    }

    public void AddRange(CertificateList coll) {
      // Each incoming item is cloned before it is added. Add checks the read-only flag, so a
      // read-only target throws on the first item.
      foreach (Certificate item in coll)
        Add((Certificate)item.Clone());
    }

    public void Clear() {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Clear();
    }

    public bool IsFixedSize {
      get { return m_List.IsFixedSize; }
    }

    public bool IsReadOnly {
      // Reports only this wrapper's flag, not whether the inner list itself is read-only.
      get { return readOnly; }
    }

    public void RemoveAt(int index) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.RemoveAt(index);
    }

    public Certificate this[int index] {
      get { return (Certificate) WrapHelper(m_List[index]); }
      set {
        if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
        m_List[index] = UnwrapHelper(value);
      }
    }

    IEnumerator IEnumerable.GetEnumerator() {
      // The non-generic path uses CertStore.WrappingEnumerator with the same Wrap method, so both
      // enumeration paths yield Certificate objects.
      return new CertStore.WrappingEnumerator(m_List.GetEnumerator(), new CertStore.WrapDelegate(Wrap));
    }

    public object Clone() {
      // Builds a new inner list from the unwrapped clone of each element and carries the read-only
      // flag over to the copy.
      CertStore.ObjectList arraylist = new CertStore.ObjectList();
      for (int i = 0; i < Count; i++) {
        arraylist.Add(UnwrapHelper(this[i].Clone()));
      }
      return new CertificateList(arraylist, readOnly);
    }

  }

  // This enumerator is used by CertificateList to support wrapped/unwrapped objects 
  //  during enumeration.
  public class CertificateEnumerator: IEnumerator<Certificate> {
    /// <summary>
    /// Set by the owning list to its static Wrap method, which turns raw elements into Certificate
    /// objects.
    /// </summary>
    private CertStore.WrapDelegate Wrap; 
    private IEnumerator m_Enumerator = null;

    internal CertificateEnumerator(IEnumerator enumerator, CertStore.WrapDelegate wrap) {
      m_Enumerator = enumerator;
      Wrap = wrap;
    }

    protected object WrapHelper(object o) {
      return o == null ? null : Wrap(o);
    }

    public Certificate Current {
      get { return (Certificate) WrapHelper(m_Enumerator.Current); }
    }

    object IEnumerator.Current {
      get { return WrapHelper(m_Enumerator.Current); }
    }

    public bool MoveNext() { return m_Enumerator.MoveNext(); }

    public void Reset() { m_Enumerator.Reset(); }

    /// <summary>
    /// After Dispose the inner reference is null, so any further MoveNext, Reset or Current call
    /// throws NullReferenceException.
    /// </summary>
    public void Dispose() { m_Enumerator = null; }
  }
}
