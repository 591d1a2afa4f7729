using System;

namespace CertStore
{
	/// <summary>One configuration request: "Name" (or "Name[i]") reads a setting, "Name=Value" sets it.</summary>
	internal class IRequestOptions
	{
		private string name;
		private string value;
		private bool isGet;

		public IRequestOptions(string nameAndValue)
		{
			if (nameAndValue == null)
				nameAndValue = "";
			int eq = nameAndValue.IndexOf('=');
			isGet = eq < 0;
			name = (isGet ? nameAndValue : nameAndValue.Substring(0, eq)).Trim();
			value = isGet ? "" : nameAndValue.Substring(eq + 1);
			// "Name[i]" reads entry i of an indexed setting: GetInt() gives the index.
			int bracket = name.IndexOf('[');
			if (isGet && bracket > 0 && name.EndsWith("]")) {
				value = name.Substring(bracket + 1, name.Length - bracket - 2);
				name = name.Substring(0, bracket);
			}
		}

		// name matches
		public bool Matches(string name)
		{
			return string.Equals(this.name, name, StringComparison.OrdinalIgnoreCase);
		}

		// is a get
		public bool IsGet()
		{
			return isGet;
		}

		public string GetValue()
		{
			return value;
		}

		public int GetInt()
		{
			int n;
			return int.TryParse(value.Trim(), out n) ? n : 0;
		}

		public long GetLong()
		{
			long n;
			return long.TryParse(value.Trim(), out n) ? n : 0;
		}

		public bool GetBool()
		{
			string v = value.Trim();
			return v == "1" || string.Equals(v, "true", StringComparison.OrdinalIgnoreCase);
		}
	}
}
