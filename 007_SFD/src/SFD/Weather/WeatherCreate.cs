/*
 * Builds the weather effect for a weather type. Returns null for None and for any type without a
 * case here, logging a warning for the latter.
 */
namespace SFD.Weather
{
    public static class WeatherCreate
    {
        public static Weather CreateNewWeather(WeatherTypeEnum weatherType)
        {
            if (weatherType == WeatherTypeEnum.None)
            {
                return null;
            }

            Weather result = null;
            // Construction runs under the shared sprite batch lock, because the constructors fetch
            // textures. Each new effect is then sized to the game screen.
            lock (GameSFD.SpriteBatchResourceObject)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, string.Format("Creating weather '{0}'", weatherType.ToString()));
                switch (weatherType)
                {
                    case WeatherTypeEnum.None: result = null; break;
                    case WeatherTypeEnum.Snow: result = new WeatherSnow(); break;
                    case WeatherTypeEnum.Rain: result = new WeatherRain(); break;
                    default:
                        result = null;
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, string.Format("Creating weather '{0}' not implemented", weatherType.ToString()));
                        break;
                }
                if (result != null)
                {
                    result.SetScreenSize(GameSFD.WIDTH, GameSFD.HEIGHT);
                }
            }
            return result;
        }
    }
}
