/// <summary>
/// A radial drawer as the GUI controller and the status bars open it.
/// </summary>
public interface IDrawerRoot {
	bool Open { get; }
	void MaxOpen();
	void OpenAll();
	void OpenIndicies(int[] indicies, bool maintainLastSelection);
	void FadeIn();
	void ReOpen();
}
