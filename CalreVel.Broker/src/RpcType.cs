namespace CalreVel.Broker
{
    /// <summary>
    /// The native calls that write their reply into a buffer; MemoryManager keeps one buffer for each.
    /// </summary>
    public enum RpcType
    {
        RpcbPropGet,
        RpcbUserPropGet,
        RpcbCall
    }
}
