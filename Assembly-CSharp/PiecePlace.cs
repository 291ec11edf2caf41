/*
 * Serializable record of one piece's index, bounds, size, plate, offset and flags, with no
 * behaviour of its own.
 */
using UnityEngine;

[System.Serializable]
public class PiecePlace {
	public int index= 0;
	public int partID= 0;
	public bool omit= false;
	public Vector3 minBounds= new Vector3();
	public Vector3 maxBounds= new Vector3();
	public Vector3 extent= new Vector3();
	public int width= 0;
	public int height= 0;
	public bool fitted= false;
	public int plateIndex= 0;
	public Vector2 offset= new Vector2();
	public bool rotated= false;
}
