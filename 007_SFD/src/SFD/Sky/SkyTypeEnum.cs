/*
 * Sky kinds: None is 0, then SkyNight 2, SkyCloudy 3, SkyRed 4, so no member equals 1.
 */
namespace SFD.Sky;

public enum SkyTypeEnum
{
    None,
    SkyNight = 2,
    SkyCloudy,
    SkyRed
}
