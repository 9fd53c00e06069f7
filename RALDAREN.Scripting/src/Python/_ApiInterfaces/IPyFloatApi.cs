/*
 * Declares conversion between a .NET double and a Python float object.
 */
using System;

namespace RALDAREN.Scripting.Python._ApiInterfaces
{
    internal interface IPyFloatApi
    {
        System.IntPtr PyFloat_FromDouble(double v);

        double PyFloat_AsDouble(System.IntPtr pyfloat);
    }
}
