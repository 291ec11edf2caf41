using UnityEngine;

/// <summary>
/// The panes: snapshot, game snapshot, purchase, about and help, undo and redo, and the detail GUI.
/// </summary>
public static partial class Scene {
	static void BuildPanes() {
		gui.snapshotButton = Button("SnapshotButton", new Rect(940, 600, 64, 64));
		gui.undoButton = GuiTex("UndoButton", null, new Rect(100, 680, 64, 64)).gameObject.AddComponent<UndoGUI>();
		gui.undoButton.undo = true;
		gui.redoButton = GuiTex("RedoButton", null, new Rect(180, 680, 64, 64)).gameObject.AddComponent<UndoGUI>();
		gui.detailGUI = Obj("DetailGUI").AddComponent<DetailGUI>();	// ExitEditor hides its object
		gui.detailGUI.enterButton = Button("DetailButton", new Rect(860, 600, 64, 64));
		gui.detailGUI.magnifyingGlass = GuiTex("MagnifyingGlass", null, new Rect(0, 0, 128, 128));
		gui.snapshotPane = Pane<SnapshotPane>("SnapshotPane", new Rect(212, 134, 600, 500));
		gui.gameSnapshotPane = Pane<GameSnapshotPane>("GameSnapshotPane", new Rect(212, 134, 600, 500));
		gui.buyPane = Pane<BuyPane>("BuyPane", new Rect(212, 134, 600, 500));
		gui.aboutGUI = Pane<AboutPane>("AboutPane", new Rect(112, 84, 800, 600));
		gui.aboutGUI.settings = settings;
		gui.helpController = Obj("Help").AddComponent<HelpController>();
	}
}
