/// <summary>
/// Sends the plates of a creation somewhere; the realizer runs SendBuildPlates on its upload
/// thread and polls the rest from the main thread.
/// </summary>
public abstract class Uploader
{
	public abstract void SendBuildPlates();

	public abstract bool IsCanceling();

	public abstract void Cancel();

	/// <summary>
	/// Stops the uploader's threads when it is dropped.
	/// </summary>
	public abstract void Close();
}
