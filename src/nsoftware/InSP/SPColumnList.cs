/*
 * Presents an untyped backing IList as a strongly typed list of SPColumn by converting elements at
 * the boundary. Reads pass each stored element through Wrap, which returns an SPColumn unchanged
 * and builds a new SPColumn around a DirectorySettings. Writes pass values through Unwrap, which
 * keeps a DirectorySettings and calls Unwrap on an SPColumn, and null maps to null in both
 * directions. Each mutating member checks the readOnly flag fixed at construction and throws
 * NotSupportedException, while lookups stay allowed. SPColumnEnumerator applies the same Wrap
 * delegate as it walks the backing list.
 */
using System; 
using System.Collections; 
using System.Collections.Generic; 
using CertStore; 

namespace nsoftware.InSP {

	public sealed class SPColumnList : ICloneable, IList<SPColumn>, IList {
		private IList m_List = null;
		private bool readOnly = false;
		
		/// <summary>
		/// The list reference is stored, not copied, so changes made through this wrapper show in
		/// the caller's list and changes there show here.
		/// </summary>
		internal SPColumnList(IList list, bool readOnly) 
		{
			m_List = list;
			this.readOnly = readOnly;
		}
		
		public void Add(SPColumn value) {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only."); 
			m_List.Add(UnwrapHelper(value));
		}
		public bool Contains(SPColumn value) {
			return m_List.Contains(UnwrapHelper(value));
		}
		public int IndexOf(SPColumn value) {
			return m_List.IndexOf(UnwrapHelper(value));
		}
		public void Insert(int index, SPColumn value) {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only."); 
			m_List.Insert(index, UnwrapHelper(value));
		}

		public bool Remove(SPColumn value) {
			if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only."); 
			// Contains runs before Remove so the result says whether the element was present. This
			// costs two searches of the backing list.
			bool contains = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return contains;
		}

		public void CopyTo(SPColumn[] array, int index) {
			IEnumerator enumerator = this.GetEnumerator();
			// Stops when the array is full instead of throwing, so at most array.Length - index
			// items are copied and the rest are skipped. The enumerator already yields SPColumn
			// values, which Wrap returns unchanged.
			while(enumerator.MoveNext() && index < array.Length)
				array.SetValue(WrapHelper(enumerator.Current), index++);
		}

		public IEnumerator<SPColumn> GetEnumerator() {
			return new SPColumnEnumerator(m_List.GetEnumerator(), new WrapDelegate(Wrap));		
		}

		// nongeneric implementations
		// Use explicit implementation to hide IList.Item property and break unboxing in VB.NET
		// Provide strongly typed versions for pertinent interfaces on the class.
		// Try at all times to use these versions.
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
			while(enumerator.MoveNext() && index < array.Length)
				array.SetValue(WrapHelper(enumerator.Current), index++);
		}

		
		

		// Handle wrapping/unwrapping
		static private object Wrap(object o) {
			// An element that is neither SPColumn nor DirectorySettings makes the cast throw
			// InvalidCastException. A new SPColumn is built on each read, so two reads of the same
			// index return different wrapper objects.
			return (o is SPColumn) ? o: new SPColumn((DirectorySettings)o);
		}
		static private object Unwrap(object o) {
			if (o is DirectorySettings) return o;
			return ((SPColumn)o).Unwrap();
		}
		object WrapHelper(object o) {
			return o == null ? null : Wrap(o);
		}
		object UnwrapHelper(object o) {
			return o == null ? null : Unwrap(o);
		}	

		// Implement remaining members using m_list as backing store
		
		public int Count { get { return m_List.Count; } }

		public bool IsSynchronized { get { return m_List.IsSynchronized; } }

		public object SyncRoot { get { return m_List.SyncRoot; } }

		

		public void AddRange(SPColumnList coll) 
		{ 
			// Adds a clone of each item rather than the item itself. Add still throws if this list
			// is read-only.
			foreach(SPColumn item in coll) 
				Add((SPColumn)item.Clone()); 
		}


		public void Clear() { if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only."); m_List.Clear(); }

		public bool IsFixedSize { get { return m_List.IsFixedSize; } }

		public bool IsReadOnly { get { return this.readOnly; } }

		public void RemoveAt(int index) { if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only."); m_List.RemoveAt(index); }
		
		public SPColumn this[int index] {
			get { return (SPColumn)WrapHelper(m_List[index]); }
			set { 
				if (readOnly) throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value); 
			}
		}

		//IEnumerable
		IEnumerator IEnumerable.GetEnumerator() {
			return new WrappingEnumerator(m_List.GetEnumerator(), new WrapDelegate(Wrap));
		}
		
		// ICloneable
		public Object Clone()  {
			IList copy = new ObjectList();
			for (int i = 0; i < Count; ++i) {
				// this[i] yields a wrapped column, and its Clone result is unwrapped again for
				// storage. The copy keeps the readOnly flag, so cloning a read-only list gives a
				// read-only list.
				copy.Add(UnwrapHelper(this[i].Clone()));
			}
			return new SPColumnList(copy, readOnly); 
		}
		
		
	}



	public class SPColumnEnumerator : IEnumerator<SPColumn> {
		WrapDelegate Wrap;
		private IEnumerator m_Enumerator = null;

		internal SPColumnEnumerator(IEnumerator enumerator, WrapDelegate wrap) {
			m_Enumerator = enumerator;
			this.Wrap = wrap;		
		}
		protected object WrapHelper(object o) {	
			return o == null ? null : Wrap(o);		
		}
		
		// Typed collection
		public SPColumn Current { get { return (SPColumn)WrapHelper(m_Enumerator.Current); } }

		// Generic does not inherit from nongeneric, so need the extra code here
		object IEnumerator.Current { get { return WrapHelper(m_Enumerator.Current); } }

		/// <summary>
		/// After Dispose sets the inner enumerator to null, MoveNext, Reset and Current throw
		/// NullReferenceException.
		/// </summary>
		public bool MoveNext() { return m_Enumerator.MoveNext(); }

		public void Reset() { m_Enumerator.Reset(); }

		// Need to implement Dispose for generic
		public void Dispose() { this.m_Enumerator = null; }

	}

}
