/*
 * Declares building a method object from a function, an instance and a class, and reading its
 * class.
 */
namespace RALDAREN.Scripting.Python._ApiInterfaces
{
    internal interface IPyMethodApi
    {
        System.IntPtr PyMethod_New(System.IntPtr func, System.IntPtr self, System.IntPtr cls);

        System.IntPtr PyMethod_Class(System.IntPtr meth);
    }
}
