using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The realizer: its panes and their named elements, the ferris wheel of print plates, the print
/// colours and their drawer, the dimensions tool, the help panels, the 3D Hubs order popup, and
/// the print settings pane's fields.
/// </summary>
public static partial class Scene {
	public static RealizerPane realizer;

	/// <summary>The print colours of remote orders: material names as the realizer parses them ("PrintPaint_Default_" + colour).</summary>
	static readonly string[] printColors = { "White", "Black", "Red", "Orange", "Yellow", "Green", "Blue", "Purple" };
	static readonly Color[] printValues = { Color.white, new Color(0.1f, 0.1f, 0.1f), Color.red, new Color(1, 0.5f, 0), Color.yellow, Color.green, Color.blue, new Color(0.5f, 0, 0.5f) };

	static void BuildRealizer() {
		GameObject go = Obj("Realizer");
		realizer = go.AddComponent<RealizerPane>();
		go.AddComponent<WebServer>();
		gui.realizerGUI = realizer;
		realizer.settings = settings;
		settings.realizer = realizer;
		realizer.isLocal = true;
		realizer.partSize = 2;
		realizer.partScale = 0.01f;
		realizer.ferrisMakePos = new Vector3(1.5f, 0, 0);
		realizer.partMaterial = PlainMaterial("Part");
		realizer.plateMaterial = PlainMaterial("Plate");
		realizer.plateMaterial.color = Color.cyan;
		realizer.makeButtonGrayed = Blank();
		realizer.makeButtonGrayed.name = "MakeGrayed";
		realizer.makeButtonRemoteGrayed = Blank();
		realizer.skyboxCamera = state.skyboxCameraSet.gameObject;

		// Remote orders paint parts with the print colours.
		realizer.colorSet = go.AddComponent<PrintColorSet>();
		realizer.colorSet.colorMaterials = new Material[printColors.Length];
		for (int i = 0; i < printColors.Length; i++) {
			Material m = PlainMaterial(RealizerPane.COLOR_MATERIALS_PREFIX + printColors[i]);
			m.color = printValues[i];
			realizer.colorSet.colorMaterials[i] = m;
		}

		// The print / order tab at the top, shown while the realizer is open.
		realizer.modeTab = Button("ModeTab", new Rect(412, 700, 200, 48), go);
		realizer.modeTab.altTexture = Blank();
		realizer.modeTabPrintText = GuiText("ModeTabPrint", realizer.modeTab.gameObject, new Vector2(430, 730), "");
		LocalizedGui(realizer.modeTabPrintText, "REALIZER_MODE_PRINT");
		realizer.modeTabOrderText = GuiText("ModeTabOrder", realizer.modeTab.gameObject, new Vector2(530, 730), "");
		realizer.modeTabOrderText.color = Color.gray;
		LocalizedGui(realizer.modeTabOrderText, "REALIZER_MODE_ORDER");
		realizer.localModeButton = Button("LocalModeButton", new Rect(412, 700, 100, 48), go);
		realizer.remoteModeButton = Button("RemoteModeButton", new Rect(512, 700, 100, 48), go);
		foreach (ButtonPane b in new[] { realizer.modeTab, realizer.localModeButton, realizer.remoteModeButton }) {
			b.open = true;
			b.gameObject.SetActive(false);
		}

		// The local print bar: size, all / none, split by colour, estimates, settings, help, make.
		SlidePane layout = RealizerSlidePane("LayoutPane", go, new Rect(0, 0, 1024, 110));
		GuiTex("Minus", layout.gameObject, new Rect(20, 20, 64, 64));
		GuiText("SizeText", layout.gameObject, new Vector2(100, 60), "100%", 24);
		GuiTex("Plus", layout.gameObject, new Rect(180, 20, 64, 64));
		GuiTex("AllParts", layout.gameObject, new Rect(280, 20, 64, 64));
		GuiTex("NoParts", layout.gameObject, new Rect(360, 20, 64, 64));
		AnimGUITexture split = GuiTex("SplitByColor", layout.gameObject, new Rect(460, 20, 64, 64)).gameObject.AddComponent<AnimGUITexture>();
		split.textures = new Texture[] { Blank(), Blank(), Blank() };
		split.length = 0.3f;
		GuiText("TimeText", layout.gameObject, new Vector2(560, 80), "0:00", 22);
		GuiText("WeightText", layout.gameObject, new Vector2(560, 45), "0 g", 22);
		GuiTex("Settings", layout.gameObject, new Rect(700, 20, 64, 64));
		GuiTex("Help", layout.gameObject, new Rect(780, 20, 64, 64));
		GuiTex("MakeButton", layout.gameObject, new Rect(880, 15, 120, 80));

		// The web download's address, and the upload's message and progress; both can cancel.
		SlidePane download = RealizerSlidePane("DownloadPane", go, new Rect(212, 120, 600, 90));
		GuiText("URLText", download.gameObject, new Vector2(230, 180), "", 22);
		GuiTex("CancelButton", download.gameObject, new Rect(880, 15, 120, 80));
		SlidePane upload = RealizerSlidePane("UploadPane", go, new Rect(212, 120, 600, 90));
		GuiText("Text", upload.gameObject, new Vector2(230, 185), "", 20);
		GuiText("ProgPercent", upload.gameObject, new Vector2(230, 150), "", 20);
		GuiTex("CancelButton", upload.gameObject, new Rect(880, 15, 120, 80));

		// The order bar: size, price, help and order.
		SlidePane remote = RealizerSlidePane("LayoutPaneRemote", go, new Rect(0, 0, 1024, 110));
		GuiTex("Minus", remote.gameObject, new Rect(20, 20, 64, 64));
		GuiText("SizeText", remote.gameObject, new Vector2(100, 60), "100%", 24);
		GuiTex("Plus", remote.gameObject, new Rect(180, 20, 64, 64));
		GuiText("TimeText", remote.gameObject, new Vector2(560, 80), "", 22);
		GuiText("WeightText", remote.gameObject, new Vector2(560, 45), "$0", 22);
		GuiTex("Help", remote.gameObject, new Rect(780, 20, 64, 64));
		GuiTex("MakeButton", remote.gameObject, new Rect(880, 15, 120, 80));

		// The help panels shown on the first visit of each mode, closed by their button.
		GameObject canvas = Obj("RealizerCanvas");
		Set(realizer, "printModeHelp", HelpPanel("PrintModeHelp", canvas, "REALIZER_HELP_PRINT"));
		Set(realizer, "remoteModeHelp", HelpPanel("RemoteModeHelp", canvas, "REALIZER_HELP_ORDER"));

		// The wheel of plates; its first child is the plate the others are copied from.
		GameObject wheel = Obj("FerrisWheel");
		wheel.transform.position = new Vector3(-2.5f, 0, 6);
		realizer.ferrisWheel = wheel.AddComponent<FerrisWheel>();
		realizer.ferrisWheel.ferrisCamera = state.editorCameraSet;
		BoxCollider wheelCollider = wheel.AddComponent<BoxCollider>();
		wheelCollider.center = new Vector3(0, 2.5f, 0);
		wheelCollider.size = new Vector3(4, 6, 3);
		GameObject plate = Obj("Plate", wheel);
		plate.transform.localScale = Vector3.one * 2;
		Model("PlateMesh", plate, QuadMesh(), false).transform.localRotation = Quaternion.Euler(90, 90, 0);
		plate.SetActive(false);

		ColorDrawerRoot color = Drawer<ColorDrawerRoot>("ColorDrawer", 2);
		gui.colorDrawer = color;
		color.colorSet = realizer.colorSet;
		color.realizer = realizer;
		realizer.printColorDrawer = color;
		// Shown only in remote mode; kept under the realizer so it starts hidden.
		color.transform.SetParent(go.transform, false);
		color.gameObject.SetActive(false);

		// The dimensions of the creation at the print size.
		GameObject tool = Obj("DimensionsTool", null, "DimensionsTool");
		DimensionsTool dims = tool.AddComponent<DimensionsTool>();
		dims.dimensionsText = GuiText("DimensionsText", tool, new Vector2(430, 670), "", 22);
		dims.dimensionsText.enabled = false;

		// The 3D Hubs order: the uploader object and the popup it shows with the cart link.
		realizer.hubs3Dprefab = Prefab(null, () => {
			GameObject h = Obj("3DHubs");
			h.AddComponent<Hubs3D.Hubs3D>();
			h.SetActive(false);
			return h;
		});
		Prefab("Prefabs/GUI/3DHubsPopup", () => {
			GameObject p = Obj("3DHubsPopup");
			UIText("Message", p, new Rect(262, 380, 500, 120), "");
			Button order = UIButton("OrderButton", p, new Rect(412, 300, 200, 60), "", null);
			Localized(order.GetComponentsInChildren<Text>(true)[0], "REALIZER_UPLOAD_OPEN_CART");
			order.gameObject.AddComponent<EventTrigger>();
			// Closing plays the popup's close state, whose end removes it.
			AnimationClip closing = new AnimationClip();
			closing.name = "3DHubsPopupClose";
			AnimationEvent finished = new AnimationEvent();
			finished.functionName = "Finished";
			finished.time = 0.3f;
			closing.AddEvent(finished);
			RuntimeAnimatorController states = new RuntimeAnimatorController();
			states.AddClip("Close", true, closing);
			p.AddComponent<Animator>().runtimeAnimatorController = states;
			p.AddComponent<DestroyWhenFinished>();
			Button close = UIButton("CloseButton", p, new Rect(412, 230, 200, 60), "", p.AddComponent<CloseTrigger>().Close);
			Localized(close.GetComponentsInChildren<Text>(true)[0], "REALIZER_UPLOAD_CLOSE_POPUP");
			return p;
		});

		BuildPrintSettings();
	}

	/// <summary>A realizer pane: a SlidePane under the realizer that slides off the bottom when closed.</summary>
	static SlidePane RealizerSlidePane(string name, GameObject parent, Rect inset) {
		SlidePane pane = Pane<SlidePane>(name, inset, parent);
		pane.vertAnchor = -1;
		pane.horizExpand = pane.vertExpand = 2;
		pane.paneFadeTime = pane.elemFadeTime = 0.2f;
		return pane;
	}

	static GameObject HelpPanel(string name, GameObject canvas, string key) {
		GameObject panel = Obj(name, canvas);
		Localized(UIText(name + "Text", panel, new Rect(212, 300, 600, 300), ""), key);
		Localized(UIButton(name + "Close", panel, new Rect(412, 220, 200, 60), "", () => panel.SetActive(false)).GetComponentsInChildren<Text>(true)[0], "REALIZER_HELP_CLOSE");
		panel.SetActive(false);
		return panel;
	}

	/// <summary>Gives a legacy GUIText its translation key.</summary>
	static void LocalizedGui(GUIText text, string key) {
		LORRARIALocalizationGUIText l = text.gameObject.AddComponent<LORRARIALocalizationGUIText>();
		l.GUITextComponent = text;
		Set(l, "TranslationKey", key);
	}

	static GUIText SettingsLabel(string name, GameObject parent, float x, float y, string key) {
		GUIText t = GuiText(name, parent, new Vector2(x, y), "", 22);
		if (key != null) LocalizedGui(t, key);
		return t;
	}

	/// <summary>
	/// The print settings pane's elements: "Fld…" textures mark where the pane draws its
	/// controls; the port field sits in a group shown only for the web download.
	/// </summary>
	static void BuildPrintSettings() {
		GameObject s = settings.gameObject;
		settings.paneStyle = new GUIStyle { fontSize = 22 };
		settings.listStyle = new GUIStyle { fontSize = 20 };
		settings.msgStyle = new GUIStyle { fontSize = 18, wordWrap = true };
		settings.gameObject.AddComponent<OAuthServer>();
		SettingsLabel("TextTitle", s, 140, 660, "PRINT_SETTINGS_TITLE").fontSize = 28;

		SettingsLabel("TextOutput", s, 140, 595, "PRINT_SETTINGS_OUTPUT_LABEL");
		GuiTex("FldOutput", s, new Rect(400, 570, 400, 40));
		SettingsLabel("TextMaker", s, 140, 535, "PRINT_SETTINGS_MAKER_LABEL");
		GuiTex("FldPrintMaker", s, new Rect(400, 510, 400, 40));
		SettingsLabel("TextPrinter", s, 140, 475, "PRINT_SETTINGS_PRINTER_LABEL");
		GuiTex("FldPrintName", s, new Rect(400, 450, 400, 40));

		// The size of an unlisted printer: units, then width, depth and height.
		GuiTex("FldUnits0", s, new Rect(140, 390, 80, 40));
		GuiTex("FldUnits1", s, new Rect(230, 390, 80, 40));
		GuiTex("FldWidth", s, new Rect(400, 390, 100, 40));
		SettingsLabel("TextUnits0", s, 510, 415, "PRINT_SETTINGS_OUTPUT_OTHER_INCHES");
		SettingsLabel("TextDepth", s, 140, 365, "PRINT_SETTINGS_DEPTH");
		GuiTex("FldDepth", s, new Rect(400, 340, 100, 40));
		SettingsLabel("TextUnits1", s, 510, 365, "PRINT_SETTINGS_OUTPUT_OTHER_INCHES");
		SettingsLabel("TextHeight", s, 140, 315, "PRINT_SETTINGS_HEIGHT");
		GuiTex("FldHeight", s, new Rect(400, 290, 100, 40));
		SettingsLabel("TextUnits2", s, 510, 315, "PRINT_SETTINGS_OUTPUT_OTHER_INCHES");

		GameObject port = Obj("PortGroup", s);
		SettingsLabel("TextPort", port, 140, 255, "PRINT_SETTINGS_PORT");
		GuiTex("FldPort", port, new Rect(400, 230, 160, 40));
		GuiTex("WebMessageArea", port, new Rect(140, 100, 720, 110));

		GuiTex("ConnectButton", s, new Rect(140, 230, 660, 40));
		GuiTex("OauthMessageArea", s, new Rect(140, 100, 720, 110));
	}
}
