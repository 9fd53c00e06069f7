using System.Xml.Linq;

namespace DortaTor.Common.Xml
{
    /// <summary>
    /// Defines a contract for a component to build a product from xml.
    /// </summary>
    /// <typeparam name="TProduct">The produced product.</typeparam>
    public interface IXProductFactory<TProduct>
    {
        /// <summary>
        /// Creates the product from its xml element.
        /// </summary>
        /// <param name="element">Xml element to create the product from.</param>
        /// <returns>Returns the instance of the product.</returns>
        TProduct CreateProduct(XElement element);
    }
}
