// Stand-in for the game's servers: an HttpListener for 127.0.0.1 (a free port) that answers a GET with the file of
// that path from the folder it is given, 404 where there is none, and keeps each request for the caller to read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace GameServer
{
    public record ServerRequest(string Host, string Path, IReadOnlyDictionary<string, string> Headers);

    public sealed class LocalGameServer : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly string _folder;
        private readonly List<ServerRequest> _requests = new();

        public Uri Address { get; }

        public IReadOnlyList<ServerRequest> Requests
        {
            get { lock (_requests) return _requests.ToList(); }
        }

        public LocalGameServer(string folder)
        {
            _folder = folder;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = new Uri($"http://127.0.0.1:{port}/");
            // A wildcard host, as the listener matches prefixes by the Host header (the game's own host is kept);
            // it listens on every interface, so only this machine is answered.
            _listener.Prefixes.Add($"http://*:{port}/");
            _listener.Start();
            _listener.BeginGetContext(OnContext, null);
        }

        private void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try { context = _listener.EndGetContext(result); }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException) { return; }
            _listener.BeginGetContext(OnContext, null);

            var request = context.Request;
            using var response = context.Response;
            var client = request.RemoteEndPoint.Address;
            if (!IPAddress.IsLoopback(client.IsIPv4MappedToIPv6 ? client.MapToIPv4() : client))
            {
                response.StatusCode = 403;
                return;
            }
            var headers = request.Headers.AllKeys.ToDictionary(k => k, k => request.Headers[k], StringComparer.OrdinalIgnoreCase);
            lock (_requests) _requests.Add(new ServerRequest(request.Headers["Host"], request.Url.AbsolutePath, headers));

            var file = Path.Combine(_folder, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/'));
            if (request.HttpMethod == "GET" && File.Exists(file))
            {
                var body = File.ReadAllBytes(file);
                response.ContentType = "application/json";
                response.OutputStream.Write(body);
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        public void Dispose() => _listener.Close();
    }
}
