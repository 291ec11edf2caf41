using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Runs the player as a user does: a fresh process on a data folder, fed input lines, with its
/// output kept for the test to read.
/// </summary>
public sealed class PlayerRun {
	public string Output;
	public int ExitCode;

	/// <summary>A first start: accept the licence, give 1 February 2000 as the birth date.</summary>
	public static readonly string FirstStart = "tap 660 210\ntap 337 485\ntap 62 748\ntap 512 485\ntap 62 724\ntap 687 485\ntap 62 "
		+ (748 - 24 * (DateTime.Now.Year - 2000)) + "\ntap 512 180\nwait 1\n";

	static readonly string dataRoot = Path.Combine(Path.GetTempPath(), "player-tests-" + Environment.ProcessId);

	/// <summary>A new data folder; all of them go when the test run ends.</summary>
	public static string NewDataFolder() {
		lock (dataRoot) {
			if (!Directory.Exists(dataRoot))
				AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(dataRoot, true);
			string dir = Path.Combine(dataRoot, Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}
	}

	static readonly Lazy<string> firstStartFolder = new Lazy<string>(() => {
		string data = NewDataFolder();
		Start(data, FirstStart + "quit\n");
		return data;
	});

	/// <summary>The data folder one first start left (licence accepted, birth date given, the bundled
	/// creations in place); read it, run on a copy.</summary>
	public static string FirstStartFolder { get { return firstStartFolder.Value; } }

	/// <summary>A new data folder holding a copy of the first start's.</summary>
	public static string StartedDataFolder() {
		string data = NewDataFolder();
		foreach (string file in Directory.GetFiles(FirstStartFolder, "*", SearchOption.AllDirectories)) {
			string copy = Path.Combine(data, Path.GetRelativePath(FirstStartFolder, file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		return data;
	}

	public static PlayerRun Start(string dataFolder, string input, string language = null) {
		string inputFile = Path.Combine(dataFolder, "input.txt");
		File.WriteAllText(inputFile, input);
		ProcessStartInfo info = new ProcessStartInfo("dotnet") {
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			WorkingDirectory = AppContext.BaseDirectory,
		};
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
		info.ArgumentList.Add(dataFolder);
		info.ArgumentList.Add(inputFile);
		info.Environment["LANG"] = language ?? "en_US.UTF-8";
		// The game's web requests go to the service stand-ins, never to the real services.
		info.Environment["UNITY_HOST_MAP"] = TestServices.Host.HostMap;
		info.Environment["SSL_CERT_FILE"] = TestServices.Host.CertificatePath;
		using (Process p = Process.Start(info)) {
			var stderr = p.StandardError.ReadToEndAsync();
			string output = p.StandardOutput.ReadToEnd();
			if (!p.WaitForExit(120000)) p.Kill(true);
			return new PlayerRun { Output = output + stderr.Result, ExitCode = p.ExitCode };
		}
	}

	/// <summary>The `screen` listing that follows the n-th `screen` input (0 based).</summary>
	public string Screen(int n = 0) {
		int at = -1;
		for (int i = 0; i <= n; i++) at = Output.IndexOf("> screen\n", at + 1, StringComparison.Ordinal);
		if (at < 0) return "";
		int end = Output.IndexOf("\n> ", at + 9, StringComparison.Ordinal);
		return end < 0 ? Output.Substring(at) : Output.Substring(at, end - at);
	}
}
