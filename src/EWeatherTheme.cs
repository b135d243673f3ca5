/// <summary>
/// The look of a world face, which picks its weather systems and its wall monsters' emotions.
/// </summary>
public enum EWeatherTheme
{
	FOREST,
	WINTER,
	CANDY,
	VOLCANO,
}
