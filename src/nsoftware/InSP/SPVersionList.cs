/*
 * Presents a list of CertStore.ListInfo entries as a list of SPVersion objects through the generic
 * and non-generic list interfaces. Writes and searches pass through UnwrapHelper, so the inner
 * IList stores raw ListInfo objects. Reads and enumeration pass through WrapHelper, which creates
 * a new SPVersion around the stored object. Mutating members throw NotSupportedException when the
 * read-only flag given to the constructor is set, and Count, IsFixedSize and the synchronization
 * members report the inner list's values.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace nsoftware.InSP{

  public sealed class SPVersionList: ICloneable, IList<SPVersion>, IList{

    // Internal reference to wrapped list.
    private IList m_List = null;

    // Internal flag that controls whether this list is read-only.
    private bool readOnly = false;

    // Create a new list, wrapping around specified list.
    internal SPVersionList(IList list, bool readOnly) {
      // The list is kept by reference, so edits through this wrapper and through the original list
      // affect the same elements.
      m_List = list;
      this.readOnly = readOnly;
    }

    public void Add(SPVersion value) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(SPVersion value) {
      // Searches compare the raw ListInfo objects, so the inner list's equality rules decide the
      // result.
      return m_List.Contains(UnwrapHelper(value));
    }

    public int IndexOf(SPVersion value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, SPVersion value) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    public bool Remove(SPVersion value) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      // Because IList.Remove returns void, Contains is checked beforehand to produce the bool the
      // generic interface requires.
      bool ret = m_List.Contains(UnwrapHelper(value));
      m_List.Remove(UnwrapHelper(value));
      return ret;
    }

    public void CopyTo(SPVersion[] array, int index) {
      // Copying ends without error once the array is full; for example, four versions copied into
      // a length-2 array at index 0 fill both slots and two are dropped. The enumerator already
      // yields SPVersion objects, which WrapHelper leaves unchanged.
      IEnumerator enumerator = GetEnumerator();
      while (enumerator.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(enumerator.Current), index++);
    }

    public IEnumerator<SPVersion> GetEnumerator() {
      // The typed enumerator wraps each element only when Current is read.
      return new SPVersionEnumerator(m_List.GetEnumerator(), new CertStore.WrapDelegate(Wrap));
    }

    public int Add(object value) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      // Returns the index the inner list assigns to the new element.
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
      // Reads raw elements from the inner list and wraps each one, with the same stop-when-full
      // rule as the typed overload.
      IEnumerator enumerator = m_List.GetEnumerator();
      while (enumerator.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(enumerator.Current), index++);
    }

    // Static methods to wrap and unwrap arbitrary objects.
    private static object Wrap(object o) {
      // Each call on raw data creates a new SPVersion, so two reads of one index return different
      // wrappers over the same ListInfo. An element of another type throws InvalidCastException.
      if (o is SPVersion) return o;
      else return new SPVersion((CertStore.ListInfo)o);
    }
    private static object Unwrap(object o) {
      // Raw ListInfo values are stored as given; any other value must be an SPVersion, and the
      // object returned by its Unwrap is stored.
      if (o is CertStore.ListInfo) return o;
      else return ((SPVersion)o).Unwrap();
    }

    private object WrapHelper(object o) {
      // Null is passed through in both directions, so the list can hold and return null entries.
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

    public void AddRange(SPVersionList coll) {
      // Each item is cloned and added through Add, so a read-only target throws on the first item.
      foreach (SPVersion item in coll)
        Add((SPVersion)item.Clone());
    }

    public void Clear() {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Clear();
    }

    public bool IsFixedSize {
      get { return m_List.IsFixedSize; }
    }

    public bool IsReadOnly {
      // Returns only this wrapper's flag, not the inner list's read-only state.
      get { return readOnly; }
    }

    public void RemoveAt(int index) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.RemoveAt(index);
    }

    public SPVersion this[int index] {
      get { return (SPVersion) WrapHelper(m_List[index]); }
      set {
        if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
        m_List[index] = UnwrapHelper(value);
      }
    }

    IEnumerator IEnumerable.GetEnumerator() {
      // The non-generic enumerator uses CertStore.WrappingEnumerator with the same Wrap method, so
      // it also returns SPVersion objects.
      return new CertStore.WrappingEnumerator(m_List.GetEnumerator(), new CertStore.WrapDelegate(Wrap));
    }

    public object Clone() {
      // Fills a new inner list with the unwrapped clone of each element and passes the read-only
      // flag to the copy.
      CertStore.ObjectList arraylist = new CertStore.ObjectList();
      for (int i = 0; i < Count; i++) {
        arraylist.Add(UnwrapHelper(this[i].Clone()));
      }
      return new SPVersionList(arraylist, readOnly);
    }

  }

  // This enumerator is used by SPVersionList to support wrapped/unwrapped objects 
  //  during enumeration.
  public class SPVersionEnumerator: IEnumerator<SPVersion> {
    /// <summary>
    /// Supplied by SPVersionList and used to turn each raw element into an SPVersion.
    /// </summary>
    private CertStore.WrapDelegate Wrap; 
    private IEnumerator m_Enumerator = null;

    internal SPVersionEnumerator(IEnumerator enumerator, CertStore.WrapDelegate wrap) {
      m_Enumerator = enumerator;
      Wrap = wrap;
    }

    protected object WrapHelper(object o) {
      return o == null ? null : Wrap(o);
    }

    public SPVersion Current {
      get { return (SPVersion) WrapHelper(m_Enumerator.Current); }
    }

    object IEnumerator.Current {
      get { return WrapHelper(m_Enumerator.Current); }
    }

    public bool MoveNext() { return m_Enumerator.MoveNext(); }

    public void Reset() { m_Enumerator.Reset(); }

    /// <summary>
    /// Drops the inner enumerator, so later MoveNext, Reset or Current calls throw
    /// NullReferenceException.
    /// </summary>
    public void Dispose() { m_Enumerator = null; }
  }
}
