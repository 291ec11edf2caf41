/// <summary>
/// Reports a SimpleIndexItem's path and index back to its filter.
/// </summary>
public delegate void SimpleChildIndexDelegate(string path, int index);
