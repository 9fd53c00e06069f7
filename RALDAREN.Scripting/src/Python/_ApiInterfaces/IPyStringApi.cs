/*
 * Declares conversion between a .NET string and a Python string object.
 */
using System;

namespace RALDAREN.Scripting.Python._ApiInterfaces
{
    internal interface IPyStringApi
    {
        System.IntPtr PyString_FromString(string v);

        string PyString_AsString(System.IntPtr str);
    }
}
