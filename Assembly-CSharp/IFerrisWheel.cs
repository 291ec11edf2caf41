/// <summary>
/// The realizer's plate wheel.
/// </summary>
public interface IFerrisWheel {
}
