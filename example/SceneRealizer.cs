using UnityEngine;

/// <summary>
/// The realizer: its panes, the ferris wheel of print plates, the print colour drawer.
/// </summary>
public static partial class Scene {
	public static RealizerPane realizer;

	static void BuildRealizer() {
		realizer = Obj("Realizer").AddComponent<RealizerPane>();
		gui.realizerGUI = realizer;
		realizer.settings = settings;
		settings.realizer = realizer;
		realizer.isLocal = true;
		realizer.partMaterial = PlainMaterial("Part");
		realizer.plateMaterial = PlainMaterial("Plate");
		realizer.makeButtonGrayed = Blank();
		realizer.makeButtonRemoteGrayed = Blank();
		realizer.skyboxCamera = state.skyboxCameraSet.gameObject;
		realizer.colorSet = realizer.gameObject.AddComponent<PrintColorSet>();
		realizer.modeTab = Button("ModeTab", new Rect(412, 700, 200, 48));
		realizer.modeTabPrintText = GuiText("ModeTabPrint", null, new Vector2(430, 730), "Print");
		realizer.modeTabOrderText = GuiText("ModeTabOrder", null, new Vector2(530, 730), "Order");
		realizer.localModeButton = Button("LocalModeButton", new Rect(412, 700, 100, 48));
		realizer.remoteModeButton = Button("RemoteModeButton", new Rect(512, 700, 100, 48));

		GameObject wheel = Obj("FerrisWheel");
		realizer.ferrisWheel = wheel.AddComponent<FerrisWheel>();
		realizer.ferrisWheel.ferrisCamera = state.editorCameraSet;
		Model("Plate", wheel, CubeMesh(), false).SetActive(false);

		ColorDrawerRoot color = Drawer<ColorDrawerRoot>("ColorDrawer");
		gui.colorDrawer = color;
		color.colorSet = realizer.colorSet;
		color.realizer = realizer;
		realizer.printColorDrawer = color;
	}

}
