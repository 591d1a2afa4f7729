// Stand-in for a SharePoint server, used for tests and examples: the console entry point.
// Usage: SharePoint.exe PORT USER PASSWORD [--auth None|Basic|Digest|Ntlm|Negotiate] [--list TITLE[,FIELD[:TYPE]]...]... [--item LIST[,FIELD=VALUE]...]...
using System;
using System.Threading;

namespace SharePointStandIn {
	internal static class Program {
		private static int Main(string[] args) {
			if (args.Length < 3) {
				Console.Error.WriteLine("usage: SharePoint.exe PORT USER PASSWORD [--auth None|Basic|Digest|Ntlm|Negotiate] [--list TITLE[,FIELD[:TYPE]]...]... [--item LIST[,FIELD=VALUE]...]...");
				return 2;
			}
			SharePointServer server = new SharePointServer(int.Parse(args[0]), args[1], args[2]);
			for (int i = 3; i + 1 < args.Length; i += 2) {
				if (args[i] == "--auth") {
					server.AuthMode = (AuthMode)Enum.Parse(typeof(AuthMode), args[i + 1], true);
				} else if (args[i] == "--list") {
					string[] parts = args[i + 1].Split(',');
					string[] fields = new string[parts.Length - 1];
					Array.Copy(parts, 1, fields, 0, fields.Length);
					server.CreateList(parts[0], fields);
				} else if (args[i] == "--item") {
					string[] parts = args[i + 1].Split(',');
					string[] values = new string[2 * (parts.Length - 1)];
					for (int j = 1; j < parts.Length; j++) {
						string[] pair = parts[j].Split(new[] { '=' }, 2);
						values[2 * j - 2] = pair[0];
						values[2 * j - 1] = pair.Length > 1 ? pair[1] : "";
					}
					server.AddItem(parts[0], values);
				} else {
					Console.Error.WriteLine("unknown option " + args[i]);
					return 2;
				}
			}
			server.Start();
			Console.WriteLine("Listening on " + server.Url + " (auth " + server.AuthMode + ")");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
