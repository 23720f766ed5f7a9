/*
 * COM-visible query enums; because QUERY_TXID starts at 1, zero names no transaction kind.
 */
namespace Rad.DotNetCtrls
{
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    public enum QUERY_REQID
    {
        SUCCESS,
        CLOSE = 1
    }

    [ComVisible(true)]
    public enum QUERY_TXID
    {
        GET = 1,
        RUN,
        CLEAR
    }
}
