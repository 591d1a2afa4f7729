using System;
using System.Collections;

namespace CertStore
{
	/// <summary>A list of objects, with the accessors the engines use.</summary>
	internal class ObjectList : ArrayList
	{
		public ObjectList()
		{
		}

		public ObjectList(int capacity) : base(capacity)
		{
		}

		// count
		public int GetCount()
		{
			return Count;
		}

		public object GetItem(int index)
		{
			return this[index];
		}

		// last item, or null when empty
		public object GetLast()
		{
			return Count == 0 ? null : this[Count - 1];
		}

		public void SetItem(object item, int index)
		{
			this[index] = item;
		}

		// truncate to count items
		public void Truncate(int count)
		{
			if (count < Count)
				RemoveRange(count, Count - count);
		}
	}
}
