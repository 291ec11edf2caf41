/*
 * Holds a list of materials and one active index into it, starting at 0; the setter rejects
 * out-of-range indices and logs an error.
 */
using UnityEngine;

[System.Serializable]
public class PrintColorSet : MonoBehaviour {
	public Material[] colorMaterials= new Material[0]{};

	private int activeIndex= 0;

	public virtual Material GetActiveMaterial() {
		if (this.activeIndex >= 0 && this.activeIndex < this.colorMaterials.Length)
			return this.colorMaterials[this.activeIndex];

		return null;
	}

	public virtual int GetActiveIndex() {
		return this.activeIndex;
	}

	/// <summary>
	/// No range check here; an index outside the array throws.
	/// </summary>
	public virtual Material GetMaterial(int idx) {
		return this.colorMaterials[idx];
	}

	public virtual void SetActiveIndex(int index) {
		if (index >= 0 && index < this.colorMaterials.Length)
			this.activeIndex = index;
		else Debug.LogError("Tried to set invalid color index: " + index);
	}
}
