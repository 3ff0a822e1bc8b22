/*
 * Runs the Tempest driver against a Python REST stub on loopback. The tests check that station and
 * forecast data reach a new station. They also check how a refused token, an unknown station and
 * an unreachable server are reported. One stub process is shared by every test in the class
 * through the class fixture.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using SOLNOTEC.Devices;
using Xunit;

namespace SOLNOTEC.Tests
{
    /// <summary>
    /// The REST stand-in in stubs/, on a free loopback port, with token "secret".
    /// </summary>
    public class RestStub : IDisposable
    {
        public RestStub()
        {
            string stubs = AppContext.BaseDirectory;
            // Walks up the parent directories from the test output folder until one of them holds
            // stubs.
            while(!Directory.Exists(Path.Combine(stubs, "stubs"))) {
                stubs = Path.GetDirectoryName(stubs);
            }
            stubs = Path.Combine(stubs, "stubs");
            _Process = Process.Start(new ProcessStartInfo("python3", "tempest_rest.py 0 secret tempest_rest.json") { WorkingDirectory = stubs, RedirectStandardOutput = true });
            Url = $"http://{_Process.StandardOutput.ReadLine().Split(' ').Last()}/";
        }

        public string Url { get; }

        public void Dispose()
        {
            _Process.Kill();
            _Process.Dispose();
        }

        private readonly Process _Process;
    }

    /// <summary>
    /// Shares the collection with TempestTests, because both bind the driver's UDP port and must
    /// not run at once.
    /// </summary>
    [Collection("UDP port 50222")]
    public class ForecastTests : TempestHarness, IClassFixture<RestStub>
    {
        public ForecastTests(RestStub stub)
        {
            tempest.BaseUrl = stub.Url;
        }

        [Fact]
        public void StationListAndForecastApplyToNewStation()
        {
            Assert.True(tempest.Link("", "secret"));
            Send(cSample);
            WaitFor("update ST-00000512");

            TempestStation station = Station();
            // Station id, name, elevation, conditions and a count of five days, all as served by
            // the stub's data file.
            Assert.Equal(new object[] { 1001L, "Home", true, 212.5, true, "Partly Cloudy", 5 },
                new object[] { station.StationId, station.StationName, station.hasElevation, station.elevation, station.hasForecast, station.conditions, station.forecast.Count });
            Assert.Equal(new object[] { new DateTime(2020, 5, 9, 5, 0, 0), "Clear", "clear-day", 24.5, 12.0, 0L },
                new object[] { station.forecast[0].date, station.forecast[0].conditions, station.forecast[0].icon, station.forecast[0].high, station.forecast[0].low, station.forecast[0].precipChance });
            Assert.Equal("Cloudy", station.forecast[4].conditions);
        }

        [Fact]
        public void RefusedTokenGoesToInvalidTokenOnly()
        {
            Assert.True(tempest.Link("", "wrong"));
            WaitFor("invalid token");
            Send(cSample);
            // A datagram after the refusal brings a second invalid-token event, and neither event
            // is reported as an error.
            WaitFor("invalid token", 2);

            Assert.DoesNotContain(Events, e => e.StartsWith("error"));
        }

        [Fact]
        public void UnknownStationGoesToError()
        {
            Assert.True(tempest.Link("", "secret"));
            Send(cSample.Replace("ST-00000512", "ST-00000777"));
            WaitFor("error");

            // The message carries the HTTP status code and its reason.
            Assert.Contains("error Tempest.readForecast(): failed 404 (NotFound)", Events);
        }

        [Fact]
        public void NoServerGoesToError()
        {
            // Takes a port that was free and then stops listening on it, so the connection is
            // refused and no answer comes back.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            tempest.BaseUrl = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
            free.Stop();
            Assert.True(tempest.Link("", "secret"));
            WaitFor("error");

            // With no response, both the status and the reason print empty, which leaves two
            // spaces and "()".
            Assert.Contains("error Tempest.getDevices(): failed  ()", Events);
        }
    }
}
