using System;
using System.Collections.Generic;

namespace CertStore
{
	/// <summary>A list of strings that grows or shrinks to a given size.</summary>
	internal class StringList
	{
		private List<string> items = new List<string>();

		// a new list holding the same strings
		public StringList Copy()
		{
			StringList copy = new StringList();
			copy.items.AddRange(items);
			return copy;
		}

		// count
		public int GetCount()
		{
			return items.Count;
		}

		public string GetItem(int i)
		{
			return i >= 0 && i < items.Count ? items[i] : "";
		}

		// set the size: new entries are empty, extra ones are dropped
		public void SetSize(int count)
		{
			while (items.Count < count)
				items.Add("");
			if (items.Count > count)
				items.RemoveRange(count, items.Count - count);
		}

		public void SetItem(int i, string value)
		{
			if (i >= items.Count)
				SetSize(i + 1);
			items[i] = value;
		}
	}
}
