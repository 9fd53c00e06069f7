/*
 * Imports the Windows LoadLibrary function, which loads a native DLL by file name and returns its
 * module handle, or zero on failure.
 */
using System;
using System.Runtime.InteropServices;
namespace RALDAREN.Scripting.Python._ApiInterfaces
{
    internal static class Kernel32
    {
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Auto)]
        public static extern IntPtr LoadLibrary(string lpFileName);
    }
}
