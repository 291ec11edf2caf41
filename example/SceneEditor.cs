using UnityEngine;

/// <summary>
/// The editor: the part, modify and environment drawers and what they hand out.
/// </summary>
public static partial class Scene {
	static T Drawer<T>(string name) where T : DrawerRoot {
		GameObject go = Obj(name, null, null, LayerDrawer);
		T d = go.AddComponent<T>();
		d.levelObject = DrawerLevelPrefab;
		d.overlayObject = Model("Overlay", null, QuadMesh(), false);
		d.rootRadius = 1;
		d.levelWidth = 1;
		d.arc = 90;
		d.itemSpacing = 15;
		d.openTime = d.closeTime = d.shrinkTime = d.fadeTime = 0.3f;
		d.maxValue = 2;
		d.hangTime = 0.3f;
		return d;
	}

	static GameObject drawerLevelPrefab;
	static GameObject DrawerLevelPrefab {
		get {
			if (drawerLevelPrefab == null)
				drawerLevelPrefab = Prefab(null, () => {
					GameObject level = Model("DrawerLevel", null, QuadMesh(), false);
					level.AddComponent<DrawerLevel>();
					return level;
				});
			return drawerLevelPrefab;
		}
	}

	static void BuildEditor() {
		gui.partSelector = GuiTex("PartSelector", null, new Rect(0, 0, 128, 128));
		gui.partDrawer = Drawer<PartDrawerRoot>("PartDrawer");
		ModDrawerRoot mod = Drawer<ModDrawerRoot>("ModifyDrawer");
		gui.modifyDrawer = mod;
		control.GetComponent<TexPaint>().selWheel = mod;
		EnvironDrawerRoot env = Drawer<EnvironDrawerRoot>("EnvironmentDrawer");
		gui.environDrawer = env;
		realizer.modDrawerRoot = mod;
	}
}
