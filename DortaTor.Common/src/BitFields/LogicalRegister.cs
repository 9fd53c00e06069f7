/*
 * Subclasses CompositeBitField and adds no members beyond a constructor.
 */
using System.Xml.Serialization;

namespace DortaTor.Common.BitFields
{
    public class LogicalRegister : CompositeBitField 
    {
        #region "constructor"
        /// <summary>
        /// Passes all three arguments unchanged to the base constructor and does no other work.
        /// </summary>
        public LogicalRegister(string name, string description, int length)
            : base(name, description, length)
        { }
        #endregion
    }
}
