using System;
using System.Collections;
using System.Collections.Generic;

namespace nsoftware.InSP{

  /// <summary>
  /// Typed list view over an engine list of CertStore.ConnectionState. Every read creates a new
  /// SPGroup around the stored object, so references differ between reads while the data is shared.
  /// </summary>
  public sealed class SPGroupList: IList<SPGroup>, IList{

    /// <summary>
    /// Holds engine objects only: every write goes through UnwrapHelper, so SPGroup wrappers are
    /// never stored.
    /// </summary>
    private IList m_List = null;
    /// <summary>
    /// Gates every mutator in this class; IsFixedSize and synchronization come from the inner list.
    /// </summary>
    private bool readOnly = false;

    internal SPGroupList(IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }

    public void Add(SPGroup value) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(SPGroup value) {
      return m_List.Contains(UnwrapHelper(value));
    }

    /// <summary>
    /// Matching compares the unwrapped engine objects, so two different SPGroup instances over the
    /// same state are found as equal.
    /// </summary>
    public int IndexOf(SPGroup value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, SPGroup value) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Insert(index, UnwrapHelper(value));
    }

    public bool Remove(SPGroup value) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      // IList.Remove returns nothing, so Contains runs first to report whether anything was
      // removed.
      bool ret = m_List.Contains(UnwrapHelper(value));
      m_List.Remove(UnwrapHelper(value));
      return ret;
    }

    public void CopyTo(SPGroup[] array, int index) {
      CopyTo((Array) array, index);
    }

    public IEnumerator<SPGroup> GetEnumerator() {
      // Each item is wrapped as it is yielded, so every enumeration gives new SPGroup objects.
      foreach (object o in m_List)
        yield return (SPGroup) WrapHelper(o);
    }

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
      IEnumerator enumerator = m_List.GetEnumerator();
      // Stops when the array is full instead of throwing; for example, 5 items, array length 4,
      // index 2 copies 2 items.
      while (enumerator.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(enumerator.Current), index++);
    }

    private static object Wrap(object o) {
      // Already wrapped objects pass through, so wrapping twice never nests.
      if (o is SPGroup) return o;
      else return new SPGroup((CertStore.ConnectionState)o);
    }
    private static object Unwrap(object o) {
      // Anything that is neither ConnectionState nor SPGroup throws InvalidCastException here.
      if (o is CertStore.ConnectionState) return o;
      else return ((SPGroup)o).Unwrap();
    }

    private object WrapHelper(object o) {
      // Null stays null in both directions, so null entries can be stored and read back.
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

    public void Clear() {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.Clear();
    }

    public bool IsFixedSize {
      get { return m_List.IsFixedSize; }
    }

    public bool IsReadOnly {
      get { return readOnly; }
    }

    public void RemoveAt(int index) {
      if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
      m_List.RemoveAt(index);
    }

    public SPGroup this[int index] {
      get { return (SPGroup) WrapHelper(m_List[index]); }
      set {
        if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
        m_List[index] = UnwrapHelper(value);
      }
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return new CertStore.WrappingEnumerator(m_List.GetEnumerator(), new CertStore.WrapDelegate(Wrap));
    }
  }
}
