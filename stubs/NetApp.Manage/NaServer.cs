// Replacement of the NetApp Manageability SDK (not served by any registry), written from its
// callers in NetAppOntapAPI: posts an ONTAPI request (XML over HTTP or HTTPS, basic
// authentication) to the filer's XML servlet and returns the <results> element of the reply.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace NetApp.Manage
{
    public class NaServer
    {
        public enum TRANSPORT_TYPE { HTTP, HTTPS }

        public const string ServletPath = "/servlets/netapp.servlets.admin.XMLrequest_filer";
        private static readonly XNamespace Ns = "http://www.netapp.com/filer/admin";

        public string Host { get; }
        public int Port { get; set; } = 443;
        public TRANSPORT_TYPE TransportType { get; set; } = TRANSPORT_TYPE.HTTPS;
        /// <summary>Timeout of one call in seconds.</summary>
        public int TimeOut { get; set; } = 60;
        private readonly string version;
        private string user, password;

        public NaServer(string host, int majorVersion, int minorVersion)
        {
            Host = host;
            version = majorVersion + "." + minorVersion;
        }

        public void SetAdminUser(string user, string password)
        {
            this.user = user;
            this.password = password;
        }

        public Uri Url => new UriBuilder(TransportType == TRANSPORT_TYPE.HTTPS ? "https" : "http", Host, Port, ServletPath).Uri;

        /// <summary>
        /// Sends one API call. A refused login throws NaAuthException, a reply with status
        /// "failed" NaApiFailedException, any other transport or format fault NaProtocolException,
        /// and a call that outlasts TimeOut a TimeoutException.
        /// </summary>
        public NaElement InvokeElem(NaElement request)
        {
            XDocument body = new XDocument(new XDeclaration("1.0", "UTF-8", null),
                new XElement(Ns + "netapp", new XAttribute("version", version), request.ToXml(Ns)));
            byte[] bytes = Encoding.UTF8.GetBytes(body.Declaration + body.ToString(SaveOptions.DisableFormatting));

            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(Url);
            http.Method = "POST";
            http.ContentType = "text/xml; charset=utf-8";
            http.Timeout = http.ReadWriteTimeout = TimeOut * 1000;
            http.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));

            string reply;
            try
            {
                using (Stream stream = http.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)http.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    reply = reader.ReadToEnd();
                }
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.Timeout)
            {
                throw new TimeoutException(string.Format("No reply from {0} to {1} within {2} s", Host, request.Name, TimeOut), e);
            }
            catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new NaAuthException("Authorization failed for user " + user + " on " + Host, e);
            }
            catch (Exception e) when (e is WebException || e is IOException)
            {
                throw new NaProtocolException(string.Format("{0} on {1}: {2}", request.Name, Host, e.Message), e);
            }

            XElement results;
            try
            {
                results = XDocument.Parse(reply).Root?.Element(Ns + "results") ?? throw new NaProtocolException("Reply without <results> from " + Host);
            }
            catch (XmlException e)
            {
                throw new NaProtocolException("Reply from " + Host + " is not XML: " + e.Message, e);
            }
            if ((string)results.Attribute("status") != "passed")
            {
                throw new NaApiFailedException((string)results.Attribute("reason"), (int?)results.Attribute("errno") ?? 0);
            }
            return NaElement.FromXml(results);
        }
    }
}
