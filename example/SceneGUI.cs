using UnityEngine;

/// <summary>
/// The editor's GUI: the common buttons and the settings pane the GUIController drives; the panes,
/// the realizer and the editor's drawers are built by their own parts.
/// </summary>
public static partial class Scene {
	/// <summary>A SlidePane of the given type: a GUITexture pane with its inset (virtual 1024x768).</summary>
	public static T Pane<T>(string name, Rect inset, GameObject parent = null) where T : SlidePane {
		GUITexture t = GuiTex(name, parent, inset);
		T pane = t.gameObject.AddComponent<T>();
		pane.virtualWidth = 1024;
		pane.virtualHeight = 768;
		return pane;
	}

	static void BuildGUIController() {
		state.guiSet = gui;
		gui.bottomCenterButtons = Obj("BottomCenterButtons");
		gui.backButton = Button("BackButton", new Rect(20, 680, 64, 64));
		gui.realizeButton = Button("RealizeButton", new Rect(940, 20, 64, 64));
		gui.realizeButton.altTexture = Blank();
		gui.logoButton = Button("LogoButton", new Rect(20, 600, 160, 64));
		settings = Pane<SettingsPane>("SettingsPane", new Rect(112, 84, 800, 600));
		settings.urlInvoker = settings.gameObject.AddComponent<URLInvoker>();
		gui.settingsGUI = settings;
		BuildPanes();
		BuildRealizer();
		BuildEditor();
	}
}
