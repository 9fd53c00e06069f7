using System.Collections;
namespace RALDAREN.Scripting.Python
{
    /// <summary>
    /// Provides a mechanism for getting a property as a dictionary. Mainly used for script.
    /// </summary>
    public interface IPyParameterProvider
    {
        /// <summary>
        /// Get the property as a dict. Returns an simple IDictionary. The params_dict
        /// is a simple dictionary.
        /// </summary>
        IDictionary ParamDict { get; }
    }
}
