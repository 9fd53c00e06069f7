/*
 * Declares the dictionary calls that PyDict reaches by casting its PythonInterpreter to this
 * interface, named after the Python C API functions. By that API's convention the int results are
 * -1 on failure, GetItem and GetItemString return borrowed references, and Copy, Items, Keys and
 * Values return new ones.
 */
using System;

namespace RALDAREN.Scripting.Python._ApiInterfaces
{
    internal interface IPyDictApi
    {
        System.IntPtr PyDict_New();

        void PyDict_Clear(System.IntPtr p);

        int PyDict_Contains(System.IntPtr p, System.IntPtr key);

        System.IntPtr PyDict_Copy(System.IntPtr p);

        int PyDict_SetItem(System.IntPtr p, System.IntPtr key, System.IntPtr val);

        int PyDict_SetItemString(System.IntPtr p, string key, System.IntPtr val);

        int PyDict_DelItem(System.IntPtr p, System.IntPtr key);

        int PyDict_DelItemString(System.IntPtr p, string key);

        System.IntPtr PyDict_GetItem(System.IntPtr p, System.IntPtr key);

        System.IntPtr PyDict_GetItemString(System.IntPtr p, string key);

        System.IntPtr PyDict_Items(System.IntPtr p);

        System.IntPtr PyDict_Keys(System.IntPtr p);

        System.IntPtr PyDict_Values(System.IntPtr p);

        int PyDict_Size(System.IntPtr p);
    }
}
