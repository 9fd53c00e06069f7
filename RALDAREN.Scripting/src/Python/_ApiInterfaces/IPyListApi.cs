/*
 * Declares list calls after the Python C API, with sizes and positions as plain int. In that API,
 * PyList_GetItem returns a borrowed reference while PyList_SetItem takes over the reference it is
 * given, and the int-returning mutators give -1 on failure.
 */
using System;

namespace RALDAREN.Scripting.Python._ApiInterfaces
{
    internal interface IPyListApi
    {
        System.IntPtr PyList_New(int len);

        int PyList_Size(System.IntPtr list);

        System.IntPtr PyList_GetItem(System.IntPtr list, int pos);

        int PyList_SetItem(System.IntPtr list, int pos, System.IntPtr o);

        System.IntPtr PyList_GetSlice(System.IntPtr list, int low, int high);

        int PyList_SetSlice(System.IntPtr list, int low, int high, System.IntPtr itemlist);

        int PyList_Insert(System.IntPtr list, int index, System.IntPtr item);

        int PyList_Append(System.IntPtr list, System.IntPtr item);

        int PyList_Sort(System.IntPtr list);

        int PyList_Reverse(System.IntPtr list);

        System.IntPtr PyList_AsTuple(System.IntPtr list);
    }
}
