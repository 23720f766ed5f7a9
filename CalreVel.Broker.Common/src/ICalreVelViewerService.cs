/*
 * Is the contract shared by both ends of the pipe: the client proxy, the external wrapper and the
 * hosted service. SessionMode.Required makes every call run on a session channel, and results come
 * back through ref parameters.
 */
using System.ServiceModel;
using CalreVel.Broker.Common.Context;
namespace CalreVel.Broker.Common
{
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface ICalreVelViewerService
    {
        [OperationContract]
        void Connect();
     
        [OperationContract]
        void Shutdown();

        [OperationContract]
        void Login(CalreVelBrokerConnectionParam connectionParam, ref CalreVelLoginContext loginContext);
      
        [OperationContract]
        void GetResponse(CalreVelBrokerReqContext rpcRequest, ref string rpcResponse);
  
        [OperationContract]
        void GetCryptoText(string text, bool isEncrypt, ref string output);
    }
}
