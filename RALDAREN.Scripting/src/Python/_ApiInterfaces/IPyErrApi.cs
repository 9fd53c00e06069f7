/*
 * Declares calls that test for, clear and fetch the pending Python error.
 */
using System;

namespace RALDAREN.Scripting.Python._ApiInterfaces
{
    internal interface IPyErrApi
    {
        System.IntPtr PyErr_Occurred();

        void PyErr_Clear();

        void PyErr_Fetch(ref System.IntPtr ptype, ref System.IntPtr pvalue, ref System.IntPtr ptraceback);
    }
}
