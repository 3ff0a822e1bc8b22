/*
 * Holds the identity strings and common readings of one sensor. Strings start empty, readings
 * start at zero and every has* flag starts off, so a reading counts only once its flag is set.
 */
using System;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Identity and common readings of a sensor device; each has* flag says whether the matching
    /// reading is meaningful.
    /// </summary>
    public class SOLNOTECSensorDevice
    {
        public string ID { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Manufacturer { get; set; } = string.Empty;
        public string Model { get; set; } = string.Empty;
        public string FirmwareVersion { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;

        public bool isCelsius { get; set; } = false;
        public bool isAvailable { get; set; } = false;

        public bool hasTemperature { get; set; } = false;
        public double temperature { get; set; } = 0.0;
        public bool hasHumidity { get; set; } = false;
        /// <summary>
        /// Humidity and light level are whole numbers; the Tempest tests expect a humidity reading
        /// of 50.26 to become 50.
        /// </summary>
        public long humidity { get; set; } = 0;
        public bool hasLightLevel { get; set; } = false;
        public long lightLevel { get; set; } = 0;
        public bool hasPressure { get; set; } = false;
        public double pressure { get; set; } = 0.0;
        public string pressureUnits { get; set; } = string.Empty;

        /// <summary>
        /// Set on each device; the Tempest tests expect the driver's setConsole to reach a station
        /// that already exists.
        /// </summary>
        public Action<string> onConsole { get; set; } = null;
        public Action<string, Exception> onException { get; set; } = null;
    }
}
