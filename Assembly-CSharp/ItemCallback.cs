/// <summary>
/// Called when a drawer item is selected or unselected, with the argument the item was given.
/// </summary>
public delegate void ItemCallback(string argument);
