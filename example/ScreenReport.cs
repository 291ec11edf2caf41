using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the player's `screen` input prints: the visible GUITextures (with their image's name) and
/// GUITexts (Unity screen rectangles, y up), the uGUI buttons and texts at the places the scene gave them, and the
/// controls drawn by OnGUI in the last frame (GUI rectangles, y down from the top).
/// </summary>
public static class ScreenReport {
	public static string Describe() {
		StringBuilder sb = new StringBuilder();
		foreach (GUITexture t in Object.FindObjectsOfType<GUITexture>())
			if (t.enabled) sb.AppendLine("texture " + t.name + " " + Format(t.GetScreenRect()) + " [" + (t.texture != null ? t.texture.name : "") + "]");
		foreach (GUIText t in Object.FindObjectsOfType<GUIText>())
			if (t.enabled) sb.AppendLine("text " + t.name + " " + Format(t.GetScreenRect()) + " \"" + t.text + "\"");
		Rect r;
		foreach (Button b in Object.FindObjectsOfType<Button>())
			if (b.gameObject.activeInHierarchy && Scene.RectOf(b, out r))
				sb.AppendLine("button " + b.name + " " + Format(r) + " \"" + (b.GetComponentInChildren<Text>() ? b.GetComponentInChildren<Text>().text : "") + "\"");
		foreach (Text t in Object.FindObjectsOfType<Text>())
			if (t.gameObject.activeInHierarchy && Scene.RectOf(t, out r))
				sb.AppendLine("label " + t.name + " " + Format(r) + " \"" + t.text + "\"");
		// Objects that can be touched in the 3D view: the colliders in front of the main camera.
		Camera cam = Camera.main;
		if (cam != null)
			foreach (Collider c in Object.FindObjectsOfType<Collider>()) {
				Vector3 p = cam.WorldToScreenPoint(c.bounds.center);
				if (c.enabled && p.z > 0 && p.x >= 0 && p.y >= 0 && p.x < Screen.width && p.y < Screen.height)
					sb.AppendLine(string.Format("object {0} ({1:0},{2:0})", Path(c.transform), p.x, p.y));
			}
		foreach (GUI.FrameControl c in GUI.FrameControls)
			sb.AppendLine("ongui " + c.kind + " " + Format(new Rect(c.rect.x, Screen.height - c.rect.yMax, c.rect.width, c.rect.height)) + " \"" + c.text + "\"");
		return sb.ToString();
	}

	static string Path(Transform t) {
		return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
	}

	static string Format(Rect r) {
		return string.Format("({0:0},{1:0} {2:0}x{3:0})", r.x, r.y, r.width, r.height);
	}
}
