using System.IO;
using Services;

/// <summary>The service stand-ins every test's player talks to, started once for the test run.</summary>
public static class TestServices {
	static ServiceHost host;

	public static ServiceHost Host {
		get {
			lock (typeof(TestServices)) {
				if (host == null) {
					host = ServiceHost.Start(Path.Combine(Path.GetTempPath(), "test-services-cert.pem"), 0, 0);
					HttpServer.Log = null;
				}
				return host;
			}
		}
	}
}
