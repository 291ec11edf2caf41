/*
 * Builds an open box of tiles around this object: gridSize × gridSize GridTile copies on five
 * faces (+z, +x, −x, +y and −y, but no −z). Each tile starts at zero scale, pushed outward by
 * animOffset. Build and UnBuild start one GridTile.Anim coroutine per tile on this object, moving
 * it to its built or unbuilt position. isBuilt makes repeated calls do nothing, and UnBuild stops
 * this object's running coroutines before reversing.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GridAnim : MonoBehaviour{
	public GameObject tileObject;
	public int gridSize;
	public float tileSize;
	public float animOffset;
	public float animLength;
	public float startWait;
	List<GridTile> tiles = new List<GridTile>();
	bool isBuilt = false;

	public virtual  void Start (){
		// Each case sets a face's outward normal and the in-plane up and right axes along which
		// its tiles are laid.
		for (int i = 0; i < 5; i++) {
			Vector3 wallDirection = new Vector3();
			Vector3 upDirection = new Vector3();
			Vector3 rightDirection = new Vector3();
			switch (i) {
			case 0:
				wallDirection = new Vector3(0, 0, 1);
				upDirection = new Vector3(0, 1, 0);
				rightDirection = new Vector3(1, 0, 0);
				break;
			case 1:
				wallDirection = new Vector3(1, 0, 0);
				upDirection = new Vector3(0, 1, 0);
				rightDirection = new Vector3(0, 0, -1);
				break;
			case 2:
				wallDirection = new Vector3(-1, 0, 0);
				upDirection = new Vector3(0, 1, 0);
				rightDirection = new Vector3(0, 0, 1);
				break;
			case 3:
				wallDirection = new Vector3(0, 1, 0);
				upDirection = new Vector3(0, 0, -1);
				rightDirection = new Vector3(1, 0, 0);
				break;
			case 4:
				wallDirection = new Vector3(0, -1, 0);
				upDirection = new Vector3(0, 0, 1);
				rightDirection = new Vector3(1, 0, 0);
				break;
			}
			AddTile(wallDirection, upDirection, rightDirection);
		}
	}
	
	public virtual  void AddTile ( Vector3 wallDirection , Vector3 upDirection , Vector3 rightDirection  ){
		
		float dimension = gridSize;


		Vector3 toCenter = wallDirection * dimension * tileSize / 2;
		
		// This is the centre of the corner tile: half a face back along right and up, then half a
		// tile forward. With gridSize 3 and tileSize 2 it sits at −2 on both axes, giving tile
		// centres at −2, 0 and 2.
		Vector3 rowStart = (toCenter - 
						rightDirection * dimension * tileSize / 2 - 
						upDirection * dimension * tileSize / 2 +
						rightDirection * tileSize / 2 +
						upDirection * tileSize / 2);
		
		for (int i = 0; i < gridSize; i++) {
			for (int j = 0; j < gridSize; j++) {
				GridTile tile = (GridTile)Instantiate(tileObject).GetComponent(typeof(GridTile)); // Cast object
				tile.transform.parent = transform;
				// Dividing by the grid's x scale makes a child tile measure tileSize in world
				// units when the grid is scaled uniformly.
				tile.size = tileSize / transform.localScale.x; // Dimensionless
				tile.transform.localScale = Vector3.zero;
				// The tile's forward axis is turned to the face normal.
				tile.transform.localRotation = Quaternion.FromToRotation(Vector3.forward, wallDirection);
				tile.builtPosition = rowStart + rightDirection * j * tileSize;
				tile.unBuiltPosition = tile.builtPosition + wallDirection * animOffset;
				tile.transform.localPosition = tile.unBuiltPosition;
				tiles.Add(tile);
			}
			rowStart += upDirection * tileSize;
		}
	}
	
	public virtual  void Build (){
		if (isBuilt) return;
		foreach (GridTile t in tiles) {
			// Random.value is between 0 and 1, so each tile waits up to startWait seconds,
			// staggering the build.
			StartCoroutine(t.Anim(true, startWait*Random.value, animLength));
		}
		isBuilt = true;
	}
	
	public virtual  void UnBuild (){
		if (!isBuilt) return;
		StopAllCoroutines();
		foreach (GridTile t in tiles) {
			StartCoroutine(t.Anim(false, startWait*Random.value, animLength));
		}
		isBuilt = false;
	}
	
	public virtual  void TilesOff (){
		foreach (GridTile t in tiles) {
			t.gameObject.SetActive(false);
		}
	}
}
