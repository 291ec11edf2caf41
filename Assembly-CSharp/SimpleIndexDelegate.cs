/// <summary>
/// Reports the path and index of the chosen item of a SimpleIndexFilter.
/// </summary>
public delegate void SimpleIndexDelegate(string path, int index);
