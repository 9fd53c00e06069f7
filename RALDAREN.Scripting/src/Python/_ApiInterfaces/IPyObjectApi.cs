/*
 * Declares the Python object calls this package makes: attribute test, read, write and delete by
 * handle or by string name, string conversion, callable check, call, type and dir. Each function
 * is named after its CPython C API counterpart, so an implementation can forward it directly to a
 * loaded interpreter. Objects and results pass as raw IntPtr handles.
 */
namespace RALDAREN.Scripting.Python._ApiInterfaces
{
    internal interface IPyObjectApi
    {
        int PyObject_HasAttr(System.IntPtr o, System.IntPtr attr_name);

        int PyObject_HasAttrString(System.IntPtr o, string attr_name);

        System.IntPtr PyObject_GetAttr(System.IntPtr o, System.IntPtr attr_name);

        System.IntPtr PyObject_GetAttrString(System.IntPtr o, string attr_name);

        int PyObject_SetAttr(System.IntPtr o, System.IntPtr attr_name, System.IntPtr v);

        int PyObject_SetAttrString(System.IntPtr o, string attr_name, System.IntPtr v);

        int PyObject_DelAttr(System.IntPtr o, System.IntPtr attr_name);

        int PyObject_DelAttrString(System.IntPtr o, string attr_name);

        System.IntPtr PyObject_Str(System.IntPtr o);

        int PyCallable_Check(System.IntPtr o);

        /// <summary>
        /// In the CPython function of this name, args is a tuple of positional arguments, or null
        /// for a call without arguments.
        /// </summary>
        System.IntPtr PyObject_CallObject(System.IntPtr callable_object,
                                          System.IntPtr args);

        System.IntPtr PyObject_Type(System.IntPtr o);

        System.IntPtr PyObject_Dir(System.IntPtr o);
    }
}
