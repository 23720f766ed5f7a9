using System;
using System.Runtime.InteropServices;


using Microsoft.Win32;
using System.Runtime.CompilerServices;

namespace App.Interop
{
    /// <summary>
    /// Calls the native library's Initialize, choosing the 32-bit or 64-bit build to match the
    /// process.
    /// </summary>
    internal static class NativeInitializer
    {

        #region Dll Imports

        // x86 (32-bit) 진입점
        [DllImport("DeCryptDll", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "Initialize")]
        private static extern void InitializeX86();

        // x64 (64-bit) 진입점
        [DllImport("DeCryptDll64", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "Initialize")]
        private static extern void InitializeX64();
        #endregion

        /// <summary>
        /// DLL 초기화 - 프로세스 아키텍처에 맞는 DLL의 Initialize 호출
        /// </summary>
        internal static void InitializeForPlatform()
        {
            // 동적으로 적절한 아키텍처 선택
            if (IntPtr.Size == 4)
            {
                // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one.
                CallInitializeX86();  // 32비트 프로세스: DeCryptDll 호출
                return;
            }
            // Any size other than 4 lands here.
            CallInitializeX64();  // 64비트 프로세스: DeCryptDll64 호출
        }
        /// <summary>
        /// Each import sits in its own wrapper, so only the branch taken loads its DLL. A missing
        /// DLL fails there with DllNotFoundException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CallInitializeX86() => InitializeX86();
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CallInitializeX64() => InitializeX64();
    }
}
