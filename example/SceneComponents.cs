using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene's small components that no manager drives: a showcase beside the stage (the disco
/// ball and its halo, pulsing shapes, the procedural rings, the UV check, the room of tiles that
/// the space key builds and takes down, the selector container), the world button pinned to a
/// screen corner, the showcase's GUI pieces (corners, a GUI button, the undo/redo pair, the snap
/// texture, the dialog, the year panel, the mouse recorder), the full-screen flash and the garbage
/// collection throttle.
/// The grid tiles are on the home screen's tiles, the ferris wheel in the realizer, the animated
/// GUI texture on the realizer's split-by-colour button, the music player on Control and the sun on
/// the environment's sun prop.
/// </summary>
public static partial class Scene {
	static void BuildComponents() {
		GameObject show = Obj("Showcase");
		show.transform.position = new Vector3(30, 0, 0);

		GameObject disco = Model("DiscoBall", show, CubeMesh(), false);
		disco.transform.localPosition = new Vector3(0, 3, 0);
		disco.AddComponent<DiscoBall>();
		Obj("DiscoLight", disco).AddComponent<Light>();

		GameObject halo = Obj("Halo", show);
		halo.transform.localPosition = new Vector3(0, 3, 0);
		halo.AddComponent<Light>();
		HaloFlux flux = halo.AddComponent<HaloFlux>();
		flux.fluxRenderer = disco.GetComponent<MeshRenderer>();
		flux.fluxColor = Color.white;

		SizePulse size = Model("PulseCube", show, CubeMesh(), false).AddComponent<SizePulse>();
		size.transform.localPosition = new Vector3(-3, 0, 0);
		size.pulseSize = 1.5f;
		size.pulseSpeed = 2;

		ColorPulse color = Model("ColorCube", show, CubeMesh(), false).AddComponent<ColorPulse>();
		color.transform.localPosition = new Vector3(3, 0, 0);
		color.pulseColor = Color.red;
		color.pulseSpeed = 2;

		Obj("ProcRings", show).AddComponent<ApplyProcTexture>().transform.localPosition = new Vector3(0, -3, 0);
		Model("UVCheck", show, QuadMesh(), false).AddComponent<CheckUVs>();

		// A camera that turns against the disco ball's spin.
		GameObject invert = Obj("InvertCamera", show);
		invert.AddComponent<Camera>().enabled = false;
		invert.AddComponent<InvertCamera>().target = disco.transform;

		ControlBuild room = Obj("TileRoom", show).AddComponent<ControlBuild>();
		room.tileObject = Prefab(null, () => {
			GameObject tile = Model("RoomTile", null, CubeMesh(), false);
			tile.AddComponent<CubeBuild>();
			return tile;
		});
		room.gridSize = 3;
		room.tileOffset = 2;
		room.animLength = 0.5f;
		room.startWait = 0.3f;
		room.cameraMain = state.editorCameraSet;

		SelectorContainer container = Obj("SelectorContainer", show).AddComponent<SelectorContainer>();
		container.layer = "Default";

		GameObject worldButton = Model("WorldButton", null, QuadMesh(), false);
		worldButton.transform.position = new Vector3(0, 0, 5);
		worldButton.transform.localScale = Vector3.one * 0.1f;
		worldButton.AddComponent<WorldButton>().anchor = AnchorPosition.TopRight;

		GameObject showGUI = Obj("ShowcaseGUI");
		GuiTex("DummyCornerBottomLeft", showGUI, new Rect(0, 0, 10, 10)).gameObject.AddComponent<DummyCorner>().left = true;
		GuiTex("DummyCornerBottomRight", showGUI, new Rect(0, 0, 10, 10)).gameObject.AddComponent<DummyCorner>();
		GUITexture buttonTex = GuiTex("GUIButton", showGUI, new Rect(0, 0, 10, 10));
		GUIButton button = buttonTex.gameObject.AddComponent<GUIButton>();
		button.texture = buttonTex;
		button.altTexture = Blank();
		button.x = 0.5f;
		button.y = 0.5f;
		button.width = 0.1f;
		button.height = 0.05f;
		UndoRedoGUI undoRedo = showGUI.AddComponent<UndoRedoGUI>();
		undoRedo.undoButton = GuiTex("ShowcaseUndo", showGUI, new Rect(0, 0, 10, 10));
		undoRedo.redoButton = GuiTex("ShowcaseRedo", showGUI, new Rect(0, 0, 10, 10));
		GuiTex("SnapTexture", showGUI, new Rect(0, 0, 10, 10)).gameObject.AddComponent<SnapTexture>();
		showGUI.AddComponent<SimpleDialog>();
		showGUI.AddComponent<MouseRecord>();
		PopulateYearPanel years = Obj("YearPanel", showGUI).AddComponent<PopulateYearPanel>();
		years.numEntries = 5;
		years.button = Prefab(null, () => {
			GameObject b = Obj("YearButton");
			b.AddComponent<Button>();
			Obj("Label", b).AddComponent<Text>();
			return b;
		});

		// The flash covers the whole screen, whatever its size.
		state.flashTexture.gameObject.AddComponent<FillScreen>();

		Obj("GCHack").AddComponent<GCHack>();
	}
}
