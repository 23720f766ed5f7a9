/*
 * Declares the COM contract of a broker component: one main dual interface with methods to execute
 * a named call, authenticate, launch and encrypt or decrypt text, a group of small property-only
 * interfaces for the data those methods exchange, and a dispatch-only interface for log messages.
 * Dual interfaces let clients bind early through the vtable or late through IDispatch by DispId.
 */
using System;
using System.Runtime.InteropServices;

namespace Rad.RPCBroker
{
    /// <summary>
    /// Every method returns its result through an out parameter rather than a return value, and the
    /// properties are typed as concrete classes rather than the interfaces below.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("732F152E-47FF-455E-9E61-EBF7DB1C1C22")]
    public interface IRPCBrokerCom2
    {
        /// <summary>
        /// COM clients that bind late store these DispIds, and clients that bind early store the
        /// Guid and member order, so renumbering or reordering members breaks compiled callers.
        /// </summary>
        [DispId(1)]
        UserContext UserContext { get; set; }

        [DispId(2)]
        ServerContext ServerContext { get; set; }

        /// <summary>
        /// The call to run is described entirely by rpcContext, which holds a method name and a
        /// parameter array, and the reply comes back as one string.
        /// </summary>
        [DispId(3)]
        void Execute(RPCBrokerContext rpcContext, out string output);

        [DispId(4)]
        void Authenticate(RPCBrokerContext rpcContext, out UserDataContext userData);

        [DispId(5)]
        void Launch(out bool isLogin);

        [DispId(6)]
        LoginContext LoginContext { get; set; }

        [DispId(7)]
        bool UseBroker { get; set; }

        /// <summary>
        /// One method covers both directions, and isEncrypt selects which one runs on text.
        /// </summary>
        [DispId(8)]
        void GetCryptoText(string text, bool isEncrypt, out string output);

        [DispId(9)]
        BrokerConnParam ConnParam { get; set; }
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("A5D78A41-D1B6-4112-9C2D-01E4FDEC5D36")]
    public interface IUserContext
    {
        [DispId(1)]
        String UserName { get; set; }

        [DispId(2)]
        String Password { get; set; }
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("A3C79B2F-E0D3-4A54-9536-3D588A9B2E60")]
    public interface IServerContext
    {
        [DispId(1)]
        String HostName { get; set; }

        [DispId(2)]
        int Port { get; set; }

        [DispId(3)]
        String SiteNumber { get; set; }
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("EDEB8F0F-5C7B-4DD5-93E9-5A36B2BC3D80")]
    public interface IRPCBrokerParamContext
    {
        [DispId(1)]
        Int32 Type { get; set; }

        /// <summary>
        /// Values is an array, so one parameter can carry several strings.
        /// </summary>
        [DispId(2)]
        String[] Values { get; set; }
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("760781F1-B387-49E0-BF11-D2CD52287F1F")]
    public interface IRPCBrokerContext
    {
        [DispId(1)]
        String MethodName { get; set; }

        [DispId(2)]
        RPCBrokerParamContext[] Params { get; set; }
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("5369321E-75FE-47CD-A9C6-313245DC88D5")]
    public interface IUserDataContext
    {
        [DispId(1)]
        string Name { get; set; }

        [DispId(2)]
        string Duz { get; set; }

        [DispId(3)]
        string Division { get; set; }

        /// <summary>
        /// Port is a string here, while IServerContext.Port and the other port numbers in this file
        /// are int.
        /// </summary>
        [DispId(4)]
        string Port { get; set; }

        [DispId(5)]
        string Server { get; set; }

        [DispId(6)]
        bool IsConnected { get; set; }
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("F39452FF-6F42-4680-8CF0-758F6F1B5841")]
    public interface ILoginContext
    {
        [DispId(1)]
        string AccessCode { get; set; }

        [DispId(2)]
        string VerifyCode { get; set; }

        [DispId(3)]
        string HostName { get; set; }

        [DispId(4)]
        int PortNumber { get; set; }

        [DispId(5)]
        string SiteNumber { get; set; }

        [DispId(6)]
        string Division { get; set; }
    }

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("2F0291A8-52E9-4010-9D68-FBAF877B2B81")]
    public interface IBrokerConnParam
    {
        [DispId(1)]
        string Server { get; set; }

        [DispId(2)]
        int PortNumber { get; set; }

        [DispId(3)]
        string SecurityToken { get; set; }

        [DispId(4)]
        string BrokerKeepAliveRPCName { get; set; }

        /// <summary>
        /// The interval is declared as a string, not a number.
        /// </summary>
        [DispId(5)]
        string BrokerKeepAliveInterval { get; set; }
    }

    /// <summary>
    /// This interface is InterfaceIsIDispatch rather than dual, so clients reach Log only through
    /// IDispatch by its DispId.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("D827B24F-6F04-4E95-9DC5-964271520ACE")]
    public interface IRPCBrokerCom2Events
    {
        [DispId(1)]
        void Log(String message);
    }
}
