using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace CalreVel.Broker
{
    /// <summary>
    /// Holds the broker connections of one BAPI version; the last one made is Default.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// Where the server entry dialog saves servers, one value name "host,port" each.
        /// </summary>
        private const string SERVERS_KEY = @"SOFTWARE\Calrevel\Broker\Servers";

        private readonly string _bapiVersion;
        private readonly List<Connection> _connections = new List<Connection>();

        public Client(string bapiVersion)
        {
            _bapiVersion = bapiVersion;
        }

        public Connection Default { get; private set; }

        /// <summary>
        /// True when the last Connect had no server to go to: none given and none saved.
        /// </summary>
        public bool IsEmptyBroker { get; private set; }

        /// <summary>
        /// Returns the new connection, connected or not (its error text tells why); null when there
        /// is no server to connect to.
        /// </summary>
        public Connection Connect(string server, int port, string securityToken, Action<string, int> serverDelegate)
        {
            IsEmptyBroker = string.IsNullOrEmpty(server) && !HasSavedServers();
            if (IsEmptyBroker)
                return null;

            var connection = new Connection(_bapiVersion, serverDelegate);
            _connections.Add(connection);
            Default = connection;
            connection.Connect(server, port, securityToken);
            return connection;
        }

        public void DisconnectAll(bool releaseBroker)
        {
            foreach (var connection in _connections)
            {
                if (connection.Connected)
                    connection.Disconnect(connection.Server, connection.Port);
                if (releaseBroker)
                    connection.ReleaseBroker();
            }
            if (releaseBroker)
            {
                _connections.Clear();
                Default = null;
            }
        }

        private static bool HasSavedServers()
        {
            foreach (var hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (var key = hive.OpenSubKey(SERVERS_KEY))
                {
                    if (key != null && key.ValueCount > 0)
                        return true;
                }
            }
            return false;
        }
    }
}
