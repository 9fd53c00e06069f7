/*
 * Stand-in for the array helper DLLs adipy24.dll, adipy26.dll and adipyarray26.dll, doing their
 * work with NumPy's C API (Debian's python3-numpy). Type codes are those of PyArray's NPY_TYPES as
 * the Windows host had them, where a C long is 32 bits: NPY_LONG carries a C# int, and a C# char
 * travels as a one-character unicode element (NPY_CHAR).
 */
#define PY_SSIZE_T_CLEAN
#include <Python.h>
#define NPY_NO_DEPRECATED_API NPY_1_7_API_VERSION
#include <numpy/arrayobject.h>
#include <stdio.h>
#include <string.h>

/* NPY_TYPES numbers of the Windows host. */
enum HostType
{
    HOST_BOOL = 0, HOST_BYTE, HOST_UBYTE, HOST_SHORT, HOST_USHORT, HOST_INT, HOST_UINT,
    HOST_LONG, HOST_ULONG, HOST_LONGLONG, HOST_ULONGLONG, HOST_FLOAT, HOST_DOUBLE,
    HOST_NOTYPE = 22, HOST_CHAR = 23
};

/* The NumPy type that holds a host type here, or -1. */
static int _ToNumPyType(int host_type)
{
    switch (host_type)
    {
        case HOST_BYTE: return NPY_INT8;
        case HOST_UBYTE: return NPY_UINT8;
        case HOST_SHORT: return NPY_INT16;
        case HOST_USHORT: return NPY_UINT16;
        case HOST_INT: case HOST_LONG: return NPY_INT32;
        case HOST_UINT: case HOST_ULONG: return NPY_UINT32;
        case HOST_LONGLONG: return NPY_INT64;
        case HOST_ULONGLONG: return NPY_UINT64;
        case HOST_FLOAT: return NPY_FLOAT32;
        case HOST_DOUBLE: return NPY_FLOAT64;
        default: return -1;
    }
}

/* The host type of an array, from its element kind and size. */
static int _ToHostType(PyArrayObject *array)
{
    PyArray_Descr *descr = PyArray_DESCR(array);
    int size = (int)descr->elsize;

    switch (descr->kind)
    {
        case 'b': return HOST_BOOL;
        case 'i': return size == 1 ? HOST_BYTE : size == 2 ? HOST_SHORT : size == 4 ? HOST_LONG : size == 8 ? HOST_LONGLONG : HOST_NOTYPE;
        case 'u': return size == 1 ? HOST_UBYTE : size == 2 ? HOST_USHORT : size == 4 ? HOST_UINT : size == 8 ? HOST_ULONGLONG : HOST_NOTYPE;
        case 'f': return size == 4 ? HOST_FLOAT : size == 8 ? HOST_DOUBLE : HOST_NOTYPE;
        case 'U': return size == 4 ? HOST_CHAR : HOST_NOTYPE;
        default: return HOST_NOTYPE;
    }
}

int RaldarenPyArray_Import(void)
{
    return _import_array();
}

int RaldarenPyArray_Size(PyObject *o)
{
    return PyArray_Check(o) ? (int)PyArray_SIZE((PyArrayObject *)o) : 0;
}

int RaldarenPyArray_GetType(PyObject *o)
{
    return PyArray_Check(o) ? _ToHostType((PyArrayObject *)o) : HOST_NOTYPE;
}

/* A new one-dimensional array holding a copy of length values of the host type. */
PyObject *RaldarenPyArray_FromArray(const void *values, int length, int type)
{
    npy_intp dims[1] = { length };

    if (type == HOST_CHAR)
    {
        PyArray_Descr *descr = PyArray_DescrNewFromType(NPY_UNICODE);
        if (descr == NULL)
        {
            return NULL;
        }
        descr->elsize = sizeof(Py_UCS4);
        PyObject *array = PyArray_NewFromDescr(&PyArray_Type, descr, 1, dims, NULL, NULL, 0, NULL);
        if (array != NULL)
        {
            Py_UCS4 *data = (Py_UCS4 *)PyArray_DATA((PyArrayObject *)array);
            const unsigned short *chars = (const unsigned short *)values;
            for (int i = 0; i < length; i++)
            {
                data[i] = chars[i];
            }
        }
        return array;
    }

    int numpy_type = _ToNumPyType(type);
    if (numpy_type < 0)
    {
        PyErr_Format(PyExc_TypeError, "Array type %d is not supported.", type);
        return NULL;
    }
    PyObject *array = PyArray_SimpleNew(1, dims, numpy_type);
    if (array != NULL)
    {
        memcpy(PyArray_DATA((PyArrayObject *)array), values, (size_t)length * PyArray_ITEMSIZE((PyArrayObject *)array));
    }
    return array;
}

/* Copies up to length elements of an array into values of its host type; 0 on success. */
int RaldarenPyArray_ToArray(PyObject *o, void *values, int length)
{
    int type = RaldarenPyArray_GetType(o);
    PyArray_Descr *descr;

    if (type == HOST_CHAR)
    {
        descr = PyArray_DESCR((PyArrayObject *)o);
        Py_INCREF(descr);
    }
    else if (_ToNumPyType(type) >= 0)
    {
        descr = PyArray_DescrFromType(_ToNumPyType(type));
    }
    else
    {
        PyErr_Format(PyExc_TypeError, "Array type %d is not supported.", type);
        return -1;
    }

    PyArrayObject *array = (PyArrayObject *)PyArray_FromAny(o, descr, 0, 0, NPY_ARRAY_CARRAY_RO, NULL);
    if (array == NULL)
    {
        return -1;
    }
    npy_intp count = PyArray_SIZE(array) < length ? PyArray_SIZE(array) : length;
    if (type == HOST_CHAR)
    {
        const Py_UCS4 *data = (const Py_UCS4 *)PyArray_DATA(array);
        unsigned short *chars = (unsigned short *)values;
        for (npy_intp i = 0; i < count; i++)
        {
            chars[i] = (unsigned short)data[i];
        }
    }
    else
    {
        memcpy(values, PyArray_DATA(array), (size_t)count * PyArray_ITEMSIZE(array));
    }
    Py_DECREF(array);
    return 0;
}

const char *RaldarenPy_GetVersion(void)
{
    static char version[64];
    snprintf(version, sizeof(version), "RaldarenPyArray on NumPy C API 0x%08x", (unsigned int)NPY_API_VERSION);
    return version;
}

/* The Python 2.4 helper (adipy24.dll) named the same calls in capitals. */
int RALDARENPyArray_Import(void) __attribute__((alias("RaldarenPyArray_Import")));
int RALDARENPyArray_Size(PyObject *o) __attribute__((alias("RaldarenPyArray_Size")));
int RALDARENPyArray_GetType(PyObject *o) __attribute__((alias("RaldarenPyArray_GetType")));
PyObject *RALDARENPyArray_FromArray(const void *values, int length, int type) __attribute__((alias("RaldarenPyArray_FromArray")));
int RALDARENPyArray_ToArray(PyObject *o, void *values, int length) __attribute__((alias("RaldarenPyArray_ToArray")));
