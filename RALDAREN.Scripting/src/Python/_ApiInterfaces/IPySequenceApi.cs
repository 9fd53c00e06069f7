/*
 * Declares generic sequence calls after the Python C API, working on any object that supports the
 * sequence protocol, not only lists. Slices run from i1 up to but not including i2, and List and
 * Tuple copy a sequence into a new list or tuple.
 */
using System;

namespace RALDAREN.Scripting.Python._ApiInterfaces
{
    internal interface IPySequenceApi
    {
        int PySequence_Size(System.IntPtr o);

        System.IntPtr PySequence_GetItem(System.IntPtr o, int i);

        int PySequence_SetItem(System.IntPtr o, int i, System.IntPtr v);

        int PySequence_DelItem(System.IntPtr o, int i);

        int PySequence_Contains(System.IntPtr o, System.IntPtr value);

        int PySequence_Index(System.IntPtr o, System.IntPtr value);

        System.IntPtr PySequence_GetSlice(System.IntPtr o, int i1, int i2);

        int PySequence_SetSlice(System.IntPtr o, int i1, int i2, System.IntPtr v);

        System.IntPtr PySequence_List(System.IntPtr o);

        System.IntPtr PySequence_Tuple(System.IntPtr o);
    }
}
