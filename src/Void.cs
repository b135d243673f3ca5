/// <summary>
/// The value of a promise or a callback that carries none.
/// </summary>
public struct Void
{
}
