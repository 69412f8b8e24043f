// Stand-in of the Reader service and its ClientLogin, on 127.0.0.1, for the tests, the example
// and tries on this machine. Every answer is computed from one XML data file and the request:
// accounts with their subscriptions and labels, feeds with their entries,
// and the files under files/ beside the data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.ServiceModel.Syndication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace ReaderServer
{
    /// <summary>
    /// Serves the ClientLogin sign-in and the Reader tag list, subscription list and Atom streams
    /// over HttpListener, handling each request on its own task from the XML data file, which is
    /// loaded once. SignIn maps a new random token to the matching account element. Every later
    /// call must carry that token in a "GoogleLogin auth=" header, and the shared token map is
    /// locked on each use. Streams are built from the account's subscriptions and the data file's
    /// feeds, then filtered, sorted and cut down according to the query.
    /// </summary>
    public sealed class ReaderServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly XElement data;
        private readonly string filesDirectory;
        private readonly Dictionary<string, XElement> accountsByToken = new Dictionary<string, XElement>();

        public string BaseAddress { get; }

        public ReaderServer(int port, string dataFile)
        {
            BaseAddress = "http://127.0.0.1:" + port;
            data = XElement.Load(dataFile);
            filesDirectory = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), "files");
            listener.Prefixes.Add(BaseAddress + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ReaderServer PORT DATAFILE");
                Environment.Exit(2);
            }
            using ReaderServer server = new ReaderServer(int.Parse(args[0]), args[1]);
            Console.WriteLine("Reader stand-in at " + server.BaseAddress);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                (int status, string type, byte[] body) = Answer(context.Request);
                response.StatusCode = status;
                response.ContentType = type;
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                Console.Error.WriteLine(e);
            }
            finally
            {
                response.Close();
            }
        }

        private (int, string, byte[]) Answer(HttpListenerRequest request)
        {
            string path = request.RawUrl.Split('?')[0];
            Dictionary<string, string> query = ParseForm(request.Url.Query.TrimStart('?'));
            if (path == "/accounts/ClientLogin" && request.HttpMethod == "POST")
                return SignIn(ParseForm(new StreamReader(request.InputStream).ReadToEnd()));
            if (path.StartsWith("/files/"))
                return File(Uri.UnescapeDataString(path.Substring(7)));

            // Every other call needs the token of a sign-in.
            string header = request.Headers["Authorization"] ?? "";
            XElement account;
            lock (accountsByToken)
            {
                if (!header.StartsWith("GoogleLogin auth=") || !accountsByToken.TryGetValue(header.Substring(17), out account))
                    return Text(401, "Error=Unauthorized\n");
            }
            if (path == "/reader/api/0/tag/list")
                return Xml(TagList(account));
            if (path == "/reader/api/0/subscription/list")
                return Xml(SubscriptionList(account));
            if (path.StartsWith("/reader/atom/"))
                return Stream(account, path.Substring(13), query);
            return Text(404, "Not found\n");
        }

        /// <summary>
        /// The accountType, service and source fields are ignored here, unlike ClientLogin, which
        /// issues the token for the named service; any matching e-mail and password is accepted.
        /// </summary>
        private (int, string, byte[]) SignIn(Dictionary<string, string> form)
        {
            XElement account = data.Elements("account").FirstOrDefault(o =>
                (string)o.Attribute("email") == form.GetValueOrDefault("Email")
                && (string)o.Attribute("password") == form.GetValueOrDefault("Passwd"));
            if (account == null)
                return Text(403, "Error=BadAuthentication\n");
            string token = RandomToken();
            lock (accountsByToken)
                accountsByToken[token] = account;
            return Text(200, "SID=" + RandomToken() + "\nLSID=" + RandomToken() + "\nAuth=" + token + "\n");
        }

        private (int, string, byte[]) File(string name)
        {
            string file = Path.Combine(filesDirectory, Path.GetFileName(name));
            if (!System.IO.File.Exists(file))
                return Text(404, "Not found\n");
            string type = Path.GetExtension(file).ToLowerInvariant() switch
            {
                ".png" => "image/png",
                ".jpg" => "image/jpeg",
                _ => "application/octet-stream"
            };
            return (200, type, System.IO.File.ReadAllBytes(file));
        }

        private static IEnumerable<string> Labels(XElement subscription)
        {
            return ((string)subscription.Attribute("labels") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        private static XElement Named(string element, string name, params object[] content)
        {
            return new XElement(element, new XAttribute("name", name), content);
        }

        private XElement TagList(XElement account)
        {
            string id = (string)account.Attribute("id");
            IEnumerable<string> labels = account.Elements("subscription").SelectMany(Labels).Distinct();
            IEnumerable<string> tags = labels.Select(l => "user/" + id + "/label/" + l)
                .Concat(new[] { "user/" + id + "/state/com.google/starred", "user/" + id + "/state/com.google/broadcast" });
            return new XElement("object", Named("list", "tags", tags.Select(t => new XElement("object", Named("string", "id", t)))));
        }

        private XElement SubscriptionList(XElement account)
        {
            string id = (string)account.Attribute("id");
            return new XElement("object", Named("list", "subscriptions", account.Elements("subscription").Select(s =>
            {
                string url = (string)s.Attribute("feed");
                return new XElement("object",
                    Named("string", "id", "feed/" + url),
                    Named("string", "title", (string)FeedOf(url)?.Attribute("title") ?? url),
                    Named("list", "categories", Labels(s).Select(l => new XElement("object",
                        Named("string", "id", "user/" + id + "/label/" + l),
                        Named("string", "label", l)))));
            })));
        }

        private XElement FeedOf(string url)
        {
            return data.Elements("feed").FirstOrDefault(f => (string)f.Attribute("url") == url);
        }

        private (int, string, byte[]) Stream(XElement account, string stream, Dictionary<string, string> query)
        {
            IEnumerable<XElement> subscriptions = account.Elements("subscription");
            IEnumerable<XElement> feeds;
            string[] parts = stream.Split('/').Select(Uri.UnescapeDataString).ToArray();
            // Only feeds listed in the data file are served, and an unknown feed URL gives 404,
            // unlike Reader, which fetched any feed URL it was given.
            if (parts[0] == "feed" && parts.Length == 2)
                feeds = data.Elements("feed").Where(f => (string)f.Attribute("url") == parts[1]);
            else if (stream.StartsWith("user/-/label/") && parts.Length == 4)
                feeds = subscriptions.Where(s => Labels(s).Contains(parts[3])).Select(s => FeedOf((string)s.Attribute("feed")));
            else if (stream == "user/-/state/com.google/reading-list")
                feeds = subscriptions.Select(s => FeedOf((string)s.Attribute("feed")));
            else if (stream.StartsWith("pop/topic/top/language/") && parts.Length == 5)
                feeds = data.Elements("feed").Where(f => string.Equals((string)f.Attribute("language"), parts[4], StringComparison.OrdinalIgnoreCase));
            else
                return Text(404, "Not found\n");
            feeds = feeds.Where(f => f != null).ToList();
            if (parts[0] == "feed" && !feeds.Any())
                return Text(404, "Not found\n");

            // n: how many (default 20); ot: published at or after this Unix time; r=o: oldest first.
            int count = query.TryGetValue("n", out string n) ? int.Parse(n) : 20;
            DateTimeOffset since = query.TryGetValue("ot", out string ot) ? DateTimeOffset.FromUnixTimeSeconds(long.Parse(ot)) : DateTimeOffset.MinValue;
            IEnumerable<SyndicationItem> items = feeds.SelectMany(f => f.Elements("entry").Select(e => Item(account, f, e)))
                .Where(i => i.PublishDate >= since);
            items = query.GetValueOrDefault("r") == "o" ? items.OrderBy(i => i.PublishDate) : items.OrderByDescending(i => i.PublishDate);

            SyndicationFeed result = new SyndicationFeed(stream, null, new Uri(BaseAddress + "/reader/atom/" + stream), items.Take(count));
            MemoryStream body = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(body, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                result.SaveAsAtom10(writer);
            return (200, "application/atom+xml", body.ToArray());
        }

        private SyndicationItem Item(XElement account, XElement feed, XElement entry)
        {
            string url = (string)feed.Attribute("url");
            DateTimeOffset published = DateTimeOffset.Parse((string)entry.Attribute("published"));
            SyndicationItem item = new SyndicationItem
            {
                Id = (string)entry.Attribute("id"),
                Title = new TextSyndicationContent((string)entry.Attribute("title")),
                Summary = new TextSyndicationContent(entry.Value.Replace("{base}", BaseAddress), TextSyndicationContentKind.Html),
                PublishDate = published,
                LastUpdatedTime = published,
                SourceFeed = new SyndicationFeed((string)feed.Attribute("title"), null, new Uri(url))
            };
            item.Authors.Add(new SyndicationPerson(null, (string)entry.Attribute("author"), null));
            item.Links.Add(SyndicationLink.CreateAlternateLink(new Uri(url + "#" + item.Id)));
            // A category for each of the account's labels on this feed.
            XElement subscription = account.Elements("subscription").FirstOrDefault(s => (string)s.Attribute("feed") == url);
            if (subscription != null)
                foreach (string label in Labels(subscription))
                    item.Categories.Add(new SyndicationCategory("user/" + (string)account.Attribute("id") + "/label/" + label, null, label));
            return item;
        }

        private static Dictionary<string, string> ParseForm(string form)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string pair in form.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] nameValue = pair.Split('=', 2);
                values[Uri.UnescapeDataString(nameValue[0].Replace('+', ' '))] =
                    nameValue.Length > 1 ? Uri.UnescapeDataString(nameValue[1].Replace('+', ' ')) : "";
            }
            return values;
        }

        private static string RandomToken()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        }

        private static (int, string, byte[]) Text(int status, string text)
        {
            return (status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        private static (int, string, byte[]) Xml(XElement xml)
        {
            return (200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(xml.ToString(SaveOptions.DisableFormatting)));
        }
    }
}
