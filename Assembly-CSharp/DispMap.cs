/// <summary>
/// An image of an image kit: numTiles x numTiles square tiles of tileDim pixels, as grey values
/// row by row from the bottom (v = 0) up.
/// </summary>
public class DispMap {
	public float[] pixes;
	public int numTiles;

	public DispMap(int numTiles, int tileDim) {
		this.numTiles = numTiles;
		pixes = new float[numTiles * tileDim * numTiles * tileDim];
	}
}
