using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// GETs JSON from one base address and parses it.
    /// </summary>
    public class JsonHttpClient : IDisposable
    {
        /// <param name="verbose">Logs each answer's body to onConsole.</param>
        /// <param name="compressed">Asks for gzip or deflate bodies and unpacks them.</param>
        public JsonHttpClient(bool verbose, bool compressed)
        {
            _isVerbose = verbose;
            HttpClientHandler handler = new HttpClientHandler();
            if(compressed) {
                handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }
            _Client = new HttpClient(handler);
        }

        public Action<string> onConsole { get; set; } = null;
        public Action<string, Exception> onException { get; set; } = null;

        /// <summary>
        /// The last answer of getJSON; null when none came.
        /// </summary>
        public HttpResponseMessage Response { get; private set; } = null;

        /// <param name="timeoutSeconds">0 keeps the default timeout.</param>
        public void Link(string baseUrl, int timeoutSeconds)
        {
            onConsole?.Invoke($"JsonHttpClient.Link({baseUrl}, {timeoutSeconds})");
            _BaseUrl = baseUrl ?? string.Empty;
            if(timeoutSeconds > 0) {
                _Client.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
            }
        }

        /// <summary>
        /// GETs base address + path, trying again up to tries attempts while no answer comes;
        /// the parsed body on 200, else the default.
        /// </summary>
        public T getJSON<T>(string path, int tries)
        {
            Response = null;
            for(int attempt = 1; attempt <= tries && Response == null; attempt++) {
                try {
                    Response = _Client.Send(new HttpRequestMessage(HttpMethod.Get, _BaseUrl + path));
                } catch (Exception ex) {
                    onException?.Invoke($"JsonHttpClient.getJSON() attempt {attempt} of {tries}", ex);
                }
            }
            if(Response?.StatusCode != HttpStatusCode.OK) {
                return default(T);
            }
            try {
                using(StreamReader reader = new StreamReader(Response.Content.ReadAsStream())) {
                    string body = reader.ReadToEnd();
                    if(_isVerbose) {
                        onConsole?.Invoke($"JsonHttpClient.getJSON(): {body}");
                    }
                    return JsonConvert.DeserializeObject<T>(body);
                }
            } catch (Exception ex) {
                onException?.Invoke("JsonHttpClient.getJSON() body", ex);
            }
            return default(T);
        }

        public void Dispose()
        {
            _Client.Dispose();
        }

        //  Data
        private readonly bool _isVerbose;
        private readonly HttpClient _Client;
        private string _BaseUrl = string.Empty;
    }
}
