// Stand-in for the web services the program calls: the HttpListener that hands each request to the service for its path.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Security.Servers
{
    /// <summary>
    /// A service answers the requests for its paths and returns false for any other.
    /// </summary>
    public interface IService
    {
        bool Handle(Exchange exchange);
    }

    public sealed class StandInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly IService[] _services;

        /// <summary>
        /// Port 0 takes a free port.
        /// </summary>
        public StandInServer(int port = 0)
        {
            Port = port != 0 ? port : FreePort();
            _listener.Prefixes.Add(Url);
            Accounts = new Accounts();
            HashLookup = new HashLookup();
            UpdateApi = new UpdateApi();
            var vpn = new VpnApi();
            _services = new IService[] { UpdateApi, new AccountApi(Accounts, vpn), vpn, new BlogFeed(), HashLookup };
        }

        public int Port { get; }

        public Accounts Accounts { get; }

        public HashLookup HashLookup { get; }

        public UpdateApi UpdateApi { get; }

        public string Url => $"http://127.0.0.1:{Port}/";

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "StandInServer" }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        internal static string ReadData(string name)
        {
            using (var stream = typeof(StandInServer).Assembly.GetManifestResourceStream("Security.Servers." + name))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                new Thread(() => Serve(new Exchange(context))) { IsBackground = true }.Start();
            }
        }

        private void Serve(Exchange exchange)
        {
            try
            {
                foreach (var service in _services)
                {
                    if (service.Handle(exchange))
                        return;
                }
                exchange.Reply(404, new { error = "no such path" });
            }
            catch (Exception ex)
            {
                exchange.Reply(500, new { error = ex.Message });
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }

    /// <summary>
    /// One request and its reply.
    /// </summary>
    public sealed class Exchange
    {
        private readonly HttpListenerContext _context;
        private JObject _body;

        internal Exchange(HttpListenerContext context)
        {
            _context = context;
        }

        public string Method => _context.Request.HttpMethod;

        public string Path => _context.Request.Url.AbsolutePath;

        public NameValueCollection Query => _context.Request.QueryString;

        /// <summary>
        /// The JSON body; empty when there is none.
        /// </summary>
        public JObject Body
        {
            get
            {
                if (_body == null)
                {
                    using (var reader = new StreamReader(_context.Request.InputStream, Encoding.UTF8))
                    {
                        var text = reader.ReadToEnd();
                        _body = text.Length > 0 ? JObject.Parse(text) : new JObject();
                    }
                }
                return _body;
            }
        }

        public string Header(string name) => _context.Request.Headers[name];

        public HttpListenerRequest Request => _context.Request;

        public void Reply(int status, object value)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
            // Mono's listener drops a kept-alive connection after 15 s idle, which races a client reusing it just then
            // (the connection is reset under the request): each reply closes its connection instead.
            _context.Response.KeepAlive = false;
            _context.Response.StatusCode = status;
            _context.Response.ContentType = "application/json";
            _context.Response.ContentLength64 = bytes.Length;
            _context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            _context.Response.Close();
        }
    }
}
