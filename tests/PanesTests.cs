/*
 * Runs the player through PlayerRun with scripted taps and checks the purchase, snapshot, help and
 * analytics panes by their screen listings, the process output, files left in the data folder and
 * events recorded on TestServices.Host. Each test takes a fresh data folder and begins with
 * FirstStart, or BornIn for another birth year, to get past the licence and birth date. Screen(n)
 * returns the listing after the n-th "screen" input, so the assertions depend on where the script
 * places those lines. Some tests start a second run on the same folder to check what was saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The purchase, snapshot, help and about, and analytics panes.</summary>
public class PanesTests {
	// A new creation, the part drawer's kit level, the scorpion kit: a kit for sale.
	const string ToLockedKit = "tap 52 52\nwait 1\ntap 977 657\nwait 1\ntap 967 576\nwait 1\n";
	// Open the first creation and take a snapshot.
	const string Snapshot = "tap 512 384\nwait 3\ntap 52 552\nwait 1\n";

	static string BornIn(int year) {
		// FirstStart taps the year row at 748 - 24 * (years since 2000). This swaps in the same
		// formula for the given year; for example, ten years back taps 748 - 240 = 508.
		return PlayerRun.FirstStart.Replace("tap 62 " + (748 - 24 * (DateTime.Now.Year - 2000)) + "\n", "tap 62 " + (748 - 24 * (DateTime.Now.Year - year)) + "\n");
	}

	[Fact]
	public void ALockedKitOpensTheBuyPaneAndStaysLocked() {
		string data = PlayerRun.NewDataFolder();
		PlayerRun run = PlayerRun.Start(data, PlayerRun.FirstStart + ToLockedKit + "screen\ntap 662 204\nwait 1\nscreen\ntap 100 400\nwait 2\nscreen\nquit\n");
		Assert.Contains("text KitText (262,566 134x34) \"scorpion\"", run.Screen(0));
		Assert.Contains("texture BuyPane (212,134 600x500)", run.Screen(0));
		Assert.Contains("[Store] purchase scorpion: unpaid", run.Output);
		Assert.Contains("texture BuyPane (212,134 600x500)", run.Screen(1));
		// A tap outside closes the pane, which reports the refusal once: the drawer goes back to a
		// granted kit and the pane stays closed.
		Assert.Contains("texture BuyPane (512,384 0x0)", run.Screen(2));
		Assert.Contains("[elf_selected]", run.Screen(2));
		// Across the pane's two screens, the kit image appears only once in the output.
		Assert.Single(Regex.Matches(run.Output, "KitImages/scorpionMain"));

		// The saved folder has already passed the first start, so a short wait replaces it, and
		// the kit still shows the buy pane.
		PlayerRun again = PlayerRun.Start(data, "wait 1\n" + ToLockedKit + "screen\nquit\n");
		Assert.Contains("texture BuyPane (212,134 600x500)", again.Screen(0));
	}

	[Fact]
	public void ASnapshotIsSavedSharedAndMailed() {
		string data = PlayerRun.NewDataFolder();
		PlayerRun run = PlayerRun.Start(data, PlayerRun.FirstStart + Snapshot + "screen\ntap 512 214\nwait 1\ntap 312 214\nwait 1\ntap 712 214\nwait 1\nquit\n");
		// An empty group is returned when no share line exists, which makes the next assertions
		// fail.
		string shot = Regex.Match(run.Output, "\\[Share\\] .* image: (.*)").Groups[1].Value;
		Assert.Equal(Path.Combine(data, "Snapshots"), Path.GetDirectoryName(shot));
		byte[] png = File.ReadAllBytes(shot);
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
		// PNG bytes 16 to 19 hold the IHDR width as a big-endian integer.
		Assert.Equal(512, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
		Assert.Contains("texture ShareButton", run.Screen());
		Assert.Matches("\\[Mail\\] .* attachment: " + Regex.Escape(shot), run.Output);
		Assert.Single(Directory.GetFiles(Path.Combine(data, "Pictures")));
	}

	[Fact]
	public void NoSharingUnderThirteen() {
		// A player who is ten years old is below the sharing age of thirteen.
		PlayerRun run = PlayerRun.Start(PlayerRun.NewDataFolder(), BornIn(DateTime.Now.Year - 10) + Snapshot + "screen\nquit\n");
		Assert.Contains("texture MailButton", run.Screen());
		Assert.DoesNotContain("ShareButton", run.Screen());
	}

	[Fact]
	public void HelpPlaysAndPagesAndSupportOpens() {
		string data = PlayerRun.NewDataFolder();
		// The drag pages the help to its second video.
		PlayerRun run = PlayerRun.Start(data, PlayerRun.FirstStart + "tap 972 712\nscreen\nwait 1.2\nscreen\ndrag 700 400 300 400 10\nwait 2\nscreen\n"
			+ "tap 445 182\nwait 1\ntap 20 20\nwait 1\ntap 579 182\nwait 1\nquit\n");
		Assert.Contains("[Video0Frame0]", run.Screen(0));
		Assert.Contains("[Video0Frame1]", run.Screen(1));
		Assert.Matches("texture HelpVideo\\(Clone\\) \\(0,250 461x346\\) \\[Video1Frame", run.Screen(2));
		Assert.Contains("OpenURL: http://support.example", run.Output);
	}

	[Fact]
	public void AnalyticsEventsCarryTheSuperPropertiesAndStopWhenSwitchedOff() {
		var events = TestServices.Host.Mixpanel.Events;
		string data = PlayerRun.NewDataFolder();
		// The list is shared through TestServices.Host, so every access holds its lock, and it is
		// cleared before the run.
		lock (events) events.Clear();
		PlayerRun.Start(data, PlayerRun.FirstStart + "tap 972 712\nwait 1\ntap 445 182\nwait 1\ntap 166 174\nwait 2\nquit\n");
		lock (events) {
			Assert.Contains(events, e => e.Name == "data collection switch" && (string)e.Properties["status"] == "off");
			// Every event carries the super properties.
			Assert.All(events, e => Assert.True(e.Properties.ContainsKey("distinct_id") && e.Properties.ContainsKey("token") && e.Properties.ContainsKey("Platform")));
			events.Clear();
		}
		Assert.Contains("\"analyticsOn\":false", File.ReadAllText(Path.Combine(data, "settings")));
		// The same taps without the switch tap show that the saved setting keeps events from being
		// sent.
		PlayerRun.Start(data, "wait 1\ntap 972 712\nwait 1\ntap 445 182\nwait 2\nquit\n");
		lock (events) Assert.Empty(events);
	}
}
