using System;

/// <summary>
/// Names used with the Inventory.
/// </summary>
public static class Inv {
	/// <summary>
	/// How Inventory.GetPart hands out a part. LRUCACHE keeps it in the inventory's cache, where
	/// Timeout and the cache size let the least recently used go; Apply hands it over for the
	/// caller to keep, without caching it. Both build the part at once.
	/// </summary>
	[Flags]
	public enum PartFlags {
		LRUCACHE = 1,
		Apply = 2
	}
}
