// Stand-in for the Northwind domain service that the page's DataService.axd serves: a small HTTP
// server on loopback answering GetCustomers, GetOrders and GetOrder_Details from Northwind.json,
// applying the request's Property=value filter to the rows.
namespace SilverlightGridHierarchyUsingMVVMAndServices.Stubs
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text.Json;
    using System.Threading.Tasks;

    public sealed class NorthwindService : IDisposable
    {
        public const string ServicePath = "/DataService.axd/SilverlightGridHierarchyUsingMVVMAndServices-Web-NorthwindDomainService/";

        private readonly HttpListener _listener = new HttpListener();
        private readonly JsonDocument _data;

        /// <summary>
        /// Starts on a free loopback port.
        /// </summary>
        public NorthwindService()
        {
            using (var stream = typeof(NorthwindService).Assembly.GetManifestResourceStream("Northwind.json"))
            {
                this._data = JsonDocument.Parse(stream);
            }
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            this.Address = new Uri("http://127.0.0.1:" + port + "/");
            this._listener.Prefixes.Add(this.Address.ToString());
            this._listener.Start();
            Task.Run(this.Serve);
        }

        /// <summary>
        /// The address the page would have been loaded from: what APP_HOST_URI is set to.
        /// </summary>
        public Uri Address { get; private set; }

        /// <summary>
        /// Each request's query name and filter, as it came in.
        /// </summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public void Dispose()
        {
            this._listener.Close();
        }

        private async Task Serve()
        {
            while (this._listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await this._listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }
                this.Answer(context);
            }
        }

        /// <summary>
        /// GetX answers the rows of table X whose fields equal every Property=value of the query
        /// string; an unknown path or query gets 404.
        /// </summary>
        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string query = path.StartsWith(ServicePath) ? path.Substring(ServicePath.Length) : "";
            this.Requests.Enqueue(query + context.Request.Url.Query);
            JsonElement table;
            if (!query.StartsWith("Get") || !this._data.RootElement.TryGetProperty(query.Substring(3), out table))
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }
            var filter = context.Request.QueryString;
            var rows = table.EnumerateArray().Where(row => filter.AllKeys.All(key =>
            {
                JsonElement field;
                return row.TryGetProperty(key, out field) && Text(field) == filter[key];
            }));
            context.Response.ContentType = "application/json";
            context.Response.Close(JsonSerializer.SerializeToUtf8Bytes(rows.ToList()), false);
        }

        private static string Text(JsonElement field)
        {
            return field.ValueKind == JsonValueKind.String ? field.GetString() : field.GetRawText();
        }
    }
}
