namespace CalreVel.Broker
{
    /// <summary>
    /// Argument kinds; the value is the type code handed to the native broker's SetParam.
    /// </summary>
    public enum ParameterType
    {
        Literal = 0,
        List = 1
    }
}
