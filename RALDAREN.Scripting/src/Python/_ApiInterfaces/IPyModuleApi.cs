/*
 * Declares module calls: create one, read its dictionary, name and file name, and add an object or
 * an int or string constant under a given name.
 */
using System;

namespace RALDAREN.Scripting.Python._ApiInterfaces
{
    internal interface IPyModuleApi
    {
        System.IntPtr PyModule_New(System.IntPtr name);

        System.IntPtr PyModule_GetDict(System.IntPtr module);

        string PyModule_GetName(System.IntPtr module);

        string PyModule_GetFilename(System.IntPtr module);

        int PyModule_AddObject(System.IntPtr module, string name, System.IntPtr value);

        int PyModule_AddIntConstant(System.IntPtr module, string name, int value);

        int PyModule_AddStringConstant(System.IntPtr module, string name, string value);
    }
}
