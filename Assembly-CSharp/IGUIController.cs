/// <summary>
/// The editor's GUI controller as the status bars hold it.
/// </summary>
public interface IGUIController {
}
