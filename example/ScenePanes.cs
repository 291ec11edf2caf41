using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The panes: snapshot, game snapshot, purchase, about and help, undo and redo, and the detail GUI,
/// with the art they load (the help video frames, the kits' images).
/// </summary>
public static partial class Scene {
	const int HelpVideos = 4, HelpVideoFrames = 3;

	static void BuildPanes() {
		gui.snapshotButton = Button("SnapshotButton", new Rect(20, 520, 64, 64));
		gui.undoButton = Pane<UndoGUI>("UndoButton", new Rect(100, 680, 64, 64));
		gui.undoButton.undo = true;
		gui.undoButton.draggable = true;	// a press alone does not act; the tap on release does
		gui.undoButton.altTexture = Blank();
		gui.redoButton = Pane<UndoGUI>("RedoButton", new Rect(180, 680, 64, 64));
		gui.redoButton.altTexture = Blank();
		gui.redoButton.draggable = true;
		gui.detailGUI = Obj("DetailGUI").AddComponent<DetailGUI>();	// ExitEditor hides its object
		gui.detailGUI.enterButton = Button("DetailButton", new Rect(20, 440, 64, 64));
		gui.detailGUI.magnifyingGlass = GuiTex("MagnifyingGlass", null, new Rect(0, 0, 128, 128));
		gui.detailGUI.magnifyingGlass.enabled = false;
		BuildSnapshotPane();
		BuildGameSnapshotPane();
		BuildBuyPane();
		BuildAboutPane();
		BuildHelp();
		BuildComponents();
	}

	/// <summary>The snapshot pane: the picture, the share, mail and save buttons, and the save flash.</summary>
	static void BuildSnapshotPane() {
		SnapshotPane p = Pane<SnapshotPane>("SnapshotPane", new Rect(212, 134, 600, 500));
		GameObject go = p.gameObject;
		p.snapshot = GuiTex("Snapshot", go, new Rect(262, 284, 500, 330));
		p.fbButton = GuiTex("FacebookButton", go, new Rect(262, 164, 80, 80));
		p.twitterButton = GuiTex("TwitterButton", go, new Rect(682, 164, 80, 80));
		// Mail, share and save in a row; without share (under 13) mail and save close up round the middle.
		p.mailButton = GuiTex("MailButton", go, new Rect(262, 164, 100, 100));
		p.shareButton = GuiTex("ShareButton", go, new Rect(462, 164, 100, 100));
		p.shareWindowsButton = GuiTex("ShareWindowsButton", go, new Rect(462, 164, 100, 100));
		p.shareWindowsButton.gameObject.SetActive(false);
		p.saveButton = GuiTex("SaveButton", go, new Rect(662, 164, 100, 100));
		p.fbAltTex = Blank();
		p.twitterAltTex = Blank();
		p.shareAltTex = Blank();
		p.mailAltTex = Blank();
		p.saveAltTex = Blank();
		p.saveImage = GuiTex("SaveImage", go, new Rect(212, 134, 600, 500));
		p.saveImage.color = new Color(1, 1, 1, 0);
		p.saveAnim = p.saveImage.gameObject.AddComponent<Animation>();
		p.skyboxCamera = state.skyboxCameraSet.gameObject;
		gui.snapshotPane = p;
	}

	/// <summary>
	/// The contest snapshot pane (picture, code and upload status). The GUI controller uses it in
	/// place of the snapshot pane only when it is assigned; this game's scene leaves it unassigned.
	/// </summary>
	static void BuildGameSnapshotPane() {
		GameSnapshotPane p = Pane<GameSnapshotPane>("GameSnapshotPane", new Rect(212, 134, 600, 500));
		p.snapshot = GuiTex("GameSnapshot", p.gameObject, new Rect(256, 250, 512, 384));
		p.codeText = GuiText("GameSnapshotCode", p.gameObject, new Vector2(262, 220), "", 24);
		p.statusText = GuiText("GameSnapshotStatus", p.gameObject, new Vector2(262, 190), "", 16);
	}

	/// <summary>The buy pane: the kit's title and images (a paginator of two pages), buy and restore.</summary>
	static void BuildBuyPane() {
		BuyPane p = Pane<BuyPane>("BuyPane", new Rect(212, 134, 600, 500));
		GameObject go = p.gameObject;
		p.paneFixedBorder = 50;
		p.elemFadeTime = 0.3f;	// the kit's pages start once the pane is open and its elements shown
		p.kitText = GuiText("KitText", go, new Vector2(262, 600), "", 28);
		p.kitImage = GuiTex("KitImage", go, new Rect(262, 300, 500, 260));
		ImagePaginator pages = p.kitImage.gameObject.AddComponent<ImagePaginator>();
		pages.images = new Texture2D[2];
		pages.pageDots = new GUITexture[] { GuiTex("KitPageDot0", go, new Rect(497, 280, 12, 12)), GuiTex("KitPageDot1", go, new Rect(515, 280, 12, 12)) };
		pages.pageDotOn = Blank(4, 4);
		pages.pageDotOn.name = "PageDotOn";
		pages.pageDotOff = Blank(4, 4);
		pages.pageDotOff.name = "PageDotOff";
		pages.cropCamera = MakeCamera("KitImageCamera", new Vector3(0, 0, -10), 3);
		pages.layer = "UI";
		p.buyButton = GuiTex("BuyButton", go, new Rect(562, 164, 200, 80));
		p.buyButtonAltTex = Blank();
		p.buyText = GuiText("BuyText", go, new Vector2(622, 214), "", 24);
		LocalizedGui(p.buyText, "BUY_BUTTON");
		p.buyTextAltColor = new Color(0.5f, 0.5f, 0.5f, 1);
		p.restoreButton = GuiTex("RestoreButton", go, new Rect(262, 164, 200, 80));
		p.restoreButtonAltTex = Blank();
		p.restoreText = GuiText("RestoreText", go, new Vector2(302, 214), "", 24);
		LocalizedGui(p.restoreText, "BUY_RESTORE_BUTTON");
		p.restoreTextAltColor = new Color(0.5f, 0.5f, 0.5f, 1);
		gui.buyPane = p;

		// The kits' pictures the pane shows: every kit and blueprint a kit list names, and the bundled blueprints.
		SortedSet<string> kits = new SortedSet<string>(state.blueprintOrder);
		foreach (TextAsset list in Resources.LoadAll<TextAsset>("Kits/KitLists")) {
			kits.Add(list.name);
			foreach (object item in (List<object>)((Dictionary<string, object>)MiniJSON.Json.Deserialize(list.text))["KitList"]) {
				string id = (string)item;
				if (id.StartsWith("kit_")) kits.Add(id.Substring(4));
				if (id.StartsWith("blueprint_")) kits.Add(id.Substring(10));
			}
		}
		foreach (string kit in kits)
			foreach (string part in new[] { "Main", "Parts" }) {
				Texture2D tex = Blank(64, 32);
				tex.name = kit + part;
				Resources.Register("KitImages/" + kit + part, tex);
			}
	}

	/// <summary>The about pane: the text box and the analytics checkbox, drawn by its OnGUI.</summary>
	static void BuildAboutPane() {
		AboutPane p = Pane<AboutPane>("AboutPane", new Rect(112, 84, 800, 600));
		GameObject go = p.gameObject;
		GuiTex("TextBox", go, new Rect(142, 254, 740, 400));
		GuiTex("PrivacyTextBox", go, new Rect(212, 134, 660, 80));
		Pane<SlidePane>("PrivacyCheckbox", new Rect(142, 150, 48, 48), go);
		p.textStyle = new GUIStyle();
		p.textStyle.wordWrap = true;
		p.checkedImage = Blank(8, 8);
		p.checkedImage.name = "Checked";
		p.uncheckedImage = Blank(8, 8);
		p.uncheckedImage.name = "Unchecked";
		p.settings = settings;
		gui.aboutGUI = p;
	}

	/// <summary>
	/// The tutorial: the window, its camera, the video player and page dot prefabs, the About and
	/// Support buttons, and the frames of each video ("Video/n/frame").
	/// </summary>
	static void BuildHelp() {
		HelpController help = Obj("Help").AddComponent<HelpController>();
		help.helpWindow = GuiTex("HelpWindow", null, new Rect(254, 106, 517, 555));
		help.helpWindow.enabled = false;
		help.helpCamera = MakeCamera("HelpCamera", new Vector3(0, 0, -10), 4);
		help.videoPlayer = Prefab(null, () => {
			GameObject v = GuiTex("HelpVideo", null, new Rect(0, 0, 460, 345)).gameObject;
			v.GetComponent<GUITexture>().enabled = false;
			v.AddComponent<HelpVideoControl>();
			return v;
		});
		help.helpDot = Prefab(null, () => {
			GameObject d = GuiTex("HelpDot", null, new Rect(0, 0, 9, 9)).gameObject;
			d.GetComponent<GUITexture>().enabled = false;
			return d;
		});
		help.helpDotOn = Blank(4, 4);
		help.helpDotOn.name = "HelpDotOn";
		help.helpDotOff = Blank(4, 4);
		help.helpDotOff.name = "HelpDotOff";
		help.aboutButton = GuiTex("HelpAboutButton", null, new Rect(0, 0, 100, 35));
		help.aboutButton.enabled = false;
		help.aboutButtonText = GuiText("HelpAboutText", null, Vector2.zero, "");
		LocalizedGui(help.aboutButtonText, "HELP_ABOUT_BUTTON");
		help.aboutButtonText.enabled = false;
		help.supportButton = GuiTex("HelpSupportButton", null, new Rect(0, 0, 100, 35));
		help.supportButton.enabled = false;
		help.supportButtonText = GuiText("HelpSupportText", null, Vector2.zero, "");
		LocalizedGui(help.supportButtonText, "HELP_SUPPORT_BUTTON");
		help.supportButtonText.enabled = false;
		help.numberOfVideos = HelpVideos;
		help.aboutGUI = gui.aboutGUI;
		gui.helpController = help;
		for (int v = 0; v < HelpVideos; v++)
			for (int f = 0; f < HelpVideoFrames; f++) {
				Texture2D frame = Blank(32, 24);
				frame.name = "Video" + v + "Frame" + f;
				Resources.Register("Video/" + v + "/" + f, frame);
			}
		// The home screen's help button starts the tutorial; it is updated after the help controller.
		control.GetComponent<SelectorController>().helpButton.gameObject.AddComponent<HelpButtonControl>().helpControl = help;
	}
}
