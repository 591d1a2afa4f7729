// Stand-in relay for tests: the console entry point.
// Usage: Relay.exe PORT [USER PASSWORD]
using System;
using System.Threading;

namespace RelayStandIn {
	internal static class Program {
		private static int Main(string[] args) {
			if (args.Length != 1 && args.Length != 3) {
				Console.Error.WriteLine("usage: Relay.exe PORT [USER PASSWORD]");
				return 2;
			}
			Relay relay = new Relay(int.Parse(args[0]), args.Length == 3 ? args[1] : null, args.Length == 3 ? args[2] : null);
			relay.Start();
			Console.WriteLine("HTTP proxy, SOCKS4 and SOCKS5 relay on 127.0.0.1:" + relay.Port + (args.Length == 3 ? ", user " + args[1] : "") + ". Ctrl+C stops it.");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
