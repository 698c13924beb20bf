namespace Salamandra.Engine.Domain.Settings
{
    public enum TemperatureScale
    {
        celsius,
        fahrenheit
    }

    /// <summary>
    /// The weather file and the last values read from it (by WeatherUpdaterService); null until
    /// a value is read.
    /// </summary>
    public class WeatherDataSettings
    {
        public string WeatherFilePath { get; set; }
        public DateTime WeatherFileLastWriteTime { get; set; }
        public TemperatureScale TemperatureScale { get; set; }
        public int? Temperature { get; set; }
        public DateTime LastTemperatureUpdate { get; set; }
        public int? Humidity { get; set; }
        public DateTime LastHumidityUpdate { get; set; }

        public WeatherDataSettings()
        {
            WeatherFilePath = string.Empty;
            WeatherFileLastWriteTime = DateTime.MinValue;
            TemperatureScale = TemperatureScale.celsius;
            Temperature = null;
            LastTemperatureUpdate = DateTime.MinValue;
            Humidity = null;
            LastHumidityUpdate = DateTime.MinValue;
        }
    }
}
