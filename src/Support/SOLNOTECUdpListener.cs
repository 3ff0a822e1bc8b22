using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Hears UDP datagrams on one port of every local address, so broadcasts and loopback both
    /// arrive, and hands each one on as text.
    /// </summary>
    public class SOLNOTECUdpListener : IDisposable
    {
        public SOLNOTECUdpListener(int port)
        {
            _Port = port;
        }

        public Action<string> onConsole { get; set; } = null;
        public Action<string, Exception> onException { get; set; } = null;
        public Action<IPEndPoint, string> onDataString { get; set; } = null;

        /// <summary>
        /// Binds the port; false when it is taken or cannot be bound.
        /// </summary>
        public bool Link()
        {
            onConsole?.Invoke($"UdpListener.Link({_Port})");
            try {
                _Client = new UdpClient(new IPEndPoint(IPAddress.Any, _Port));
                return true;
            } catch (Exception ex) {
                onException?.Invoke($"UdpListener.Link({_Port})", ex);
            }
            return false;
        }

        /// <summary>
        /// Receives in the background until Dispose.
        /// </summary>
        public void Start()
        {
            UdpClient client = _Client;
            Thread thread = new Thread(() => receive(client));
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            onConsole?.Invoke($"UdpListener.Dispose({_Port})");
            UdpClient client = _Client;
            _Client = null;
            client?.Dispose();
        }

        private void receive(UdpClient client)
        {
            while(client != null && client == _Client) {
                try {
                    IPEndPoint endpoint = null;
                    byte[] data = client.Receive(ref endpoint);
                    //  Closing the socket wakes Receive with nothing; that is no datagram
                    if(client == _Client) {
                        onDataString?.Invoke(endpoint, Encoding.UTF8.GetString(data));
                    }
                } catch (Exception ex) {
                    if(client == _Client) {
                        onException?.Invoke($"UdpListener.receive({_Port})", ex);
                    }
                }
            }
        }

        //  Data
        private readonly int _Port;
        private volatile UdpClient _Client = null;
    }
}
