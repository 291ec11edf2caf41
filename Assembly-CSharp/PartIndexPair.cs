/// <summary>
/// A part and the index of one of its joints or sockets.
/// </summary>
[System.Serializable]
public class PartIndexPair {
	public PartControl part;
	public int index;

	public PartIndexPair(PartControl part, int index) {
		this.part = part;
		this.index = index;
	}
}
