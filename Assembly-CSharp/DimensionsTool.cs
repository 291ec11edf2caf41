using UnityEngine;

/// <summary>
/// The measuring overlay of the print view, on the object tagged "DimensionsTool". The realizer
/// sends it Init once the creation has settled beside the wheel, UpdateScale with the print size
/// factor, and Open and Close; it shows the creation's printed width, depth and height in mm
/// (one unit is RealizerPane.PRINT_SIZE_RATIO mm at 100%).
/// </summary>
[System.Serializable]
public class DimensionsTool : MonoBehaviour {
	public GUIText dimensionsText;

	private Vector3 size;
	private float scale = 1;
	private bool shown;

	/// <summary>
	/// Measures the active creation: the box around its visible parts.
	/// </summary>
	public virtual void Init() {
		size = Vector3.zero;
		if (StateControl.activeBot) {
			Renderer[] renderers = StateControl.activeBot.GetComponentsInChildren<Renderer>();
			if (renderers.Length > 0) {
				Bounds bounds = renderers[0].bounds;
				for (int i = 1; i < renderers.Length; i++)
					bounds.Encapsulate(renderers[i].bounds);
				size = bounds.size;
			}
		}
		Open();
	}

	public virtual void UpdateScale(float scale) {
		this.scale = scale;
		Show();
	}

	public virtual void Open() {
		shown = true;
		Show();
	}

	public virtual void Close() {
		shown = false;
		Show();
	}

	void Show() {
		Vector3 mm = size * scale * RealizerPane.PRINT_SIZE_RATIO;
		dimensionsText.text = Mathf.RoundToInt(mm.x) + " x " + Mathf.RoundToInt(mm.z) + " x " + Mathf.RoundToInt(mm.y) + " mm";
		dimensionsText.enabled = shown && size != Vector3.zero;
	}
}
