// Stand-in of the passthrough web application that 015's VixClient posts RPCs to (web path,
// UseBroker false). An HTTP server on 127.0.0.1:PORT (0: a free port) taking
// POST /PassthroughWebApp/restservices/passthrough/{site}/{context} with VixClient's XML body
// (<method><methodName/><parameters><parameter>...</parameter></parameters></method>) and Basic
// credentials (access code : verify code; it answers 401 to ask for them). It answers
// <restStringType><value>...</value></restStringType> computed from the RPC and its parameters:
//   WELDANIX USER2       1|DUZ^NAME^SITE^CONTEXT^CLIENT VERSION^^^DIVISION (the user it was given;
//                        the client version is the 2nd ^-piece of the literal)
//   WELDANIX USER DATA   literal KEY^...: a list saves its items under KEY for this user; answers
//                        1|COUNT then the saved items, one a line
//   any other RPC        0^0~Invalid transaction: remote procedure 'NAME' is unknown
//   wrong credentials    0^0~Not a valid ACCESS CODE/VERIFY CODE pair.
// Prints "listening on http://127.0.0.1:PORT/", then one line per request; runs until killed.
// Usage: mono PassthroughWeb.exe -port=8090 -access=AC -verify=VC -duz=DUZ -name=NAME -division=DIV
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

namespace PassthroughWeb
{
    internal static class Program
    {
        private const string PREFIX = "/PassthroughWebApp/restservices/passthrough/";
        private static readonly Dictionary<string, string> Options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, List<string>> UserData = new Dictionary<string, List<string>>();

        private static int Main(string[] args)
        {
            foreach (string arg in args)
            {
                int pos = arg.IndexOf('=');
                if (arg.StartsWith("-") && pos > 0)
                    Options[arg.Substring(1, pos - 1)] = arg.Substring(pos + 1);
            }
            int port;
            if (!int.TryParse(Option("port"), out port) || new[] { "access", "verify", "duz", "name" }.Any(key => Option(key) == ""))
            {
                Console.Error.WriteLine("usage: PassthroughWeb.exe -port=PORT -access=AC -verify=VC -duz=DUZ -name=NAME [-division=DIV]   (port 0: a free port)");
                return 2;
            }
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            var listener = new HttpListener { AuthenticationSchemes = AuthenticationSchemes.Basic, Realm = "passthrough" };
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("listening on http://127.0.0.1:{0}/", port);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                    context.Response.StatusCode = 400;
                }
                context.Response.Close();
            }
        }

        private static string Option(string key)
        {
            string value;
            return Options.TryGetValue(key, out value) ? value : "";
        }

        private static void Handle(HttpListenerContext context)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            string[] route = path.StartsWith(PREFIX) ? path.Substring(PREFIX.Length).Split('/') : new string[0];
            if (context.Request.HttpMethod != "POST" || route.Length != 2)
            {
                context.Response.StatusCode = 404;
                return;
            }
            XElement method = XDocument.Load(context.Request.InputStream).Root;
            string rpc = (string)method.Element("methodName");
            string literal = null;
            List<string> list = null;
            foreach (XElement parameter in method.Elements("parameters").Elements("parameter"))
            {
                if ((string)parameter.Element("parameterType") == "list")
                    list = parameter.Descendants("multiple").Select(item => (string)item.Element("value")).ToList();
                else
                    literal = (string)parameter.Element("value");
            }

            var identity = (HttpListenerBasicIdentity)context.User.Identity;
            string value = Answer(identity.Name, identity.Password, route[0], route[1], rpc, literal, list);
            Console.WriteLine("{0} site {1} context {2}: {3} -> {4}", identity.Name, route[0], route[1], rpc, value.Replace("\n", "\\n"));

            byte[] body = Encoding.UTF8.GetBytes(new XElement("restStringType", new XElement("value", value)).ToString());
            context.Response.ContentType = "application/xml";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        private static string Answer(string access, string verify, string site, string rpcContext, string rpc, string literal, List<string> list)
        {
            if (access != Option("access") || verify != Option("verify"))
                return "0^0~Not a valid ACCESS CODE/VERIFY CODE pair.";

            string[] pieces = (literal ?? "").Split('^');
            switch (rpc)
            {
                case "WELDANIX USER2":
                    return "1|" + string.Join("^", Option("duz"), Option("name"), site, rpcContext,
                        pieces.Length > 1 ? pieces[1] : "", "", "", Option("division"));

                case "WELDANIX USER DATA":
                    string key = access + "^" + pieces[0];
                    if (list != null)
                        UserData[key] = list;
                    List<string> items;
                    if (!UserData.TryGetValue(key, out items))
                        items = new List<string>();
                    return "1|" + string.Join("\n", new[] { items.Count.ToString() }.Concat(items));

                default:
                    return string.Format("0^0~Invalid transaction: remote procedure '{0}' is unknown", rpc);
            }
        }
    }
}
