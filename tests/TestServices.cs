using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Services;

/// <summary>
/// The service stand-ins every test's player talks to, started once for the test run on the ports
/// the game uses (443, 80). For the run, /etc/hosts sends the services' host names to them; those
/// lines carry a marker and go at the end of the run (and stale ones of an earlier run at the start).
/// </summary>
public static class TestServices {
	const string HostsFile = "/etc/hosts", Marker = " # test-services";
	static ServiceHost host;

	public static ServiceHost Host {
		get {
			lock (typeof(TestServices)) {
				if (host == null) {
					host = ServiceHost.Start(Path.Combine(Path.GetTempPath(), "test-services-cert.pem"), 443, 80);
					HttpServer.Log = null;
					SetHostsLines(host.HostsFileLines);
					AppDomain.CurrentDomain.ProcessExit += (sender, e) => {
						SetHostsLines(new string[0]);
						host.Dispose();
					};
				}
				return host;
			}
		}
	}

	/// <summary>Replaces the marked lines of the hosts file with the given ones.</summary>
	static void SetHostsLines(IEnumerable<string> lines) {
		string[] kept = File.ReadAllLines(HostsFile).Where(l => !l.EndsWith(Marker)).ToArray();
		File.WriteAllLines(HostsFile, kept.Concat(lines.Select(l => l + Marker)));
	}
}
