/*
 * Declares tuple creation, size, item access and slicing; per the C API, SetItem takes over the
 * reference it receives.
 */
using System;

namespace RALDAREN.Scripting.Python._ApiInterfaces
{
    internal interface IPyTupleApi
    {
        System.IntPtr PyTuple_New(int len);

        int PyTuple_Size(System.IntPtr p);

        System.IntPtr PyTuple_GetItem(System.IntPtr p, int pos);

        int PyTuple_SetItem(System.IntPtr p, int pos, System.IntPtr o);

        System.IntPtr PyTuple_GetSlice(System.IntPtr p, int low, int high);
    }
}
