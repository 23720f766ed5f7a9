namespace Rad.DotNetCtrls.Common.Database
{
    /// <summary>
    /// Holds the Rad.DotNetCtrls.Common.Database namespace that 022's QueryResultViewModel imports;
    /// no member of it is called.
    /// </summary>
    internal static class DatabaseNamespace
    {
    }
}
