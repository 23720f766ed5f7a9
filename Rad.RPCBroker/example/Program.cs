using System;
using System.Collections.Generic;
using Rad.RPCBroker;

namespace Rad.RPCBroker.Example
{
    /// <summary>
    /// Does what the COM host program does on the web path: creates RPCBrokerCom2 with UseBroker
    /// false, Launch (the sign-on program gives the credentials and the server), Authenticate with
    /// the user RPC, then Execute of one RPC with a literal and a list, printing each context and reply.
    /// Options: -rpc=NAME -literal=TEXT -list=ITEM,ITEM (default: WELDANIX USER DATA, 13^^63^, CT_TP,TEST1_IP);
    /// -broker sets UseBroker true (the broker path through CalreVel.Broker.Login, Windows only).
    /// Exit code 0 when the user was authenticated, else 1.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var options = new Dictionary<string, string>
            {
                { "rpc", "WELDANIX USER DATA" }, { "literal", "13^^63^" }, { "list", "CT_TP,TEST1_IP" }
            };
            foreach (string arg in args)
            {
                int pos = arg.IndexOf('=');
                if (arg.StartsWith("-") && pos > 0)
                    options[arg.Substring(1, pos - 1)] = arg.Substring(pos + 1);
            }

            var broker = new RPCBrokerCom2 { UseBroker = Array.IndexOf(args, "-broker") >= 0 };
            broker.Log += message => Console.WriteLine("Log: " + message);

            bool isLogin;
            broker.Launch(out isLogin);
            var login = broker.LoginContext;
            Console.WriteLine("Launch: {0}", isLogin);
            if (login != null)
                Console.WriteLine("LoginContext: access {0}, host {1}, port {2}, site {3}, division {4}",
                    login.AccessCode, login.HostName, login.PortNumber, login.SiteNumber, login.Division);
            if (!isLogin)
                return 1;

            broker.UserContext = new UserContext { UserName = login.AccessCode, Password = login.VerifyCode };
            broker.ServerContext = new ServerContext { HostName = login.HostName, Port = login.PortNumber, SiteNumber = login.SiteNumber };

            UserDataContext user;
            broker.Authenticate(Context("WELDANIX USER2", "1343x840,COLOR^1.0.0.0^ Example host", null), out user);
            if (user == null)
                Console.WriteLine("Authenticate: no user");
            else
                Console.WriteLine("UserDataContext: DUZ {0}, name {1}, division {2}, server {3}, port {4}, connected {5}",
                    user.Duz, user.Name, user.Division, user.Server, user.Port, user.IsConnected);

            string output;
            broker.Execute(Context(options["rpc"], options["literal"], options["list"]), out output);
            Console.WriteLine("Execute {0}: {1}", options["rpc"], output);
            return user == null ? 1 : 0;
        }

        private static RPCBrokerContext Context(string methodName, string literal, string list)
        {
            var parameters = new List<RPCBrokerParamContext>();
            if (!string.IsNullOrEmpty(literal))
                parameters.Add(new RPCBrokerParamContext { Type = 0, Values = new[] { literal } });
            if (!string.IsNullOrEmpty(list))
                parameters.Add(new RPCBrokerParamContext { Type = 1, Values = list.Split(',') });
            return new RPCBrokerContext { MethodName = methodName, Params = parameters.ToArray() };
        }
    }
}
