using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// The realizer: the print view, its settings and sign-in, the web download,
/// uploads, the 3D Hubs order and the remote log; then the rules they rest on. Each test starts
/// from a copy of one data folder that a first start (licence, birth date 1 February 2000) made.
/// The bundled creation has four parts: body (grey), head (red), two arms (grey).
/// </summary>
public class RealizerTests {
	// Into the editor with the bundled creation, the realize button, the first visit's help closed.
	const string OpenPrintView = "tap 512 384\nwait 1.2\ntap 972 52\nwait 0.3\ntap 512 250\n";
	// The print bar: size minus and plus, all and no parts, split by colour, settings, make (cancel while making).
	const string Minus = "tap 52 52\n", Plus = "tap 212 52\n", AllParts = "tap 312 52\n", NoParts = "tap 392 52\n",
		Split = "tap 492 52\n", Settings = "tap 732 52\n", Make = "tap 940 55\n";
	// The print settings: the output list and its rows, the connect button, a tap outside closes the pane.
	const string Output = "tap 600 590\n", MakerBot = "tap 600 500\n", Dropbox = "tap 600 460\n", Autodesk123D = "tap 600 380\n",
		Connect = "tap 470 250\n", CloseSettings = "tap 1000 400\nwait 0.5\n";
	// The order tab, and the first visit's help of the order mode closed.
	const string OrderMode = "tap 562 724\nwait 0.5\ntap 512 250\n";

	[Fact]
	public void PrintViewLaysOutThePartsAndEstimates() {
		PlayerRun run = PlayerRun.Start(PlayerRun.StartedDataFolder(), OpenPrintView + "screen\n" + Plus + "screen\n" + Minus + Minus + "screen\n"
			+ NoParts + "wait 0.5\nscreen\n" + AllParts + "wait 0.5\ntap 263 380\nwait 0.5\nscreen\n" + Minus + Minus + "screen\n"
			+ OrderMode + Minus + "screen\n" + string.Concat(Enumerable.Repeat(Plus, 10)) + "screen\nquit\n");
		// The parts' estimates at 100%: 23.5 g and 2 h 23 min; the size factors scale them.
		string full = run.Screen(0);
		Assert.Equal(new[] { "100%", "2:23", "24 g", "120 x 25 x 75 mm" },
			new[] { "SizeText", "TimeText", "WeightText", "DimensionsText" }.Select(n => Text(full, n)));
		Assert.Equal(4, Regex.Matches(full, "^object Mesh\\(Clone\\)", RegexOptions.Multiline).Count);
		Assert.Equal(new[] { "125%", "3:48", "42 g", "150 x 31 x 94 mm" },
			new[] { "SizeText", "TimeText", "WeightText", "DimensionsText" }.Select(n => Text(run.Screen(1), n)));
		Assert.Equal(new[] { "75%", "1:18", "11 g" }, new[] { "SizeText", "TimeText", "WeightText" }.Select(n => Text(run.Screen(2), n)));
		// No parts: the plates are empty and nothing is estimated.
		string none = run.Screen(3);
		Assert.Equal(new[] { "0:00", "0 g" }, new[] { "TimeText", "WeightText" }.Select(n => Text(none, n)));
		Assert.DoesNotContain("object Mesh(Clone)", none);
		// All parts back, then an arm tapped off its plate.
		string threeParts = run.Screen(4);
		Assert.Equal(3, Regex.Matches(threeParts, "^object Mesh\\(Clone\\)", RegexOptions.Multiline).Count);
		Assert.Equal(new[] { "1:12", "10 g" }, new[] { "TimeText", "WeightText" }.Select(n => Text(threeParts, n)));
		// The size stops at 50%, an order at 75% and both at 300%.
		Assert.Equal(new[] { "50%", "75%", "300%" }, new[] { 5, 6, 7 }.Select(i => Text(run.Screen(i), "SizeText")));
	}

	[Fact]
	public void SettingsAreSavedAndMakerBotSignInKeepsItsToken() {
		string data = PlayerRun.StartedDataFolder(), settingsFile = Path.Combine(data, "settings");
		// Port 8088, maker Ultimaker (its first printer, the Ultimaker 2, follows), output MakerBot, connect.
		using (LivePlayer player = new LivePlayer(data, OpenPrintView + Settings
				+ "tap 480 250\nkey Backspace\nkey Backspace\nkey Backspace\nkey Backspace\ntype 8088\ntap 600 530\ntap 600 440\n"
				+ Output + MakerBot + Connect)) {
			player.Until(() => Read(settingsFile).Contains("\"fullname\":\"Sam Parker\""));
			JsonNode settings = JsonNode.Parse(Read(settingsFile));
			Assert.Equal("Ultimaker", (string)settings["printer"]["maker"]);
			Assert.Equal("Ultimaker 2", (string)settings["printer"]["type"]);
			Assert.Equal(22.3, (double)settings["printer"]["size"][0], 2);
			Assert.Equal(8088, (int)settings["outputs"]["localweb"]["port"]);
			Assert.Equal("makerbot", (string)settings["outputs"]["selected"]);
			Assert.Equal("player", (string)settings["outputs"]["makerbot"]["username"]);
			// The token the service gave is kept, muddled.
			string given = Regex.Match(player.Output, "\"access_token\":\"(\\w+)\"").Groups[1].Value;
			string kept = (string)settings["outputs"]["makerbot"]["token"];
			Assert.NotEmpty(given);
			Assert.NotEmpty(kept);
			Assert.DoesNotContain(given, kept);
			Assert.Contains("\"" + WebServer.APPNAME + " is connected to MakerBot Thingiverse.\"", player.Do(""));
			// Disconnect.
			Assert.Contains("\"Connect to Makerbot Cloud\"", player.Do(Connect));
			player.Send(CloseSettings);
			player.Quit();
		}
		Assert.Equal("", (string)JsonNode.Parse(Read(settingsFile))["outputs"]["makerbot"]["token"]);
	}

	[Fact]
	public void WebDownloadServesThePlatesAsStlArchives() {
		using (LivePlayer player = new LivePlayer(PlayerRun.StartedDataFolder(), OpenPrintView + Make)) {
			string address = player.Address();
			string page = player.Fetch(address + "/").Text;
			string[] archives = Regex.Matches(page, "href=\"([^\"]+\\.zip)\"").Select(m => m.Groups[1].Value).ToArray();
			Assert.Single(archives);
			Assert.Matches("^" + WebServer.APPNAME + "_\\d{4}_\\d{4}_S-100\\.zip$", archives[0]);
			Dictionary<string, float[]> parts = Stls(player.Fetch(address + "/" + archives[0]).Bytes);
			// One unit of the creation is 50 mm at 100%.
			Assert.Equal(new[] { "arm_1_Grey.stl", "arm_2_Grey.stl", "body_Grey.stl", "head_Red.stl" }, parts.Keys.OrderBy(k => k));
			Assert.Equal(new float[] { 40, 50, 25 }, parts["body_Grey.stl"]);
			Assert.Equal(new float[] { 25, 25, 25 }, parts["head_Red.stl"]);
			Assert.Equal(new float[] { 12.5f, 40, 12.5f }, parts["arm_1_Grey.stl"]);
			// Cancel: the server stops serving the plates.
			player.Do(Make);
			Assert.Equal(503, player.Fetch(address + "/").Status);
			player.Quit();
		}
	}

	[Fact]
	public void UploadToDropboxDeliversThePlate() {
		var dropbox = TestServices.Host.Dropbox;
		lock (dropbox) dropbox.Files.Clear();
		string data = PlayerRun.StartedDataFolder();
		Assert.Matches("\"" + WebServer.APPNAME + "_\\d{4}_\\d{4} was uploaded to Dropbox \\(1\\.\\d KB\\)\\.\"",
			SignInAndMake(data, Dropbox, "\"dropbox\":{\"username\":\"Sam Parker\"", "Upload done, status: 200"));
		KeyValuePair<string, byte[]> plate;
		lock (dropbox) plate = Assert.Single(dropbox.Files);
		Assert.Matches("^/(" + WebServer.APPNAME + "_\\d{4}_\\d{4})/\\1_S-100\\.zip$", plate.Key);
		Assert.Equal(new[] { "arm_1_Grey.stl", "arm_2_Grey.stl", "body_Grey.stl", "head_Red.stl" }, Stls(plate.Value).Keys.OrderBy(k => k));
	}

	[Fact]
	public void UploadToAutodeskSendsThePlateOverTls() {
		var autodesk = TestServices.Host.Autodesk;
		string data = PlayerRun.StartedDataFolder();
		// Its API answers only over TLS.
		Assert.Matches("\"" + WebServer.APPNAME + "_\\d{4}_\\d{4} was uploaded to Autodesk 123D \\(1\\.\\d KB\\)\\.\"",
			SignInAndMake(data, Autodesk123D, "\"username\":\"player\"},\"autodeskspark\"", "Upload done, status: "));
		byte[] plate;
		lock (autodesk) plate = autodesk.Files.Last(f => f.Name.EndsWith("_S-100.zip")).Data;
		Assert.Equal(new[] { "arm_1_Grey.stl", "arm_2_Grey.stl", "body_Grey.stl", "head_Red.stl" }, Stls(plate).Keys.OrderBy(k => k));
	}

	[Fact]
	public void HubsOrderPostsSignedModelsAndOpensTheCart() {
		var hubs = TestServices.Host.Hubs3D;
		lock (hubs) {
			hubs.Models.Clear();
			hubs.Carts.Clear();
			hubs.Refused.Clear();
		}
		using (LivePlayer player = new LivePlayer(PlayerRun.StartedDataFolder(), OpenPrintView + OrderMode + Make)) {
			player.Until(() => { lock (hubs) return hubs.Carts.Count > 0; });
			string cartUrl;
			lock (hubs) cartUrl = hubs.Carts[0].Url;
			// The game has the cart's address (it logs it), then shows the popup.
			player.Until("\n" + cartUrl + "\n");
			string popup = player.Do("");
			Assert.Contains("label Message (262,380 500x120) \"Your parts are on 3D Hubs.\nPlease complete your order.\"", popup);
			Assert.Contains("button OrderButton (412,300 200x60) \"Open the cart\"", popup);
			player.Send("tap 512 330\n");
			player.Until("OpenURL: " + cartUrl);
			player.Quit();
		}
		lock (hubs) {
			// The service takes only requests signed with OAuth 1.0 (HMAC-SHA1).
			Assert.Empty(hubs.Refused);
			Assert.Equal(4, hubs.Models.Count);
			Assert.All(hubs.Models, m => Assert.Equal(12, m.Triangles));
			Assert.Equal(hubs.Models.Select(m => m.Id).OrderBy(i => i), Assert.Single(hubs.Carts).ModelIds.OrderBy(i => i));
		}
	}

	[Fact]
	public void RemoteLogIsPutToS3() {
		var s3 = TestServices.Host.S3;
		lock (s3) s3.Objects.Clear();
		string data = PlayerRun.StartedDataFolder(), settingsFile = Path.Combine(data, "settings");
		// Port -1 comes only from the settings file; the field takes 1 to 65535.
		File.WriteAllText(settingsFile, File.ReadAllText(settingsFile).Replace("\"port\":2014", "\"port\":-1"));
		// Making with port -1 logs the web server's failure; the logger sends once lines stop coming for 5 s.
		using (LivePlayer player = new LivePlayer(data, OpenPrintView + Make)) {
			player.Until(() => { lock (s3) return s3.Objects.Any(o => o.Text.Contains("port -1")); }, 40);
			player.Quit();
		}
		lock (s3) {
			Assert.All(s3.Objects, o => {
				Assert.Equal("console.modio3d.com", o.Bucket);
				Assert.Matches("^\\d{4}_\\d{4}_\\d{2}_\\d{3}$", o.Key);
				Assert.Equal("text/plain", o.ContentType);
				Assert.Equal("public-read", o.Acl);
			});
			Assert.Contains(s3.Objects, o => o.Text.Contains("Log uploader thread starting"));
		}
	}

	// ------------------------------------------------------------------ the rules these rest on

	[Fact]
	public void SplitByColourMakesOnePlatePerColour() {
		using (LivePlayer player = new LivePlayer(PlayerRun.StartedDataFolder(), OpenPrintView + Split + Make)) {
			string address = player.Address();
			string page = player.Fetch(address + "/").Text;
			string[] archives = Regex.Matches(page, "href=\"([^\"]+\\.zip)\"").Select(m => m.Groups[1].Value).ToArray();
			Assert.Equal(2, archives.Length);
			Dictionary<string, string[]> plates = archives.ToDictionary(a => a.Substring(a.LastIndexOf('_') + 1),
				a => Stls(player.Fetch(address + "/" + a).Bytes).Keys.OrderBy(k => k).ToArray());
			// The plate's name carries the colour; its parts' names do not.
			Assert.Equal(new[] { "arm_1.stl", "arm_2.stl", "body.stl" }, plates["Grey.zip"]);
			Assert.Equal(new[] { "head.stl" }, plates["Red.zip"]);
			player.Quit();
		}
	}

	[Fact]
	public void ARequestToAServerThatNeverAnswersTimesOut() {
		TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
		silent.Start();
		try {
			Task request = Task.Run(() => new Http().Request("127.0.0.1", ((IPEndPoint)silent.LocalEndpoint).Port, 500, "GET / HTTP/1.1\r\n\r\n", 1000));
			Assert.True(((IAsyncResult)request).AsyncWaitHandle.WaitOne(10000));
			Assert.True(request.IsFaulted);
		} finally {
			silent.Stop();
		}
	}

	[Fact]
	public void NothingIsMadeWithNoParts() {
		string screen = PlayerRun.Start(PlayerRun.StartedDataFolder(), OpenPrintView + NoParts + Make + "wait 1\nscreen\nquit\n").Screen();
		// The make button under the tap is greyed, and its download pane stays below the screen.
		Assert.Contains("texture MakeButton (880,15 120x80) [MakeGrayed]", screen);
		Assert.Contains("texture DownloadPane (212,-100 600x90)", screen);
	}

	[Fact]
	public void CancelStopsAnUpload() {
		var dropbox = TestServices.Host.Dropbox;
		lock (dropbox) dropbox.Files.Clear();
		string data = PlayerRun.StartedDataFolder();
		// Split by colour: two plates to send.
		using (LivePlayer player = new LivePlayer(data, OpenPrintView + Split + Settings + Output + Dropbox + Connect)) {
			player.Until(() => Read(Path.Combine(data, "settings")).Contains("\"dropbox\":{\"username\":\"Sam Parker\""));
			// The service answers nothing while the test holds it: the first plate stays on its way.
			Monitor.Enter(dropbox);
			try {
				player.Send(CloseSettings + Make);
				player.Until("Uploading " + WebServer.APPNAME + "_");
				Assert.Matches("\ntext Text \\([^)]*\\) \"Cancelling", player.Do(Make));
			} finally {
				Monitor.Exit(dropbox);
			}
			player.Until("Upload done, status: 499");
			// The upload pane has slid away.
			Assert.Contains("texture UploadPane (212,-100 600x90)", player.Do("wait 0.5\n"));
			player.Quit();
		}
		lock (dropbox) Assert.True(dropbox.Files.Count < 2);
	}

	// ------------------------------------------------------------------ reading what the game made

	/// <summary>
	/// Picks the output row and connects; once the settings hold the sign-in, makes, and returns the
	/// screen after the upload is done.
	/// </summary>
	static string SignInAndMake(string data, string row, string signedIn, string done) {
		using (LivePlayer player = new LivePlayer(data, OpenPrintView + Settings + Output + row + Connect)) {
			player.Until(() => Read(Path.Combine(data, "settings")).Contains(signedIn));
			player.Send(CloseSettings + Make);
			player.Until(done);
			string screen = player.Do("wait 0.2\n");
			player.Quit();
			return screen;
		}
	}

	/// <summary>The text of the shown GUIText of that name (one on the screen, not slid below it).</summary>
	static string Text(string screen, string name) {
		foreach (Match m in Regex.Matches(screen, "^text " + name + " \\((-?\\d+),(-?\\d+) [^)]*\\) \"(.*)\"$", RegexOptions.Multiline))
			if (int.Parse(m.Groups[2].Value) >= 0) return m.Groups[3].Value;
		return null;
	}

	static string Read(string file) {
		try {
			return File.ReadAllText(file);
		} catch (IOException) {
			return "";
		}
	}

	/// <summary>The binary STLs of a zip archive: their sizes (x, y, z extents, rounded to 0.1).</summary>
	static Dictionary<string, float[]> Stls(byte[] zip) {
		Dictionary<string, float[]> sizes = new Dictionary<string, float[]>();
		using (ZipArchive archive = new ZipArchive(new MemoryStream(zip)))
			foreach (ZipArchiveEntry entry in archive.Entries.Where(e => e.Name.EndsWith(".stl"))) {
				MemoryStream s = new MemoryStream();
				using (Stream e = entry.Open()) e.CopyTo(s);
				byte[] b = s.ToArray();
				uint triangles = BitConverter.ToUInt32(b, 80);
				Assert.Equal(84 + 50 * triangles, (uint)b.Length);
				float[] min = { float.MaxValue, float.MaxValue, float.MaxValue }, max = { float.MinValue, float.MinValue, float.MinValue };
				for (int t = 0; t < triangles; t++)
					for (int v = 1; v <= 3; v++)
						for (int k = 0; k < 3; k++) {
							float c = BitConverter.ToSingle(b, 84 + 50 * t + 12 * v + 4 * k);
							min[k] = Math.Min(min[k], c);
							max[k] = Math.Max(max[k], c);
						}
				sizes[entry.Name] = Enumerable.Range(0, 3).Select(k => (float)Math.Round(max[k] - min[k], 1)).ToArray();
			}
		return sizes;
	}
}

/// <summary>
/// The player with its input given as the test goes, for tests that wait on a service in real
/// time: frames run only on input, so while waiting the test keeps feeding short waits.
/// </summary>
sealed class LivePlayer : IDisposable {
	readonly Process process;
	readonly StringBuilder output = new StringBuilder();
	// Short waits sent and not begun yet: at most one, so that no backlog of frames builds up.
	int waitsQueued;
	static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

	public LivePlayer(string dataFolder, string input) {
		ProcessStartInfo info = new ProcessStartInfo("dotnet") {
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			WorkingDirectory = AppContext.BaseDirectory,
		};
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
		info.ArgumentList.Add(dataFolder);
		info.Environment["LANG"] = "en_US.UTF-8";
		info.Environment["UNITY_HOST_MAP"] = TestServices.Host.HostMap;
		info.Environment["SSL_CERT_FILE"] = TestServices.Host.CertificatePath;
		process = Process.Start(info);
		DataReceivedEventHandler keep = (sender, e) => {
			if (e.Data == "> wait 0.1") Interlocked.Decrement(ref waitsQueued);
			if (e.Data != null) lock (output) output.Append(e.Data).Append('\n');
		};
		process.OutputDataReceived += keep;
		process.ErrorDataReceived += keep;
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
		Send(input);
	}

	public string Output { get { lock (output) return output.ToString(); } }

	public void Send(string lines) {
		process.StandardInput.Write(lines);
		process.StandardInput.Flush();
	}

	/// <summary>Runs the game until the condition holds.</summary>
	public void Until(Func<bool> done, int seconds = 30) {
		Stopwatch clock = Stopwatch.StartNew();
		while (!done()) {
			if (process.HasExited || clock.Elapsed.TotalSeconds > seconds) Assert.Fail("Waited in vain; the player's output:\n" + Output);
			if (Interlocked.CompareExchange(ref waitsQueued, 1, 0) == 0) Send("wait 0.1\n");
			Thread.Sleep(20);
		}
	}

	public void Until(string text) {
		Until(() => Output.Contains(text));
	}

	/// <summary>Carries out the lines, then returns the screen as it is after them.</summary>
	public string Do(string lines) {
		const string end = "\n> wait 0\n";
		int n = Regex.Matches(Output, end).Count;
		Send(lines + "screen\nwait 0\n");
		Until(() => Regex.Matches(Output, end).Count > n);
		string o = Output;
		int at = 0;
		for (int i = 0; i <= n; i++) at = o.IndexOf(end, at + 1, StringComparison.Ordinal);
		int from = o.LastIndexOf("> screen\n", at, StringComparison.Ordinal);
		return o.Substring(from, at - from);
	}

	/// <summary>The web download's address as the game shows it.</summary>
	public string Address() {
		Match m = Regex.Match(Do("wait 0.5\n"), "\"Download at (http://[\\d.]+:\\d+)\"");
		Assert.True(m.Success, Output);
		return m.Groups[1].Value;
	}

	/// <summary>Gets a URL while the game runs (the game's web server answers from its frames).</summary>
	public (int Status, string Text, byte[] Bytes) Fetch(string url) {
		var response = client.GetAsync(url);
		Until(() => response.IsCompleted);
		byte[] body = response.Result.Content.ReadAsByteArrayAsync().Result;
		return ((int)response.Result.StatusCode, Encoding.UTF8.GetString(body), body);
	}

	public void Quit() {
		Send("quit\n");
		if (!process.WaitForExit(30000)) process.Kill(true);
	}

	public void Dispose() {
		if (!process.HasExited) process.Kill(true);
		process.Dispose();
	}
}
