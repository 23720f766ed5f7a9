/*
 * Sends one RPC as an XML POST to an HTTP passthrough service and returns the unwrapped string
 * result. The constructor fixes the request address and network credentials from the server and
 * user contexts, so every call from an instance goes to the same site as the same user.
 * GetResponse builds the XML body from the RPC parameters, writes it, reads and unwraps the XML
 * reply, and logs how long the whole call took. Exceptions go to the caller.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Rad.RPCBroker
{
    public class VixClient
    {
        #region Variables

        private string Url { get; set; }

        private ICredentials Credentials { get; set; }

        private static readonly Logger _Logger = LogManager.GetCurrentClassLogger();

        #endregion Variables

        public VixClient(UserContext userContext, ServerContext serverContext)
        {
            // Host, port and site number are placed into a fixed path template. Null contexts
            // throw here.
            this.Url = string.Format("http://{0}:{1}/PassthroughWebApp/restservices/passthrough/{2}/WELDANIX VISTARAD WINDOWS", serverContext.HostName, serverContext.Port, serverContext.SiteNumber);
            this.Credentials = new NetworkCredential(userContext.UserName, userContext.Password);
        }

        public string GetResponse(RPCBrokerContext rpcContext)
        {
            _Logger.Info("Calculating the execution time of RPC: {0}", rpcContext.MethodName);
            var exeTimer = Stopwatch.StartNew();
            try
            {
                string responseText = null;
                var request = WebRequest.Create(this.Url);

                request.Method = "POST";
                request.ContentType = "application/xml";
                // Each request gets a fresh GUID as its own transaction id header.
                request.Headers.Add("xxx-transaction-id", Guid.NewGuid().ToString());
                if (this.Credentials != null)
                {
                    request.Credentials = this.Credentials;
                }
                // WebRequest.Timeout is in milliseconds. A value of zero or below keeps the
                // WebRequest default.
                if (rpcContext.TimeOut > 0) request.Timeout = rpcContext.TimeOut;

                int multipleValueInc = 0;

                var literalParams = new List<string>();
                var multiParams = new List<string>();

                if (rpcContext.Params != null)
                {
                    if (rpcContext.Params.ToList().Exists(item => item.Type == 0))
                    {
                        // Two entries of the same type make SingleOrDefault throw, and the
                        // exception goes to the caller.
                        literalParams = rpcContext.Params.ToList().SingleOrDefault(item => item.Type == 0).Values.ToList();
                    }

                    if (rpcContext.Params.ToList().Exists(item => item.Type == 1))
                    {
                        multiParams = rpcContext.Params.ToList().SingleOrDefault(item => item.Type == 1).Values.ToList();
                    }
                }
                // Only the first Type 0 value is sent, as a literal at index 0. Type 1 values
                // become one list parameter at index 1, or at index 0 when there is no literal,
                // with each value named by its position from 0. Example: literal "A" and multiples
                // "x", "y" give A at index 0 and a list at index 1 holding 0=x and 1=y. With no
                // values, the parameters element is left out.
                var rpcRequest = new XElement("method",
                        new XElement("methodName", rpcContext.MethodName),
                        literalParams.Count > 0 || multiParams.Count > 0 ?
                            new XElement("parameters",
                                       literalParams.Count == 0 ? null : new XElement("parameter",
                                           new XElement("index", 0),
                                           new XElement("parameterType", "literal"),
                                           new XElement("value", literalParams[0])),
                                           multiParams.Count > 0 ?

                                           new XElement("parameter",
                                               new XElement("index", literalParams.Count > 0 ? 1 : 0),
                                               new XElement("multiples",
                                                    from value in multiParams
                                                    select new XElement("multiple",
                                                        new XElement("name", multipleValueInc++),
                                                        new XElement("value", value))),
                                            new XElement("parameterType", "list")) : null)
                            : null);

                using (var writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Write(rpcRequest);
                }

                using (var response = request.GetResponse())
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        responseText = reader.ReadToEnd();
                        if (!string.IsNullOrEmpty(responseText))
                        {
                            // The result text sits in the value element under the restStringType
                            // root. An empty body is returned unchanged.
                            responseText = XDocument.Parse(responseText).Element("restStringType").Element("value").Value;
                        }
                    }
                }
                // The request and response are traced only when the reply contains the
                // invalid-transaction marker.
                if (_Logger.IsTraceEnabled && responseText.IndexOf("0^0~Invalid transaction") > - 1)
                {
                    _Logger.Trace("MethodName: {0}", rpcContext.MethodName);
                    _Logger.Trace("Input:");
                    _Logger.Trace(rpcRequest.ToString(SaveOptions.DisableFormatting));

                    _Logger.Trace("Response:");
                    _Logger.Trace(responseText);
                }
                return responseText;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on both success and failure. Example: 1.25 seconds logs 00h:00m:01s:250ms.
                // Only the Hours component is printed, so whole days are not shown.
                exeTimer.Stop();
                string timeTaken = string.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms",
                    exeTimer.Elapsed.Hours,
                    exeTimer.Elapsed.Minutes,
                    exeTimer.Elapsed.Seconds,
                    exeTimer.Elapsed.Milliseconds);
                _Logger.Info("Time taken: {0}", timeTaken);
            }
        }

        public bool Authenticate(string accessCode, string verifyCode)
        {
            return true;
        }
    }
}
