using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The components the scene places do what their code says while the player runs.</summary>
public class ComponentsTests {
	[Fact]
	public void SceneComponentsRun() {
		string data = PlayerRun.NewDataFolder();
		PlayerRun.Start(data, PlayerRun.FirstStart + "quit\n");
		try {
			Program.Start(data);
			Program.Frames(60);
			float t = Time.time;

			DiscoBall disco = ((DiscoBall)UnityEngine.Object.FindObjectOfType(typeof(DiscoBall)));
			Assert.Equal(50 * t % 360, disco.transform.eulerAngles.y, 1);
			// A second a colour, each blending into the next: red, yellow, green, blue.
			Color[] colors = { Color.red, Color.yellow, Color.green, Color.blue };
			Assert.Equal(Color.Lerp(colors[(int)t % 4], colors[((int)t + 1) % 4], t % 1).ToString(), disco.GetComponentInChildren<Light>().color.ToString());

			Mesh rings = ((ApplyProcTexture)UnityEngine.Object.FindObjectOfType(typeof(ApplyProcTexture))).GetComponent<MeshFilter>().mesh;
			// A ring of 100 segments from radius 1.85 to 2.05, then a disc of radius 1.2 two units up.
			Assert.Equal(new[] { 600, 300 }, new[] { rings.GetTriangles(0).Length, rings.GetTriangles(1).Length });
			Assert.Equal(new Vector3(1.85f, 0, 0), rings.vertices[0]);
			Assert.Equal(new Vector3(0, 2, 0), rings.vertices[202]);

			PopulateYearPanel years = ((PopulateYearPanel)UnityEngine.Object.FindObjectOfType(typeof(PopulateYearPanel)));
			Assert.Equal(Enumerable.Range(0, years.numEntries).Select(i => (DateTime.Now.Year - i).ToString()),
				years.transform.Cast<Transform>().Select(c => c.GetComponentInChildren<Text>().text));

			Vector3 corner = Camera.main.WorldToScreenPoint(((WorldButton)UnityEngine.Object.FindObjectOfType(typeof(WorldButton))).transform.position);
			Assert.Equal(Screen.width, corner.x, 0);
			Assert.Equal(Screen.height, corner.y, 0);

			MusicPlayer music = ((MusicPlayer)UnityEngine.Object.FindObjectOfType(typeof(MusicPlayer)));
			Assert.True(music.musicOn);
			Assert.Contains(music.song, music.songs);
			// An empty slot picked as the next song is skipped for the next one.
			AudioClip clip = music.song;
			music.songs = new AudioClip[] { null };
			music.MusicOn();
			Program.Frames(2);
			music.songs = new AudioClip[] { null, clip };
			Program.Frames(2);
			Assert.Same(clip, music.song);
		} finally {
			PlayerLoop.Reset();
		}
	}
}
