using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The home screen part of the scene: the Control object with the game's managers, the cameras,
/// the two selector rows with their thumbnail containers, the GUI controller and its panes, the
/// licence panel and the age gate.
/// </summary>
public static partial class Scene {
	public const int LayerSelectorGUI = 8, LayerIgnore = 9, LayerParts = 10, LayerDrawer = 11, LayerGizmo = 12;

	public static GameObject control;
	public static StateControl state;
	public static GUIController gui;
	public static SettingsPane settings;

	static void BuildLayers() {
		LayerMask.layerNames[LayerSelectorGUI] = "SelectorGUI";
		LayerMask.layerNames[LayerIgnore] = "Ignore";
		LayerMask.layerNames[LayerParts] = "Parts";
		LayerMask.layerNames[LayerDrawer] = "Drawer";
		LayerMask.layerNames[LayerGizmo] = "Gizmo";
	}

	static Camera MakeCamera(string name, Vector3 position, float depth, string tag = null) {
		GameObject go = Obj(name, null, tag);
		go.transform.position = position;
		Camera cam = go.AddComponent<Camera>();
		cam.depth = depth;
		return cam;
	}

	static void BuildHome() {
		BuildLayers();
		control = Obj("Control");
		control.AddComponent<TouchControl>();
		state = control.AddComponent<StateControl>();
		gui = control.AddComponent<GUIController>();
		SelectorController selector = control.AddComponent<SelectorController>();
		control.AddComponent<TexPaint>();
		control.AddComponent<PartController>();
		control.AddComponent<WebServer>();
		MusicPlayer music = control.AddComponent<MusicPlayer>();
		music.songs = new AudioClip[] { Silent("Song0", 120), Silent("Song1", 120) };
		music.musicVolume = 0.5f;
		music.musicOn = true;
		control.AddComponent<CameraController>();

		state.editorCameraSet = MakeCamera("EditorCamera", new Vector3(0, 2.3f, -2), 0, "MainCamera");
		state.partDrawerCameraSet = MakeCamera("PartDrawerCamera", new Vector3(0, 0, -10), 2);
		state.thumbnailCameraSet = MakeCamera("ThumbnailCamera", new Vector3(0, 2.3f, -2), -2);
		state.thumbnailCameraSet.enabled = false;
		state.skyboxCameraSet = MakeCamera("SkyboxCamera", Vector3.zero, -1);
		state.emptyThumbnailSet = Blank(64, 64);
		state.defaultMaterialSet = PaintMaterials()[17];
		state.transparentMaterial0Set = PlainMaterial("Transparent0");
		state.transparentMaterial1Set = PlainMaterial("Transparent1");
		state.blueprintMaterialSet = PlainMaterial("Blueprint");
		state.blueprintThumbnailMaterialSet = PlainMaterial("BlueprintThumbnail");
		state.lightningMaterialSet = PlainMaterial("Lightning");
		state.gridCubeSet = Obj("GridCube");
		Obj("Walls", state.gridCubeSet);
		state.selectorCubeSet = Obj("SelectorCube");
		state.gridLightSet = Obj("GridLight");
		state.gridLightSet.AddComponent<Light>();
		state.floatingHolderSet = Obj("FloatingHolder");
		state.flashTexture = GuiTex("Flash", null, new Rect(0, 0, Screen.width, Screen.height));
		state.flashTexture.color = new Color(1, 1, 1, 0);
		state.guiAudioSet = Obj("GUIAudio").AddComponent<GUIAudio>();
		BundledThumbnails();

		// The selector rows and the thumbnail panels behind them.
		Camera selectorCam = MakeCamera("SelectorCamera", new Vector3(0, 0, -10), 1);
		SelectorCamera selCam = selectorCam.gameObject.AddComponent<SelectorCamera>();
		// The rows of tiles sit in front of the editor camera, the blueprints one row below.
		foreach (string row in new[] { "Creation", "Blueprint" }) {
			ThumbnailContainer tc = Obj("ThumbnailContainer" + row, null, null, LayerSelectorGUI).AddComponent<ThumbnailContainer>();
			tc.defaultThumbnail = Blank(64, 64);
			tc.selectorCamera = selCam;
			Selector sel = Obj("Selector" + row).AddComponent<Selector>();
			sel.cubePrefab = SelectorCubePrefab;
			sel.center = new Vector3(0, row == "Creation" ? 2.3f : -2.7f, 4);
			sel.spacing = 5;
			if (row == "Creation") selector.creationSelector = sel; else selector.blueprintSelector = sel;
		}
		selector.alignTime = selector.centerTime = selector.zoomTime = 0.5f;
		// The walls that build around the editor's grid cube when a tile is entered.
		SelectorGridAnim walls = Obj("SelectorGridAnim").AddComponent<SelectorGridAnim>();
		walls.transform.position = StateControl.origin;
		walls.tileObject = GridTilePrefab;
		walls.gridSize = 3;
		walls.tileSize = 1;
		walls.animOffset = 2;
		walls.animLength = 0.5f;
		walls.startWait = 0.3f;
		walls.backs = new GameObject[] { Model("BackRight", null, QuadMesh(), false), Model("BackLeft", null, QuadMesh(), false) };
		walls.gridLight = state.gridLightSet.transform;
		selector.selectorAnim = walls;
		selector.newButton = Button("NewButton", new Rect(20, 20, 64, 64));
		selector.deleteButton = Button("DeleteButton", new Rect(100, 20, 64, 64));
		selector.copyButton = Button("CopyButton", new Rect(180, 20, 64, 64));
		selector.logo = Button("Logo", new Rect(20, 680, 160, 64));
		selector.helpButton = Button("HelpButton", new Rect(940, 680, 64, 64));
		selector.musicButton = Button("MusicButton", new Rect(860, 680, 64, 64));
		selector.musicButton.altTexture = Blank();
		foreach (ButtonPane b in new[] { selector.newButton, selector.deleteButton, selector.copyButton, selector.logo, selector.helpButton, selector.musicButton }) {
			b.open = true;
			b.altTexture = Blank();
			b.inactiveTexture = Blank();
		}
		selector.creationDeleteTexture = Blank();
		selector.creationCopyTexture = Blank();
		selector.blueprintNewTexture = Blank();
		selector.selectorGUI = Obj("SelectorGUI");

		BuildGUIController();
		BuildLicenseAndAgeGate();
	}

	/// <summary>
	/// The art that goes with the bundled save data: a (blank) thumbnail for each bundled creation
	/// and blueprint, and the order the blueprints are shown in (that of their files, then the
	/// blueprint of a kit that is for sale).
	/// </summary>
	static void BundledThumbnails() {
		List<string> blueprints = new List<string>();
		foreach (TextAsset asset in Resources.LoadAll<TextAsset>("SaveData")) {
			if (asset.name == "localstate") continue;
			Dictionary<string, object> meta = (Dictionary<string, object>)((Dictionary<string, object>)MiniJSON.Json.Deserialize(asset.text))["Meta"];
			if (meta.ContainsKey("blueprintID")) {
				blueprints.Add(asset.name);
				Resources.Register("Thumbnails/" + asset.name, Blank(64, 64));
			} else {
				Resources.Register("Thumbnails/creation" + meta["modelID"], Blank(64, 64));
			}
		}
		// A blueprint of a kit that is not granted is shown with its kit's picture, to be bought.
		blueprints.Add("spider");
		Resources.Register("Thumbnails/Kits/spider", Blank(64, 64));
		state.blueprintOrder = blueprints.ToArray();
	}

	/// <summary>A ButtonPane: a GUITexture button that pulses when tapped.</summary>
	public static ButtonPane Button(string name, Rect inset, GameObject parent = null) {
		GUITexture t = GuiTex(name, parent, inset);
		ButtonPane b = t.gameObject.AddComponent<ButtonPane>();
		return b;
	}

	static GameObject selectorCubePrefab;
	/// <summary>A home screen tile: the thumbnail with its frame, the tile's button, the back, and
	/// the grid of wall tiles that builds around it.</summary>
	static GameObject SelectorCubePrefab {
		get {
			if (selectorCubePrefab == null)
				selectorCubePrefab = Prefab(null, () => {
					GameObject cube = Obj("SelectorCube");
					SelectorCube sc = cube.AddComponent<SelectorCube>();
					sc.thumbnailObject = Model("Thumbnail", cube, QuadMesh());
					sc.thumbnailObject.transform.localPosition = new Vector3(0, 0, -0.6f);
					sc.frameObject = Model("Frame", sc.thumbnailObject, QuadMesh(), false);
					Model("Back", sc.frameObject, QuadMesh(), false);
					sc.buttonObject = Model("Button", cube, QuadMesh());
					sc.buttonObject.transform.localPosition = new Vector3(1.2f, 1.2f, -0.7f);
					sc.buttonObject.transform.localScale = new Vector3(0.6f, 0.6f, 1);
					sc.backObject = Model("Back", cube, CubeMesh(), false);
					sc.thumbnailSize = 1;
					sc.thumbnailMinScale = 0.5f;
					GridAnim grid = cube.AddComponent<GridAnim>();
					grid.tileObject = GridTilePrefab;
					grid.gridSize = 3;
					grid.tileSize = 1;
					grid.animOffset = 2;
					grid.animLength = 0.5f;
					grid.startWait = 0.3f;
					return cube;
				});
			return selectorCubePrefab;
		}
	}

	static GameObject gridTilePrefab;
	static GameObject GridTilePrefab {
		get {
			if (gridTilePrefab == null)
				gridTilePrefab = Prefab(null, () => {
					GameObject tile = Model("GridTile", null, QuadMesh(), false);
					tile.AddComponent<GridTile>();
					return tile;
				});
			return gridTilePrefab;
		}
	}

	static void BuildLicenseAndAgeGate() {
		GameObject canvas = Obj("Canvas");
		Set(state, "canvasGO", canvas);

		// The age gate: three drop-down menus, a confirm button and the invalid-date message.
		GameObject gate = Obj("AgeGate", canvas);
		EnterDate enter = gate.AddComponent<EnterDate>();
		enter.canvas = gate;
		enter.yearCount = 100;
		Localized(UIText("AgeGateTitle", gate, new Rect(262, 560, 500, 60), ""), "AGE_GATE_TITLE");
		enter.dayMenu = DropDown("Day", gate, new Rect(262, 460, 150, 50));
		enter.monthMenu = DropDown("Month", gate, new Rect(437, 460, 150, 50));
		enter.yearMenu = DropDown("Year", gate, new Rect(612, 460, 150, 50));
		Localized(UIButton("ConfirmButton", gate, new Rect(412, 150, 200, 60), "", enter.ConfirmDate).GetComponentsInChildren<Text>(true)[0], "AGE_GATE_CONFIRM");
		enter.invalidDateText = UIText("InvalidDate", gate, new Rect(262, 230, 500, 40), "").gameObject;
		Localized(enter.invalidDateText.GetComponent<Text>(), "AGE_GATE_INVALID");

		// The licence panel, drawn over the gate: a full-screen background that takes the clicks
		// meant for what is behind it, the text, its link, and accept / reject.
		GameObject panel = Obj("LicensePanel", canvas);
		panel.SetActive(false);
		uiRects[panel.AddComponent<Image>()] = new Rect(0, 0, Screen.width, Screen.height);
		settings.licensePanel = panel;
		settings.licenseTextField = UIText("LicenseText", panel, new Rect(112, 300, 800, 300), "");
		// SettingsPane fills the platform name into this text when it shows the panel, so the text
		// is localized from the canvas, which wakes with the scene, and not from the hidden panel.
		Localized(settings.licenseTextField, "LICENSE_TEXT", canvas);
		settings.urlTextField = UIText("LicenseURL", panel, new Rect(112, 260, 800, 30), "");
		Localized(settings.urlTextField, "LICENSE_URL");
		UIButton("LicenseLink", panel, new Rect(112, 260, 800, 30), "", settings.OnLicenseLink);
		Localized(UIButton("AcceptButton", panel, new Rect(560, 180, 200, 60), "", settings.OnAcceptLicense).GetComponentsInChildren<Text>(true)[0], "LICENSE_ACCEPT");
		Localized(UIButton("RejectButton", panel, new Rect(264, 180, 200, 60), "", settings.OnRejectLicense).GetComponentsInChildren<Text>(true)[0], "LICENSE_REJECT");
	}

	/// <summary>A drop-down: a field button that opens a list of item buttons under it.</summary>
	static DropDownMenu DropDown(string name, GameObject parent, Rect fieldRect) {
		Button field = UIButton(name + "Field", parent, fieldRect, "", null);
		GameObject listGO = Obj(name + "List", parent);
		DropDownMenu menu = listGO.AddComponent<DropDownMenu>();
		field.onClick.AddListener(menu.OpenDropDown);
		menu.field = field.gameObject;
		menu.layoutParent = Obj(name + "Items", listGO);
		uiRects[menu.layoutParent.transform] = new Rect(12, 736, 100, 24);
		menu.menuButtonPrefab = Prefab(null, () => {
			GameObject b = Obj("MenuItem");
			b.AddComponent<Button>();
			Obj("Label", b).AddComponent<Text>();
			return b;
		});
		return menu;
	}

	/// <summary>Gives a uGUI text its translation key, as the scene's localized labels have; the
	/// component sits on the text's object unless another is given.</summary>
	static void Localized(Text text, string key, GameObject holder = null) {
		LORRARIALocalizationText l = (holder ?? text.gameObject).AddComponent<LORRARIALocalizationText>();
		l.TextComponent = text;
		Set(l, "TranslationKey", key);
	}
}
