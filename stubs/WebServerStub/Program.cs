// Stand-in for the product's web server, which can't be had here: a plain console program on
// HttpListener, bound to 127.0.0.1 at the port given on its command line, serving the few endpoints
// the project calls from the data files in its data folder (the second argument, or data/ beside it).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebServerStub
{
    public class Program
    {
        private readonly HttpListener Listener = new HttpListener();
        private readonly string DataDir;
        private readonly string BaseUrl;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var server = Start(port, args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            Console.WriteLine("web server stand-in listening on " + server.BaseUrl + ", Ctrl+C to stop");
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
        }

        private Program(int port, string dataDir)
        {
            DataDir = dataDir;
            BaseUrl = "http://127.0.0.1:" + port;
            Listener.Prefixes.Add(BaseUrl + "/");
        }

        public static Program Start(int port, string dataDir)
        {
            var server = new Program(port, dataDir);
            server.Listener.Start();
            new Thread(server.Serve) { IsBackground = true }.Start();
            return server;
        }

        public void Stop() => Listener.Close();

        private void Serve()
        {
            while (Listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = Listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            Console.WriteLine(ctx.Request.HttpMethod + " " + path + " " + body);
            try
            {
                if (path == "/")
                    Reply(ctx, 200, "text/plain", Encoding.UTF8.GetBytes("ok"));
                else if (path == "/dalrorelurity/product_recommend")
                    ReplyJson(ctx, new { code = 1, message = "Success", data = ProductList() });
                else if (path == "/dalrorelurity/update_from_ui")
                    ReplyJson(ctx, UpdateAnswer(JsonConvert.DeserializeObject<Dictionary<string, string>>(body)));
                else if (path == "/officesecurity/pay/PayRateInfo")
                    ReplyJson(ctx, new { code = 1, message = "Success", data = File.ReadAllText(Path.Combine(DataDir, "payrates.json")) });
                else if (path == "/officesecurity/pay/prepay")
                    ReplyJson(ctx, new { code = 1, message = "Success", data = Prepay(JObject.Parse(body)) });
                else if (path == "/officesecurity/user_register")
                    ReplyJson(ctx, new { code = 0, message = "unpaid" });
                else if (path == "/officesecurity/push_registered_info")
                    ReplyJson(ctx, new { code = 0, message = "registration refused" });
                else if (path == "/officesecurity/full_download")
                    Download(ctx, Path.Combine(DataDir, JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "release.json")))["package"].ToString()));
                else if (path.StartsWith("/static/"))
                    Reply(ctx, 200, "image/png", BlankImage());
                else if (path.StartsWith("/download/"))
                    Download(ctx, Path.Combine(DataDir, Path.GetFileName(path)));
                else
                    Reply(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Reply(ctx, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
            }
        }

        private JArray ProductList()
        {
            var products = JArray.Parse(File.ReadAllText(Path.Combine(DataDir, "products.json")));
            foreach (var item in products)
                foreach (var key in new[] { "icon_url", "web_page", "view_page", "download_url" })
                    if (item[key] != null && item[key].ToString().StartsWith("/"))
                        item[key] = BaseUrl + item[key];
            return products;
        }

        /// <summary>
        /// An order for the posted plan: the payment page's uri is encrypted for MainCommon.EnDeCrypt
        /// with the request's uuid and a new seed. Nothing is ever paid (the billing stand-in answers unpaid).
        /// </summary>
        private string Prepay(JObject request)
        {
            string orderId = Guid.NewGuid().ToString("N");
            string seed = Guid.NewGuid().ToString("N").Substring(0, 8);
            string uri = BaseUrl + "/officesecurity/pay/page?order=" + orderId + "&plan=" + request["data"]?["plan_type_id"];
            byte[] encrypted = LorvadexMain.Utils.MainCommon.EnDeCrypt(request["uuid"]?.ToString(), seed, Encoding.UTF8.GetBytes(uri));
            return JsonConvert.SerializeObject(new { unique_id = orderId, uri = Convert.ToBase64String(encrypted), seed, description = "stand-in order " + request["data"]?["plan_price"] });
        }

        /// <summary>UpdateInfo of the release when it is newer than any posted version, else an empty answer.</summary>
        private object UpdateAnswer(Dictionary<string, string> versions)
        {
            var release = JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "release.json")));
            var releaseVer = new Version(release["version"].ToString());
            bool newer = versions != null && versions.Values.Any(v => Version.TryParse(v, out var ver) && ver < releaseVer);
            if (!newer)
                return new { };
            string package = Path.Combine(DataDir, release["package"].ToString());
            byte[] data = File.ReadAllBytes(package);
            using (var md5 = MD5.Create())
            {
                return new
                {
                    force_update = (bool)release["force_update"],
                    version = releaseVer.ToString(),
                    url = BaseUrl + "/download/" + Path.GetFileName(package),
                    md5 = BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLower(),
                    size = data.Length,
                    desc = release["desc"].ToString(),
                };
            }
        }

        /// <summary>Serves a file, from the offset of a "Range: bytes=N-" header when there is one.</summary>
        private static void Download(HttpListenerContext ctx, string file)
        {
            if (!File.Exists(file))
            {
                Reply(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                return;
            }
            byte[] data = File.ReadAllBytes(file);
            string range = ctx.Request.Headers["Range"];
            long from = 0;
            if (range != null && range.StartsWith("bytes="))
                long.TryParse(range.Substring(6).TrimEnd('-'), out from);
            if (from >= data.Length && from > 0)
            {
                Reply(ctx, 416, "text/plain", new byte[0]);
                return;
            }
            if (range != null)
                ctx.Response.Headers["Content-Range"] = string.Format("bytes {0}-{1}/{2}", from, data.Length - 1, data.Length);
            Reply(ctx, range != null ? 206 : 200, "application/octet-stream", data.Skip((int)from).ToArray());
        }

        private static byte[] BlankImage()
        {
            using (var bitmap = new Bitmap(32, 32))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        private static void ReplyJson(HttpListenerContext ctx, object answer) => Reply(ctx, 200, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer)));

        private static void Reply(HttpListenerContext ctx, int status, string contentType, byte[] data)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.KeepAlive = false;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }
    }
}
