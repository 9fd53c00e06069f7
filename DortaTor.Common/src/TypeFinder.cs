using System;
using System.Reflection;
using System.IO;
using System.Collections.Generic;

namespace DortaTor.Common
{
    /// <summary>
    /// Implements a static class for loading types from assemblies.
    /// </summary>
    public static class TypeFinder
    {
        static TypeFinder() 
        {
            _defaultDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }
        private static string _defaultDirectory;
        public static string DefaultDirectory 
        {
            get { return (_defaultDirectory); }
            set { _defaultDirectory = value; }
        }

        /// <summary>
        /// Returns an array of derived types of a specified assembly and base type.
        /// </summary>
        /// <param name="assembly">An Assembly.</param>
        /// <param name="baseType">A Type.</param>
        /// <returns>An array of derived types of the base type.</returns>
        public static Type[] GetDerivedTypes(Assembly assembly, Type baseType) 
        {
            List<Type> types = new List<Type>();
            Type[] allTypes = assembly.GetTypes();
            
            foreach (Type type in allTypes) 
            {
                if (baseType.IsAssignableFrom(type) && !type.IsAbstract) 
                {
                    types.Add(type);
                }
            }

            return (types.ToArray());
        }

        /// <summary>
        /// Returns a Type from a fully qualified path to a file, and a fully qualified type name.
        /// </summary>
        public static Type GetType(string assemblyFile, string typeName) 
        {
            string previousDirectory = Environment.CurrentDirectory;
            Environment.CurrentDirectory = _defaultDirectory;
            try
            {
                return (Assembly.LoadFrom(assemblyFile).GetType(typeName));
            }
            finally
            {
                Environment.CurrentDirectory = previousDirectory;
            }
        }
        /// <summary>
        /// Returns a Type object from a fully qualified path to a file, a namespace, and a short type name.
        /// </summary>
        public static Type GetType(string assemblyFile, string nameSpace, string shortName) 
        {
            string typeName = nameSpace + "." + shortName;
            return (GetType(assemblyFile, typeName));
        }

    }
}
