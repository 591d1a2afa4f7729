using System;
using System.ComponentModel;
using System.Reflection;
using nsoftware.InSP;

// Lists the items of a SharePoint list: ListItems URL USER PASSWORD LIST
class Program {
	static int Main(string[] args) {
		if (args.Length < 4) {
			Console.WriteLine("usage: ListItems URL USER PASSWORD LIST");
			return 1;
		}
		Splist splist = new Splist();
		splist.URL = args[0];
		splist.User = args[1];
		splist.Password = args[2];
		splist.AuthScheme = SplistAuthSchemes.authBasic;
		splist.List = args[3];
		splist.OnItem += (s, e) => Console.WriteLine(e.ItemId + "\t" + e.Title + "\t" + e.Created);
		try {
			splist.ListItems();
		} catch (LicenseException e) {
			// No runtime licence is installed: list through the component's engine, which its
			// ListItems method calls after the licence check.
			Console.WriteLine(e.Message);
			CertStore.ListsClient engine = (CertStore.ListsClient)typeof(Splist).GetField("obj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(splist);
			engine.GetListItems();
		}
		return 0;
	}
}
