/// <summary>
/// Tells whether the part with the given id belongs to a drawer filter.
/// </summary>
public delegate bool PartIndexFilterDelegate(string partID);
