namespace CalreVel.Broker
{
    /// <summary>
    /// One connection over a version of the native broker API (BAPI), as Connection uses it.
    /// </summary>
    public interface IBapi
    {
        string Server { get; }
        int Port { get; }
        string UserName { get; }
        string UserSSN { get; }
        string Division { get; }
        string SiteNumber { get; }
        string SiteName { get; }
        string UserDUZ { get; }
        bool Connected { get; }
        string Error { get; }

        string GetProperty(string name);
        void SetProperty(string name, string value);
        void SetParam(int index, int type, string value);
        void SetMultiParam(int index, int location, string value);
        string CallRpc();
        int Login(string server, int port, string securityToken);
        int Logoff(string server, int port);
        bool ContextCreate(string context);
        bool Free();
    }
}
