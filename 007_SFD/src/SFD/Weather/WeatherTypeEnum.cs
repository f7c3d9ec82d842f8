/*
 * Weather kinds: None is 0 and the default, then Snow 1, Rain 2.
 */
namespace SFD.Weather;

public enum WeatherTypeEnum
{
    None,
    Snow,
    Rain
}
