/*
 * Tracks whether a script server is running and routes starting and stopping through two abstract
 * hooks that subclasses implement. It also holds the command handler and the text encoding (ASCII
 * by default) that subclasses use. Activate and Deactivate call a hook only when the state would
 * change, and flip the flag only when that hook returns true.
 */
using System.Text;

namespace RALDAREN.Scripting
{
	public abstract class ScriptServerBase
	{
		private IScriptCommandHandler _command_handler;
		private Encoding _string_encoding;
		private bool _is_active;
		
		protected abstract bool ActivateServer();
		protected abstract bool DeactivateServer();
        protected ScriptServerBase(IScriptCommandHandler command_handler)
        {
            _command_handler = command_handler;
            _string_encoding = Encoding.ASCII;
            _is_active = false;
        }

        /// <summary>
        /// Leaves the command handler null, so CommandHandler has to be assigned separately.
        /// </summary>
        protected ScriptServerBase()
        {
            _string_encoding = Encoding.ASCII;
            _is_active = false;
        }

        public IScriptCommandHandler CommandHandler
        {
            get
            {
                return _command_handler;
            }
            set
            {
                _command_handler = value;
            }
        }

		public System.Text.Encoding StringEncoding
		{
			get
			{
				return _string_encoding;
			}
			set
			{
				_string_encoding = value;
			}
		}

		public bool IsActive
		{
			get
			{
				return _is_active;
			}
		}

		/// <summary>
		/// Returns true when already active without calling ActivateServer; a false from the hook
		/// leaves the server inactive, so a later call tries again.
		/// </summary>
		public bool Activate()
		{
			if(!_is_active)
			{
				if(ActivateServer())
				{
					_is_active = true;
					return true;
				}
				return false;
			}
			return true;
		}

		public bool Deactivate()
		{
			if(_is_active)
			{
				if(DeactivateServer())
				{
					_is_active = false;
					return true;
				}
				return false;
			}
			return true;
		}
	}
}
