using System;

namespace DortaTor.Common
{
    /// <summary>
    /// Defines an external resource.
    /// </summary>
    public interface IExternalResource : IDisplayInfo
    {
        /// <summary>
        /// Gets the URI of an external resource.
        /// </summary>
        Uri ResourceUri { get; }
    }
}
