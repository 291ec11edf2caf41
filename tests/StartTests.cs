using System;
using System.IO;
using Xunit;

/// <summary>Start, licence and age gate, and localization, run from the player.</summary>
public class StartTests {
	// Licence accept at (660,210); age gate: day field, its first item, month field, February,
	// year field, the year 2000 (this year less 2000 rows down the list), confirm.
	const string Accept = "tap 660 210\n";
	static string BirthDate(int yearRow) {
		return "tap 337 485\ntap 62 748\ntap 512 485\ntap 62 724\ntap 687 485\ntap 62 " + (748 - 24 * yearRow) + "\ntap 512 180\n";
	}

	[Fact]
	public void LicenceAndAgeGateUnlockTheHomeScreenOnce() {
		string data = PlayerRun.NewDataFolder();
		// Before the licence is accepted its panel covers the gate and the home screen: a valid
		// date confirmed is not saved, and New opens no editor.
		PlayerRun refused = PlayerRun.Start(data, BirthDate(DateTime.Now.Year - 2000) + "tap 52 52\nwait 2\nscreen\nquit\n");
		Assert.DoesNotContain("texture BackButton (20,680 64x64)", refused.Screen(0));
		Assert.Contains("\"birthYear\":0", File.ReadAllText(Path.Combine(data, "settings")));

		PlayerRun first = PlayerRun.Start(data, "screen\n" + Accept + BirthDate(DateTime.Now.Year - 2000) + "screen\nquit\n");
		Assert.Contains("button AcceptButton", first.Screen(0));
		Assert.Contains("label AgeGateTitle", first.Screen(0));
		Assert.DoesNotContain("AcceptButton", first.Screen(1));
		Assert.DoesNotContain("AgeGateTitle", first.Screen(1));
		string settings = File.ReadAllText(Path.Combine(data, "settings"));
		Assert.Contains("\"licenseAccepted\":true", settings);
		Assert.Contains("\"birthDay\":1,\"birthMonth\":2,\"birthYear\":2000", settings);

		PlayerRun second = PlayerRun.Start(data, "screen\nquit\n");
		Assert.DoesNotContain("AcceptButton", second.Screen(0));
		Assert.DoesNotContain("AgeGateTitle", second.Screen(0));
	}

	[Fact]
	public void RejectingTheLicenceQuits() {
		string data = PlayerRun.NewDataFolder();
		PlayerRun run = PlayerRun.Start(data, "tap 364 210\nscreen\n");
		Assert.Equal(0, run.ExitCode);
		Assert.DoesNotContain("> screen", run.Output);
		Assert.DoesNotContain("\"licenseAccepted\":true", File.ReadAllText(Path.Combine(data, "settings")));
	}

	[Fact]
	public void AnInvalidOrFutureBirthDateIsRefused() {
		string data = PlayerRun.NewDataFolder();
		// 31 February 2000 does not exist; 31 December of this year is still ahead (or today).
		string feb31 = "tap 337 485\ntap 62 28\ntap 512 485\ntap 62 724\ntap 687 485\ntap 62 " + (748 - 24 * (DateTime.Now.Year - 2000)) + "\ntap 512 180\n";
		string dec31 = "tap 512 485\ntap 62 484\ntap 687 485\ntap 62 748\ntap 512 180\n";
		PlayerRun run = PlayerRun.Start(data, Accept + feb31 + "screen\n" + dec31 + "screen\nquit\n");
		Assert.Contains("DayField (262,460 150x50) \"31\"", run.Screen(0));
		Assert.Contains("label InvalidDate", run.Screen(0));
		Assert.Contains("label AgeGateTitle", run.Screen(0));
		Assert.Contains("YearField (612,460 150x50) \"" + DateTime.Now.Year + "\"", run.Screen(1));
		if (DateTime.Now.Month < 12 || DateTime.Now.Day < 31)
			Assert.Contains("label AgeGateTitle", run.Screen(1));
		Assert.Contains("\"birthYear\":0", File.ReadAllText(Path.Combine(data, "settings")));
	}

	[Fact]
	public void TextsComeFromTheSystemLanguageOrTheDefault() {
		PlayerRun german = PlayerRun.Start(PlayerRun.NewDataFolder(), "screen\nquit\n", "de_DE.UTF-8");
		Assert.Contains("\"Bitte gib dein Geburtsdatum ein\"", german.Screen(0));
		Assert.Contains("\"Um diese App auf " + Sharp.Utils.GetPlatformString() + " zu nutzen, musst du", german.Screen(0));
		PlayerRun missing = PlayerRun.Start(PlayerRun.NewDataFolder(), "screen\nquit\n", "fr_FR.UTF-8");
		Assert.Contains("\"Please enter your date of birth\"", missing.Screen(0));
	}
}
