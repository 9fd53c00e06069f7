/*
 * Declares conversion between a .NET int and a Python integer object.
 */
using System;

namespace RALDAREN.Scripting.Python._ApiInterfaces
{
    internal interface IPyIntApi
    {
        System.IntPtr PyInt_FromLong(int ival);

        int PyInt_AsLong(System.IntPtr o);
    }
}
