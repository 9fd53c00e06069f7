/*
 * Base for command handlers. It holds the ScriptConfig and routes
 * IScriptCommandHandler.ProcessCommand to RunCommand, which each derived class implements to turn
 * a command string into a response string.
 */
namespace RALDAREN.Scripting
{
	/// <summary>
	/// Summary description for ScriptManagerBase.
	/// </summary>
	public abstract class ScriptManagerBase : IScriptCommandHandler
	{
		#region Constructors
		protected ScriptManagerBase(ScriptConfig config)	// should be only accessible to derived classes
		{
			_config = config;
		}
		#endregion

		#region Public Members
		public ScriptConfig Config
		{
			get
			{
				return _config;
			}
		}

		public string ProcessCommand(string command)
		{
			return RunCommand(command);
		}

		protected abstract string RunCommand(string command);	// must be overriden by derived classes
		#endregion

		#region Private Members
		private ScriptConfig _config;
		#endregion
	}
}
