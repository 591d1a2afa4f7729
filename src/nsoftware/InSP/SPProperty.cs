using System;
using CertStore;
using System.Drawing.Design;
using System.ComponentModel;

namespace nsoftware.InSP {
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SPProperty : ICloneable, IDisposable
#if COMPACT_FRAMEWORK
 {
#else
, IPropertyDescriber {
#endif
        private CountedValue obj = null;

        public SPProperty() {
            obj = new CountedValue();
        }

        internal SPProperty(CountedValue obj) {
            this.obj = obj;
        }

        internal CountedValue Unwrap() {
            return obj;
        }

        [DefaultValueAttribute("")]
        public string Name {
            get {
                try {
                    return obj.GetLabel();
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
            set {
                try {
                    obj.SetLabel(value);
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
        }

        [DefaultValueAttribute(TSortBies.sbNone)]
        public TSortBies SortBy {
            get {
                try {
                    return (TSortBies)obj.GetIndex();
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
            set {
                try {
                    obj.SetIndex((int)value);
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
        }

        public void Dispose() {
            if (!(obj == null) && ((object) obj is IDisposable)) {
                ((IDisposable)((object) obj)).Dispose();
            }
            obj = null;
        }

        public object Clone() {
            return new SPProperty((CountedValue)obj.Clone());
        }

        #region IPropertyDescriber Members
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string[] GetDescriptiveProps() {
            if ((object) obj is IPropertyDescriber)
                return ((IPropertyDescriber) (object) obj).GetDescriptiveProps();
            return new string[0];
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool GetShouldSerialize() {
            if ((object) obj is IPropertyDescriber)
                return ((IPropertyDescriber) (object) obj).GetShouldSerialize();
            return false;
        }
        #endregion
    }

    public sealed class SPPropertyList : System.ICloneable, System.Collections.Generic.IList<SPProperty>, System.Collections.IList {

        private System.Collections.IList m_List = null;
        private bool readOnly = false;

        internal SPPropertyList(System.Collections.IList list, bool readOnly) {
            m_List = list;
            this.readOnly = readOnly;
        }

        public void Add(SPProperty value) {
            if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Add(UnwrapHelper(value));}
        public bool Contains(SPProperty value) {
            return m_List.Contains(UnwrapHelper(value));}
        public int IndexOf(SPProperty value) {
            return m_List.IndexOf(UnwrapHelper(value));}
        public void Insert(int index, SPProperty value) {
            if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Insert(index, UnwrapHelper(value));}
        public bool Remove(SPProperty value) {
            if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            bool retval = m_List.Contains(UnwrapHelper(value));
            m_List.Remove(UnwrapHelper(value)); return retval;}
        public void CopyTo(SPProperty[] array, int index) {
            System.Collections.IEnumerator SPPropertyEnumerator = GetEnumerator();
            while (SPPropertyEnumerator.MoveNext() && index < array.Length) {
                array.SetValue(WrapHelper(SPPropertyEnumerator.Current), index++);
            }
        }
        public System.Collections.Generic.IEnumerator<SPProperty> GetEnumerator() {
            return new SPPropertyEnumerator(m_List.GetEnumerator(), new WrapDelegate(Wrap));
        }

        public int Add(object value)                { if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only."); return m_List.Add(UnwrapHelper(value));}
        public bool Contains(object value)          { return m_List.Contains(UnwrapHelper(value));}
        public int IndexOf(object value)            { return m_List.IndexOf(UnwrapHelper(value));}
        public void Insert(int index, object value) { if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only."); m_List.Insert(index, UnwrapHelper(value));}
        object System.Collections.IList.this[int index]      { get{return WrapHelper(m_List[index]);}
                                set{if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");m_List[index] = UnwrapHelper(value);}}
        public void Remove(object value)            { if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only."); m_List.Remove(UnwrapHelper(value));}
        public void CopyTo(System.Array array, int index) {
            System.Collections.IEnumerator SPPropertyEnumerator = m_List.GetEnumerator();
            while (SPPropertyEnumerator.MoveNext() && index < array.Length) {
                array.SetValue(WrapHelper(SPPropertyEnumerator.Current), index++);
            }
        }
        private static object Wrap(object o) {
            if (o is SPProperty) return o;
            else return new SPProperty((CountedValue) o);
        }

        private static object Unwrap(object o) {
            if (o is CountedValue) return o;
            else return ((SPProperty) o).Unwrap();
        }

        private object WrapHelper(object o) {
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

        public void AddRange(SPPropertyList coll) {
            foreach (Object el in coll)
                Add((SPProperty)(((SPProperty)el).Clone()));}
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

        public SPProperty this[int index] {
            get { return (SPProperty)WrapHelper(m_List[index]); }
            set { if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
                  m_List[index] = UnwrapHelper(value); }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return new WrappingEnumerator(m_List.GetEnumerator(), new WrapDelegate(Wrap));
        }

        public object Clone() {
            ObjectList coll = new ObjectList();
            for (int i = 0; i < Count; i++) {
                coll.Add(UnwrapHelper(this[i].Clone()));
            }

            return new SPPropertyList(coll, readOnly);
        }
    }

    public class SPPropertyEnumerator : System.Collections.Generic.IEnumerator<SPProperty> {
        private WrapDelegate Wrap;
        private System.Collections.IEnumerator m_Enumerator = null;

        internal SPPropertyEnumerator(System.Collections.IEnumerator enumerator, WrapDelegate wrap) {
            m_Enumerator = enumerator;
            Wrap = wrap;
        }

        protected object WrapHelper(object o) {
            return (o == null) ? null : Wrap(o);
        }

        public SPProperty Current {
            get { return (SPProperty)WrapHelper(m_Enumerator.Current); }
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

        public void Dispose() {
            m_Enumerator = null;
        }
    }
}
