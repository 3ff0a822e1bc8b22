/*
 * Checks the Tempest driver's UDP handling with no REST server: adding and updating stations from
 * observations, ignoring bad datagrams, filtering by serial, strike, rain and hub events, the
 * offline poll, and relinking. Each test links, sends datagrams over loopback and waits on the
 * recorded events.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using SOLNOTEC.Devices;
using Xunit;

namespace SOLNOTEC.Tests
{
    [Collection("UDP port 50222")]
    public class TempestTests : TempestHarness
    {
        [Fact]
        public void ObsAddsThenUpdatesStationIgnoringOthers()
        {
            Assert.True(tempest.Link());
            Send(cSample);
            WaitFor("add ST-00000512");

            TempestStation station = Station();
            // Whole-number readings come back as long, so 50.26 humidity gives 50, and firmware
            // 129 gives the string "129".
            Assert.Equal(new object[] { 0.18, 0.22, 0.27, 144L, 1017.57, 22.37, 50L, 328L, 0.03, 3L, 2.41, "129", "HB-00013030" },
                new object[] { station.windLull, station.windSpeed, station.windGust, station.windDirection, station.pressure, station.temperature, station.humidity, station.lightLevel, station.uv, station.solarRadiation, station.batteryVolts, station.FirmwareVersion, station.HubSerial });
            // The sample's rain field of 0.05 becomes a rate of 3.0, and any non-zero rate counts
            // as raining.
            Assert.Equal(3.0, station.rainRate, 6);
            Assert.True(station.isRaining);

            // The batch holds invalid JSON, a hub serial sent as a station, an observation row cut
            // short, the sample again, and a new serial.
            Send("not json", cSample.Replace("ST-00000512", "HB-00013030"),
                Datagram("ST-00000512", "obs_st", ",\"obs\":[[1588948614,0.18,0.22,0.27,144,6,1017.57,22.37,50.26,328,0.03,3,0.05,1,0,0]]"),
                cSample, cSample.Replace("ST-00000512", "ST-00000777"));
            WaitFor("add ST-00000777");

            // The whole batch raises just one update for the known station and an add for the new
            // serial.
            Assert.Equal(new List<string> { "add ST-00000512", "update ST-00000512", "add ST-00000777" }, Events);
            // Rain today reaches 0.1, which is twice the sample's 0.05.
            Assert.Equal(0.1, station.rainToday, 6);
        }

        [Fact]
        public void FilterKeepsOneSerialWhateverItsCase()
        {
            // The filter is given in lower case but still keeps ST-00000512, and the other serial,
            // sent first, raises nothing.
            Assert.True(tempest.Link("st-00000512"));
            Send(cSample.Replace("ST-00000512", "ST-00000777"), cSample);
            WaitFor("add ST-00000512");

            Assert.Equal(new List<string> { "add ST-00000512" }, Events);
        }

        [Fact]
        public void StrikeRainStartAndHubStatusUpdateTheStation()
        {
            Assert.True(tempest.Link());
            // A rain field of 0 leaves the new station not raining.
            Send(cSample.Replace("0.05,1,0,0", "0,1,0,0"));
            WaitFor("add ST-00000512");
            Assert.False(Station().isRaining);

            Send(Datagram("ST-00000512", "evt_strike", ",\"evt\":[1493322445,27,3848]"),
                Datagram("ST-00000512", "rapid_wind", ",\"ob\":[1493322445,2.3,128]"),
                Datagram("ST-00000512", "hub_status"),
                Datagram("ST-00000512", "hub_status", ",\"voltage\":2.61"),
                Datagram("ST-00000777", "rapid_wind"));
            WaitFor("add ST-00000777");

            TempestStation station = Station();
            // Four events in all: two adds, so two of the four datagrams for ST-00000512 raised an
            // update.
            Assert.Equal(4, Events.Count);
            Assert.Equal(1, station.lightningCount);
            Assert.Equal(27, station.lightningDistance);
            // The lightning time is the time of receipt, not the event's own timestamp, which lies
            // years in the past.
            Assert.True(DateTime.Now - station.lightningTime < TimeSpan.FromMinutes(1));
            Assert.False(station.isRaining);
            Assert.Equal(2.61, station.batteryVolts);

            Send(Datagram("ST-00000512", "evt_precip", ",\"evt\":[1493322445]"));
            // A third update for the station, from the precipitation start.
            WaitFor("update ST-00000512", 3);
            Assert.True(station.isRaining);
        }

        [Fact]
        public void OfflinePollMarksSilentStationAndEndsQuietRain()
        {
            Assert.True(tempest.Link());
            Send(cSample);
            WaitFor("add ST-00000512");
            TempestStation station = Station();
            Assert.True(station.isRaining && station.isAvailable);

            // Backdating both times makes the next periodic poll treat the station as silent and
            // its rain as over.
            station.updated = DateTime.Now.AddMinutes(-SOLNOTECTempest.cOfflineMinutes);
            station.lastRainTime = DateTime.Now.AddMinutes(-SOLNOTECTempest.cRainQuiet);
            // Waits up to 75 seconds, long enough for the timer-driven poll to run.
            WaitFor("update", 1, 75);

            Assert.False(station.isAvailable);
            Assert.False(station.isRaining);
            // The poll reports going offline and the end of rain together as a single update.
            Assert.Equal(2, Events.Count);
        }

        [Fact]
        public void ConsoleReachesPartsAndLinkAgainKeepsStations()
        {
            List<string> console = new List<string>();
            Action<string> log = line => { lock (console) { console.Add(line); } };
            Assert.True(tempest.Link());
            Send(cSample);
            WaitFor("add ST-00000512");

            // Set after the station exists, and still expected to reach it.
            tempest.setConsole(log);
            Assert.Same(log, Station().onConsole);
            // Linking again drops the old UDP listener, which the console shows, but keeps the
            // known stations.
            Assert.True(tempest.Link());
            lock (console) {
                Assert.Contains("UdpListener.Dispose(50222)", console);
            }
            Send(cSample);
            WaitFor("update ST-00000512");
            Assert.Single(tempest.Stations);

            tempest.Dispose();
            // Binding the port succeeds only if Dispose released it; otherwise the constructor
            // throws.
            new UdpClient(new IPEndPoint(IPAddress.Any, SOLNOTECTempest.cPort)).Dispose();
        }
    }
}
