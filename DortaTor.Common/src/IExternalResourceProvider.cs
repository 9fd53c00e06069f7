using System;

namespace DortaTor.Common
{
    /// <summary>
    /// Defines a contract for providing external resources.
    /// </summary>
    public interface IExternalResourceProvider
    {
        /// <summary>
        /// Gets an external resource by its type.
        /// </summary>
        /// <param name="resourceType">Type of external resource.</param>
        /// <returns>Return the external resource.</returns>
        IExternalResource GetExternalResource(Type resourceType);
    }
}
