/*
 * Declares calls that size and type an array object and copy between it and a .NET Array.
 */
using System;

namespace RALDAREN.Scripting.Python._ApiInterfaces
{
    internal interface IPyArrayApi
    {
        int PyArray_Size(System.IntPtr o);

        int PyArray_GetType(System.IntPtr o);

        System.IntPtr PyArray_FromArray(Array values, int type);

        int PyArray_ToArray(System.IntPtr o, Array values);
    }
}
