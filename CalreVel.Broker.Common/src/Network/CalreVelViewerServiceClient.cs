/*
 * Acts as the WCF proxy for the contract, with its endpoint built in code from a named-pipe
 * address rather than read from a config file. Each method passes its arguments to the base
 * class's Channel, which ClientBase opens on first use, and ref values come back from the service.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using CalreVel.Broker.Common.Context;

namespace CalreVel.Broker.Common.Network
{
    public class CalreVelViewerServiceClient : ClientBase<ICalreVelViewerService>, ICalreVelViewerService
    {
        public CalreVelViewerServiceClient(string uri) : base(CreateEndPoint(uri)) { }

        private static ServiceEndpoint CreateEndPoint(string uri)
        {
            // Size and reader limits are raised to their maximum so large replies are not
            // rejected. The send, receive and close timeouts are unlimited, so a call or a Close
            // waits as long as the service takes.
            var binding = new NetNamedPipeBinding
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                SendTimeout = TimeSpan.MaxValue,
                ReceiveTimeout = TimeSpan.MaxValue,
                CloseTimeout = TimeSpan.MaxValue,
                ReaderQuotas = new XmlDictionaryReaderQuotas
                {
                    MaxArrayLength = int.MaxValue,
                    MaxBytesPerRead = int.MaxValue,
                    MaxDepth = int.MaxValue,
                    MaxNameTableCharCount = int.MaxValue,
                    MaxStringContentLength = int.MaxValue,
                }
            };
            // The contract description is taken from the interface type, so the proxy and the
            // hosted service share the same operations.
            return new ServiceEndpoint(
                   ContractDescription.GetContract(typeof(ICalreVelViewerService)),
                   binding,
                   new EndpointAddress(uri));
        }

        public void Connect()
        {
             Channel.Connect();
        }

        
        public void Shutdown()
        {
            Channel.Shutdown();
        }

        public void Login(CalreVelBrokerConnectionParam connectionParam, ref CalreVelLoginContext loginContext)
        {
            Channel.Login(connectionParam, ref loginContext);
        }

        public void GetResponse(CalreVelBrokerReqContext rpcRequest, ref string rpcResponse)
        {
            Channel.GetResponse(rpcRequest, ref rpcResponse);
        }

        public void GetCryptoText(string text, bool isEncrypt, ref string output)
        {
            Channel.GetCryptoText(text, isEncrypt, ref output);
        }
    }
}
