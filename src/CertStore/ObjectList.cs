using System;
using System.Collections;

namespace CertStore
{
	/// <summary>A list of objects, with the short accessors the engines use.</summary>
	internal class ObjectList : ArrayList
	{
		public ObjectList()
		{
		}

		public ObjectList(int capacity) : base(capacity)
		{
		}

		// count
		public int d()
		{
			return Count;
		}

		public object o(int index)
		{
			return this[index];
		}

		// last item, or null when empty
		public object Q()
		{
			return Count == 0 ? null : this[Count - 1];
		}

		public void Y(object item)
		{
			Add(item);
		}

		public void T(object item, int index)
		{
			this[index] = item;
		}

		public void W(int index)
		{
			RemoveAt(index);
		}

		// truncate to count items
		public void P(int count)
		{
			if (count < Count)
				RemoveRange(count, Count - count);
		}
	}
}
