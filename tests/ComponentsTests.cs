using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 22: the components the scene places do what their code says while the player runs.</summary>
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
			Assert.NotEqual(Color.white, disco.GetComponentInChildren<Light>().color);

			Mesh rings = ((ApplyProcTexture)UnityEngine.Object.FindObjectOfType(typeof(ApplyProcTexture))).GetComponent<MeshFilter>().mesh;
			Assert.Equal(2, rings.subMeshCount);
			Assert.NotEmpty(rings.vertices);

			PopulateYearPanel years = ((PopulateYearPanel)UnityEngine.Object.FindObjectOfType(typeof(PopulateYearPanel)));
			Assert.Equal(Enumerable.Range(0, years.numEntries).Select(i => (DateTime.Now.Year - i).ToString()),
				years.transform.Cast<Transform>().Select(c => c.GetComponentInChildren<Text>().text));

			Vector3 corner = Camera.main.WorldToScreenPoint(((WorldButton)UnityEngine.Object.FindObjectOfType(typeof(WorldButton))).transform.position);
			Assert.Equal(Screen.width, corner.x, 0);
			Assert.Equal(Screen.height, corner.y, 0);

			Assert.Contains(AudioSource.played, clip => clip.name.StartsWith("Song"));
		} finally {
			PlayerLoop.Reset();
		}
	}
}
