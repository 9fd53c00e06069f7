/*
 * Stand-in for the interpreter DLLs python24.dll, python26.dll and adithon26.dll (Python 2.4,
 * Python 2.6 and ADIthon 2.6), which do not exist on Linux. It is linked to Debian's libpython3.11,
 * so every API name that Python 3 still exports is served by Python itself; this file supplies only
 * what the RALDAREN.Scripting wrappers call that Python 3 lacks or changed. All three builds are the
 * one Python 3.11 runtime of the process.
 */
#define PY_SSIZE_T_CLEAN
/* Python 3 declares Py_SetPythonHome with a wide string; this file defines the Python 2 form. */
#define Py_SetPythonHome Py_SetPythonHome_Python3
#include <Python.h>
#undef Py_SetPythonHome
#include <dlfcn.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

/*
 * Extension modules (NumPy's among them) look for the runtime's symbols in the global scope, while
 * Mono loads this library, and libpython with it, locally: make libpython global.
 */
__attribute__((constructor)) static void promote_runtime(void)
{
    dlopen("libpython3.11.so.1.0", RTLD_NOW | RTLD_GLOBAL | RTLD_NOLOAD);
}

/* Python 2 ints were C longs, 32 bits on the Windows host; Python 3 keeps them as PyLong. */
PyObject *PyInt_FromLong(int ival)
{
    return PyLong_FromLong(ival);
}

int PyInt_AsLong(PyObject *o)
{
    return (int)PyLong_AsLong(o);
}

/* Python 2 strings were char strings; here they are str objects read and written as UTF-8. */
PyObject *PyString_FromString(const char *v)
{
    return PyUnicode_FromString(v);
}

const char *PyString_AsString(PyObject *o)
{
    if (PyBytes_Check(o))
    {
        return PyBytes_AsString(o);
    }
    return PyUnicode_AsUTF8(o);
}

/*
 * Python 2 took the home folder as a char string. The folder of a Windows build holds no Python 3
 * standard library, so the runtime keeps its own home.
 */
void Py_SetPythonHome(const char *home)
{
    (void)home;
}

/*
 * The wrappers also release objects on the host's finalizer thread, which Python 2 let pass but
 * Python 3 does not: a release there while another thread runs Python brings the process down. A
 * release from any thread but the one that last asked for str() waits in a list, which that
 * thread empties on its next str().
 */
static pthread_t _python_thread;
static pthread_mutex_t _pending_lock = PTHREAD_MUTEX_INITIALIZER;
static PyObject **_pending;
static size_t _pending_count, _pending_size;

void Py_DecRef(PyObject *o)
{
    if (pthread_equal(pthread_self(), _python_thread))
    {
        Py_XDECREF(o);
    }
    else if (o != NULL)
    {
        pthread_mutex_lock(&_pending_lock);
        if (_pending_count == _pending_size)
        {
            _pending_size = _pending_size * 2 + 64;
            _pending = realloc(_pending, _pending_size * sizeof(PyObject *));
        }
        _pending[_pending_count++] = o;
        pthread_mutex_unlock(&_pending_lock);
    }
}

static void _ReleasePending(void)
{
    _python_thread = pthread_self();
    pthread_mutex_lock(&_pending_lock);
    PyObject **pending = _pending;
    size_t count = _pending_count;
    _pending = NULL;
    _pending_count = _pending_size = 0;
    pthread_mutex_unlock(&_pending_lock);
    for (size_t i = 0; i < count; i++)
    {
        Py_DECREF(pending[i]);
    }
    free(pending);
}

/* str() of a built-in type reads "<type 'name'>" as in Python 2; the wrappers dispatch on it. */
PyObject *PyObject_Str(PyObject *o)
{
    _ReleasePending();
    if (PyType_Check(o) && !PyType_HasFeature((PyTypeObject *)o, Py_TPFLAGS_HEAPTYPE))
    {
        return PyUnicode_FromFormat("<type '%s'>", ((PyTypeObject *)o)->tp_name);
    }
    return PyObject_CallFunctionObjArgs((PyObject *)&PyUnicode_Type, o, NULL);
}

/* Python 2 function attributes that Python 3 renamed. */
static PyObject *_AttributeName(PyObject *o, const char *name)
{
    if (PyFunction_Check(o))
    {
        if (strcmp(name, "func_name") == 0)
        {
            name = "__name__";
        }
        else if (strcmp(name, "func_doc") == 0)
        {
            name = "__doc__";
        }
        else if (strcmp(name, "func_code") == 0)
        {
            name = "__code__";
        }
    }
    return PyUnicode_FromString(name);
}

int PyObject_HasAttrString(PyObject *o, const char *name)
{
    PyObject *attr_name = _AttributeName(o, name);
    int has_attr = attr_name != NULL && PyObject_HasAttr(o, attr_name);
    Py_XDECREF(attr_name);
    return has_attr;
}

PyObject *PyObject_GetAttrString(PyObject *o, const char *name)
{
    PyObject *attr_name = _AttributeName(o, name);
    PyObject *value = attr_name != NULL ? PyObject_GetAttr(o, attr_name) : NULL;
    Py_XDECREF(attr_name);
    return value;
}

/*
 * The three builds share the process's one runtime, into which NumPy cannot be loaded a second
 * time after a finalization, so closing a build leaves the runtime running: it ends with the
 * process.
 */
void Py_Finalize(void)
{
}
