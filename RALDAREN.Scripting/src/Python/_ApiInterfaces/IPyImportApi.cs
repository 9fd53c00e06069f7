/*
 * Declares module import calls after the Python C API: import by string or by name object, reload
 * or add a module, and fetch the loaded-modules dictionary.
 */
using System;

namespace RALDAREN.Scripting.Python._ApiInterfaces
{
    internal interface IPyImportApi
    {
        System.IntPtr PyImport_ImportModule(string name);

        System.IntPtr PyImport_ImportModuleEx(System.IntPtr name, System.IntPtr globals, System.IntPtr locals, System.IntPtr fromlist);

        System.IntPtr PyImport_Import(System.IntPtr name);

        System.IntPtr PyImport_ReloadModule(System.IntPtr m);

        System.IntPtr PyImport_AddModule(System.IntPtr name);

        System.IntPtr PyImport_GetModuleDict();
    }
}
