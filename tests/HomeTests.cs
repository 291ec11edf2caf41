/*
 * Checks the home screen by driving the player with scripted input lines through PlayerRun.Start
 * on a fresh data folder, then reading what it left on disk: the creation files, localstate and
 * settings. Each test starts with a first start, and its later runs reuse the same folder, so each
 * run sees what the one before it saved.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The home screen's rows of creations and its buttons.</summary>
public class HomeTests {
	// New (52,52), delete (132,52), copy (212,52), music (892,712); a tile's corner button at
	// (663,535) when the tile is centred.
	static string[] Creations(string data) {
		// Creation files are those named from "cr", sorted by name, so bundled[0] is the first
		// bundled one by name.
		return Directory.GetFiles(data, "cr*").Select(Path.GetFileName).OrderBy(n => n).ToArray();
	}

	static string Structure(string file) {
		// Only the "Structure" entry is compared, serialized again, so fields outside it may
		// differ between a copy and its source.
		return MiniJSON.Json.Serialize(((Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(file)))["Structure"]);
	}

	[Fact]
	public void DuplicateThenDeleteACreation() {
		string data = PlayerRun.NewDataFolder();
		PlayerRun.Start(data, PlayerRun.FirstStart + "quit\n");
		string[] bundled = Creations(data);
		PlayerRun copied = PlayerRun.Start(data, "tap 212 52\nwait 1\ntap 663 535\nwait 2\nscreen\nquit\n");
		// The copy goes in after its source and the creation after it moves on one slot: three slots
		// as in the three blueprints' row.
		string[] slots = Regex.Matches(copied.Screen(), "^texture thumbnail (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
		// Each slot rectangle appears twice in the screen dump, and the three distinct ones must
		// be exactly these.
		Assert.Equal(new[] { "(102,102 256x256) []", "(102,358 256x256) []", "(358,358 256x256) []" }, slots.Distinct().OrderBy(t => t));
		Assert.All(slots.GroupBy(t => t), g => Assert.Equal(2, g.Count()));
		// Exactly one file is new since the first start, and it must be listed in localstate.
		string copy = Assert.Single(Creations(data).Except(bundled));
		Assert.Equal(Structure(Path.Combine(data, bundled[0])), Structure(Path.Combine(data, copy)));
		Assert.Contains(copy, File.ReadAllText(Path.Combine(data, "localstate")));

		PlayerRun.Start(data, "tap 132 52\nwait 1\ntap 663 535\nwait 2\nquit\n");
		string[] left = Creations(data);
		Assert.Equal(bundled.Length, left.Length);
		foreach (string name in bundled.Concat(new[] { copy }))
			Assert.Equal(left.Contains(name), File.ReadAllText(Path.Combine(data, "localstate")).Contains(name));
	}

	[Fact]
	public void MusicToggleIsSaved() {
		string data = PlayerRun.NewDataFolder();
		PlayerRun.Start(data, PlayerRun.FirstStart + "tap 892 712\nquit\n");
		// The first tap saves musicOn false. The second run's tap flips the value it loaded back
		// to true.
		Assert.Contains("\"ui\":{\"musicOn\":false}", File.ReadAllText(Path.Combine(data, "settings")));
		PlayerRun.Start(data, "tap 892 712\nquit\n");
		Assert.Contains("\"ui\":{\"musicOn\":true}", File.ReadAllText(Path.Combine(data, "settings")));
	}

	[Fact]
	public void NoNewCreationPastEighty() {
		string data = PlayerRun.NewDataFolder();
		PlayerRun.Start(data, PlayerRun.FirstStart + "quit\n");
		string bundled = File.ReadAllText(Path.Combine(data, Creations(data)[0]));
		// Zero-padded names sort in index order: i = 7 gives "cr20000101000007".
		string[] names = Enumerable.Range(0, 80).Select(i => "cr2000010100" + i.ToString("0000")).ToArray();
		for (int i = 0; i < names.Length; i++)
			File.WriteAllText(Path.Combine(data, names[i]), bundled.Replace("\"modelID\":0", "\"modelID\":" + i));
		// localstate lists exactly these 80 names, and the loop after it deletes every other
		// creation file.
		File.WriteAllText(Path.Combine(data, "localstate"), "{\"Structures\":[\"" + string.Join("\",\"", names) + "\"],\"LastStructure\":0}");
		foreach (string other in Creations(data).Where(n => !names.Contains(n))) File.Delete(Path.Combine(data, other));

		// Under the cap, New makes a creation and enters the editor (the back button shows).
		PlayerRun full = PlayerRun.Start(data, "tap 52 52\nwait 2\nscreen\nquit\n");
		Assert.DoesNotContain("texture BackButton (20,680 64x64)", full.Screen());
		Assert.Equal(80, Creations(data).Length);
		// Only the last file is deleted; localstate still lists its name.
		File.Delete(Path.Combine(data, names[79]));
		PlayerRun room = PlayerRun.Start(data, "tap 52 52\nwait 2\nscreen\nquit\n");
		Assert.Contains("texture BackButton (20,680 64x64)", room.Screen());
	}
}
