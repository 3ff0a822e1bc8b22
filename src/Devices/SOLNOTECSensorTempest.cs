/*
 * Discovers Tempest stations from JSON datagrams arriving on a UDP port and keeps one
 * TempestStation per serial number, updating its readings per message type and raising onAdd for a
 * first sighting or onUpdate for a change. A one-minute polling timer marks stations unavailable
 * after minutes of silence and clears the raining flag after a quiet period. When a token is
 * given, a REST client maps device serials to station ids, names and elevations and a slower
 * poller fetches daily forecasts per station id. All station state is guarded by one lock. Link
 * must be called first; it tears down any earlier components before rebuilding them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using System.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.Devices
{
    /*
        This class automatically detects each Tempest station when it sends a UDP message
        on port 50222.

        The station id comes from the optional REST collection which requires a token,
        more info here: https://weatherflow.github.io/Tempest/api/rest/getting-started/
    */
    public class SOLNOTECTempest : SOLNOTECBaseActions
    {
        public const int cPort = 50222;
        public const string cBaseUrl = "https://swd.weatherflow.com/swd/rest/";
        /// <summary>
        /// 30 * 60 = 1800, passed to the forecast poller's Start, so forecasts are refreshed every
        /// half hour.
        /// </summary>
        public const int cForecastSeconds = 30 * 60;
        /// <summary>
        /// isRaining stays true until this many minutes pass with no rain reported.
        /// </summary>
        public const int cRainQuiet = 10;   //  Minutes of quiet
        /// <summary>
        /// A station whose last recognised update is at least this many minutes old is marked
        /// unavailable by the offline poll.
        /// </summary>
        public const int cOfflineMinutes = 5;
        /// <summary>
        /// Only the first five daily entries of a forecast response are kept.
        /// </summary>
        public const int cForecastDays = 5;

        //  Properties
        public string Token { get { return _Token; } }
        /// <summary>
        /// The token is only set through Link, so changing it requires relinking.
        /// </summary>
        private void setToken(string value) { _Token = value; }

        /// <summary>
        /// An empty filter accepts every station serial; otherwise only the one matching serial is
        /// processed.
        /// </summary>
        public string Filter { get { return _Filter; } }
        private void setfilter(string value) { _Filter = value; }

        /// <summary>
        /// Base address of the REST service the forecasts are read from.
        /// </summary>
        public string BaseUrl { get; set; } = cBaseUrl;

        /// <summary>
        /// Returns a copy of the dictionary taken under the lock, so callers can enumerate while
        /// the UDP thread adds stations; the station objects in it are the same shared instances.
        /// </summary>
        public Dictionary<string, TempestStation> Stations {
            get {
                lock (_Lock) {
                    return new Dictionary<string, TempestStation>(_Stations);
                }
            }
        }

        //  Interface
        public override string ToString()
        {
            return "Tempest";
        }

        /// <summary>
        /// Pushes the logger into every component that already exists; components created later
        /// pick up onConsole when Link, setupForecast or a new station sighting builds them.
        /// </summary>
        public void setConsole(Action<string> console)
        {
            onConsole = console;
            onConsole?.Invoke("setConsole()");
            
            if(dListener != null) {
                dListener.onConsole = console;
            }
            if(dHttp != null) {
                dHttp.onConsole = console;
            }

            if(dPollingForecast != null) {
                dPollingForecast.onConsole = console;
            }

            if(dPollingOffline != null) {
                dPollingOffline.onConsole = console;
            }

            //  Propagate to child devices
            foreach(TempestStation station in Stations.Values) {
                station.onConsole = console;
            }
        }

        //  Implementation
        public bool Link(string serialNumber = "", string token = "")
        {
            onConsole?.Invoke($"Tempest.Link({serialNumber}, {(String.IsNullOrEmpty(token) ? string.Empty : "****")})");
            try {
                // Disposing first lets a repeated Link replace the previous listener and pollers;
                // known stations and the REST id map are not cleared, so they survive a relink.
                Dispose();
                // Null or whitespace-only input becomes an empty filter, which accepts all
                // stations.
                setfilter(serialNumber?.Trim() ?? string.Empty);    //  Accept our own filtering (preferred)
                setToken(token?.Trim() ?? string.Empty);
                isLinked = false;

                //  Connect the local UDP listener
                dListener = new SOLNOTECUdpListener(cPort);
                dListener.onConsole = onConsole;
                dListener.onException = onException;
                dListener.onDataString = onStringReceived;
                // If the port cannot be bound, Link fails here before any poller is started and
                // isLinked stays false.
                if(!dListener.Link()) {
                    onError?.Invoke($"Tempest: failed to link udp port {cPort}");
                    return false;
                }
                dListener.Start();

                //  Connect offline polling
                dPollingOffline = new SOLNOTECPolling();
                dPollingOffline.onConsole = onConsole;
                dPollingOffline.onException = onException;
                dPollingOffline.onTimedout = onPollingTimeout_offline;
                // Runs the offline and rain-quiet check every 60 seconds.
                dPollingOffline.Start(1 * 60);

                //  Connect for REST service, if available
                if(Token != string.Empty) {
                    setupForecast();
                }

                //  Report linked status
                isLinked = true;
                isOnline = true;
                return true;
            } catch (Exception ex) {
                onException?.Invoke("Tempest.Link() exception", ex);
            }
            return false;
        }

        /// <summary>
        /// Each component is disposed, then all references are nulled, so later calls such as
        /// readForecast and setConsole see no active components.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke("Tempest.Dispose()");
            try {
                dListener?.Dispose();
                dPollingForecast?.Dispose();
                dPollingOffline?.Dispose();
                dHttp?.Dispose();
            } catch (Exception ex) {
                onException?.Invoke("Tempest.Dispose()", ex);
            }
            dListener = null;
            dPollingForecast = null;
            dPollingOffline = null;
            dHttp = null;
        }

        /// <summary>
        /// Invoked by the UDP listener for each datagram; malformed JSON throws and is reported
        /// through onException below.
        /// </summary>
        private void onStringReceived(IPEndPoint endpoint, string value)
        {
            onConsole?.Invoke($"Tempest.onStringReceived({endpoint}): {value}");
            try {
                DeviceObservation message = JsonConvert.DeserializeObject<DeviceObservation>(value);
                // Only serials beginning with "ST-" (any case) are handled; every other message is
                // dropped silently.
                if(message == null || String.IsNullOrEmpty(message.SerialNumber) || !message.SerialNumber.StartsWith("ST-", StringComparison.OrdinalIgnoreCase)) {
                    return;
                }

                //  Check for SN filter
                if(Filter != string.Empty && !message.SerialNumber.Equals(Filter, StringComparison.OrdinalIgnoreCase)) {
                    return;
                }

                //  Add station if new; update station references
                bool isNew;
                // The station is created or found in its own locked step, so a first message of
                // any type registers the station even if its type is not parsed below.
                TempestStation station = getStationForReceived(message, endpoint, out isNew);

                //  Check message type
                bool isUpdated = false;
                // Parsing runs under the lock so the offline poll and forecast updates never see a
                // station half-written.
                lock (_Lock) {
                    // Unrecognised message types leave isUpdated false, so they neither refresh
                    // the timestamp nor raise onUpdate.
                    switch (message.DeviceType) {
                        case "obs_st":
                            isUpdated = parseTempestObs(station, message);
                            break;
                        case "evt_precip":
                            isUpdated = parseTempestPrecip(station, message);
                            break;
                        case "evt_strike":
                            isUpdated = parseTempestStrike(station, message);
                            break;
                        case "hub_status":
                            isUpdated = parseTempestHubStatus(station, message);
                            break;
                        default:
                            break;
                    }

                    // Only recognised, applied messages refresh updated, which is the timestamp
                    // the offline poll measures silence from.
                    if(isUpdated) {
                        station.updated = DateTime.Now;
                        station.isAvailable = true;
                    }
                }

                //  Handlers
                if(isNew) {
                    //  New station
                    onAdd?.Invoke(station);
                } else if(isUpdated) {
                    //  Existing station w/changes
                    onUpdate?.Invoke(station);
                }

                //  Get Forecast
                if(isNew && dPollingForecast != null) {
                    dPollingForecast.PollNow();
                }
            } catch (Exception ex) {
                onException?.Invoke("Tempest.onStringReceived()", ex);
            }
        }

        /// <summary>
        /// isNew is true when the serial is not yet in the case-insensitive dictionary; a new
        /// station gets the REST mapping immediately if the id map is already loaded.
        /// </summary>
        private TempestStation getStationForReceived(DeviceObservation message, IPEndPoint endpoint, out bool isNew)
        {
            lock (_Lock) {
                isNew = !_Stations.TryGetValue(message.SerialNumber, out TempestStation station);
                if(isNew) {
                    station = new TempestStation(message.SerialNumber);
                    station.onConsole = onConsole;
                    station.onException = onException;
                    _Stations[message.SerialNumber] = station;

                    //  Rest data
                    applyRestMap(station);

                    onConsole?.Invoke($"Tempest.new {station.SerialNumber}, Endpoint {endpoint}");
                }
                // The sender address is refreshed on every message, so a station that changes
                // address is followed.
                station.Address = endpoint?.Address?.ToString() ?? string.Empty;

                // A message without a hub serial keeps the previously stored one.
                station.SetHubSerial(message.HubSerialNumber ?? station.HubSerial);

                // Firmware is only overwritten by a non-empty value.
                if(!String.IsNullOrEmpty(message.FirmwareRevision)) {
                    station.FirmwareVersion = message.FirmwareRevision;
                }

                return station;
            }
        }

        /// <summary>
        /// An index past the end or a JSON null yields 0.0, so a short or sparse row never throws
        /// here.
        /// </summary>
        private static double getValue(List<double?> array, int index)
        {
            return (index < array.Count) && (array[index] != null) ? (double)array[index] : 0.0;
        }

        /// <summary>
        /// Uses the last row when a message carries several; a row shorter than 17 values returns
        /// false and changes nothing.
        /// </summary>
        private bool parseTempestObs(TempestStation station, DeviceObservation message)
        {
            //  "obs": [[1688313147,0.04,0.13,0.31,185,2,998.9,32.72,44,12342,3.6,0,0,0,0,0,2.846,1]]
            List<double?> obs = message.Observations?.LastOrDefault();
            onConsole?.Invoke($"    obs for {station.SerialNumber}: {(obs == null ? "none" : string.Join(", ", obs))}");
            if(obs == null || obs.Count < 17) {
                return false;
            }

            // Indexes 0, 5 and 13 to 15 are not read; the sample row above gives lull 0.04, speed
            // 0.13, gust 0.31, direction 185, pressure 998.9, temperature 32.72, humidity 44,
            // light 12342, UV 3.6, solar 0, rain 0 and battery 2.846.
            station.windLull = getValue(obs, 1);
            station.windSpeed = getValue(obs, 2);
            station.windGust = getValue(obs, 3);
            station.windDirection = (long)Math.Round(getValue(obs, 4));
            station.pressure = getValue(obs, 6);
            station.temperature = getValue(obs, 7);
            station.humidity = (long)Math.Round(getValue(obs, 8));
            station.lightLevel = (long)Math.Round(getValue(obs, 9));
            station.uv = getValue(obs, 10);
            station.solarRadiation = (long)Math.Round(getValue(obs, 11));
            station.batteryVolts = getValue(obs, 16);


            DateTime now = DateTime.Now;
            double rain = getValue(obs, 12);

            //  Check if we're rolling over today
            if(station.rainDay != now.Date) {
                station.rainDay = now.Date;
                station.rainToday = 0;
            }

            //  Accumulate
            station.rainToday += rain;
            // The rain value is multiplied by 60 for the rate, so 0.05 in one observation gives a
            // rainRate of 3.0.
            station.rainRate = rain * 60;
            if(rain > 0.0) {
                station.lastRainTime = now;        //  Note the last event
            }
            // With rain last seen 9 minutes ago isRaining is true; at 10 minutes or more it
            // becomes false; MinValue means no rain was ever seen.
            station.isRaining = (station.lastRainTime != DateTime.MinValue) && ((now - station.lastRainTime).TotalMinutes < cRainQuiet);

            return true;
        }

        /// <summary>
        /// Sets raining at once; it is cleared later by an observation or by the offline poll after
        /// the quiet period.
        /// </summary>
        private bool parseTempestPrecip(TempestStation station, DeviceObservation message)
        {
            onConsole?.Invoke($"    rain start for {station.SerialNumber}");
            station.lastRainTime = DateTime.Now;
            station.isRaining = true;

            return true;
        }

        /// <summary>
        /// A missing distance value gives 0; the count grows by one per strike message and is never
        /// reset here.
        /// </summary>
        private bool parseTempestStrike(TempestStation station, DeviceObservation message)
        {
            List<double?> evt = message.Events ?? new List<double?>();
            onConsole?.Invoke($"    evt for {station.SerialNumber}: {string.Join(", ", evt)}");
            
            station.lightningDistance = (long)Math.Round(getValue(evt, 1));
            station.lightningCount++;
            station.lightningTime = DateTime.Now;       //  Record time instead of parsing the [0] value 

            return true;
        }

        /// <summary>
        /// Returns true only when a voltage is present, so a hub status without one does not
        /// refresh the station's timestamp or availability.
        /// </summary>
        private bool parseTempestHubStatus(TempestStation station, DeviceObservation message)
        {
            onConsole?.Invoke($"    hub status for {station.SerialNumber} voltage={message.Voltage}, Firmware={message.FirmwareRevision}");
            if(message.Voltage != null) {
                station.batteryVolts = (double)message.Voltage;
            }

            return message.Voltage != null;
        }

        /// <summary>
        /// Works on a snapshot of the stations, locking each one separately and raising onUpdate
        /// outside the lock so handlers cannot block message parsing.
        /// </summary>
        private void onPollingTimeout_offline()
        {
            onConsole?.Invoke("Tempest.polling_offline()");
            bool isUpdated;
            DateTime now = DateTime.Now;
            foreach (TempestStation station in Stations.Values) {
                isUpdated = false;
                lock (_Lock) {
                    //  Check for offline
                    if ((station.updated != DateTime.MinValue) && ((now - station.updated).TotalMinutes >= cOfflineMinutes)) {
                        if (station.isAvailable) {
                            station.isAvailable = false;
                            isUpdated = true;
                        }
                    }

                    //  Check rain-quiet timeout for lack of rain_stop messages
                    if(station.isRaining) {
                        if((now - station.lastRainTime).TotalMinutes >= cRainQuiet) {
                            station.isRaining = false;
                            isUpdated = true;
                        }
                    }
                }

                if(isUpdated) {
                    onUpdate?.Invoke(station);
                }
            }
        }

        /// <summary>
        /// BaseUrl must be set before Link for the client to use it; PollNow triggers the first
        /// read immediately rather than after 30 minutes.
        /// </summary>
        private void setupForecast()
        {
            onConsole?.Invoke($"Tempest.setupForecast() for {cForecastSeconds}");

            //  Connect the HTTP transport for the REST API
            dHttp = new JsonHttpClient(false, true);
            dHttp.onConsole = onConsole;
            dHttp.onException = onException;
            dHttp.Link(BaseUrl, 0);

            //  Create the polling entity for forecasts
            dPollingForecast = new SOLNOTECPolling();
            dPollingForecast.onConsole = onConsole;
            dPollingForecast.onException = onException;
            dPollingForecast.onTimedout = readForecast;
            dPollingForecast.Start(cForecastSeconds);

            dPollingForecast.PollNow();
        }

        public void readForecast()
        {
            onConsole?.Invoke("Tempest.readForecast()");
            if(dHttp == null) {
                return;
            }
            try {
                // Loads the device map on the first round; if the account lists no devices the map
                // stays empty and is fetched again every round.
                if(_idMap.Count == 0 && !getDevices()) {
                    dPollingForecast?.Failed();
                    return;
                }

                //  Poll one station at a time
                foreach(long stationId in Stations.Values.Where(station => (station.StationId != 0)).Select(station => station.StationId).Distinct().ToList()) {
                    WeatherResponse weather = dHttp.getJSON<WeatherResponse>($"better_forecast?station_id={stationId}&token={Uri.EscapeDataString(Token)}" + "&units_pressure=kpa&units_temp=c&units_wind=mph&units_precip=mm", 3);
                    // Any failed station response ends the round as failed, though forecasts
                    // already applied for earlier stations stay in place.
                    if(!onReadresponse("readForecast()") || weather == null) {
                        dPollingForecast?.Failed();
                        return;
                    }

                    onUpdateForecast(stationId, weather);
                }

                dPollingForecast?.Succeeded();
            } catch (Exception ex) {
                onException?.Invoke("Tempest.readForecast()", ex);
            }
        }

        //  Acquire props for all available devices
        private bool getDevices()
        {
            onConsole?.Invoke("Tempest.getDevices()");
            StationList stationList = dHttp.getJSON<StationList>($"stations?token={Uri.EscapeDataString(Token)}", 3);
            if(!onReadresponse("getDevices()") || stationList?.Stations == null) {
                return false;
            }

            //  Assign latest parameters
            lock (_Lock) {
                _idMap.Clear();
                foreach(Station rawStation in stationList.Stations) {
                    foreach(Device device in rawStation.Devices ?? new List<Device>()) {
                        if(String.IsNullOrEmpty(device.SerialNumber)) {
                            continue;
                        }
                        _idMap[device.SerialNumber] = rawStation;
                    }
                }
                
                // Reapplies the map to every known station, so stations heard before the map
                // loaded receive their station id and name.
                foreach(TempestStation station in _Stations.Values) {
                    applyRestMap(station);
                }
            }

            onConsole?.Invoke($"Tempest.getDevices() {stationList.Stations.Count} stations, {_idMap.Count} devices");
            return true;
            
        }

        /// <summary>
        /// Both callers hold _Lock; a serial absent from the map leaves the station unchanged, and
        /// hasElevation is only ever set, never cleared.
        /// </summary>
        private void applyRestMap(TempestStation station)
        {
            

            //  Assign values
            if(!_idMap.TryGetValue(station.SerialNumber, out Station value)) {
                return;
            }

            station.SetStationId(value.StationId);
            station.SetStationName(value.Name ?? string.Empty);
            if(value.Meta?.Elevation != null) {
                station.hasElevation = true;
                station.elevation = (double)value.Meta.Elevation;
            }

            onConsole?.Invoke($"    {station.SerialNumber} is station id {station.StationId}, '{station.StationName}'");
        }

        private void onUpdateForecast(long stationId, WeatherResponse weather)
        {
            onConsole?.Invoke($"Tempest.onUpdateForecast(station={stationId}, cur={weather.CurrentConditions?.Conditions}, fc={weather.Forecast?.Daily?.Count})");
            // One list is built and assigned to every station with this id, so those stations
            // share the same list instance; a response without daily data still sets hasForecast
            // with an empty list.
            List<SOLNOTECWeatherForecast> forecast = (weather.Forecast?.Daily ?? new List<DailyForecast>()).Take(cForecastDays).Select(day => new SOLNOTECWeatherForecast() {
                date = day.DayStartLocal,
                conditions = day.Conditions,
                icon = day.Icon,
                high = day.AirTempHigh,
                low = day.AirTempLow,
                precipChance = day.PrecipProbability
            }).ToList();

            //  Update station device(s)
            foreach(TempestStation station in Stations.Values.Where(station => (station.StationId == stationId))) {
                lock (_Lock) {
                    station.hasForecast = true;
                    station.conditions = weather.CurrentConditions?.Conditions ?? string.Empty;
                    station.forecast = forecast;
                }
                onUpdate?.Invoke(station);
            }
        }

        /// <summary>
        /// A missing response has a null code, which GetValueOrDefault turns into 0 and the default
        /// branch reports; 401 and 403 raise onInvalidToken instead of onError.
        /// </summary>
        private bool onReadresponse(string activity)
        {
            onConsole?.Invoke($"Tempest.onReadresponse({activity}) status {dHttp?.Response?.StatusCode}");
            HttpStatusCode? code = dHttp?.Response?.StatusCode;
            switch(code.GetValueOrDefault()) {
                case HttpStatusCode.OK:
                    return true;
                case HttpStatusCode.Forbidden:
                case HttpStatusCode.Unauthorized:
                    onInvalidToken?.Invoke();
                    break;
                default:
                    onError?.Invoke($"Tempest.{activity}: failed {(int?)code} ({code})");
                    break;
            }
            return false;
        }


        //  Data
        private string _Token = string.Empty;
        private string _Filter = string.Empty;

        /// <summary>
        /// Guards _Stations, _idMap and the fields of every station object.
        /// </summary>
        private readonly object _Lock = new object();
        private Dictionary<string, TempestStation> _Stations = new Dictionary<string, TempestStation>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps each device serial to the REST station record it belongs to, matched
        /// case-insensitively.
        /// </summary>
        private Dictionary<string, Station> _idMap = new Dictionary<string, Station>(StringComparer.OrdinalIgnoreCase);

        private SOLNOTECUdpListener dListener = null;
        private JsonHttpClient dHttp = null;
        private SOLNOTECPolling dPollingForecast = null;
        private SOLNOTECPolling dPollingOffline = null;

    }

    /// <summary>
    /// All capability flags are fixed to true at construction, and a new station starts as
    /// available.
    /// </summary>
    public class TempestStation : SOLNOTECWeatherDevice
    {

        public TempestStation(string serialNumber)
        {
            ID = serialNumber;
            SerialNumber = serialNumber;
            Name = $"Station {serialNumber}";
            Manufacturer = "Weatherflow/Tempest";
            Model = "Tempest";

            isCelsius = true;
            isAvailable = true;

            pressureUnits = "kpa";
            isStationPressure = true;

            //  Sensor support
            hasTemperature = true;
            hasHumidity = true;
            hasLightLevel = true;
            hasPressure = true;
            hasWind = true;
            hasRain = true;
            hasUV = true;
            hasSolarRadiation = true;
            hasLightning = true;
            hasBattery = true;

        }

        /// <summary>
        /// Setters are internal so only code in this assembly, here the owning listener, changes
        /// these values.
        /// </summary>
        public string HubSerial { get { return _HubSerial; } }
        internal void SetHubSerial(string value) { _HubSerial = value; }

        //  From HTTP poller
        public long StationId { get { return _StationId; } }
        internal void SetStationId(long value) { _StationId = value; }
        public string StationName { get { return _StationName; } }
        internal void SetStationName(string value) { _StationName = value; }

        //  Interface
        internal DateTime lastRainTime = DateTime.MinValue;
        /// <summary>
        /// The local date that rainToday is accumulating for; compared on each observation to
        /// detect a new day.
        /// </summary>
        internal DateTime rainDay = DateTime.MinValue;

        //  Data
        private long _StationId = 0;
        private string _HubSerial = string.Empty;
        private string _StationName = string.Empty;


    }
}
