/*
 * Wraps a Python function object so C# can describe and call it. Name, module and docstring are
 * read as attributes and copied into C# strings, and Declaration builds a signature from the
 * function's code object. Every call goes through Invoke(PyTuple), which can switch the process
 * working directory to RunDirectory for the call and returns the result as a tuple. The IList
 * overload flattens each IPyConvertible argument into one argument tuple, then splits the returned
 * tuple back into the supplied return-value holders by their TupleLength.
 */
using System;
using RALDAREN.Scripting.Python._ApiInterfaces;

namespace RALDAREN.Scripting.Python
{
    public class PyMethod : PyObject
    {
        /// <summary>
        /// Empty means calls run in the current working directory.
        /// </summary>
        private string _run_dir = "";

        internal PyMethod(PythonInterpreter interpreter, IntPtr ptr, bool new_ref) :
            base(interpreter, ptr, new_ref) { }

        public string Doc
        {
            get
            {
                // If the attribute is not a PyString, the cast gives null and the property returns
                // an empty string.
                PyString doc = GetAttribute("func_doc") as PyString;
                if (doc != null)
                {
                    string doc_str = doc.ToString();
                    // The wrapper is disposed once its text is copied, so only the C# string
                    // outlives the getter.
                    doc.Dispose();
                    return doc_str;
                }
                else return "";
            }
        }

        public string Name
        {
            get
            {
                PyString name = GetAttribute("func_name") as PyString;
                if (name != null)
                {
                    string name_str = name.ToString();
                    name.Dispose();
                    return name_str;
                }
                else return "";
            }
        }

        public string ModuleName
        {
            get
            {
                PyString module = GetAttribute("__module__") as PyString;
                if (module != null)
                {
                    string module_str = module.ToString();
                    module.Dispose();
                    return module_str;
                }
                else return "";
            }
        }

        /// <summary>
        /// Unlike the string properties, this does not dispose the PyCode it returns; the caller
        /// owns it, as Declaration shows by disposing it.
        /// </summary>
        public PyCode Code { get { return GetAttribute("func_code") as PyCode; } }

        public string Declaration
        {
            get
            {
                PyCode code = Code;
                if (code != null)
                {
                    PyTuple names = code.VarNames;
                    // Only the first ArgCount names are taken. With ArgCount 2 and names starting
                    // a, b, a function f gives "f ( a, b )".
                    int arg_count = code.ArgCount;
                    string[] name_array = new string[arg_count];
                    for (int i = 0; i < arg_count; i++)
                    { name_array[i] = names[i].ToString(); }
                    names.Dispose();
                    code.Dispose();

                    return string.Format("{0} ( {1} )", Name, string.Join(", ", name_array));
                }
                else return "";
                
            }
        }

        public string RunDirectory
        {
            get { return _run_dir; }
            // A null assignment is ignored, so _run_dir is never null and the empty-string test in
            // Invoke holds.
            set { if (value != null) { _run_dir = value; } }
        }

        public void Invoke(System.Collections.IList args, System.Collections.IList retvals)
        {
            // Slot counts are summed first because one holder may span several tuple items.
            // Holders of length 2 and 1 need a 3-item argument tuple and expect exactly 3 results.
            int arg_length = 0, ret_length = 0;
            foreach (IPyConvertible arg in args)
            { arg_length += arg.TupleLength; }
            foreach (IPyConvertible ret_val in retvals)
            { ret_length += ret_val.TupleLength; }

            PyList py_args;
            PyTuple py_args_tuple;
            // When there are no argument slots, an empty tuple is created, and the PyTuple
            // overload turns it into a call with no arguments.
            if (arg_length > 0)
            {
                // Concatenate all the given IList's into 1 huge tuple.
                py_args = Interpreter.CreatePyList();
                int arg_index = 0;
                foreach (IPyConvertible arg in args)
                {
                    PyTuple py_tuple = arg.ToPyTuple(Interpreter);
                    // Assigning to the slice [arg_index, arg_index + TupleLength) splices the
                    // holder's items in at the end. Starting empty, lengths 2 and 1 fill [0,2) and
                    // then [2,3).
                    py_args[arg_index, (arg_index + arg.TupleLength)] = py_tuple;
                    arg_index += arg.TupleLength;
                    // The converted tuple is released after the splice, because the list holds its
                    // own references to the items.
                    py_tuple.Dispose();
                }
                // Convert list into tuple..
                py_args_tuple = py_args.ToTuple();
                py_args.Dispose();
            }
            else { py_args_tuple = Interpreter.CreatePyTuple(0); }

            // Now call the Python method.
            PyTuple ret_tuple = Invoke(py_args_tuple);

            // And then place the results into the supplied retvals.
            if (ret_length == ret_tuple.Count)
            {
                // Results are split by the same slot counts as the arguments. With lengths 2 and
                // 1, the first holder reads slice [0,2) and the second reads [2,3).
                int ret_val_index = 0;
                foreach (IPyConvertible ret_val in retvals)
                {
                    // Go through the list of arguments and process it, one-by-one.
                    PyTuple inner_ret = ret_tuple[ret_val_index, (ret_val_index + ret_val.TupleLength)] as PyTuple;
                    ret_val.FromPyTuple(Interpreter, inner_ret);
                    ret_val_index += ret_val.TupleLength;
                    inner_ret.Dispose();
                }
            }
            else
            {
                // This throws before any holder is filled, and the message gives the expected slot
                // total next to the count Python returned.
                throw new PyException(string.Format("Return value count ({0}) does not match the number of return values ({1})"+
                   " from Python method \"{2}.{3}\".", ret_length, ret_tuple.Count, ModuleName, Name));
            }

            // Both tuples are released only after every holder has read its values from slices of
            // ret_tuple.
            py_args_tuple.Dispose();
            ret_tuple.Dispose();
        }

        public PyTuple Invoke(PyTuple args)
        {
            PyObject obj = null;
            string pwd = null;

            if (_run_dir != "" && System.IO.Directory.Exists(_run_dir))
            {
                pwd = Environment.CurrentDirectory;
                Environment.CurrentDirectory = _run_dir;
            }

            // A null or empty args passes a null argument pointer, which PyObject_CallObject
            // treats as a call with no arguments.
            if (args != null && args.Count > 0)
            {
                obj = Interpreter.ToPyObject((Interpreter as IPyObjectApi).PyObject_CallObject(Ptr, args.Ptr), true);
            }
            else
            {
                obj = Interpreter.ToPyObject((Interpreter as IPyObjectApi).PyObject_CallObject(Ptr, IntPtr.Zero), true);
            }

            // pwd is set only when the directory was switched. The old directory is restored
            // before errors are checked, so a failing call does not leave the process in
            // RunDirectory.
            if (pwd != null)
            {
                Environment.CurrentDirectory = pwd;
            }

            Interpreter.ThrowLastError();

            // If obj is a PyTuple, return it directly: Multiple values returned
            // No object for None (void return type): Return empty PyTuple
            // Else, return PyTuple with single object: Single value returned
            if (obj != null)
            {
                // The test is on the exact type, so an instance of a PyTuple subclass would be
                // wrapped again as a one-item tuple.
                if (obj.GetType().Equals(typeof(PyTuple)))
                { return obj as PyTuple; }
                else { return Interpreter.CreatePyTuple(obj); }
            }
            else { return Interpreter.CreatePyTuple(0); }
        }

        public PyTuple Invoke()
        {
            // Passing null takes the no-argument path in Invoke(PyTuple).
            return Invoke(null);
        }

        public override string ToString()
        {
            // Returns the bare function name; Declaration adds the parameters.
            return Name;
        }
    }
}
