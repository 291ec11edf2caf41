/// <summary>
/// Where image layers get their source images.
/// </summary>
public interface IInventory {
	/// <summary>
	/// Item of an image kit as a square map of numTiles x numTiles tiles, each 2^log2TileDim pixels
	/// on a side. Item 0 is the empty image.
	/// </summary>
	DispMap GetDispMap(int kit, int item, int log2TileDim);
}
