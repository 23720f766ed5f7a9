// Stand-in of a NetApp filer (a storage device that cannot be had here): a small HTTP server on
// 127.0.0.1 that answers the ONTAPI calls of NetAppOntapAPI from a data file (filer.xml), refuses
// other credentials than the file's, and advances its performance counters on every call.
//   <api name="X">       the children are the results of call X
//   <iter name="X-get-iter"> records; a call's <query> picks those whose leaves match
//   <instance object= uuid= name=><counter name= value= step=/>  perf-object-get-instances
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace NetAppFiler
{
    public class Filer : IDisposable
    {
        private static readonly XNamespace Ns = "http://www.netapp.com/filer/admin";
        private const string ServletPath = "/servlets/netapp.servlets.admin.XMLrequest_filer";
        private readonly XElement data;
        private readonly HttpListener listener = new HttpListener();

        public int Port { get; }

        public Filer(string dataFile, int port = 0)
        {
            data = XElement.Load(dataFile);
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Close();

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    lock (data)
                    {
                        Handle(context);
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != ServletPath)
            {
                response.StatusCode = 404;
                return;
            }
            string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes((string)data.Attribute("user") + ":" + (string)data.Attribute("password")));
            if (context.Request.Headers["Authorization"] != expected)
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"Administrator\"");
                return;
            }
            XElement request;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                request = WithNs(XDocument.Parse(reader.ReadToEnd()).Root.Elements().First(), XNamespace.None);
            }
            XElement results = Answer(request.Name.LocalName, request);
            XDocument reply = new XDocument(new XElement(Ns + "netapp", new XAttribute("version", "1.21"), WithNs(results, Ns)));
            byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString());
            response.ContentType = "text/xml; charset=utf-8";
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private XElement Answer(string api, XElement request)
        {
            XElement stored = data.Elements("api").FirstOrDefault(a => (string)a.Attribute("name") == api);
            if (stored != null)
            {
                return Passed(stored.Elements());
            }
            XElement iter = data.Elements("iter").FirstOrDefault(a => (string)a.Attribute("name") == api);
            if (iter != null)
            {
                XElement template = request.Element("query")?.Elements().FirstOrDefault();
                // Every matching record comes back in one reply: max-records is ignored and no
                // next-tag is sent, whereas ONTAPI's get-iter calls return large results in pages
                // chained by next-tag.
                List<XElement> records = iter.Elements().Where(r => template == null || Matches(template, r)).ToList();
                return Passed(new XElement("attributes-list", records), new XElement("num-records", records.Count));
            }
            if (api == "perf-object-get-instances")
            {
                return PerfInstances(request);
            }
            return Failed(13005, "Unable to find API: " + api);
        }

        private XElement PerfInstances(XElement request)
        {
            string objectName = (string)request.Element("objectname");
            List<string> wanted = request.Element("counters")?.Elements("counter").Select(c => c.Value).ToList();
            XElement instances = new XElement("instances");
            foreach (string uuid in request.Element("instance-uuids").Elements("instance-uuid").Select(u => u.Value))
            {
                XElement instance = data.Elements("instance").FirstOrDefault(i => (string)i.Attribute("object") == objectName && (string)i.Attribute("uuid") == uuid);
                if (instance == null)
                {
                    return Failed(15661, string.Format("Instance {0} of object {1} not found", uuid, objectName));
                }
                IEnumerable<XElement> counters = instance.Elements("counter").Where(c => wanted == null || wanted.Contains((string)c.Attribute("name")));
                instances.Add(new XElement("instance-data",
                    new XElement("name", (string)instance.Attribute("name")),
                    new XElement("uuid", uuid),
                    new XElement("counters", counters.Select(c => new XElement("counter-data", new XElement("name", (string)c.Attribute("name")), new XElement("value", (string)c.Attribute("value")))))));
                // The filer keeps working between calls: every counter grows by its step.
                foreach (XElement counter in instance.Elements("counter"))
                {
                    counter.SetAttributeValue("value", (ulong)counter.Attribute("value") + ((ulong?)counter.Attribute("step") ?? 0));
                }
            }
            return Passed(instances, new XElement("timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
        }

        /// <summary>A record matches when every leaf of the query template holds the same text at the same place.</summary>
        private static bool Matches(XElement template, XElement record)
        {
            if (template.Name != record.Name)
            {
                return false;
            }
            if (!template.HasElements)
            {
                return template.Value == record.Value;
            }
            return template.Elements().All(t => record.Elements(t.Name).Any(r => Matches(t, r)));
        }

        private static XElement Passed(params object[] content) => new XElement("results", new XAttribute("status", "passed"), content);

        private static XElement Failed(int errno, string reason) => new XElement("results", new XAttribute("status", "failed"), new XAttribute("errno", errno), new XAttribute("reason", reason));

        /// <summary>The element and its children with their names in the given namespace.</summary>
        private static XElement WithNs(XElement e, XNamespace ns) => new XElement(ns + e.Name.LocalName, e.Attributes(), e.HasElements ? e.Elements().Select(c => WithNs(c, ns)) : (object)e.Value);
    }

    public static class Program
    {
        /// <summary>NetAppFiler.exe [data file] [port]: serves until it is stopped.</summary>
        public static void Main(string[] args)
        {
            string file = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "filer.xml");
            Filer filer = new Filer(file, args.Length > 1 ? int.Parse(args[1]) : 0);
            Console.WriteLine("NetApp filer stand-in on http://127.0.0.1:{0}/", filer.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
