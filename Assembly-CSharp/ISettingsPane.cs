/// <summary>
/// The print settings as the order popup sees them.
/// </summary>
public interface ISettingsPane {
	bool IsUserOverThirteen { get; }
}
