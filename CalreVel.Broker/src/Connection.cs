/*
 * Wraps one broker helper, chosen by a version string at construction, and forwards every property
 * and call to it. Callers connect with Connect and may set a context with Context. Requests then
 * go through Execute, which loads the procedure name and each parameter into the helper, makes the
 * call and wraps the raw reply in a Response. Echo reads the current context and creates one when
 * it is empty. ReleaseBroker returns the helper's Free result.
 */
using System;

namespace CalreVel.Broker
{
    public class Connection
    {
        /// <summary>
        /// Set once in the constructor, and every member below reads through it.
        /// </summary>
        private IBapi Broker { get; }

        public Connection(string bapiVersion, Action<string, int> serverDelegate)
        {
            // Only "47", "65" and "72" pick those helpers. "73", any other string and null all
            // fall to the default Bapi73Helper.
            switch (bapiVersion)
            {
                case "47":
                    this.Broker = new Bapi47Helper(serverDelegate);
                    break;
                case "65":
                    this.Broker = new Bapi65Helper(serverDelegate);
                    break;
                case "72":
                    this.Broker = new Bapi72Helper(serverDelegate);
                    break;
                case "73":
                default:
                    this.Broker = new Bapi73Helper(serverDelegate);
                    break;
            }
        }


        #region Properties
        /// <summary>
        /// These properties keep no state of their own: each read returns the helper's current
        /// value.
        /// </summary>
        public string Server
        {
            get
            {
                return this.Broker.Server;
            }
        }

        public int Port
        {
            get
            {
                return this.Broker.Port;
            }
        }

        public string UserName
        {
            get
            {
                return this.Broker.UserName;
            }
        }

        public string UserSSN
        {
            get
            {
                return this.Broker.UserSSN;
            }
        }

        public string Division
        {
            get
            {
                return this.Broker.Division;
            }
        }

        public string SiteNumber
        {
            get
            {
                return this.Broker.SiteNumber;
            }
        }

        public string SiteName
        {
            get
            {
                return this.Broker.SiteName;
            }
        }

        public string UserDUZ
        {
            get
            {
                return this.Broker.UserDUZ;
            }
        }

        public bool Connected
        {
            get
            {
                return this.Broker.Connected;
            }
        }
        #endregion

        #region Public Methods
        public string GetErrorMessage()
        {
            return this.Broker.Error;
        }

        public string Echo(string brokerKeepAliveRPCName)
        {
            // If no context is set, the given RPC name is used to create one and the property is
            // read again. The second read is returned as it is, empty or not.
            string keepAlive = this.Broker.GetProperty("CURRENTCONTEXT");

            if (String.IsNullOrEmpty(keepAlive))
            {
                this.Context(brokerKeepAliveRPCName);
                keepAlive = this.Broker.GetProperty("CURRENTCONTEXT");
            }

            return keepAlive;
        }

        public Response Execute(Request request)
        {
            // Both clear flags and the procedure name are set before any parameter on every
            // Execute, so each call starts from the same settings.
            this.Broker.SetProperty("CLEARPARAMETERS", "1");
            this.Broker.SetProperty("CLEARRESULTS", "1");
            this.Broker.SetProperty("RemoteProcedure", request.MethodName);

            // Parameters are numbered from 0 in the order the request holds them.
            int index = 0;
            foreach (var item in request.Parameters)
            {
                if (item.Type == ParameterType.List)
                {
                    // A list is sent as an empty value of List type, and its items then go to the
                    // same index at positions 0, 1 and so on. For example, items "a" and "b" at
                    // index 1 give SetMultiParam(1,0,"a") and then SetMultiParam(1,1,"b").
                    this.Broker.SetParam(index, (int)item.Type, "");

                    // Value must be a List<string>: any other type gives null here, and the loop
                    // below then throws.
                    var lst = item.Value as System.Collections.Generic.List<string>;

                    int loc = 0;
                    foreach (string it in lst)
                    {
                        this.Broker.SetMultiParam(index, loc, it);
                        loc++;
                    }
                }
                else
                {
                    // A non-string Value becomes null through the as cast.
                    this.Broker.SetParam(index, (int)item.Type, item.Value as string);
                }
                ++index;
            }

            // The reply comes back as one raw string, and splitting it is left to Response.Split.
            string rawData = this.Broker.CallRpc();
            return new Response()
                               {
                                   RPCName = request.MethodName,
                                   RawData = rawData
                               };
        }

        public int Connect(string server, int port, string securityToken)
        {
            return this.Broker.Login(server, port, securityToken);
        }

        public int Disconnect(string server, int port)
        {
            return this.Broker.Logoff(server, port);
        }

        public void Context(string context)
        {
            this.Broker.ContextCreate(context);
        }

        public bool ReleaseBroker()
        {
            return this.Broker.Free();
        }

        #endregion
    }
}
