using UnityEngine;

/// <summary>
/// Facts about a part's base mesh: its bounds in mesh space.
/// </summary>
public class PartData {
	public Vector3 minBounds;
	public Vector3 maxBounds;

	public PartData(Vector3 minBounds, Vector3 maxBounds) {
		this.minBounds = minBounds;
		this.maxBounds = maxBounds;
	}
}
