/// <summary>
/// What a change of progression asks of the game: to fly to another planet, or to turn the world to another face.
/// </summary>
public class LevelChangeResult
{
	public bool m_MustChangePlanet;
	/// <summary>
	/// This is set only when the planet stays the same; a planet change already implies a new face.
	/// </summary>
	public bool m_MustChangeFace;
}
