/// <summary>
/// A weather effect prefab (WeatherFXEnumMapper gives its asset).
/// </summary>
public enum EWeatherFX
{
	RAIN,
	SNOW,
	LIGHTNING,
	FOG,
}
