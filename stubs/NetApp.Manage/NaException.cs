// Replacement of the NetApp Manageability SDK (not served by any registry): the exceptions
// NaServer throws and the sensors catch.
using System;

namespace NetApp.Manage
{
    public class NaException : Exception
    {
        public NaException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    /// <summary>The filer refused the user and password.</summary>
    public class NaAuthException : NaException
    {
        public NaAuthException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    /// <summary>The filer answered the call with status "failed".</summary>
    public class NaApiFailedException : NaException
    {
        public int Errno { get; }

        public NaApiFailedException(string reason, int errno) : base(reason)
        {
            Errno = errno;
        }
    }

    /// <summary>The call did not reach the filer or its reply was no ONTAPI document.</summary>
    public class NaProtocolException : NaException
    {
        public NaProtocolException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }
}
