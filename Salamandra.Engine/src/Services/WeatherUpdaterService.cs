/*
 * Reads temperature and humidity from a local HTML weather file into WeatherDataSettings. Unless
 * skipTimeChecks is set, UpdateWeather runs at most once per 30 seconds and skips files whose last
 * write time matches the one stored in the settings. It reads the file with detected encoding and
 * parses the text that follows br elements under the html element. It stores only integers that
 * parse, along with the file's write time. Read and parse errors are logged rather than thrown.
 */
using System;
using System.IO;
using System.Linq;
using Salamandra.Common.Utils;
using Salamandra.Engine.Domain.Settings;
using HtmlAgilityPack;

namespace Salamandra.Engine.Services
{
    public class WeatherUpdaterService
    {
        #region Static

        public static string[] SupportedDataFormats = new string[] { ".html", ".htm" };

        #endregion

        public WeatherDataSettings WeatherDataSettings { get; set; }
        public LogManager LogManager { get; set; }

        public DateTime LastUpdateTime { get; set; }

        public WeatherUpdaterService(WeatherDataSettings weatherDataSettings, LogManager logManager)
        {
            WeatherDataSettings = weatherDataSettings;
            LogManager = logManager;
            // MinValue makes the first call pass the 30-second check.
            LastUpdateTime = DateTime.MinValue;
        }

        public void UpdateWeather(bool skipTimeChecks = false)
        {
            // If the last update was 20 s ago, this returns. At 31 s it proceeds, and exactly 30 s
            // still returns.
            if (!skipTimeChecks && TimeSpan.FromSeconds(30) >= DateTime.Now - LastUpdateTime)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(WeatherDataSettings.WeatherFilePath))
            {
                return;
            }

            // Stamped before the existence check, so a missing file is also retried only after 30
            // seconds.
            LastUpdateTime = DateTime.Now;

            FileInfo fileInfo = new FileInfo(WeatherDataSettings.WeatherFilePath);

            if (!fileInfo.Exists)
            {
                LogManager?.Warning($"Weather file {WeatherDataSettings.WeatherFilePath} doesn't exists.", "Weather", null);
                return;
            }

            if (!skipTimeChecks && fileInfo.LastWriteTime == WeatherDataSettings.WeatherFileLastWriteTime)
            { return; }

            // Stored before reading, so a failed or empty read is not retried until the file
            // changes, unless skipTimeChecks is set.
            WeatherDataSettings.WeatherFileLastWriteTime = fileInfo.LastWriteTime;

            string html = string.Empty;

            try
            {
                using (Stream stream = File.OpenRead(WeatherDataSettings.WeatherFilePath))
                {
                    var encoding = FileSystemUtils.DetectFileEncoding(stream);
                    using (var sr = new StreamReader(stream, encoding))
                    {
                        html = sr.ReadToEnd();
                    }
                }

                if (string.IsNullOrWhiteSpace(html))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                LogManager?.Error($"There was an error reading weather file: {ex.Message}.", "Weather", ex);
            }

            string temperature = "";
            string humidity = "";

            try
            {
                ReadWeatherFromHTML(html, out temperature, out humidity);
            }
            catch (Exception ex)
            {
                LogManager?.Error($"There was an error updating weather from file: {ex.Message}.", "Weather", ex);
            }

            int temperatureValue = 0;
            int humidityValue = 0;

            // Only values that parse as integers replace the stored ones. For example, "21.5"
            // fails TryParse and the old temperature stays.
            if (!string.IsNullOrEmpty(temperature))
            {
                if (Int32.TryParse(temperature, out temperatureValue))
                {
                    WeatherDataSettings.Temperature = temperatureValue;
                    WeatherDataSettings.LastTemperatureUpdate = fileInfo.LastWriteTime;
                }
            }

            if (!string.IsNullOrEmpty(humidity))
            {
                if (Int32.TryParse(humidity, out humidityValue))
                {
                    WeatherDataSettings.Humidity = humidityValue;
                    WeatherDataSettings.LastHumidityUpdate = fileInfo.LastWriteTime;
                }
            }
        }

        private void ReadWeatherFromHTML(string html, out string temperature, out string humidity)
        {
            temperature = string.Empty;
            humidity = string.Empty;

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html); //build DOM

            // Selects text nodes that follow a br directly under the html element. Each one is
            // checked for a "Temperature:" or "Humidity:" prefix, and a later match overwrites an
            // earlier one.
            HtmlNodeCollection nodes = doc.DocumentNode.SelectNodes("//html/br/following-sibling::text()");

            if(nodes != null)
            {
                foreach (var node in nodes)
                {
                    string line = node.InnerHtml.Trim();

                    if (line.StartsWith("Temperature:"))
                    {
                        temperature = line.Replace("Temperature:", "").Trim();
                        // The temperature is taken as "a / b": the part after '/' for celsius, the
                        // part before otherwise. For example "70&deg;F / 21&deg;C" gives "21".
                        // With no '/', celsius mode throws, and the caller logs the error.
                        if (WeatherDataSettings.TemperatureScale == Domain.Settings.TemperatureScale.celsius)
                        {
                            temperature = temperature.Split('/')[1].Trim();
                        }
                        else
                        {
                            temperature = temperature.Split('/')[0].Trim();
                        }
                        temperature = temperature.Split("&deg;")[0];
                    }

                    if (line.StartsWith("Humidity:"))
                    {
                        humidity = line.Replace("Humidity:", "").Trim();
                        // Drops the trailing percent sign, so "65%" becomes "65" for the integer
                        // parse.
                        humidity = humidity.TrimEnd('%');
                    }
                }
            }
        }
        
    }
}
