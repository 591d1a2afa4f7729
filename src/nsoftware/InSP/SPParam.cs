using System;
using CertStore;
using System.Drawing.Design;
using System.ComponentModel;

namespace nsoftware.InSP {
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SPParam : ICloneable, IDisposable
#if COMPACT_FRAMEWORK
 {
#else
, IPropertyDescriber {
#endif
        private ParameterPair obj = null;

        public SPParam() {
            obj = new ParameterPair();
        }

        internal SPParam(ParameterPair obj) {
            this.obj = obj;
        }

        internal ParameterPair Unwrap() {
            return obj;
        }

        [DefaultValueAttribute("")]
        public string Name {
            get {
                try {
                    return obj.GetName();
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
            set {
                try {
                    obj.SetName(value);
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
        }

        [DefaultValueAttribute("")]
        public string Value {
            get {
                try {
                    return obj.GetValue();
                } catch(CertException e) {
                    throw new InSPException(e);
                }
            }
            set {
                try {
                    obj.SetValue(value);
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
            return new SPParam((ParameterPair)obj.Clone());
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

    public sealed class SPParamList : System.ICloneable, System.Collections.Generic.IList<SPParam>, System.Collections.IList {

        private System.Collections.IList m_List = null;
        private bool readOnly = false;

        internal SPParamList(System.Collections.IList list, bool readOnly) {
            m_List = list;
            this.readOnly = readOnly;
        }

        public void Add(SPParam value) {
            if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Add(UnwrapHelper(value));}
        public bool Contains(SPParam value) {
            return m_List.Contains(UnwrapHelper(value));}
        public int IndexOf(SPParam value) {
            return m_List.IndexOf(UnwrapHelper(value));}
        public void Insert(int index, SPParam value) {
            if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            m_List.Insert(index, UnwrapHelper(value));}
        public bool Remove(SPParam value) {
            if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");
            bool retval = m_List.Contains(UnwrapHelper(value));
            m_List.Remove(UnwrapHelper(value)); return retval;}
        public void CopyTo(SPParam[] array, int index) {
            System.Collections.IEnumerator SPParamEnumerator = GetEnumerator();
            while (SPParamEnumerator.MoveNext() && index < array.Length) {
                array.SetValue(WrapHelper(SPParamEnumerator.Current), index++);
            }
        }
        public System.Collections.Generic.IEnumerator<SPParam> GetEnumerator() {
            return new SPParamEnumerator(m_List.GetEnumerator(), new WrapDelegate(Wrap));
        }

        public int Add(object value)                { if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only."); return m_List.Add(UnwrapHelper(value));}
        public bool Contains(object value)          { return m_List.Contains(UnwrapHelper(value));}
        public int IndexOf(object value)            { return m_List.IndexOf(UnwrapHelper(value));}
        public void Insert(int index, object value) { if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only."); m_List.Insert(index, UnwrapHelper(value));}
        object System.Collections.IList.this[int index]      { get{return WrapHelper(m_List[index]);}
                                set{if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only.");m_List[index] = UnwrapHelper(value);}}
        public void Remove(object value)            { if (readOnly) throw new System.NotSupportedException("Operation prohibited: list is read-only."); m_List.Remove(UnwrapHelper(value));}
        public void CopyTo(System.Array array, int index) {
            System.Collections.IEnumerator SPParamEnumerator = m_List.GetEnumerator();
            while (SPParamEnumerator.MoveNext() && index < array.Length) {
                array.SetValue(WrapHelper(SPParamEnumerator.Current), index++);
            }
        }
        private static object Wrap(object o) {
            if (o is SPParam) return o;
            else return new SPParam((ParameterPair) o);
        }

        private static object Unwrap(object o) {
            if (o is ParameterPair) return o;
            else return ((SPParam) o).Unwrap();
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

        public void AddRange(SPParamList coll) {
            foreach (Object el in coll)
                Add((SPParam)(((SPParam)el).Clone()));}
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

        public SPParam this[int index] {
            get { return (SPParam)WrapHelper(m_List[index]); }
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

            return new SPParamList(coll, readOnly);
        }
    }

    public class SPParamEnumerator : System.Collections.Generic.IEnumerator<SPParam> {
        private WrapDelegate Wrap;
        private System.Collections.IEnumerator m_Enumerator = null;

        internal SPParamEnumerator(System.Collections.IEnumerator enumerator, WrapDelegate wrap) {
            m_Enumerator = enumerator;
            Wrap = wrap;
        }

        protected object WrapHelper(object o) {
            return (o == null) ? null : Wrap(o);
        }

        public SPParam Current {
            get { return (SPParam)WrapHelper(m_Enumerator.Current); }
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
