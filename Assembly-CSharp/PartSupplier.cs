using UnityEngine;

/// <summary>
/// Hands out the part prefabs. A part's id is its five-digit number, e.g. "00042", and its prefab
/// is the resource Parts/00042.
/// </summary>
public static class PartSupplier {
	public const string PARTS_PATH = "Parts/";

	/// <summary>
	/// The prefab of the part, or null when there is none. Callers instantiate it and never
	/// change the prefab itself.
	/// </summary>
	public static GameObject GetPart(string id) {
		if (string.IsNullOrEmpty(id)) return null;
		return Resources.Load(PARTS_PATH + id, typeof(GameObject)) as GameObject;
	}
}
