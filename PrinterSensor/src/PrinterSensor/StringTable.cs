using System;

namespace PrinterSensor
{
    /// <summary>
    /// Lookup of the program's hidden strings. They are not part of this code base, so every
    /// lookup fails with the token it was asked for.
    /// </summary>
    internal static class StringTable
    {
        internal static string ci(int token)
        {
            throw new NotSupportedException("Hidden string " + token + " is not available");
        }
    }
}
