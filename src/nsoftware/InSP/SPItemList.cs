/*
 * Presents a plain non-generic list of KeyedRowTable objects as a list of SPItem wrappers, through
 * both the generic and the non-generic IList interfaces. Writes unwrap each SPItem to its inner
 * object before storing it, and reads wrap stored objects back into SPItem. Every mutating call
 * checks the read-only flag first and throws NotSupportedException when it is set.
 * SPItemEnumerator applies the same wrapping step lazily while enumerating.
 */
using System;
using CertStore;

namespace nsoftware.InSP {
    public sealed class SPItemList : System.ICloneable, System.Collections.Generic.IList<SPItem>, System.Collections.IList {

        /// <summary>
        /// Holds the caller's list by reference, so changes made through either side show up in the
        /// other.
        /// </summary>
        private System.Collections.IList m_List = null;
        private bool readOnly = false;

        internal SPItemList(System.Collections.IList list, bool readOnly) {
            m_List = list;
            this.readOnly = readOnly;
        }

        public void Add(SPItem value) {
            // The flag is fixed at construction, and every mutating member repeats this check
            // before touching the inner list.
            if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Add(UnwrapHelper(value));}
        public bool Contains(SPItem value) {
            return m_List.Contains(UnwrapHelper(value));}
        public int IndexOf(SPItem value) {
            return m_List.IndexOf(UnwrapHelper(value));}
        public void Insert(int index, SPItem value) {
            if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Insert(index, UnwrapHelper(value));}
        public bool Remove(SPItem value) {
            if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            // Membership is tested on the inner object before removing, so the return value says
            // whether anything was there to remove.
            bool retval = m_List.Contains(UnwrapHelper(value));
            m_List.Remove(UnwrapHelper(value)); return retval;}
        public void CopyTo(SPItem[] array, int index) {
            System.Collections.IEnumerator SPItemEnumerator = GetEnumerator();
            // Copying stops quietly at the array's end rather than throwing. For example, 5 items
            // copied into a length-4 array starting at index 2 fill slots 2 and 3 only.
            while (SPItemEnumerator.MoveNext() && index < array.Length) {
                // The enumerator already yields SPItem, and Wrap passes SPItem through unchanged,
                // so the item is not wrapped twice.
                array.SetValue(WrapHelper(SPItemEnumerator.Current), index++);
            }
        }
        public System.Collections.Generic.IEnumerator<SPItem> GetEnumerator() {
            return new SPItemEnumerator(m_List.GetEnumerator(), new WrapDelegate(Wrap));
        }

        /// <summary>
        /// A value that is neither SPItem nor KeyedRowTable fails the cast in Unwrap.
        /// </summary>
        public int Add(object value)                { if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only."); return m_List.Add(UnwrapHelper(value));}
        public bool Contains(object value)          { return m_List.Contains(UnwrapHelper(value));}
        public int IndexOf(object value)            { return m_List.IndexOf(UnwrapHelper(value));}
        public void Insert(int index, object value) { if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only."); m_List.Insert(index, UnwrapHelper(value));}
        object System.Collections.IList.this[int index]      { get{return WrapHelper(m_List[index]);}
                                set{if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");m_List[index] = UnwrapHelper(value);}}
        public void Remove(object value)            { if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only."); m_List.Remove(UnwrapHelper(value));}
        public void CopyTo(System.Array array, int index) {
            System.Collections.IEnumerator SPItemEnumerator = m_List.GetEnumerator();
            while (SPItemEnumerator.MoveNext() && index < array.Length) {
                array.SetValue(WrapHelper(SPItemEnumerator.Current), index++);
            }
        }
        private static object Wrap(object o) {
            // A stored KeyedRowTable gets a fresh SPItem on each read, so two reads of one slot
            // return distinct wrapper objects over the same row.
            if (o is SPItem) return o;
            else return new SPItem((KeyedRowTable) o);
        }

        private static object Unwrap(object o) {
            // A raw KeyedRowTable is accepted as is, so the non-generic members can take either
            // form.
            if (o is KeyedRowTable) return o;
            else return ((SPItem) o).Unwrap();
        }

        private object WrapHelper(object o) {
            // Null passes through both helpers, so null entries can be stored and read back as
            // null.
            return (o == null) ? null : Wrap(o);
        }

        private object UnwrapHelper(object o) {
            return (o == null) ? null : Unwrap(o);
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

        public void AddRange(SPItemList coll) {
            // Each source item is cloned first, so the added entries do not share inner objects
            // with the source list. The read-only check runs through Add.
            foreach (Object el in coll)
                Add((SPItem)(((SPItem)el).Clone()));}
        public void Clear() { if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only."); m_List.Clear();}
        public bool IsFixedSize {
            get { return m_List.IsFixedSize; }
        }
        public bool IsReadOnly {
            get { return readOnly; }
        }
        public void RemoveAt(int index) {
            if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            m_List.RemoveAt(index);
        }

        public SPItem this[int index] {
            // Goes through Wrap on every access, so this returns a new wrapper each time.
            get { return (SPItem)WrapHelper(m_List[index]); }
            set { if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
                  m_List[index] = UnwrapHelper(value); }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return new WrappingEnumerator(m_List.GetEnumerator(), new WrapDelegate(Wrap));
        }

        public object Clone() {
            // Builds an independent list from clones of each item, and keeps the same read-only
            // flag.
            ObjectList coll = new ObjectList();
            for (int i = 0; i < Count; i++) {
                coll.Add(UnwrapHelper(this[i].Clone()));
            }

            return new SPItemList(coll, readOnly);
        }
    }

    public class SPItemEnumerator : System.Collections.Generic.IEnumerator<SPItem> {
        private WrapDelegate Wrap;
        private System.Collections.IEnumerator m_Enumerator = null;

        internal SPItemEnumerator(System.Collections.IEnumerator enumerator, WrapDelegate wrap) {
            m_Enumerator = enumerator;
            Wrap = wrap;
        }

        protected object WrapHelper(object o) {
            return (o == null) ? null : Wrap(o);
        }

        public SPItem Current {
            // Each read of Current wraps the inner enumerator's current object anew.
            get { return (SPItem)WrapHelper(m_Enumerator.Current); }
        }
        object System.Collections.IEnumerator.Current {
            get { return WrapHelper(m_Enumerator.Current); }
        }

        public bool MoveNext() {
            return m_Enumerator.MoveNext();
        }

        public void Reset() {
            m_Enumerator.Reset();
        }

        /// <summary>
        /// Only drops the reference to the inner enumerator; it does not call Dispose on it.
        /// </summary>
        public void Dispose() {
            m_Enumerator = null;
        }
    }
}
