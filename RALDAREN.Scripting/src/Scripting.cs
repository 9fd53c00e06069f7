using System;

namespace RALDAREN.Scripting
{
    #region Scripting Management

    public interface IScriptCommandHandler
    {
        /// <summary>
        /// This function is called to process a scripting command that is
        /// submitted to the application to process.
        /// </summary>
        /// <param name="command">A human readable script command.  Should return a human readable string.</param>
        string ProcessCommand(string command);
    }

    public interface IScriptable
    {
        /// <summary>
        /// Used as a reference to the specific script item (not the class).
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Human readable description of the Script Item's function.
        /// </summary>
        /// <remarks>This description can include information about how to call or 
        /// otherwise interact with the script item.</remarks>
        string Description { get; set; }
    }

    public interface IScriptableProvider
    {
        /// <summary>
        /// Returns the top-level scriptable objects.
        /// </summary>
        IScriptable[] ScriptItems { get; }        
    }

    #endregion

    #region Scripting Types

    public enum ScriptExceptionCode
    {
        None            = 0,
        Unknown		    = 1,
        Inner		    = 2,
        Argument	    = 3,
        ArgumentNull	= 4,
        Format		    = 5,
        InvalidCast	    = 6,
        Method		    = 7,
        Object		    = 8,
        Overflow	    = 9,
        ParameterCount	= 10

    }

    public enum ScriptNodeType
    {
        Config      = 0,    // stuff that tells you about the script
        Method      = 1,    // callable
        Object      = 2,    // creatable
        Parameter   = 3,
        Return      = 4
    }

    public enum ScriptParameterType
    {
        Void        = 0,
        Bool        = 1,
        Byte        = 2,
        Char        = 3,
        Double      = 4,
        Float       = 5,
        Int         = 6,
        Long        = 7,
        Short       = 8,
        UInt        = 9,
        ULong       = 10,
        UShort      = 11,
        String      = 12,
        Custom      = 13,
        Array       = 0x8000
    }
    #endregion
}
