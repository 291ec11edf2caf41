using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One row of the home screen: a SelectorCube tile for every model of its ThumbnailContainer.
/// Tile i sits at PositionOfIndex(i) in the row's own space, so the row scrolls by moving its
/// transform; with the row's x at -PositionOfIndex(i).x, tile i faces the camera at world x 0.
/// </summary>
[System.Serializable]
public class Selector : MonoBehaviour {
	public ThumbnailContainer thumbnailContainer;

	// The tile prefab: a SelectorCube with a GridAnim.
	public GameObject cubePrefab;

	// Local position of the first tile, which is also the row's centre for scrolling; the two
	// rows differ in y by their spacing on screen.
	public Vector3 center;
	public float spacing = 5;

	// Depth of the row while it is the one in view.
	public float zOffset;

	// How much the row grows while a tile zooms in, so that the tile ends the size of the
	// editor's grid cube.
	public float focusScale = 1;

	// How far the other row slides away while a tile zooms in.
	public float fadeDistance = 10;

	// Speed at which tiles ease to a new slot after an insert or delete.
	public float slideSpeed = 10;

	// The same list as thumbnailContainer.modelIDs, so both always agree.
	[HideInInspector]
	public List<string> modelIDs = new List<string>();
	[HideInInspector]
	public List<GameObject> cubes = new List<GameObject>();
	[HideInInspector]
	public Vector3 originalPos;
	[HideInInspector]
	public int zoomIndex;

	Vector3 focusTarget;
	Vector3 restScale = Vector3.one;
	Vector3 fadeOffset;
	bool focusIn;

	public void Initialize() {
		modelIDs = thumbnailContainer.modelIDs;
		originalPos = transform.position;
		restScale = transform.localScale;
		UpdateAndPositionCubes();
		ButtonsOff();
	}

	public void Update() {
		// Tiles ease to their slot, plus the slide of a row fading out of a zoom.
		float t = Mathf.Min(1, Time.deltaTime * slideSpeed);
		for (int i = 0; i < cubes.Count; i++) {
			SelectorCube cube = GetCube(i);
			Vector3 target = cube.targetPosition + fadeOffset;
			cubes[i].transform.localPosition = Vector3.Lerp(cubes[i].transform.localPosition, target, t);
		}
	}

	public Vector3 PositionOfIndex(int index) {
		return center + Vector3.right * (index * spacing);
	}

	/// <summary>
	/// The slot whose tile is nearest to world x, from 0 to the tile count (one past the last, so
	/// an insert can append).
	/// </summary>
	public int IndexOfPosition(float x) {
		float local = x - (transform.position.x + center.x);
		int index = Mathf.RoundToInt(local / spacing);
		return Mathf.Clamp(index, 0, cubes.Count);
	}

	// Scroll limits for transform.position.x + center.x: the first tile centred at most, the last
	// tile centred at least.
	public float GetMaxX() {
		return 0;
	}

	public float GetMinX() {
		return -Mathf.Max(0, cubes.Count - 1) * spacing;
	}

	/// <summary>
	/// The index of the tile under a screen point, or -1. With buttonOnly only the tile's button
	/// counts.
	/// </summary>
	public int ModelAtPosition(Vector2 position, bool buttonOnly) {
		for (int i = 0; i < cubes.Count; i++) {
			if (GetCube(i).Hit(position, buttonOnly)) return i;
		}
		return -1;
	}

	public int ModelAtPosition(Vector2 position) {
		return ModelAtPosition(position, false);
	}

	/// <summary>
	/// Adds a tile for the model the container has just inserted at index; the later tiles slide
	/// one slot on.
	/// </summary>
	public void InsertCube(int index) {
		GameObject cube = MakeCube();
		cubes.Insert(index, cube);
		cube.transform.localPosition = PositionOfIndex(index);
		SetTargets();
		UpdateThumbnails();
	}

	/// <summary>
	/// Removes the tile of a model the container has just deleted; the later tiles slide back.
	/// </summary>
	public void DeleteCube(int index) {
		Destroy(cubes[index]);
		cubes.RemoveAt(index);
		SetTargets();
		UpdateThumbnails();
	}

	public void EnableCube(int index) {
		GetCube(index).Enable();
	}

	public void EnableCubes() {
		for (int i = 0; i < cubes.Count; i++) GetCube(i).Enable();
	}

	public void DisableCubes() {
		for (int i = 0; i < cubes.Count; i++) GetCube(i).Disable();
	}

	/// <summary>
	/// Makes one tile per model, shows each model's thumbnail and puts every tile in its slot at
	/// once.
	/// </summary>
	public void UpdateAndPositionCubes() {
		while (cubes.Count < modelIDs.Count) cubes.Add(MakeCube());
		while (cubes.Count > modelIDs.Count) {
			Destroy(cubes[cubes.Count - 1]);
			cubes.RemoveAt(cubes.Count - 1);
		}
		SetTargets();
		for (int i = 0; i < cubes.Count; i++) {
			cubes[i].transform.localPosition = GetCube(i).targetPosition + fadeOffset;
		}
		UpdateThumbnails();
	}

	public void UpdateThumbnails() {
		List<Texture2D> thumbnails = thumbnailContainer.GetThumbnails();
		for (int i = 0; i < cubes.Count && i < thumbnails.Count; i++) {
			GetCube(i).SetThumbnail(thumbnails[i]);
		}
	}

	/// <summary>
	/// Works out where the row must be, grown by focusScale, for the zoomed tile to sit at the
	/// editor's origin.
	/// </summary>
	public void StartFocus() {
		Vector3 tileOffset = cubes[zoomIndex].transform.position - transform.position;
		focusTarget = StateControl.origin - tileOffset * focusScale;
	}

	// Leaves the row exactly at the end of the zoom it was in.
	public void StopFocus() {
		Focus(1, focusIn);
	}

	/// <summary>
	/// Moves and grows the row between its resting place (originalPos, its own scale) and the place
	/// where the zoomed tile is at the editor's origin, grown by focusScale. t runs 0 to 1 over the
	/// zoom: in, it goes to the origin; out, it comes back.
	/// </summary>
	public void Focus(float t, bool zoomingIn) {
		focusIn = zoomingIn;
		float p = Interpol.SineSlowStartEnd(zoomingIn ? t : 1 - t);
		transform.position = Vector3.Lerp(originalPos, focusTarget, p);
		transform.localScale = restScale * Mathf.Lerp(1, focusScale, p);
	}

	/// <summary>
	/// Slides the tiles of the row not zoomed into out of view, up (direction 1) or down (-1), and
	/// back as the zoom reverses.
	/// </summary>
	public void Fade(float t, int direction, bool zoomingIn) {
		float p = zoomingIn ? t : 1 - t;
		fadeOffset = Vector3.up * (direction * fadeDistance * Interpol.SineSlowStartEnd(p));
	}

	// The fades run here, since the tiles themselves are disabled while in the editor.
	public void FadeThumbnailOut(int index, float time) {
		StartCoroutine(GetCube(index).FadeThumbnailOut(time));
	}

	public void FadeThumbnailIn(int index, float time) {
		StartCoroutine(GetCube(index).FadeThumbnailIn(time));
	}

	public void ButtonsOn(Texture2D texture, float scale) {
		for (int i = 0; i < cubes.Count; i++) GetCube(i).ButtonOn(texture, scale);
	}

	/// <summary>
	/// Shows the tile buttons with the texture they have; with permittedOnly a tile whose
	/// blueprint is not permitted gets none.
	/// </summary>
	public void ButtonsOn(bool permittedOnly, float scale) {
		for (int i = 0; i < cubes.Count; i++) {
			if (permittedOnly && !InventoryPermissions.IsBlueprintPermitted(modelIDs[i]))
				GetCube(i).ButtonOff();
			else
				GetCube(i).ButtonOn(scale);
		}
	}

	public void ButtonsOff() {
		for (int i = 0; i < cubes.Count; i++) GetCube(i).ButtonOff();
	}

	public void FramesOn() {
		for (int i = 0; i < cubes.Count; i++) GetCube(i).FrameOn();
	}

	public void FramesOff() {
		for (int i = 0; i < cubes.Count; i++) GetCube(i).FrameOff();
	}

	SelectorCube GetCube(int index) {
		return (SelectorCube)cubes[index].GetComponent(typeof(SelectorCube));
	}

	GameObject MakeCube() {
		GameObject cube = (GameObject)Instantiate(cubePrefab);
		cube.transform.parent = transform;
		cube.transform.localRotation = Quaternion.identity;
		Util.SetLayerRecursively(cube, gameObject.layer);
		return cube;
	}

	void SetTargets() {
		for (int i = 0; i < cubes.Count; i++) GetCube(i).targetPosition = PositionOfIndex(i);
	}
}
