// Console entry for the service stand-ins: starts them all, prints where they listen and how to point the game at them, and runs until stopped.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Services
{
	public static class Program
	{
		/// <summary>Services [--cert PATH] [--tls-port N] [--http-port N] [--cert-only]</summary>
		public static int Main(string[] args)
		{
			string cert = Path.Combine(Path.GetTempPath(), "services-cert.pem");
			int tls = 443, plain = 80;
			bool certOnly = false;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--cert" && i + 1 < args.Length) cert = args[++i];
				else if (args[i] == "--tls-port" && i + 1 < args.Length) tls = int.Parse(args[++i]);
				else if (args[i] == "--http-port" && i + 1 < args.Length) plain = int.Parse(args[++i]);
				else if (args[i] == "--cert-only") certOnly = true;
				else
				{
					Console.Error.WriteLine("Usage: Services [--cert PATH] [--tls-port N] [--http-port N] [--cert-only]");
					return 2;
				}
			}
			if (certOnly)
			{
				ServiceHost.Certificate(Path.GetFullPath(cert), ServiceHost.CertificateNames).Dispose();
				Console.WriteLine(Path.GetFullPath(cert));
				return 0;
			}
			using (ServiceHost host = ServiceHost.Start(cert, tls, plain))
			{
				// The account's collection the game files its things in.
				host.Makerbot.AddCollection(global::Makerbot.COLLECTION_NAME);
				foreach (Service s in host.All)
				{
					string where = s == host.SaveBackup ? host.SaveBackupUrl
						: string.Join(", ", s.Hosts.Select(h => "https://" + h)) + " -> https://127.0.0.1:" + host.Tls.Port;
					Console.WriteLine(s.Name.PadRight(22) + where);
				}
				Console.WriteLine("Sign-in pages:         " + string.Join(" ", host.All.SelectMany(s => s.SignInUrls)));
				Console.WriteLine("SSL_CERT_FILE=" + host.CertificatePath);
				Console.WriteLine("UNITY_HOST_MAP=" + host.HostMap);
				Console.WriteLine("/etc/hosts lines (or set the services' static host fields to localhost; s3.amazonaws.com has no field):");
				foreach (string line in host.HostsFileLines) Console.WriteLine("  " + line);
				Console.WriteLine("Running; Ctrl+C or SIGTERM stops.");
				ManualResetEventSlim stop = new ManualResetEventSlim();
				Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
				stop.Wait();
			}
			return 0;
		}
	}
}
