using System;
using System.ComponentModel;

namespace DortaTor.Common
{
    /// <summary>
    /// Defines a contract for a unique display name, in the context of its containing set, and a more verbose description of an object.
    /// </summary>
    public interface IDisplayInfo
    {
        /// <summary>
        /// Gets the unique name of an object.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Gets the detailed description of an object.
        /// </summary>
        String Description { get; }
    }
}
