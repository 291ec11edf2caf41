/*
 * A first player run leaves structure files whose names start with "cr" in a fresh data folder.
 * The test then starts the program on that folder and posts everything to the shared test host's
 * backup URL, stepping frames until all uploads arrive. It checks the uploaded file names, the
 * state text, the form field and the structure content.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The save backup posts the state and each structure to a URL.</summary>
public class SaveBackupTests {
	[Fact]
	public void StateAndEachStructureArePosted() {
		string data = PlayerRun.NewDataFolder();
		PlayerRun.Start(data, PlayerRun.FirstStart + "quit\n");
		string[] creations = Directory.GetFiles(data, "cr*").Select(Path.GetFileName).ToArray();
		Assert.NotEmpty(creations);

		var uploads = TestServices.Host.SaveBackup.Uploads;
		// The host is shared by the whole test run, so earlier uploads are dropped first.
		uploads.Clear();
		Environment.SetEnvironmentVariable("UNITY_HOST_MAP", TestServices.Host.HostMap);
		try {
			Program.Start(data);
			Scene.state.StartCoroutine(SaveBackup.UploadToServer(TestServices.Host.SaveBackupUrl));
			// This waits until there is one upload more than there are creations (the state plus
			// each structure, so 3 creations need 4 uploads), or for at most 600 frames.
			for (int i = 0; i < 600 && uploads.Count <= creations.Length; i++) {
				Program.Frames(1);
				System.Threading.Thread.Sleep(5);
			}
		} finally {
			// This sits in finally so the player loop is reset even when a frame throws.
			PlayerLoop.Reset();
		}
		Assert.Equal(new[] { "localstate" }.Concat(creations).OrderBy(n => n), uploads.Select(u => u.FileName).OrderBy(n => n));
		Assert.Equal(File.ReadAllText(Path.Combine(data, "localstate")), uploads.Single(u => u.FileName == "localstate").Text);
		Assert.All(uploads, u => Assert.Equal("upload", u.Field));
		foreach (string c in creations)
			Assert.Contains("\"Structure\":", uploads.Single(u => u.FileName == c).Text);
	}
}
