using UnityEngine;

/// <summary>
/// The editor: the part, modify and environment drawers and what they hand out, the bot root and
/// the part prefabs, the posing gizmos, the part store, the grid walls, the environment with its
/// animated swappers and props, and the construction GUI.
/// </summary>
public static partial class Scene {
	public const int LayerFocus = 13, LayerDisplacer = 14, LayerDrawerOverlay = 15, LayerDrawerLayers = 16, LayerDialog = 17,
		LayerGrid = 18, LayerExtends = 19, LayerScreenShot = 20, LayerHighlight = 21;

	/// <summary>
	/// The paint colours of the modify drawer: print paints, named as saved and as the realizer parses them
	/// ("PrintPaint_Default_Red" loads Materials/PrintPaint/Default/PrintPaint_Default_Red). The last, index 17,
	/// is the colour of an unpainted part.
	/// </summary>
	static readonly string[] paintColors = { "White", "Red", "Orange", "Yellow", "Green", "Blue", "Purple", "Black",
		"Pink", "Brown", "Cyan", "AcidGreen", "Navy", "Magenta", "Gold", "Silver", "Teal", "Grey" };
	static readonly Color[] paintValues = { new Color(0.9f, 0.9f, 0.9f, 1), new Color(0.8f, 0.1f, 0.1f, 1), new Color(0.9f, 0.5f, 0.1f, 1),
		new Color(0.9f, 0.85f, 0.1f, 1), new Color(0.2f, 0.7f, 0.2f, 1), new Color(0.1f, 0.3f, 0.8f, 1), new Color(0.5f, 0.2f, 0.7f, 1), new Color(0.1f, 0.1f, 0.1f, 1),
		new Color(0.95f, 0.5f, 0.7f, 1), new Color(0.45f, 0.3f, 0.15f, 1), new Color(0.1f, 0.8f, 0.9f, 1), new Color(0.6f, 0.9f, 0.1f, 1), new Color(0.1f, 0.1f, 0.4f, 1),
		new Color(0.9f, 0.1f, 0.8f, 1), new Color(0.85f, 0.7f, 0.2f, 1), new Color(0.75f, 0.75f, 0.75f, 1), new Color(0.1f, 0.5f, 0.5f, 1), new Color(0.6f, 0.6f, 0.6f, 1) };
	static Material[] paints;

	/// <summary>Makes the paint materials and registers them where the loader looks; the default material is the last.</summary>
	static Material[] PaintMaterials() {
		paints = new Material[paintColors.Length];
		for (int i = 0; i < paints.Length; i++) {
			paints[i] = PlainMaterial(RealizerPane.COLOR_MATERIALS_PREFIX + paintColors[i]);
			paints[i].color = paintValues[i];
			Resources.Register(RealizerPane.COLOR_MATERIALS_PATH + "/" + paints[i].name, paints[i]);
		}
		return paints;
	}

	static readonly Vector3 Up = Vector3.up, Down = Vector3.down, Left = Vector3.left, Right = Vector3.right, Back = Vector3.back;

	static void BuildEditorLayers() {
		LayerMask.layerNames[LayerFocus] = "Focus";
		LayerMask.layerNames[LayerDisplacer] = "Displacer";
		LayerMask.layerNames[LayerDrawerOverlay] = "DrawerOverlay";
		LayerMask.layerNames[LayerDrawerLayers] = "DrawerLayers";
		LayerMask.layerNames[LayerDialog] = "Dialog";
		LayerMask.layerNames[LayerGrid] = "Grid";
		LayerMask.layerNames[LayerExtends] = "Extends";
		LayerMask.layerNames[LayerScreenShot] = "ScreenShot";
		LayerMask.layerNames[LayerHighlight] = "Highlight";
	}

	static void BuildEditor() {
		BuildEditorLayers();
		Obj("Inventory").AddComponent<Inventory>();
		BuildParts();
		BuildBot();
		BuildGrid();

		gui.partSelector = GuiTex("PartSelector", null, new Rect(0, 0, 128, 128));
		gui.partSelector.enabled = false;
		gui.partDrawer = Drawer<PartDrawerRoot>("PartDrawer", 2);
		ModDrawerRoot mod = Drawer<ModDrawerRoot>("ModifyDrawer", 4);
		// Made at the start of the scene, where the last of them became the default material.
		mod.paintMaterials = paints;
		// Position 0 of the texture and detail levels is the eraser (image 0 is none).
		mod.textureIDs = new int[] { 0, 1, 2, 3 };
		mod.detailIDs = new int[] { 0, 4, 5, 6 };
		for (int id = 1; id <= 6; id++) Resources.Register(Inventory.DISPMAPS_PATH + id, DispMapImage(id));
		gui.modifyDrawer = mod;
		control.GetComponent<TexPaint>().selWheel = mod;
		realizer.modDrawerRoot = mod;

		EnvironDrawerRoot env = Drawer<EnvironDrawerRoot>("EnvironmentDrawer", 3);
		gui.environDrawer = env;
		// Opening a level selects nothing by itself: the drawer shows the environment as saved.
		env.noAutoSelect = true;
		env.environmentTransition = BuildEnvironment();
		// The background mask each kit brings: space moon+stars, underwater planet, ruins sun,
		// ice stars, desert sun+redplanet.
		env.kitBackgrounds = new int[] { 5, 2, 8, 4, 24 };
		gui.animator = env.environmentTransition.GetComponent<Animator>();

		BuildConstructionGUI();
		// The reference images of the bundled blueprints, by blueprint id (robot 0, walker 1).
		foreach (GameObject root in roots)
			if (root.name == "ThumbnailContainerBlueprint") root.GetComponent<ThumbnailContainer>().references = new Texture2D[] { Blank(64, 64), Blank(64, 64) };
		// The thumbnail of a creation is shot when leaving the editor; its sizes are set up in Awake.
		state.thumbnailCameraSet.gameObject.AddComponent<ThumbnailCamera>();
	}

	// ---------------------------------------------------------------- drawers

	/// <summary>
	/// A radial drawer pinned to a screen corner (DrawerRoot's AnchorPosition: 1 top left, 2 top
	/// right, 3 bottom right, 4 bottom left, 0 none), one unit in front of the editor camera, its items laid
	/// on the quarter circle that faces the screen.
	/// </summary>
	static T Drawer<T>(string name, int corner = 0) where T : DrawerRoot {
		GameObject go = Obj(name, null, null, LayerDrawer);
		go.transform.position = new Vector3(0, 0, -1);
		go.AddComponent<MeshFilter>().sharedMesh = DiscMesh(0.12f);
		go.AddComponent<MeshRenderer>().sharedMaterial = PlainMaterial(name);
		T d = go.AddComponent<T>();
		Set(d, "anchor", corner);
		d.levelObject = DrawerLevelPrefab;
		d.overlayObject = DrawerOverlayPrefab;
		d.rootRadius = 0.12f;
		d.levelWidth = 0.12f;
		d.itemScale = 0.85f;
		// Angles run clockwise from up; the items fill the corner's open quarter backwards from its
		// far end (negative arc and spacing), so a short level still sits inside the quarter.
		d.itemSpacing = -0.11f;
		d.arcStart = corner == 1 ? 180 : corner == 2 ? 270 : corner == 3 ? 360 : 90;
		d.arc = -90;
		d.openTime = d.closeTime = d.shrinkTime = d.fadeTime = 0.3f;
		d.maxValue = 2;
		d.hangTime = 0.3f;
		return d;
	}

	static GameObject drawerLevelPrefab, drawerOverlayPrefab;
	static GameObject DrawerLevelPrefab {
		get {
			if (drawerLevelPrefab == null)
				drawerLevelPrefab = Prefab(null, () => {
					GameObject level = Obj("DrawerLevel", null, null, LayerDrawer);
					level.AddComponent<DrawerLevel>();
					return level;
				});
			return drawerLevelPrefab;
		}
	}
	static GameObject DrawerOverlayPrefab {
		get {
			if (drawerOverlayPrefab == null)
				drawerOverlayPrefab = Prefab(null, () => Model("DrawerOverlay", null, QuadMesh(), false));
			return drawerOverlayPrefab;
		}
	}

	/// <summary>A flat disc in the x-y plane facing -z.</summary>
	static Mesh DiscMesh(float radius) {
		Mesh m = new Mesh();
		m.name = "Disc";
		const int n = 32;
		Vector3[] v = new Vector3[n + 1];
		Vector2[] uv = new Vector2[n + 1];
		int[] t = new int[n * 3];
		uv[n] = new Vector2(0.5f, 0.5f);
		for (int i = 0; i < n; i++) {
			float a = i * 2 * Mathf.PI / n;
			v[i] = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0) * radius;
			uv[i] = new Vector2(0.5f + Mathf.Cos(a) / 2, 0.5f + Mathf.Sin(a) / 2);
			t[i * 3] = n;
			t[i * 3 + 1] = (i + 1) % n;
			t[i * 3 + 2] = i;
		}
		m.vertices = v;
		m.uv = uv;
		m.triangles = t;
		m.RecalculateNormals();
		m.RecalculateBounds();
		return m;
	}

	/// <summary>An image of an image kit: stripes (texture images) or dots (detail images) in grey.</summary>
	static Texture2D DispMapImage(int id) {
		const int size = 64;
		Texture2D tex = new Texture2D(size, size);
		for (int y = 0; y < size; y++)
			for (int x = 0; x < size; x++) {
				float g;
				if (id <= 3) g = 0.5f + 0.5f * Mathf.Sin((x * id + y) * Mathf.PI * 2 / 16);
				else g = Mathf.Clamp01(1 - Vector2.Distance(new Vector2(x % 16, y % 16), new Vector2(8, 8)) / (2 + id));
				tex.SetPixel(x, y, new Color(g, g, g, 1));
			}
		tex.Apply();
		return tex;
	}

	// ---------------------------------------------------------------- parts and bot

	/// <summary>A socket or joint of a part: local position and outward direction; its up vector faces the camera.</summary>
	struct Port {
		public Vector3 position, direction;
		public Port(float x, float y, float z, Vector3 direction) {
			position = new Vector3(x, y, z);
			this.direction = direction;
		}
		public Vector3 Up { get { return direction.z != 0 ? Vector3.up : Back; } }
	}

	static Port P(float x, float y, float z, Vector3 direction) { return new Port(x, y, z, direction); }

	/// <summary>
	/// The part prefabs "Parts/&lt;id&gt;": a box of the given size, its sockets (where others plug
	/// in) and joints (what plugs into a socket), the parts it can be swapped for.
	/// </summary>
	static void BuildParts() {
		Part("00001", 0.8f, 1.0f, 0.5f, new[] { P(0, 0.5f, 0, Up), P(-0.4f, 0.3f, 0, Left), P(0.4f, 0.3f, 0, Right), P(0, -0.5f, 0, Down) }, new Port[0]);
		Part("00002", 0.5f, 0.5f, 0.5f, new Port[0], new[] { P(0, -0.25f, 0, Down) }, "00003");
		Part("00003", 0.45f, 0.6f, 0.45f, new Port[0], new[] { P(0, -0.3f, 0, Down) }, "00002");
		Part("00004", 0.25f, 0.8f, 0.25f, new[] { P(0, -0.4f, 0, Down) }, new[] { P(0, 0.4f, 0, Up) }, "00005");
		Part("00005", 0.3f, 1.0f, 0.3f, new[] { P(0, -0.5f, 0, Down) }, new[] { P(0, 0.5f, 0, Up) }, "00004");
		Part("00006", 0.3f, 0.3f, 0.3f, new Port[0], new[] { P(0, 0.15f, 0, Up) });
		Part("00007", 0.7f, 0.3f, 0.4f, new[] { P(-0.25f, -0.15f, 0, Down), P(0.25f, -0.15f, 0, Down) }, new[] { P(0, 0.15f, 0, Up) });
		Part("00008", 0.1f, 1.2f, 0.1f, new Port[0], new[] { P(0, -0.6f, 0, Down) });
		Part("00009", 0.2f, 0.2f, 0.2f, new[] { P(0, -0.1f, 0, Down) }, new[] { P(0, 0.1f, 0, Up) });
		Part("00010", 0.3f, 0.3f, 0.3f, new Port[0], new[] { P(0, 0, 0.15f, Vector3.forward) });
		Part("00011", 1.0f, 0.5f, 1.0f, new[] { P(0, 0.25f, 0, Up), P(-0.5f, 0, 0, Left), P(0.5f, 0, 0, Right) }, new Port[0], "00001");
		Part("00012", 0.6f, 0.4f, 0.6f, new Port[0], new[] { P(0, -0.2f, 0, Down) }, "00003");
	}

	static void Part(string id, float w, float h, float d, Port[] sockets, Port[] joints, params string[] replacements) {
		Prefab(PartSupplier.PARTS_PATH + id, () => {
			GameObject root = Obj(id);
			BoxCollider box = root.AddComponent<BoxCollider>();
			box.size = new Vector3(w, h, d);
			// The base mesh lies at z >= 0; its object is set back by half the depth.
			GameObject mesh = Obj("Mesh", root);
			mesh.transform.localPosition = new Vector3(0, 0, -d / 2);
			mesh.AddComponent<MeshFilter>().sharedMesh = BoxMesh(id, w, h, d);
			mesh.AddComponent<MeshRenderer>().sharedMaterial = PlainMaterial("defaultMat");
			// Print estimates at 100% (one unit is 50 mm): about 0.3 g per cm3 of the box (shell and infill), 10 g an hour,
			// the time as hours.minutes.
			Displacer displacer = mesh.AddComponent<Displacer>();
			displacer.weight = Mathf.Round(w * h * d * 125 * 0.3f * 10) / 10;
			int minutes = Mathf.CeilToInt(displacer.weight * 6);
			displacer.time = minutes / 60 + minutes % 60 / 100f;
			PartControl pc = root.AddComponent<PartControl>();
			pc.poser = root.AddComponent<Poser>();
			pc.sockets = new Transform[sockets.Length];
			pc.socketDirections = new Vector3[sockets.Length];
			pc.socketDirectionsUp = new Vector3[sockets.Length];
			pc.socketConnections = new PartControl[sockets.Length];
			for (int i = 0; i < sockets.Length; i++) {
				GameObject s = Obj("Socket" + i, root);
				s.transform.localPosition = sockets[i].position;
				pc.sockets[i] = s.transform;
				pc.socketDirections[i] = sockets[i].direction;
				pc.socketDirectionsUp[i] = sockets[i].Up;
			}
			pc.jointTransforms = new Transform[joints.Length];
			pc.jointDirections = new Vector3[joints.Length];
			pc.jointDirectionsUp = new Vector3[joints.Length];
			pc.jointConnections = new PartControl[joints.Length];
			pc.initialJointRotations = new Quaternion[joints.Length];
			for (int i = 0; i < joints.Length; i++) {
				GameObject j = Obj("Joint" + i, root);
				j.transform.localPosition = joints[i].position;
				pc.jointTransforms[i] = j.transform;
				pc.jointDirections[i] = joints[i].direction;
				pc.jointDirectionsUp[i] = joints[i].Up;
			}
			Set(pc, "replacementParts", replacements);
			pc.socketType = SocketType.Open;
			SerializerDefaults(root);
			return root;
		});
	}

	/// <summary>A box w x h x d centred on x and y, from z = 0 to z = d, with a uv square on each face.</summary>
	static Mesh BoxMesh(string name, float w, float h, float d) {
		Mesh cube = CubeMesh();
		Mesh m = new Mesh();
		m.name = name;
		Vector3[] v = cube.vertices;
		for (int i = 0; i < v.Length; i++) v[i] = new Vector3(v[i].x * w, v[i].y * h, (v[i].z + 0.5f) * d);
		m.vertices = v;
		m.uv = cube.uv;
		m.normals = cube.normals;
		m.triangles = cube.triangles;
		m.RecalculateBounds();
		return m;
	}

	/// <summary>
	/// "Root", the bot every creation is loaded into, with its "EmptyBot" marker where the first
	/// part goes; the empty bot and joint prefabs; the rotation gizmo and the context sphere.
	/// </summary>
	static void BuildBot() {
		Prefab("Root", () => {
			GameObject root = Obj("Root");
			BotControl bot = root.AddComponent<BotControl>();
			GameObject empty = Model("EmptyBot", root, CubeMesh(), false);
			empty.transform.localScale = Vector3.one * 0.3f;
			bot.emptyRootObject = empty;
			SerializerDefaults(root);
			return root;
		});
		state.emptyBotSet = Prefab(null, () => Model("EmptyBot", null, CubeMesh(), false));
		state.emptyJointSet = Prefab(null, () => {
			GameObject j = Model("EmptyJoint", null, CubeMesh(), false);
			j.tag = "EmptyJoint";
			j.transform.localScale = Vector3.one * 0.1f;
			return j;
		});
		state.gizmoSet = Prefab(null, () => {
			GameObject g = Obj("RotationGizmo", null, null, LayerDialog);
			g.AddComponent<RotationGizmo>();
			foreach (Vector3 axis in new[] { Vector3.right, Vector3.up, Vector3.forward }) {
				GameObject ring = Obj("Ring", g, null, LayerDialog);
				ring.AddComponent<MeshFilter>().sharedMesh = DiscMesh(0.5f);
				ring.AddComponent<MeshRenderer>().sharedMaterial = PlainMaterial("Ring");
				ring.transform.localRotation = Quaternion.FromToRotation(Vector3.back, axis);
			}
			return g;
		});
		Prefab("Poser/ContextSphere", () => {
			GameObject s = Model("ContextSphere", null, CubeMesh(), false);
			s.layer = LayerDialog;
			s.AddComponent<ContextSphere>();
			s.transform.localScale = Vector3.one * 1.2f;
			return s;
		});
		state.overlayPrefabSet = Prefab(null, () => {
			GameObject o = Obj("Overlay");
			o.transform.localScale = Vector3.zero;
			o.AddComponent<GUITexture>().texture = Blank();
			return o;
		});
	}

	/// <summary>The grid cube's six walls (no colliders) round the bot, 10 units wide.</summary>
	static void BuildGrid() {
		Transform walls = state.gridCubeSet.transform.Find("Walls");
		Vector3[] sides = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
		string[] names = { "WallRight", "WallLeft", "WallTop", "WallBottom", "WallFront", "WallBack" };
		for (int i = 0; i < sides.Length; i++) {
			GameObject wall = Model(names[i], walls.gameObject, QuadMesh(), false);
			wall.layer = LayerGrid;
			wall.transform.localPosition = sides[i] * 5;
			wall.transform.localRotation = Quaternion.FromToRotation(Vector3.back, -sides[i]);
			wall.transform.localScale = Vector3.one * 10;
		}
		state.gridCubeSet.layer = LayerGrid;
	}

	// ---------------------------------------------------------------- environment

	/// <summary>A clip of the given length: a linear curve on a float member and events at given times.</summary>
	static AnimationClip Clip(string name, float length, System.Type curveType, string member, float from, float to, params object[] events) {
		AnimationClip clip = new AnimationClip();
		clip.name = name;
		if (curveType != null) clip.SetCurve("", curveType, member, AnimationCurve.Linear(0, from, length, to));
		for (int i = 0; i + 1 < events.Length; i += 2) {
			AnimationEvent e = new AnimationEvent();
			e.functionName = (string)events[i];
			e.time = (float)events[i + 1];
			clip.AddEvent(e);
		}
		return clip;
	}

	static Animator AnimatorOn(GameObject go) {
		Animator a = go.AddComponent<Animator>();
		a.runtimeAnimatorController = new RuntimeAnimatorController();
		return a;
	}

	static readonly string[] groundNames = { "none", "ocean", "ruins", "ice", "desert" };
	static readonly string[] backgroundNames = { "moon", "planet", "stars", "sun", "redplanet" };
	static readonly string[] skyNames = { "green", "blue", "black", "red" };

	/// <summary>
	/// The environment behind the bot: ground (foreground), background props, sky and ambient
	/// light, each swapped by an animation whose events do the swap, as the controller assets do.
	/// The props and ground live under the grid cube, so they turn with it.
	/// </summary>
	static EnvironmentTransition BuildEnvironment() {
		GameObject go = Obj("Environment");
		EnvironmentTransition et = go.AddComponent<EnvironmentTransition>();
		state.environmentTransitionSet = et;
		et.gridCamera = state.editorCameraSet;
		Animator anim = AnimatorOn(go);
		// The camera moves of these states are not modelled; they only mark the current state.
		anim.runtimeAnimatorController.AddClip("enterEnv", true, Clip("EnterEnvironment", 1, null, null, 0, 0));
		anim.runtimeAnimatorController.AddClip("enterEnv", false, Clip("ExitEnvironment", 1, null, null, 0, 0));
		anim.runtimeAnimatorController.AddClip("enterSelector", true, Clip("EnterSelector", 1, null, null, 0, 0));

		GameObject holder = Obj("EnvironmentHolder", state.gridCubeSet);
		GameObject ground = Obj("Foreground", go);
		EnvironmentSwapper fg = ground.AddComponent<EnvironmentSwapper>();
		fg.holder = holder.transform;
		fg.objectList = new string[groundNames.Length];
		for (int i = 0; i < groundNames.Length; i++) {
			string path = "Environments/Grounds/" + groundNames[i];
			fg.objectList[i] = path;
			int index = i;
			Prefab(path, () => {
				GameObject g = Obj("Ground_" + groundNames[index]);
				if (index > 0) {
					GameObject floor = Model("Floor", g, QuadMesh(), false);
					floor.transform.localPosition = new Vector3(0, -2, 0);
					floor.transform.localRotation = Quaternion.FromToRotation(Vector3.back, Vector3.up);
					floor.transform.localScale = Vector3.one * 8;
				}
				return g;
			});
		}
		fg.sourceObject = Obj("Ground", holder);
		et.foregroundSwapper = fg;
		et.foregroundAnim = AnimatorOn(ground);
		et.foregroundAnim.runtimeAnimatorController.AddClip("switch", true, Clip("SwitchGround", 0.6f, null, null, 0, 0,
			"StartSwap", 0f, "Swap", 0.3f, "EndSwap", 0.6f));

		GameObject backgrounds = Obj("Backgrounds", go);
		EnvironmentMultiSwapper bg = backgrounds.AddComponent<EnvironmentMultiSwapper>();
		bg.holder = holder.transform;
		bg.objectList = new string[backgroundNames.Length];
		Vector3[] places = { new Vector3(-3, 2.5f, 3), new Vector3(3, 2, 3.5f), new Vector3(0, 3.2f, 4), new Vector3(3.2f, -1.5f, 3), new Vector3(-3.2f, -1.2f, 3.5f) };
		for (int i = 0; i < backgroundNames.Length; i++) {
			string path = "Environments/Backgrounds/" + backgroundNames[i];
			bg.objectList[i] = path;
			Vector3 place = places[i];
			string name = backgroundNames[i];
			Prefab(path, () => BackgroundProp(name, place));
		}
		et.backgroundSwapper = bg;

		GameObject sky = Obj("Sky", go);
		EnvironmentSkySwapper sk = sky.AddComponent<EnvironmentSkySwapper>();
		sk.camera = state.skyboxCameraSet;
		sk.skyboxes = new string[skyNames.Length];
		for (int i = 0; i < skyNames.Length; i++) {
			sk.skyboxes[i] = "Skyboxes/" + skyNames[i];
			// One texture for the four sides, one each for up and down.
			foreach (string face in new[] { "Side", "Up", "Down" }) {
				Texture2D tex = Blank(8, 8);
				tex.name = skyNames[i] + face;
				Resources.Register(sk.skyboxes[i] + face, tex);
			}
		}
		sk.transitionSkybox = PlainMaterial("SkyboxBlend");
		sk.sourceSkyboxMat = PlainMaterial("Skybox");
		sk.targetSkybox = state.skyboxCameraSet.gameObject.AddComponent<Skybox>();
		sk.targetSkybox.material = sk.sourceSkyboxMat;
		// Thumbnails of a creation shown in its environment are shot against this sky.
		foreach (GameObject root in roots)
			if (root.GetComponent<ThumbnailContainer>() != null) root.GetComponent<ThumbnailContainer>().skybox = sk.targetSkybox;
		et.skyboxSwapper = sk;
		et.skyAnim = AnimatorOn(sky);
		et.skyAnim.runtimeAnimatorController.AddClip("switch", true, Clip("SwitchSky", 1, typeof(EnvironmentSkySwapper), "blend", 0, 1,
			"StartOfSkyTransition", 0f, "EndOfSkyTransition", 1f));

		GameObject ambient = Obj("Ambient", go);
		AmbientTransition at = ambient.AddComponent<AmbientTransition>();
		at.boxColor = new Color(0.5f, 0.5f, 0.5f, 1);
		at.ambientList = new Color[] { new Color(0.3f, 0.5f, 0.3f, 1), new Color(0.3f, 0.4f, 0.6f, 1), new Color(0.1f, 0.1f, 0.15f, 1), new Color(0.6f, 0.3f, 0.25f, 1) };
		et.ambientTransition = at;
		et.ambientAnim = AnimatorOn(ambient);
		et.ambientAnim.runtimeAnimatorController.AddClip("switch", true, Clip("SwitchAmbient", 1, typeof(AmbientTransition), "blend", 0, 1,
			"EndOfTransition", 1f));

		GameObject sun = Obj("EnvironmentSun", go);
		sun.transform.rotation = Quaternion.Euler(50, -30, 0);
		state.environmentSunSet = sun.AddComponent<Light>();
		GameObject bounce = Obj("EnvironmentBounce", go);
		bounce.transform.rotation = Quaternion.Euler(-40, 150, 0);
		state.environmentBounceSet = bounce.AddComponent<Light>();
		state.environmentBounceSet.intensity = 0.3f;
		return et;
	}

	/// <summary>
	/// A background prop: a model that fades out (then removes itself) when it is cleared, and can
	/// be dragged by its handle on the sphere round the grid centre. Its root sits at the centre and
	/// the model at its place, so a prop that was never moved keeps its place (saved as zero).
	/// </summary>
	static GameObject BackgroundProp(string name, Vector3 place) {
		GameObject prop = Obj("Background_" + name);
		GameObject model = Model("Model", prop, CubeMesh(), false);
		model.transform.localPosition = place;
		model.transform.localScale = Vector3.one * 0.8f;
		// The sun faces out from the centre; the environment's light shines back from it, wherever it is dragged.
		if (name == "sun") {
			model.transform.localRotation = Quaternion.LookRotation(place);
			model.AddComponent<Sun>();
		}
		GameObject handle = Obj("Handle", prop);
		handle.transform.localPosition = place;
		SphereCollider sphere = handle.AddComponent<SphereCollider>();
		sphere.radius = 0.6f;
		EnvironmentController ec = prop.AddComponent<EnvironmentController>();
		ec.touchCollider = sphere;
		prop.AddComponent<DestroyWhenFinished>();
		// "activate" starts true: a prop is shown as soon as it is made, and clearing the flag plays
		// the fade out, whose end removes it.
		Animator anim = AnimatorOn(prop);
		anim.runtimeAnimatorController.AddClip("activate", false, Clip("Deactivate", 0.5f, null, null, 0, 0, "Finished", 0.5f));
		anim.SetBool("activate", true);
		SerializerDefaults(prop);
		return prop;
	}

	// ---------------------------------------------------------------- construction

	/// <summary>The construction GUI: the exit button in the top-left corner and the blueprint's reference image.</summary>
	static void BuildConstructionGUI() {
		GameObject go = Obj("ConstructionGUI");
		ConstructionGUI cg = go.AddComponent<ConstructionGUI>();
		cg.exitButton = GuiTex("ConstructionExit", go, new Rect(0, 688, 80, 80));
		cg.reference = GuiTex("ConstructionReference", go, new Rect(840, 584, 184, 184));
		cg.reference.enabled = false;
		cg.referenceImage = Blank(64, 64);
		gui.constructionGUI = cg;
	}
}
