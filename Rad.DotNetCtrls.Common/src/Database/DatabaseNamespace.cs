namespace Rad.DotNetCtrls.Common.Database
{
    /// <summary>
    /// Holds the Rad.DotNetCtrls.Common.Database namespace that QueryResultViewModel (Rad.DotNetCtrls) imports;
    /// no member of it is called.
    /// </summary>
    internal static class DatabaseNamespace
    {
    }
}
