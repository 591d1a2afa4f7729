/*
 * Presents a list of CertStore.ColumnDetails entries as a list of SPUser objects through the
 * generic and non-generic list interfaces. The inner IList holds only raw ColumnDetails objects:
 * UnwrapHelper strips the SPUser wrapper on every write and search. WrapHelper puts a new SPUser
 * around stored data on every read and on each enumeration step. A read-only flag set at
 * construction makes every mutating member throw NotSupportedException, and the remaining
 * properties pass through to the inner list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace nsoftware.InSP{

  public sealed class SPUserList: ICloneable, IList<SPUser>, IList{

    // Internal reference to wrapped list.
    private IList m_List = null;

    // Internal flag that controls whether this list is read-only.
    private bool readOnly = false;

    // Create a new list, wrapping around specified list.
    internal SPUserList(IList list, bool readOnly) {
      // The caller's list is stored by reference, so this wrapper and that list see the same
      // elements.
      m_List = list;
      this.readOnly = readOnly;
    }

    public void Add(SPUser value) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(SPUser value) {
      // Equality is decided on the raw ColumnDetails objects held by the inner list, not on SPUser
      // wrappers.
      return m_List.Contains(UnwrapHelper(value));
    }

    public int IndexOf(SPUser value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, SPUser value) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    public bool Remove(SPUser value) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      // The generic Remove must report success, but IList.Remove returns void, so the result comes
      // from a Contains check made first.
      bool ret = m_List.Contains(UnwrapHelper(value));
      m_List.Remove(UnwrapHelper(value));
      return ret;
    }

    public void CopyTo(SPUser[] array, int index) {
      // Stops without error when the array runs out of room; for example, three users copied into
      // a length-3 array at index 1 fill slots 1 and 2 and the last one is dropped.
      IEnumerator enumerator = GetEnumerator();
      while (enumerator.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(enumerator.Current), index++);
    }

    public IEnumerator<SPUser> GetEnumerator() {
      // The typed enumerator receives the static Wrap method and applies it to each element as it
      // is read.
      return new SPUserEnumerator(m_List.GetEnumerator(), new CertStore.WrapDelegate(Wrap));
    }

    public int Add(object value) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      // The returned value is whatever index the inner list reports for the added element.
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
      // Enumerates the raw inner list and wraps each element, with the same stop-when-full rule as
      // the typed overload.
      IEnumerator enumerator = m_List.GetEnumerator();
      while (enumerator.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(enumerator.Current), index++);
    }

    // Static methods to wrap and unwrap arbitrary objects.
    private static object Wrap(object o) {
      // Each raw element read produces a new SPUser, so repeated reads of one index return
      // distinct wrappers over the same ColumnDetails. An element of any other type throws
      // InvalidCastException.
      if (o is SPUser) return o;
      else return new SPUser((CertStore.ColumnDetails)o);
    }
    private static object Unwrap(object o) {
      // Raw ColumnDetails pass through unchanged; any other value must be an SPUser, and its inner
      // object is stored.
      if (o is CertStore.ColumnDetails) return o;
      else return ((SPUser)o).Unwrap();
    }

    private object WrapHelper(object o) {
      // Null is returned as null without wrapping, so null entries survive a round trip.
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

    public void AddRange(SPUserList coll) {
      // Adds a clone of each item, going through Add, so a read-only target throws on the first
      // item.
      foreach (SPUser item in coll)
        Add((SPUser)item.Clone());
    }

    public void Clear() {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Clear();
    }

    public bool IsFixedSize {
      get { return m_List.IsFixedSize; }
    }

    public bool IsReadOnly {
      // Reflects only this wrapper's flag; the inner list's own read-only state is not consulted.
      get { return readOnly; }
    }

    public void RemoveAt(int index) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.RemoveAt(index);
    }

    public SPUser this[int index] {
      get { return (SPUser) WrapHelper(m_List[index]); }
      set {
        if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
        m_List[index] = UnwrapHelper(value);
      }
    }

    IEnumerator IEnumerable.GetEnumerator() {
      // The non-generic enumerator uses CertStore.WrappingEnumerator with the same Wrap method, so
      // it also yields SPUser objects.
      return new CertStore.WrappingEnumerator(m_List.GetEnumerator(), new CertStore.WrapDelegate(Wrap));
    }

    public object Clone() {
      // The copy gets a new inner list holding the unwrapped clone of each element, and keeps the
      // same read-only flag.
      CertStore.ObjectList arraylist = new CertStore.ObjectList();
      for (int i = 0; i < Count; i++) {
        arraylist.Add(UnwrapHelper(this[i].Clone()));
      }
      return new SPUserList(arraylist, readOnly);
    }

  }

  // This enumerator is used by SPUserList to support wrapped/unwrapped objects 
  //  during enumeration.
  public class SPUserEnumerator: IEnumerator<SPUser> {
    /// <summary>
    /// Supplied by SPUserList and used to convert each raw element into an SPUser.
    /// </summary>
    private CertStore.WrapDelegate Wrap; 
    private IEnumerator m_Enumerator = null;

    internal SPUserEnumerator(IEnumerator enumerator, CertStore.WrapDelegate wrap) {
      m_Enumerator = enumerator;
      Wrap = wrap;
    }

    protected object WrapHelper(object o) {
      return o == null ? null : Wrap(o);
    }

    public SPUser Current {
      get { return (SPUser) WrapHelper(m_Enumerator.Current); }
    }

    object IEnumerator.Current {
      get { return WrapHelper(m_Enumerator.Current); }
    }

    public bool MoveNext() { return m_Enumerator.MoveNext(); }

    public void Reset() { m_Enumerator.Reset(); }

    /// <summary>
    /// Clears the inner reference, after which any further call on this enumerator throws
    /// NullReferenceException.
    /// </summary>
    public void Dispose() { m_Enumerator = null; }
  }
}
