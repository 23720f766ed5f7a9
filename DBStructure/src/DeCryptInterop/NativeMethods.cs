/*
 * Runs the native Initialize entry point from whichever library matches the process bitness.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DeCryptInterop;

internal static class NativeMethods
   {
   internal static void InitializeNative ()
      {
      // A 4-byte pointer means a 32-bit process, which uses DeCryptDll; any other size uses
      // DeCryptDll64.
      if (IntPtr.Size==4)
         InitializeWin32();
      else
         InitializeWin64();
      }

   /// <summary>
   /// Each import sits behind its own non-inlined method, so the library that is not chosen is
   /// never called or loaded.
   /// </summary>
   [MethodImpl(MethodImplOptions.NoInlining)]
   private static void InitializeWin32 ()
      {
      _InitializeWin32();
      }

   [MethodImpl(MethodImplOptions.NoInlining)]
   private static void InitializeWin64 ()
      {
      _InitializeWin64();
      }

   [DllImport("DeCryptDll",EntryPoint="Initialize",SetLastError=true,CallingConvention=CallingConvention.Cdecl)]
   private static extern void _InitializeWin32       ();

   [DllImport("DeCryptDll64",EntryPoint="Initialize",SetLastError=true,CallingConvention=CallingConvention.Cdecl)]
   private static extern void _InitializeWin64       ();
   }
