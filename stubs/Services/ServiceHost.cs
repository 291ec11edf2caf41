// Starts the service stand-ins on loopback: one TLS listener for every https host (a request goes by its Host header, and by its path when the host is not one of theirs) and one plain listener (the save-backup URL).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Services
{
	public sealed class ServiceHost : IDisposable
	{
		public readonly MakerbotServer Makerbot = new MakerbotServer();
		public readonly GoogleDriveServer GoogleDrive = new GoogleDriveServer();
		public readonly DropboxServer Dropbox = new DropboxServer();
		public readonly Hubs3DServer Hubs3D = new Hubs3DServer();
		public readonly AutodeskServer Autodesk = new AutodeskServer();
		public readonly MixpanelServer Mixpanel = new MixpanelServer();
		public readonly SaveBackupServer SaveBackup = new SaveBackupServer();
		public readonly S3Server S3 = new S3Server();
		/// <summary>In the order a request with an unknown host is offered to them.</summary>
		public readonly Service[] All;

		public HttpServer Tls { get; private set; }
		public HttpServer Plain { get; private set; }
		/// <summary>The certificate (PEM) to trust: SSL_CERT_FILE for the game's process. Its key is beside it (.key).</summary>
		public string CertificatePath { get; private set; }

		ServiceHost()
		{
			All = new Service[] { Makerbot, GoogleDrive, Dropbox, Hubs3D, Autodesk, Mixpanel, SaveBackup, S3 };
		}

		/// <summary>Every name the certificate holds: the services' hosts and localhost (127.0.0.1 is in it as an address).</summary>
		public static string[] CertificateNames { get { return new ServiceHost().All.SelectMany(s => s.Hosts).Append("localhost").ToArray(); } }

		/// <summary>
		/// Starts both listeners. The game reaches most services on the literal ports 443 and 80;
		/// other ports (0: any free one) only serve what goes through UNITY_HOST_MAP or a given URL.
		/// </summary>
		public static ServiceHost Start(string certificatePath = null, int tlsPort = 443, int plainPort = 80)
		{
			ServiceHost host = new ServiceHost();
			host.CertificatePath = Path.GetFullPath(certificatePath ?? Path.Combine(Path.GetTempPath(), "services-cert.pem"));
			X509Certificate2 certificate = Certificate(host.CertificatePath, CertificateNames);
			host.Tls = new HttpServer(tlsPort, certificate, host.Route);
			try { host.Plain = new HttpServer(plainPort, null, host.Route); }
			catch { host.Tls.Dispose(); throw; }
			return host;
		}

		public void Dispose()
		{
			Tls?.Dispose();
			Plain?.Dispose();
		}

		/// <summary>For the WWW stand-in: the hosts the game reaches through WWW, sent to the TLS listener.</summary>
		public string HostMap { get { return string.Join(",", Hubs3D.Hosts.Concat(Mixpanel.Hosts).Select(h => h + "=127.0.0.1:" + Tls.Port)); } }

		/// <summary>/etc/hosts lines for host names the game connects to by name (s3.amazonaws.com has no setting; the others are needed unless their static host fields are set to localhost).</summary>
		public IEnumerable<string> HostsFileLines { get { return All.Except(new Service[] { Hubs3D, Mixpanel }).SelectMany(s => s.Hosts).Select(h => "127.0.0.1 " + h); } }

		public string SaveBackupUrl { get { return "http://127.0.0.1:" + Plain.Port + SaveBackup.UploadPath; } }

		Response Route(Request r)
		{
			Service[] named = All.Where(s => s.Hosts.Contains(r.Host)).ToArray();
			foreach (Service s in named.Length > 0 ? named : All)
			{
				Response response;
				lock (s) response = s.Serve(r);
				if (response != null) return response;
			}
			return null;
		}

		/// <summary>
		/// The certificate at path (PEM, key in path less extension + ".key") when it names every
		/// host; otherwise a new self-signed one for the names and 127.0.0.1, written there.
		/// </summary>
		public static X509Certificate2 Certificate(string path, IEnumerable<string> names)
		{
			string keyPath = Path.ChangeExtension(path, ".key");
			if (File.Exists(path) && File.Exists(keyPath))
			{
				using (X509Certificate2 pem = X509Certificate2.CreateFromPemFile(path, keyPath))
				{
					X509SubjectAlternativeNameExtension san = pem.Extensions.OfType<X509SubjectAlternativeNameExtension>().FirstOrDefault();
					if (san != null && !names.Except(san.EnumerateDnsNames()).Any() && pem.NotAfter > DateTime.Now.AddDays(1))
						return X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);
				}
			}
			using (ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
			{
				CertificateRequest request = new CertificateRequest("CN=Loopback service stand-ins", key, HashAlgorithmName.SHA256);
				SubjectAlternativeNameBuilder sanBuilder = new SubjectAlternativeNameBuilder();
				foreach (string name in names) sanBuilder.AddDnsName(name);
				sanBuilder.AddIpAddress(IPAddress.Loopback);
				request.CertificateExtensions.Add(sanBuilder.Build());
				request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
				request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
				request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
				using (X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(2)))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
					File.WriteAllText(path, made.ExportCertificatePem() + "\n");
					File.WriteAllText(keyPath, key.ExportPkcs8PrivateKeyPem() + "\n");
					return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pkcs12), null);
				}
			}
		}
	}
}
