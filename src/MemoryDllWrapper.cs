/*
 * Loads a native library from the folder of a running "lcp" process and exposes its exports as
 * static getters. Initialize scans processes with that name and loads the library from the first
 * one whose main module path can be read. It stores the module handle in pDll, which every getter
 * then uses. Each getter looks up its export by name with GetProcAddress on every call, wraps the
 * pointer in a Cdecl delegate and invokes it, with no caching. Initialize must have returned true
 * before any getter is called, because the getters use pDll as it stands.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace SolidEdgeAddIn
{
    public static class MemoryDllWrapper
    {
        /// <summary>
        /// Module handle shared by all getters. It stays zero until a load succeeds, and once it is
        /// set Initialize skips its search loop.
        /// </summary>
        static IntPtr pDll = IntPtr.Zero;

        /// <summary>
        /// The delegate shapes match the exports: Cdecl with no arguments, returning a 16-bit value
        /// for an axis or a bool for a flag.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate short GetTxFunction();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate short GetTyFunction();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate short GetTzFunction();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate short GetRxFunction();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate short GetRyFunction();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate short GetRzFunction();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool CheckForegroundFunction();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate bool GetBt1Function();

        /// <summary>
        /// LoadLibrary returns zero on failure, and Initialize relies on that to move on to the
        /// next process.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);


        /// <summary>
        /// Returns true when a handle is held, whether it was loaded now or on an earlier call.
        /// Returns false when no matching process yields a loadable library.
        /// </summary>
        public static bool Initialize()
        {
            try
            {
                // Process objects hold OS handles, hence the disposal loop after the search.
                Process[] processes = Process.GetProcessesByName("lcp");
                // The loop stops at the first successful load. For example, with three lcp
                // processes where the first is inaccessible and the second loads, the third is
                // never tried.
                for (int i = 0; i < processes.Length && pDll == IntPtr.Zero; i++)
                {
                    string path;
                    try
                    {
                        path = Path.GetDirectoryName(processes[i].MainModule.FileName);
                    }
                    catch (Win32Exception)
                    {
                        // A process of another user, privilege level or bitness is skipped.
                        continue;
                    }
                    pDll = LoadLibrary(Path.Combine(path, "Lexip.SharedMemory.dll"));
                }
                foreach (Process process in processes)
                {
                    process.Dispose();
                }
                if (pDll == IntPtr.Zero)
                {
                    return false;
                }
                else
                {
                    // Makes one call into the held library before reporting success; its value is
                    // discarded.
                    GetTx();
                    return true;
                }
            }
            catch (DllNotFoundException)
            {
                // A DllNotFoundException is reported as failure instead of propagating. Other
                // exception types still reach the caller.
                return false;
            }
        }

        // Translation getters

        public static short GetTx()
        {
            // Every getter follows this lookup-and-call pattern and differs only in export name
            // and delegate type.
            IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "get_Tx");
            GetTxFunction getTx = (GetTxFunction)Marshal.GetDelegateForFunctionPointer(
                                    pAddressOfFunctionToCall, typeof(GetTxFunction));
            return getTx();
        }

        public static short GetTy()
        {
            IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "get_Ty");
            GetTyFunction getTy = (GetTyFunction)Marshal.GetDelegateForFunctionPointer(
                                    pAddressOfFunctionToCall, typeof(GetTyFunction));
            return getTy();
        }

        public static short GetTz()
        {
            IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "get_Tz");
            GetTzFunction getTz = (GetTzFunction)Marshal.GetDelegateForFunctionPointer(
                                    pAddressOfFunctionToCall, typeof(GetTzFunction));
            return getTz();
        }

        // Rotation getters

        public static short GetRx()
        {
            IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "get_Rx");
            GetRxFunction getRx = (GetRxFunction)Marshal.GetDelegateForFunctionPointer(
                                    pAddressOfFunctionToCall, typeof(GetRxFunction));
            return getRx();
        }

        public static short GetRy()
        {
            IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "get_Ry");
            GetRyFunction getRy = (GetRyFunction)Marshal.GetDelegateForFunctionPointer(
                                    pAddressOfFunctionToCall, typeof(GetRyFunction));
            return getRy();
        }

        public static short GetRz()
        {
            IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "get_Rz");
            GetRzFunction getRz = (GetRzFunction)Marshal.GetDelegateForFunctionPointer(
                                    pAddressOfFunctionToCall, typeof(GetRzFunction));
            return getRz();
        }

        // Foreground management

        public static bool CheckForeground()
        {
            // MyAddIn changes the camera only on ticks where this returns true.
            IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "check_Foreground");
            CheckForegroundFunction checkForeground = (CheckForegroundFunction)Marshal.GetDelegateForFunctionPointer(
                                    pAddressOfFunctionToCall, typeof(CheckForegroundFunction));
            return checkForeground();
        }

        // Button managements

        public static bool GetBt1()
        {
            // Returns the get_Bt1 flag through the same per-call lookup.
            IntPtr pAddressOfFunctionToCall = GetProcAddress(pDll, "get_Bt1");
            GetBt1Function getBouton = (GetBt1Function)Marshal.GetDelegateForFunctionPointer(
                                    pAddressOfFunctionToCall, typeof(GetBt1Function));
            return getBouton();
        }
    }
}
