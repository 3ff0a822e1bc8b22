/*
 * The base for the Tempest tests. It creates one driver per test instance and records each add,
 * update, error and invalid-token callback as a string, in order. Datagrams go to the driver's
 * port on 127.0.0.1. WaitFor polls the recorded events until enough match, and Dispose releases
 * the driver and its port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SOLNOTEC.Devices;
using Xunit;

namespace SOLNOTEC.Tests
{
    /// <summary>
    /// Tests in this collection never run in parallel with other tests.
    /// </summary>
    [CollectionDefinition("UDP port 50222", DisableParallelization = true)]
    public class UdpPortCollection
    {
    }

    /// <summary>
    /// A SOLNOTECTempest joined as the example joins it, its events kept in order, and datagrams
    /// sent to it on 127.0.0.1.
    /// </summary>
    public abstract class TempestHarness : IDisposable
    {
        //  The sample datagram of a station, as it sends it
        protected const string cSample = "{\"serial_number\":\"ST-00000512\",\"type\":\"obs_st\",\"hub_sn\":\"HB-00013030\",\"obs\":[[1588948614,0.18,0.22,0.27,144,6,1017.57,22.37,50.26,328,0.03,3,0.05,1,0,0,2.410,1]],\"firmware_revision\":129}";

        protected readonly SOLNOTECTempest tempest = new SOLNOTECTempest();
        private readonly List<string> _Events = new List<string>();

        protected TempestHarness()
        {
            tempest.onAdd = device => record($"add {device.SerialNumber}");
            tempest.onUpdate = device => record($"update {device.SerialNumber}");
            tempest.onError = message => record($"error {message}");
            tempest.onInvalidToken = () => record("invalid token");
        }

        protected List<string> Events
        {
            // Returns a copy taken under the lock, so a test can enumerate it while callbacks keep
            // adding from other threads.
            get { lock (_Events) { return _Events.ToList(); } }
        }

        protected TempestStation Station(string serialNumber = "ST-00000512")
        {
            // Throws KeyNotFoundException if that serial has not been added yet.
            return tempest.Stations[serialNumber];
        }

        protected static string Datagram(string serialNumber, string type, string body = "")
        {
            // body is appended raw and must begin with a comma, so Datagram("ST-1", "hub_status",
            // ",\"voltage\":2.61") gives
            // {"serial_number":"ST-1","type":"hub_status","voltage":2.61}.
            return $"{{\"serial_number\":\"{serialNumber}\",\"type\":\"{type}\"{body}}}";
        }

        protected static void Send(params string[] datagrams)
        {
            using(UdpClient client = new UdpClient()) {
                foreach(string datagram in datagrams) {
                    byte[] data = Encoding.UTF8.GetBytes(datagram);
                    client.Send(data, data.Length, "127.0.0.1", SOLNOTECTempest.cPort);
                }
            }
        }

        protected void WaitFor(string evt, int count = 1, int seconds = 10)
        {
            // Matches by prefix, so "update" counts updates for any serial. On timeout the
            // assertion message lists every event seen.
            Assert.True(SpinWait.SpinUntil(() => Events.Count(e => e.StartsWith(evt)) >= count, TimeSpan.FromSeconds(seconds)), $"no {evt} in [{string.Join(", ", Events)}]");
        }

        public void Dispose()
        {
            tempest.Dispose();
        }

        private void record(string evt)
        {
            lock (_Events) {
                _Events.Add(evt);
            }
        }
    }
}
