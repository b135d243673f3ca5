/// <summary>
/// The cheat menu's base class.
/// </summary>
public class CheatManager : MonoSingleton<CheatManager>
{
}
