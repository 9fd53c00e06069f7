using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DortaTor.Common.Xml
{
    /// <summary>
    /// Represents a static class for creating instances of XML objects.
    /// </summary>
    public static class XActivator
    {
        /// <summary>
        /// Creates a list of objects of type <typeparamref name="T"/> from child elements of the specified XML element <paramref name="elem"/>
        /// </summary>
        /// <remarks>Each child element is passed as the single argument to the constructor of its object.</remarks>
        /// <typeparam name="T">Base type of created object instances.</typeparam>
        /// <param name="elem">An XML element from which to create instances from child elements.</param>
        /// <returns>A list of objects of type <typeparamref name="T"/>.</returns>
        public static List<T> CreateInstanceList<T>(XElement elem) 
        {
            return( new List<T>(from objElem in elem.Elements()
                                select CreateInstance<T>(objElem, objElem)) );
        }

        /// <summary>
        /// Creates an object of type <typeparamref name="T"/> from a specified XML element <paramref name="elem"/>.
        /// </summary>
        /// <typeparam name="T">Base type of created object instance.</typeparam>
        /// <param name="elem">An XML element from which to create an instance.</param>
        /// <param name="args">Optional arguments passed to the constructor of the object.</param>
        /// <returns>An object of type <typeparamref name="T"/>.</returns>
        public static T CreateInstance<T>(XElement elem, params object[] args) 
        {
            string name = elem.Name.LocalName;
            string assembly = (string)elem.Attribute("Assembly");
            string nspace   = (string)elem.Attribute("Namespace");

            if (null == assembly) 
            {
                throw (new ArgumentNullException(string.Format("Error loading type {0}. \"Assembly\" attribute not defined.", name)));
            }
            else if (null == nspace) 
            {
                throw (new ArgumentNullException(string.Format("Error loading type {0}. \"Namespace\" attribute not defined.", name)));
            }

            Type type = TypeFinder.GetType(assembly, nspace, name);

            if (null != type) 
            {
                return ((T)Activator.CreateInstance(type, args));
            }
            throw(new InvalidOperationException(string.Format( "Error loading type {0}.{1} of assembly {2}. Check element name, and \"Assembly\" and \"Namespace\" attributes.", 
                nspace, name, assembly ) ));
        }
    }
}
