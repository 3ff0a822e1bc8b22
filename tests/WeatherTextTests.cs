/*
 * Pins the text that ToString gives for a weather device, for one forecast day and for a weather
 * sensor.
 */
using System;
using SOLNOTEC.BaseClass;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class WeatherTextTests
    {
        [Fact]
        public void ToStringLeavesFieldsEmptyWhereFlagIsOff()
        {
            SOLNOTECWeatherDevice device = new SOLNOTECWeatherDevice() { ID = "1", Name = "Yard", hasTemperature = true, temperature = 21.5, humidity = 40, hasWind = true, windSpeed = 3, windGust = 5, windDirection = 90 };
            device.forecast.Add(new SOLNOTECWeatherForecast() { date = new DateTime(2020, 5, 9), conditions = "Clear", high = 24.5, low = 12, precipChance = 10 });
            // Humidity is set but hasHumidity is off, so Hum is printed empty. Rain and Lightning
            // have no flags set either, and FC counts the forecast days.
            Assert.Equal("ID: 1, Name: Yard, Temp: 21.5, Hum: , Wind: 3/5 @ 90, Rain: , Lightning: , FC: 1", device.ToString());
            // The date uses DateTime's default text for the current culture, so the expected
            // string is built the same way.
            Assert.Equal($"{new DateTime(2020, 5, 9)} Clear 24.5/12 10%", device.forecast[0].ToString());

            SOLNOTECWeatherSensor sensor = new SOLNOTECWeatherSensor() { id = "s1", name = "Pool", temperature = 26 };
            // An unset sensor prints NOT PRESENT and a humidity of -1.
            Assert.Equal("ID: s1, Name: Pool, Kind: 0, NOT PRESENT, Temp: 26, Hum: -1, Val: 0, Wet: False", sensor.ToString());
        }
    }
}
