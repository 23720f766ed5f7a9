using System;

namespace FtpTransfer
{
	/// <summary>
	/// Lookup of the program's hidden strings. They are not part of this code base, so every
	/// lookup fails with the token it was asked for.
	/// </summary>
	internal static class StringDecryptor
	{
		internal static string LookupString(int token)
		{
			throw new NotSupportedException("Hidden string " + token + " is not available");
		}
	}
}
