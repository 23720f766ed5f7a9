/*
 * Wraps the native Encrypt and Decrypt exports, which read an ANSI string and write their result
 * into a buffer the caller allocates. Each managed method copies the input to unmanaged memory and
 * allocates an output buffer of 1024 bytes plus the input's byte count. It then calls the export
 * and reads the result back only when the call reports success, freeing both buffers before it
 * returns.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CalreVel.Broker
{
    public class DelphiUtilsHelper
    {
        [DllImport(@"VA_DelphiUtilsEx.dll", EntryPoint = "Encrypt", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Encrypt(IntPtr text, IntPtr output);
        [DllImport(@"VA_DelphiUtilsEx.dll", EntryPoint = "Encrypt", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Encrypt(IntPtr text, char[] value);
        [DllImport(@"VA_DelphiUtilsEx.dll", EntryPoint = "Decrypt", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Decrypt(IntPtr text, IntPtr output);

        /// <summary>
        /// Leaves 1024 bytes of room beyond the input length. For example, "abc" under a
        /// single-byte default code page gives 1024 + 3 = 1027, and null or empty gives 1024.
        /// </summary>
        private static int GetOutputBufferSize(string text)
        {
            int inputBytes = string.IsNullOrEmpty(text) ? 0 : Encoding.Default.GetByteCount(text);
            return 1024 + inputBytes;
        }

        public string Encrypt(string text)
        {
            try
            {
                string output = string.Empty;
                // That's it, that's all that you do to get it to marshal to ANSI
                IntPtr textPtr = Marshal.StringToHGlobalAnsi(text);

                // need to allocate all our buffers ahead of time
                IntPtr outputPtr = Marshal.AllocHGlobal(GetOutputBufferSize(text));
                bool success = Encrypt(textPtr, outputPtr);
                // A failed native call yields an empty string instead of an exception.
                if (outputPtr == IntPtr.Zero || !success)
                {
                    Marshal.FreeHGlobal(textPtr);
                    Marshal.FreeHGlobal(outputPtr);
                    return output;
                }
                // PtrToStringAnsi reads up to the first zero byte, so the native side has to
                // terminate its output within the allocated buffer.
                output = Marshal.PtrToStringAnsi(outputPtr);
                Marshal.FreeHGlobal(textPtr);
                Marshal.FreeHGlobal(outputPtr);
                return output;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public string Decrypt(string text)
        {
            try
            {
                string output = string.Empty;
                // That's it, that's all that you do to get it to marshal to ANSI
                IntPtr textPtr = Marshal.StringToHGlobalAnsi(text);

                // need to allocate all our buffers ahead of time
                IntPtr outputPtr = Marshal.AllocHGlobal(GetOutputBufferSize(text));
                bool success = Decrypt(textPtr, outputPtr);
                // As in Encrypt, a failed call returns an empty string after freeing both buffers.
                if (outputPtr == IntPtr.Zero || !success)
                {
                    Marshal.FreeHGlobal(textPtr);
                    Marshal.FreeHGlobal(outputPtr);
                    return output;
                }
                output = Marshal.PtrToStringAnsi(outputPtr);
                Marshal.FreeHGlobal(textPtr);
                Marshal.FreeHGlobal(outputPtr);
                return output;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
