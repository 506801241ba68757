// Stand-in for the vOKO web services (http://localhost:49207/responser.ashx), the hosts that serve
// their configuration documents (files under www, also when asked as an HTTP proxy) and a
// timestamp server (/tsa). Usage: mono Responser.exe [login heslo] - the Basic credentials that
// paths under /auth/ require (default user/heslo).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Responser
{
    public static class Program
    {
        public const string TsaPath = "/tsa";
        private static string _Login = "user", _Password = "heslo";
        private static readonly string _Www = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "www");

        public static int Main(string[] args)
        {
            if (args.Length >= 2) { _Login = args[0]; _Password = args[1]; }
            TimeStampServer.Init();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://+:49207/");
            listener.Start();
            Console.WriteLine("Responser poslouchá na portu 49207");
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private static void Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            string path = req.Url.AbsolutePath;
            try
            {
                if (path.StartsWith("/auth/", StringComparison.OrdinalIgnoreCase) && !Authorized(req.Headers["Authorization"]))
                {
                    ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"vOKO\"");
                    Answer(ctx, 401, "text/plain", Encoding.UTF8.GetBytes("Přístup vyžaduje přihlášení."));
                }
                else if (req.HttpMethod == "GET" && path == TsaPath)
                {
                    ctx.Response.AddHeader("Allow", "POST");
                    Answer(ctx, 405, "text/plain", Encoding.UTF8.GetBytes("Časové razítko se žádá metodou POST."));
                }
                else if (req.HttpMethod == "GET")
                {
                    string file = Path.Combine(_Www, Uri.UnescapeDataString(path).TrimStart('/'));
                    if (File.Exists(file)) Answer(ctx, 200, file.EndsWith(".xml") ? "text/xml" : "application/octet-stream", File.ReadAllBytes(file));
                    else Answer(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("Soubor nenalezen: " + path));
                }
                else if (req.HttpMethod == "POST" && (req.ContentType ?? "").StartsWith("application/timestamp-query"))
                {
                    byte[] query;
                    using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); query = ms.ToArray(); }
                    Answer(ctx, 200, "application/timestamp-reply", TimeStampServer.Respond(query));
                }
                else if (req.HttpMethod == "POST")
                {
                    string body;
                    using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                    Answer(ctx, 200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(VokoService.Respond(body, req.Headers["SOAPAction"])));
                }
                else Answer(ctx, 405, "text/plain", new byte[0]);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(path + ": " + e);
                try { Answer(ctx, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); } catch { }
            }
        }

        private static bool Authorized(string header)
        {
            if (header == null || !header.StartsWith("Basic ")) return false;
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            return pair == _Login + ":" + _Password;
        }

        /// <summary>Every answer is sized (Content-Length), never chunked.</summary>
        private static void Answer(HttpListenerContext ctx, int status, string contentType, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
    }
}
