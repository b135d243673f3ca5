/// <summary>
/// A weather that a world face can have; WeatherConfig gives its effects for each theme.
/// </summary>
public enum EWeatherSystem
{
	CLEAR,
	RAIN,
	SNOW,
	STORM,
}
