using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// The editor: opening a creation and coming back, building from the part drawer,
/// posing, the camera, paint and detail, the environment, undo and redo and blueprints; then the
/// rules they rest on.
/// </summary>
public class EditorTests {
	// The part drawer sits in the top right corner: on a new creation its first item (826,570) is the
	// torso; its type button (828,731) turns it to heads, (967,576) to limbs, their first part at (766,660).
	const string NewCreation = "tap 52 52\nwait 1\n";
	const string Torso = "drag 826 570 512 384 15\n";
	const string Heads = "tap 828 731\nwait 0.5\n";
	const string Head = "drag 766 660 512 560 15\n";
	const string Limbs = "tap 967 576\nwait 0.5\n";
	const string LeftArm = "drag 766 660 434 339 15\n", RightArm = "drag 766 660 600 339 15\n";
	const string Back = "tap 52 712\nwait 1\n";
	const string Undo = "tap 132 712\nwait 0.3\n", Redo = "tap 212 712\nwait 0.3\n";
	// On the home screen: open the creation in the middle of the row; drag down to the blueprints.
	const string OpenCentred = "tap 512 384\nwait 1.5\n";
	const string BlueprintRow = "drag 512 150 512 650 15\nwait 0.5\n";
	// Tapping the torso opens its gizmo and tapping beside it closes the gizmo, which saves the
	// creation as it stands.
	const string Resave = "tap 512 384\ntap 300 150\n";

	static PlayerRun Run(string data, params string[] steps) {
		return PlayerRun.Start(data, string.Concat(steps) + "quit\n");
	}

	/// <summary>
	/// A test's first player run, on its own started data folder. The players keep the pace of real
	/// time and mostly wait, so the sessions of all the tests are started together, in the
	/// background, when the class is first used; each test takes its own.
	/// </summary>
	sealed class Session {
		readonly Task<(string data, PlayerRun run)> task;
		public Session(params string[] steps) {
			task = Task.Factory.StartNew(() => { string data = PlayerRun.StartedDataFolder(); return (data, EditorTests.Run(data, steps)); },
				TaskCreationOptions.LongRunning);
		}
		public string Data { get { return task.Result.data; } }
		public PlayerRun Run { get { return task.Result.run; } }
	}

	/// <summary>On the next start, opens the creation in the middle of the row and has it saved again as loaded.</summary>
	static PlayerRun Reopen(string data, string file, string look = "") {
		DateTime saved = File.GetLastWriteTimeUtc(file);
		PlayerRun run = Run(data, OpenCentred, look, Resave);
		Assert.True(File.GetLastWriteTimeUtc(file) > saved, "saved again");
		return run;
	}

	/// <summary>The newest creation file (its name is the time it was made).</summary>
	static string Creation(string data) {
		return Directory.GetFiles(data, "cr*").Max(StringComparer.Ordinal);
	}

	/// <summary>The creation file shown in the middle of the home screen's row.</summary>
	static string Centred(string data) {
		Dictionary<string, object> state = Json(Path.Combine(data, "localstate"));
		return Path.Combine(data, (string)((List<object>)state["Structures"])[Convert.ToInt32(state["LastStructure"])]);
	}

	static Dictionary<string, object> Json(string file) {
		return (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(file));
	}

	static List<Dictionary<string, object>> Parts(string file) {
		return ((List<object>)Json(file)["Structure"]).Cast<Dictionary<string, object>>().ToList();
	}

	static string[] Names(List<Dictionary<string, object>> parts) {
		return parts.Select(p => (string)p["partName"]).ToArray();
	}

	static string Text(Dictionary<string, object> d, string key) {
		return d.ContainsKey(key) ? MiniJSON.Json.Serialize(d[key]) : null;
	}

	static float F(object o) {
		return Convert.ToSingle(o);
	}

	static Vector3 Position(Dictionary<string, object> part) {
		return new Vector3(F(part["positionX"]), F(part["positionY"]), F(part["positionZ"]));
	}

	static void AssertNear(Vector3 expected, Vector3 actual) {
		Assert.True(Vector3.Distance(expected, actual) < 0.01f, "expected " + expected + ", got " + actual);
	}

	/// <summary>Same parts, joined the same way, in the same places (and the same values of the other keys given).</summary>
	static void AssertSameStructure(List<Dictionary<string, object>> expected, List<Dictionary<string, object>> actual, params string[] keys) {
		Assert.Equal(expected.Count, actual.Count);
		for (int i = 0; i < expected.Count; i++) {
			foreach (string key in new[] { "partName", "socketConnectedParts", "jointConnectedParts", "floating" }.Concat(keys))
				Assert.Equal(Text(expected[i], key), Text(actual[i], key));
			AssertNear(Position(expected[i]), Position(actual[i]));
		}
	}

	/// <summary>Values stored run-length coded: the length, then a count n &gt; 0 and a value repeated n+1 times, or n &lt;= 0 and 1-n values.</summary>
	static List<float> Decode(object coded) {
		List<object> c = (List<object>)coded;
		List<float> values = new List<float>();
		for (int i = 1; i < c.Count; i++) {
			int n = Convert.ToInt32(c[i]);
			if (n > 0) values.AddRange(Enumerable.Repeat(F(c[++i]), n + 1));
			else for (int k = 0; k < 1 - n; k++) values.Add(F(c[++i]));
		}
		Assert.Equal(Convert.ToInt32(c[0]), values.Count);
		return values;
	}

	static Dictionary<string, object> Layer(Dictionary<string, object> part, int n) {
		return (Dictionary<string, object>)((List<object>)((Dictionary<string, object>)part["displacerData"])["layers"])[n];
	}

	/// <summary>The touchable objects `screen` lists: path and screen point.</summary>
	static List<(string path, Vector2 at)> Objects(string screen) {
		return Regex.Matches(screen, @"^object (.+) \((-?\d+),(-?\d+)\)$", RegexOptions.Multiline)
			.Select(m => (m.Groups[1].Value, new Vector2(int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value)))).ToList();
	}

	/// <summary>The parts of the bot on screen, by part name, sorted.</summary>
	static string[] BotParts(string screen) {
		return Objects(screen).Select(o => o.path).Where(p => Regex.IsMatch(p, @"^Root\(Clone\)/[^/]+$"))
			.Select(p => p.Substring(12).Replace("(Clone)", "")).OrderBy(n => n, StringComparer.Ordinal).ToArray();
	}

	static Vector2[] At(string screen, string part) {
		return Objects(screen).Where(o => o.path == "Root(Clone)/" + part + "(Clone)").Select(o => o.at).ToArray();
	}

	static string[] PartList(string path) {
		string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "PartFilters", path, "partlist.txt"));
		return ((List<object>)((Dictionary<string, object>)MiniJSON.Json.Deserialize(json))["Parts"]).Cast<string>().ToArray();
	}

	// ---------------------------------------------------------------- what a user does

	static readonly Session openAndBack = new Session(OpenCentred, "screen\n", Back, "screen\n");

	[Fact]
	public void OpeningACreationShowsItAndBackSavesItsThumbnail() {
		PlayerRun run = openAndBack.Run;
		string centred = Centred(PlayerRun.FirstStartFolder);
		string thumbnail = Path.Combine("Thumbnails", "creation" + ((Dictionary<string, object>)Json(centred)["Meta"])["modelID"] + ".png");
		byte[] before = File.ReadAllBytes(Path.Combine(PlayerRun.FirstStartFolder, thumbnail));
		Assert.Contains("texture BackButton (20,680 64x64)", run.Screen(0));
		Assert.Equal(Names(Parts(centred)).OrderBy(n => n, StringComparer.Ordinal), BotParts(run.Screen(0)));
		Assert.Contains("object SelectorCreation/SelectorCube(Clone)/Thumbnail (512,384)", run.Screen(1));
		Assert.Empty(BotParts(run.Screen(1)));
		byte[] after = File.ReadAllBytes(Path.Combine(openAndBack.Data, thumbnail));
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, after.Take(4));
		Assert.NotEqual(before, after);
	}

	// At the end a third arm is swiped out of the drawer.
	static readonly Session building = new Session(NewCreation, Torso, Heads, Head, Limbs, LeftArm, RightArm, "screen\n",
		"drag 766 660 300 400 6\nwait 0.5\nscreen\n");

	[Fact]
	public void PartsFromTheDrawerAttachToOpenSocketsAndReloadTheSame() {
		string data = building.Data;
		PlayerRun run = building.Run;
		string[] drawer = Objects(run.Screen(0)).Where(o => !o.path.Contains('/')).Select(o => o.path.Replace("(Clone)", "")).ToArray();
		Assert.Equal(PartList("type/limb").OrderBy(n => n), drawer.OrderBy(n => n));
		// The swiped arm is gone: nothing but the drawer's items is left beside the bot.
		Assert.Equal(Objects(run.Screen(0)), Objects(run.Screen(1)));

		string file = Creation(data);
		List<Dictionary<string, object>> parts = Parts(file);
		Assert.Equal(new[] { "00001", "00002", "00004", "00004" }, Names(parts));
		Assert.Equal("[1,2,3,-1]", Text(parts[0], "socketConnectedParts"));
		Assert.All(parts.Skip(1), p => Assert.Equal("[0]", Text(p, "jointConnectedParts")));
		Assert.All(parts, p => Assert.False(p.ContainsKey("floating")));
		// Each joint sits on its socket: head on the neck (0,0.5) by its own half height, arms on the
		// shoulders (+-0.4,0.3) turned outwards by their half length.
		AssertNear(new Vector3(0, 0.75f, 0), Position(parts[1]));
		AssertNear(new Vector3(-0.8f, 0.3f, 0), Position(parts[2]));
		AssertNear(new Vector3(0.8f, 0.3f, 0), Position(parts[3]));

		Reopen(data, file);
		AssertSameStructure(parts, Parts(file));
	}

	// The left arm pulled up over its shoulder; then a tap on the head opens its gizmo and context
	// wheel, whose "replace" entry (above the head) shows the other head on an indicator; tapping it swaps them.
	static readonly Session posing = new Session(NewCreation, Torso, Heads, Head, Limbs, LeftArm, "drag 335 450 430 650 15\n",
		"tap 512 550\nscreen\n", "tap 512 750\nscreen\n", "tap 512 661\nwait 0.5\nscreen\n");

	[Fact]
	public void PosingStaysInTheSocketLimitAndAReplacementSwapsThePart() {
		PlayerRun run = posing.Run;
		Assert.Contains("object ContextWheel ", run.Screen(0));
		Assert.Contains("object ReplacementGizmo/StateIndicator", run.Screen(1));
		Assert.Equal(new[] { "00001", "00003", "00004" }, BotParts(run.Screen(2)));

		List<Dictionary<string, object>> parts = Parts(Creation(posing.Data));
		Assert.Equal(new[] { "00001", "00003", "00004" }, Names(parts));
		Dictionary<string, object> head = parts[1], arm = parts[2];
		Assert.Equal("[1,2,-1,-1]", Text(parts[0], "socketConnectedParts"));
		AssertNear(new Vector3(0, 0.8f, 0), Position(head));
		// The arm's direction from its shoulder socket, against the socket's own (left): bent, but by
		// no more than the open socket's 60 degrees.
		Vector3 direction = Vector3.Normalize(Position(arm) - new Vector3(-0.4f, 0.3f, 0));
		double bend = Math.Acos(Vector3.Dot(direction, -Vector3.UnitX)) * 180 / Math.PI;
		Assert.InRange(bend, 30, 60.5);
	}

	// On the bundled robot: orbit, tilt twice, the wheel in six times, pinch out three times.
	static readonly Session camera = new Session(OpenCentred, "screen\n", "drag 300 200 500 200 10\nscreen\n",
		"drag 400 100 400 700 10\nscreen\ndrag 400 100 400 700 10\nscreen\n",
		string.Concat(Enumerable.Repeat("wheel 512 384 5\n", 6)), "screen\n",
		"pinch 512 384 600 100 6\npinch 512 384 600 100 6\nscreen\npinch 512 384 600 100 6\nscreen\n");

	[Fact]
	public void TheCameraOrbitsTiltsAndZoomsWithinItsClamps() {
		PlayerRun run = camera.Run;
		string start = run.Screen(0), orbit = run.Screen(1), tilt = run.Screen(3);
		// Orbiting turns the bot about its up axis: the arms come closer on screen, the torso stays put.
		Assert.Equal(At(start, "00001"), At(orbit, "00001"));
		Assert.True(ArmsApart(orbit) < ArmsApart(start) / 2);
		// Tilting stops with the bot's up axis facing the camera, the head in front of the torso, and a
		// second tilt goes no further.
		foreach (string s in new[] { run.Screen(2), tilt })
			Assert.True(Vector2.Distance(At(s, "00002")[0], At(s, "00001")[0]) <= 2);
		// Zooming in stops short of the camera: the torso is still in front of it.
		Assert.Contains("00001", BotParts(run.Screen(4)));
		// Zooming out stops at the far limit, the bot smaller than before the zoom.
		Assert.Equal(Objects(run.Screen(5)), Objects(run.Screen(6)));
		Assert.True(Vector2.Distance(At(run.Screen(6), "00004")[0], At(run.Screen(6), "00001")[0])
			< Vector2.Distance(At(tilt, "00004")[0], At(tilt, "00001")[0]) / 2);
	}

	static readonly Session pan = new Session(OpenCentred, "screen\npan 512 384 712 384 10\nscreen\n");

	[Fact]
	public void TwoFingersMovedTogetherPanTheBot() {
		Vector2 before = At(pan.Run.Screen(0), "00001")[0], panned = At(pan.Run.Screen(1), "00001")[0];
		Assert.True(panned.X > before.X + 100 && Math.Abs(panned.Y - before.Y) <= 2);
	}

	static float ArmsApart(string screen) {
		Vector2[] arms = At(screen, "00004");
		return Math.Abs(arms[0].X - arms[1].X);
	}

	// The modify drawer (bottom left): red on the head, the texture level, a tap fills the torso.
	// The magnifier button (52,472): its glass dragged onto the head enters detail mode; a stroke; back.
	static readonly Session painting = new Session(NewCreation, Torso, Heads, Head,
		"tap 20 20\nwait 0.5\ntap 168 103\ntap 512 550\ntap 71 93\ntap 512 384\ntap 20 20\n",
		"tap 52 472\ndrag 512 384 512 550 10\nwait 1\nscreen\n", "drag 450 300 570 450 15\ntap 52 712\n");

	[Fact]
	public void PaintTextureAndDetailAreSavedAndReloaded() {
		string data = painting.Data;
		PlayerRun run = painting.Run;
		// In detail mode the head's displaced mesh is what the finger touches.
		Assert.Contains("object Root(Clone)/00002(Clone)/Mesh ", run.Screen(0));

		string file = Creation(data);
		List<Dictionary<string, object>> parts = Parts(file);
		Assert.NotEqual(Text(parts[0], "paintMaterial"), Text(parts[1], "paintMaterial"));
		// The tap filled every tile of the torso with one image and one weight.
		Dictionary<string, object> fill = Layer(parts[0], 0);
		Assert.NotEqual(0f, Assert.Single(Decode(fill["tileIDs"]).Distinct()));
		Assert.True(Assert.Single(Decode(fill["weights"]).Distinct()) > 0);
		// The stroke gave weight to the head's tiles under it and to no others.
		List<float> stroke = Decode(Layer(parts[1], 0)["weights"]);
		Assert.Contains(stroke, w => w > 0);
		Assert.Contains(stroke, w => w == 0);

		Reopen(data, file);
		List<Dictionary<string, object>> reloaded = Parts(file);
		AssertSameStructure(parts, reloaded, "paintMaterial");
		// The images and weights of each tile (a layer's blend parameters only hold what its last
		// drawn tile left there).
		for (int i = 0; i < parts.Count; i++)
			foreach (string key in new[] { "tileIDs", "tileKits", "weights" })
				Assert.Equal(Text(Layer(parts[i], 0), key), Text(Layer(reloaded[i], 0), key));
	}

	// The environment drawer (bottom right): open it, switch the environment on (its kit list opens),
	// the ruins ground, the moon, planet and sun backgrounds, the planet off again, the red sky; close
	// it and drag the sun across the sky.
	static readonly Session environment = new Session(NewCreation, Torso,
		"tap 1015 10\nwait 0.3\ntap 977 109\nwait 0.5\ntap 984 194\nwait 0.5\ntap 826 196\nwait 0.5\ntap 913 164\nwait 0.5\n",
		"tap 979 274\nwait 0.3\ntap 897 247\nwait 0.3\ntap 775 125\nwait 0.3\ntap 897 247\nwait 0.5\ntap 858 109\nwait 0.5\ntap 750 53\nwait 1\n",
		"tap 1015 10\nwait 0.3\nscreen\n", "drag 867 218 700 150 15\n");

	[Fact]
	public void EnvironmentChoicesAreSavedWithTheCreationAndRestored() {
		string data = environment.Data;
		PlayerRun run = environment.Run;
		Assert.Equal(new[] { "moon", "sun" }, Props(run.Screen(0)));

		string file = Creation(data);
		Dictionary<string, object> other = (Dictionary<string, object>)Json(file)["Other"];
		Assert.Equal(true, other["environmentActive"]);
		Assert.Equal(2, Convert.ToInt32(other["foregroundIndex"]));
		Assert.Equal((1 << 0) | (1 << 3), Convert.ToInt32(other["backgroundIndex"]));
		Assert.Equal(3, Convert.ToInt32(other["skyIndex"]));
		string sun = (string)((List<object>)other["environmentRotations"])[3];
		Assert.NotEqual("(0.0, 0.0, 0.0, 0.0)", sun);
		Assert.NotEqual("(0.0, 0.0, 0.0, 1.0)", sun);

		// On the next start opening the drawer and its kit list shows them as they are and changes nothing.
		PlayerRun again = Reopen(data, file, "screen\ntap 1015 10\nwait 0.5\ntap 828 38\nwait 0.5\nscreen\ntap 1015 10\nwait 0.3\n");
		Assert.Equal(new[] { "moon", "sun" }, Props(again.Screen(0)));
		Assert.Contains("[kits_selected]", again.Screen(1));
		Assert.Equal(MiniJSON.Json.Serialize(other), MiniJSON.Json.Serialize(Json(file)["Other"]));
	}

	static string[] Props(string screen) {
		return Objects(screen).Select(o => Regex.Match(o.path, @"/Background_(\w+)\(Clone\)/Handle$")).Where(m => m.Success)
			.Select(m => m.Groups[1].Value).OrderBy(n => n, StringComparer.Ordinal).ToArray();
	}

	// History: the new creation, the torso, the head. Back two steps, forward one.
	static readonly Session undoing = new Session(NewCreation, Torso, Heads, Head, Undo, "screen\n", Undo, "screen\n", Redo, "screen\n");

	[Fact]
	public void UndoAndRedoStepThroughTheHistory() {
		PlayerRun run = undoing.Run;
		Assert.Equal(new[] { "00001" }, BotParts(run.Screen(0)));
		Assert.Empty(BotParts(run.Screen(1)));
		Assert.Equal(new[] { "00001" }, BotParts(run.Screen(2)));
		Assert.Equal(new[] { "00001" }, Names(Parts(Creation(undoing.Data))));
	}

	// The robot blueprint: torso, head, then the two arms, each from the drawer onto its place.
	static readonly Session constructing = new Session(BlueprintRow, "tap 512 384\nwait 2\nscreen\n",
		"drag 747 731 523 362 15\ndrag 766 660 523 472 15\ndrag 802 597 406 406 15\ndrag 802 597 640 406 15\nscreen\n");

	[Fact]
	public void APermittedBlueprintIsBuiltStepByStep() {
		PlayerRun run = constructing.Run;
		Assert.Contains("texture ConstructionReference ", run.Screen(0));
		Assert.DoesNotContain("texture ConstructionReference", run.Screen(1));
		Assert.Equal(new[] { "00001", "00002", "00004", "00004" }, BotParts(run.Screen(1)));

		string blueprint = Path.Combine(AppContext.BaseDirectory, "Resources", "SaveData", "robot.txt");
		string file = Creation(constructing.Data);
		Assert.Equal(((Dictionary<string, object>)Json(blueprint)["Meta"])["blueprintID"], ((Dictionary<string, object>)Json(file)["Meta"])["madeFromBlueprintID"]);
		List<Dictionary<string, object>> parts = Parts(file);
		Assert.All(parts, p => Assert.Equal(0L, p["isBlueprint"]));
		AssertSameStructure(Parts(blueprint), parts);
	}

	// ---------------------------------------------------------------- rules

	// A second head dropped on the taken neck; the left arm pulled far to the right.
	static readonly Session loosening = new Session(NewCreation, Torso, Heads, Head, Head, Limbs, LeftArm, "drag 335 450 990 420 15\n");

	[Fact]
	public void APartJoinsOnlyAnOpenSocketAndPullingItFarDetachesIt() {
		List<Dictionary<string, object>> parts = Parts(Creation(loosening.Data));
		Assert.Equal(new[] { "00001", "00002", "00002", "00004" }, Names(parts));
		Assert.Equal("[1,-1,-1,-1]", Text(parts[0], "socketConnectedParts"));
		foreach (Dictionary<string, object> loose in parts.Skip(2)) {
			Assert.Equal(1L, loose["floating"]);
			Assert.Equal("[-1]", Text(loose, "jointConnectedParts"));
		}
	}

	// The bundled creation just as loaded: nothing before it to undo, nothing after it to redo.
	static readonly Session undoingNothing = new Session(OpenCentred, Undo, Redo, "screen\n");

	[Fact]
	public void UndoAndRedoAtTheEndsOfTheHistoryChangeNothing() {
		string centred = Centred(PlayerRun.FirstStartFolder);
		Assert.Equal(Names(Parts(centred)).OrderBy(n => n, StringComparer.Ordinal), BotParts(undoingNothing.Run.Screen(0)));
		Assert.Equal(File.ReadAllText(centred), File.ReadAllText(Centred(undoingNothing.Data)));
	}

	// The last blueprint tile, two to the right, is the spider kit's, which is for sale.
	static readonly Session buying = new Session(BlueprintRow, "drag 700 384 300 384 10\nwait 0.5\ndrag 700 384 300 384 10\nwait 0.5\n",
		"tap 512 384\nwait 0.5\nscreen\n");

	[Fact]
	public void ABlueprintOfAKitNotGrantedCannotBeStarted() {
		PlayerRun run = buying.Run;
		Assert.Matches("text KitText .* \"spider\"", run.Screen(0));
		Assert.Contains("texture BuyPane (212,134 600x500)", run.Screen(0));
		Assert.DoesNotContain("ConstructionReference", run.Screen(0));
		Assert.Empty(BotParts(run.Screen(0)));
		Assert.Equal(Directory.GetFiles(PlayerRun.FirstStartFolder, "cr*").Select(Path.GetFileName).OrderBy(n => n),
			Directory.GetFiles(buying.Data, "cr*").Select(Path.GetFileName).OrderBy(n => n));
		Assert.Equal(File.ReadAllText(Path.Combine(PlayerRun.FirstStartFolder, "localstate")), File.ReadAllText(Path.Combine(buying.Data, "localstate")));
	}
}
