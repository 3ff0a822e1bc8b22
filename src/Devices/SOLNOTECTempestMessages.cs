/*
 * Newtonsoft.Json shapes for a Tempest station's UDP datagram and for two REST answers, the
 * station list and better_forecast. JsonProperty maps the wire's snake_case names onto these
 * properties. Nullable numbers let a missing or null value arrive as null instead of failing the
 * parse.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SOLNOTEC.Devices
{
    //  A station's UDP datagram
    public class DeviceObservation
    {
        [JsonProperty("serial_number")]
        public string SerialNumber { get; set; }
        [JsonProperty("type")]
        public string DeviceType { get; set; }
        [JsonProperty("hub_sn")]
        public string HubSerialNumber { get; set; }
        [JsonProperty("firmware_revision")]
        public string FirmwareRevision { get; set; }
        /// <summary>
        /// Rows of positional values. In the test sample, index 1 is 0.18 (wind lull), index 7 is
        /// 22.37 (temperature) and index 16 is 2.410 (battery volts).
        /// </summary>
        [JsonProperty("obs")]
        public List<List<double?>> Observations { get; set; }
        /// <summary>
        /// One event's values. For a strike in the tests, [1493322445, 27, 3848] gives a lightning
        /// distance of 27.
        /// </summary>
        [JsonProperty("evt")]
        public List<double?> Events { get; set; }
        /// <summary>
        /// Carried by hub_status; the tests expect 2.61 here to become the station's batteryVolts.
        /// </summary>
        [JsonProperty("voltage")]
        public double? Voltage { get; set; }
    }

    //  REST "stations"
    public class StationList
    {
        [JsonProperty("stations")]
        public List<Station> Stations { get; set; }
    }

    public class Station
    {
        [JsonProperty("station_id")]
        public long StationId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("station_meta")]
        public StationMeta Meta { get; set; }
        [JsonProperty("devices")]
        public List<Device> Devices { get; set; }
    }

    public class StationMeta
    {
        /// <summary>
        /// Null when the station gives no elevation.
        /// </summary>
        [JsonProperty("elevation")]
        public double? Elevation { get; set; }
    }

    public class Device
    {
        [JsonProperty("serial_number")]
        public string SerialNumber { get; set; }
    }

    //  REST "better_forecast"
    public class WeatherResponse
    {
        [JsonProperty("current_conditions")]
        public CurrentConditions CurrentConditions { get; set; }
        [JsonProperty("forecast")]
        public Forecast Forecast { get; set; }
    }

    public class CurrentConditions
    {
        [JsonProperty("conditions")]
        public string Conditions { get; set; }
    }

    public class Forecast
    {
        [JsonProperty("daily")]
        public List<DailyForecast> Daily { get; set; }
    }

    public class DailyForecast
    {
        /// <summary>
        /// Read as seconds since the Unix epoch.
        /// </summary>
        [JsonProperty("day_start_local"), JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime DayStartLocal { get; set; }
        [JsonProperty("conditions")]
        public string Conditions { get; set; }
        [JsonProperty("icon")]
        public string Icon { get; set; }
        /// <summary>
        /// Not nullable, so a missing value reads as 0.
        /// </summary>
        [JsonProperty("air_temp_high")]
        public double AirTempHigh { get; set; }
        [JsonProperty("air_temp_low")]
        public double AirTempLow { get; set; }
        /// <summary>
        /// A whole-number percentage; the text tests print 10 as "10%".
        /// </summary>
        [JsonProperty("precip_probability")]
        public long PrecipProbability { get; set; }
    }
}
