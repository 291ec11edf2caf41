namespace LiquidEngine.Tools
{
	public static class SimpleInventory
	{
		/// <summary>
		/// Number of displacement tile sizes a kit keeps, indexed by log2 of the tile edge: 0..7
		/// covers tiles of 1 to 128 pixels.
		/// </summary>
		public const int MAXTILEDIMS = 8;
	}
}
