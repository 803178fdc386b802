// Stand-in for the album-art web service: a SOAP-over-HTTP server on 127.0.0.1 that answers
// ItemSearch from a folder of covers named "Artist - Album.jpg" and serves them under /covers/.
// It also serves the vendor's update page, /msversion.html, from the file of that name beside
// the catalog.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace AlbumArtService
{
    public class AlbumArtServer : IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Service = "http://webservices.amazon.com/AWSECommerceService/2005-10-05";
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _catalog;
        private readonly string _prefix;

        public AlbumArtServer(int port, string catalog)
        {
            _catalog = catalog;
            _prefix = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(_prefix);
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: AlbumArtService.exe PORT CATALOG_FOLDER");
                Environment.Exit(2);
            }
            using (AlbumArtServer server = new AlbumArtServer(int.Parse(args[0]), args[1]))
            {
                server.Start();
                Console.WriteLine("Album-art service on " + server._prefix + ", catalog " + Path.GetFullPath(args[1]));
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            string path = context.Request.Url.AbsolutePath;
            // Every POST is answered as an ItemSearch, whatever its path or SOAPAction, and only
            // Keywords is read. The access key, SearchIndex and ResponseGroup are ignored here.
            // The public service is different: it offers operations besides ItemSearch and uses
            // SearchIndex to choose the product category searched.
            if (context.Request.HttpMethod == "POST")
            {
                XDocument request = XDocument.Load(context.Request.InputStream);
                XElement keywords = request.Descendants(Service + "Keywords").FirstOrDefault();
                byte[] body = Encoding.UTF8.GetBytes(ItemSearchResponse(keywords == null ? "" : keywords.Value).ToString());
                response.ContentType = "text/xml; charset=utf-8";
                response.OutputStream.Write(body, 0, body.Length);
            }
            else if (path.StartsWith("/covers/"))
            {
                string file = Path.Combine(_catalog, Path.GetFileName(Uri.UnescapeDataString(path.Substring("/covers/".Length))));
                if (!File.Exists(file))
                {
                    response.StatusCode = 404;
                    return;
                }
                byte[] image = File.ReadAllBytes(file);
                response.ContentType = "image/jpeg";
                response.OutputStream.Write(image, 0, image.Length);
            }
            else if (path == "/msversion.html" && File.Exists(VersionPage))
            {
                byte[] page = File.ReadAllBytes(VersionPage);
                response.ContentType = "text/html";
                response.OutputStream.Write(page, 0, page.Length);
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        /// <summary>
        /// The update page, beside the catalog: the newest version's number.
        /// </summary>
        private string VersionPage
        {
            get { return Path.Combine(_catalog, "..", "msversion.html"); }
        }

        /// <summary>
        /// One Item for each cover whose name holds every keyword word, case ignored; no match
        /// gives no Items.
        /// </summary>
        private XDocument ItemSearchResponse(string keywords)
        {
            string[] words = Words(keywords);
            XElement result = new XElement(Service + "ItemSearchResponse");
            XElement[] items = Directory.GetFiles(_catalog, "*.jpg")
                .Where(f => words.Length > 0 && !words.Except(Words(Path.GetFileNameWithoutExtension(f))).Any())
                .Select(f => new XElement(Service + "Item",
                    new XElement(Service + "SmallImage",
                        new XElement(Service + "URL", _prefix + "covers/" + Uri.EscapeDataString(Path.GetFileName(f))))))
                .ToArray();
            if (items.Length > 0)
                result.Add(new XElement(Service + "Items", items));
            return new XDocument(new XElement(Soap + "Envelope", new XElement(Soap + "Body", result)));
        }

        private static string[] Words(string text)
        {
            return text.ToLowerInvariant().Split(new[] { ' ', '-', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
