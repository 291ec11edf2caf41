/// <summary>
/// The realizer as the status bars drive it.
/// </summary>
public interface IRealizerPane {
	void SetPartSize(int newSize);
	void ToggleAllOrNoParts(bool noParts);
	void SetSplitByColor(bool splitByColor);
	bool DisablePartRemoval { get; set; }
	float TotalVolume { get; }
}
