// Stand-in for the game's asset + share + pay server (assets.example, share.example, pay1.example):
// a small HTTP/1.1 proxy-style server on 127.0.0.1 that serves www/ by URL path and fakes the jsp routes.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AssetServer
{
    public class Server
    {
        static readonly string[] Hosts = { "assets.example", "share.example", "pay1.example", "127.0.0.1", "localhost" };

        readonly string root;
        readonly TcpListener listener;
        readonly object sync = new object();
        readonly List<string> orders = new List<string>();
        readonly HashSet<string> paid = new HashSet<string>();
        int nextOrder = 1001;
        volatile bool stopped;

        public int Port { get; private set; }

        public string Url
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        /// <summary>
        /// Ids of the pay orders created by pay.jsp, oldest first (a copy).
        /// </summary>
        public List<string> Orders
        {
            get
            {
                lock (sync)
                {
                    return new List<string>(orders);
                }
            }
        }

        Server(string wwwRoot, int port)
        {
            root = Path.GetFullPath(wwwRoot);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public static Server Start(string wwwRoot, int port = 0)
        {
            Server server = new Server(wwwRoot, port);
            Task.Run(server.AcceptLoop);
            return server;
        }

        public void Stop()
        {
            stopped = true;
            listener.Stop();
        }

        /// <summary>
        /// For tests only: marks an order paid, so pay_order_verify.jsp answers paid for it.
        /// No HTTP route reaches this. Returns false for an unknown id.
        /// </summary>
        public bool MarkPaid(string id)
        {
            lock (sync)
            {
                if (!orders.Contains(id))
                {
                    return false;
                }

                paid.Add(id);
                return true;
            }
        }

        async Task AcceptLoop()
        {
            while (!stopped)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    if (stopped)
                    {
                        return;
                    }

                    continue;
                }

                _ = Task.Run(() => Handle(client));
            }
        }

        void Handle(TcpClient client)
        {
            using (client)
            {
                try
                {
                    client.ReceiveTimeout = 10000;
                    NetworkStream stream = client.GetStream();
                    string head = ReadHead(stream);
                    if (head == null)
                    {
                        return;
                    }

                    string[] lines = head.Split("\r\n");
                    int status;
                    string type;
                    byte[] body = Answer(lines, out status, out type);
                    Console.WriteLine(lines[0] + " -> " + status);
                    string reason = status == 200 ? "OK" : status == 404 ? "Not Found" : status == 405 ? "Method Not Allowed" : "Bad Gateway";
                    string header = "HTTP/1.1 " + status + " " + reason + "\r\nContent-Type: " + type
                        + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
                    stream.Write(Encoding.ASCII.GetBytes(header));
                    stream.Write(body);
                    stream.Flush();
                    client.Client.Shutdown(SocketShutdown.Send);
                }
                catch (Exception e)
                {
                    Console.WriteLine("connection error: " + e.Message);
                }
            }
        }

        static string ReadHead(NetworkStream stream)
        {
            List<byte> data = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                data.Add((byte)b);
                int n = data.Count;
                if (n >= 4 && data[n - 4] == '\r' && data[n - 3] == '\n' && data[n - 2] == '\r' && data[n - 1] == '\n')
                {
                    return Encoding.UTF8.GetString(data.ToArray(), 0, n - 4);
                }

                if (n > 65536)
                {
                    return null;
                }
            }

            return null;
        }

        byte[] Answer(string[] lines, out int status, out string type)
        {
            status = 200;
            type = "application/json; charset=utf-8";
            string[] parts = lines[0].Split(' ');
            if (parts.Length < 3 || parts[0] != "GET")
            {
                status = 405;
                return Encoding.UTF8.GetBytes("method not allowed");
            }

            string target = parts[1];
            string host = null;
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                Uri uri = new Uri(target);
                host = uri.Host;
                target = uri.PathAndQuery;
            }
            else
            {
                for (int i = 1; i < lines.Length; i++)
                {
                    if (lines[i].StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                    {
                        host = lines[i].Substring(5).Trim();
                        int colon = host.IndexOf(':');
                        if (colon >= 0)
                        {
                            host = host.Substring(0, colon);
                        }
                    }
                }
            }

            if (host == null || Array.IndexOf(Hosts, host.ToLowerInvariant()) < 0)
            {
                status = 502;
                return Encoding.UTF8.GetBytes("unknown host: " + host);
            }

            string query = string.Empty;
            int q = target.IndexOf('?');
            if (q >= 0)
            {
                query = target.Substring(q + 1);
                target = target.Substring(0, q);
            }

            string path = Uri.UnescapeDataString(target).TrimStart('/');
            string file = path.Substring(path.LastIndexOf('/') + 1);
            if (file.EndsWith(".jsp"))
            {
                return Encoding.UTF8.GetBytes(Jsp(file, ParseQuery(query), out status));
            }

            string full = Path.Combine(root, path);
            if (Directory.Exists(full))
            {
                type = "application/zip";
                return Zip(full);
            }

            if (File.Exists(full))
            {
                type = TypeOf(full);
                return File.ReadAllBytes(full);
            }

            status = 404;
            type = "text/plain";
            return Encoding.UTF8.GetBytes("not found");
        }

        static string TypeOf(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".txt":
                    return "text/plain; charset=utf-8";
                case ".png":
                    return "image/png";
                case ".gif":
                    return "image/gif";
                default:
                    return "application/octet-stream";
            }
        }

        static byte[] Zip(string folder)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    foreach (string f in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    {
                        string name = Path.GetRelativePath(folder, f).Replace('\\', '/');
                        ZipArchiveEntry entry = zip.CreateEntry(name);
                        using (Stream s = entry.Open())
                        {
                            byte[] bytes = File.ReadAllBytes(f);
                            s.Write(bytes, 0, bytes.Length);
                        }
                    }
                }

                return ms.ToArray();
            }
        }

        static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
                result[Uri.UnescapeDataString(key.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }

            return result;
        }

        static bool Has(Dictionary<string, string> args, string key)
        {
            return args.ContainsKey(key) && args[key].Length > 0;
        }

        string Jsp(string file, Dictionary<string, string> args, out int status)
        {
            status = 200;
            if (file == "cmd.jsp")
            {
                return "{\"result\":0}";
            }

            if (file == "pay.jsp")
            {
                // The fields UserInfo.PurchaseVIP / Pay always send: cmd=6, user, package, random, platform, amount.
                int platform;
                int num;
                string[] required = { "cmd", "user_id", "package_name", "random", "platform_type", "num" };
                foreach (string key in required)
                {
                    if (!Has(args, key))
                    {
                        return "{\"result\":1,\"msg\":\"missing " + key + "\"}";
                    }
                }

                if (args["cmd"] != "6" || !int.TryParse(args["platform_type"], out platform) || !int.TryParse(args["num"], out num) || num <= 0)
                {
                    return "{\"result\":1,\"msg\":\"bad parameter\"}";
                }

                string id;
                lock (sync)
                {
                    id = (nextOrder++).ToString();
                    orders.Add(id);
                }

                return "{\"result\":3,\"out_trade_no\":\"" + id + "\",\"orderInfo\":\"http://pay1.example/pay/order.jsp?out_trade_no=" + id + "\"}";
            }

            if (file == "pay_order_verify.jsp")
            {
                // result 0 = paid (what UserInfo.CheckOrder treats as success); 1 = unpaid; 2 = unknown order.
                string id = Has(args, "out_trade_no") ? args["out_trade_no"] : string.Empty;
                lock (sync)
                {
                    if (!orders.Contains(id))
                    {
                        return "{\"result\":2,\"msg\":\"unknown order\"}";
                    }

                    return paid.Contains(id) ? "{\"result\":0}" : "{\"result\":1,\"msg\":\"unpaid\"}";
                }
            }

            status = 404;
            return "{\"result\":-1,\"msg\":\"unknown route\"}";
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            string www = null;
            int port = 0;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--www")
                {
                    www = args[++i];
                }
                else if (args[i] == "--port")
                {
                    port = int.Parse(args[++i]);
                }
            }

            www = www ?? FindWww(AppContext.BaseDirectory) ?? FindWww(Directory.GetCurrentDirectory());
            if (www == null || !Directory.Exists(www))
            {
                Console.Error.WriteLine("www folder not found; use --www DIR");
                Environment.Exit(2);
            }

            Server server = Server.Start(www, port);
            Console.WriteLine("listening " + server.Url);
            while (Console.In.ReadLine() != null)
            {
            }

            server.Stop();
        }

        static string FindWww(string start)
        {
            for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
            {
                string[] candidates = { Path.Combine(d.FullName, "www"), Path.Combine(d.FullName, "stubs", "AssetServer", "www") };
                foreach (string c in candidates)
                {
                    if (Directory.Exists(c))
                    {
                        return c;
                    }
                }
            }

            return null;
        }
    }
}
