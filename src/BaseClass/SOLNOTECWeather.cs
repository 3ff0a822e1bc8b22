/*
 * Holds the data model for a weather station: a sensor device extended with wind, rain, UV, solar,
 * lightning, battery, forecast, alert, auxiliary-sensor and elevation readings. Most reading
 * groups have a has-flag that says whether the group's values carry data, and the ToString
 * summaries print a group's values only when its flag is set. Daily forecasts and auxiliary
 * sensors are held as lists of small value classes.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Adds weather groups to the base sensor device; a has-flag left false means the matching
    /// values stay at their defaults and should be ignored.
    /// </summary>
    public class SOLNOTECWeatherDevice : SOLNOTECSensorDevice
    {
        public bool hasWind { get; set; } = false;
        public double windSpeed { get; set; } = 0.0;
        public double windGust { get; set; } = 0.0;
        public double windLull { get; set; } = 0.0;
        public long windDirection { get; set; } = 0;
        public bool hasRain { get; set; } = false;
        public bool isRaining { get; set; } = false;
        public double rainRate { get; set; } = 0.0;
        public double rainToday { get; set; } = 0.0;
        public bool hasUV { get; set; } = false;
        public double uv { get; set; } = 0.0;
        public bool hasSolarRadiation { get; set; } = false;
        public long solarRadiation { get; set; } = 0;
        public bool hasLightning { get; set; } = false;
        public long lightningDistance { get; set; } = 0;
        public long lightningCount { get; set; } = 0;
        /// <summary>
        /// DateTime.MinValue means no strike has been recorded yet.
        /// </summary>
        public DateTime lightningTime { get; set; } = DateTime.MinValue;
        public bool hasBattery { get; set; } = false;
        public double batteryVolts { get; set; } = 0.0;
        public bool hasForecast { get; set; } = false;
        public string conditions { get; set; } = string.Empty;
        /// <summary>
        /// Starts as an empty list rather than null, so Count and enumeration work before any
        /// forecast arrives.
        /// </summary>
        public List<SOLNOTECWeatherForecast> forecast { get; set; } = new List<SOLNOTECWeatherForecast>();
        /// <summary>
        /// DateTime.MinValue means the device has never received a recognised update.
        /// </summary>
        public DateTime updated { get; set; } = DateTime.MinValue;
        public bool hasAlerts { get; set; } = false;
        public List<SOLNOTECWeatherAlert> alerts { get; set; } = new List<SOLNOTECWeatherAlert>();
        public bool hasSensors { get; set; } = false;
        public List<SOLNOTECWeatherSensor> sensors { get; set; } = new List<SOLNOTECWeatherSensor>();
        public bool isStationPressure { get; set; } = false;
        public bool hasElevation { get; set; } = false;
        public double elevation { get; set; } = 0.0;

        /// <summary>
        /// A group whose flag is false keeps its label with an empty value, e.g. hasWind false
        /// gives "Wind: , "; the forecast count is printed whether or not hasForecast is set.
        /// </summary>
        public override string ToString() {
            return
                $"ID: {ID}, Name: {Name}, " +
                $"Temp: {(hasTemperature ? $"{temperature}" : string.Empty)}, " +
                $"Hum: {(hasHumidity ? $"{humidity}" : string.Empty)}, " +
                $"Wind: {(hasWind ? $"{windSpeed}/{windGust} @ {windDirection}" : string.Empty)}, " +
                $"Rain: {(hasRain ? $"{isRaining}/{rainToday}" : string.Empty)}, " +
                $"Lightning: {(hasLightning ? $"{lightningCount}/{lightningDistance}" : string.Empty)}, " +
                $"FC: {forecast.Count}";
        }
    }

    public class SOLNOTECWeatherForecast
    {
        public DateTime date { get; set; } = DateTime.MinValue;
        public string conditions { get; set; } = string.Empty;
        public string icon { get; set; } = string.Empty;
        public double high { get; set; } = 0.0;
        public double low { get; set; } = 0.0;
        public long precipChance { get; set; } = 0;

        public override string ToString() {
            // precipChance is printed with a percent sign, so 40 shows as "40%".
            return $"{date} {conditions} {high}/{low} {precipChance}%";
        }
    }

    public class SOLNOTECWeatherSensor
    {
        public string id { get; set; } = string.Empty;
        public string name { get; set; } = string.Empty;
        public SOLNOTECWeatherSensorKind kind { get; set; }
        public bool isPresent { get; set; } = false;
        public double temperature { get; set; } = 0.0;
        /// <summary>
        /// Defaults to -1 rather than 0, so an unset humidity is distinguishable from a real
        /// reading of 0.
        /// </summary>
        public long humidity { get; set; } = -1;
        public double value { get; set; } = 0.0;
        public bool isWet { get; set; } = false;

        /// <summary>
        /// The NOT PRESENT marker appears only for absent sensors; each later segment starts with
        /// its own comma, so Kind needs none after it.
        /// </summary>
        public override string ToString() {
            return
                $"ID: {id}, Name: {name}, " +
                $"Kind: {kind}" +
                $"{(isPresent ? string.Empty : ", NOT PRESENT")}" +
                $", Temp: {temperature}" +
                $", Hum: {humidity}" +
                $", Val: {value}" +
                $", Wet: {isWet}";
        }
    }

    public class SOLNOTECWeatherAlert
    {
    }

    public enum SOLNOTECWeatherSensorKind
    {
    }
}
