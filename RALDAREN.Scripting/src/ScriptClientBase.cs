/*
 * Base for clients that send text commands to a script host. Connect and Disconnect track whether
 * the subclass's link is up, and StringEncoding, ASCII unless changed, is offered to subclasses
 * for their stream text.
 */
using System.Text;

namespace RALDAREN.Scripting
{
    public abstract class ScriptClientBase : IScriptCommandHandler
    {
        System.Text.Encoding _string_encoding;
        bool _is_active;

        protected abstract bool ConnectClient();
        protected abstract bool DisconnectClient();
        public abstract string ProcessCommand(string command);

        protected ScriptClientBase()
        { _string_encoding = System.Text.Encoding.ASCII; _is_active = false; }

        public System.Text.Encoding StringEncoding
        { get { return _string_encoding; } set { _string_encoding = value; } }

        public bool IsActive { get { return _is_active; } }

        public bool Connect()
        {
            // Connecting while already active returns true without calling ConnectClient again. If
            // ConnectClient returns false, the client stays inactive.
            if (!_is_active)
            {
                if (ConnectClient()) { _is_active = true; return true; }
                else { return false; }
            }
            else { return true; }
        }

        public bool Disconnect()
        {
            if (_is_active)
            {
                // Disconnecting an inactive client succeeds at once. If DisconnectClient returns
                // false, the client stays marked active.
                if (DisconnectClient()) { _is_active = false; return true; }
                else { return false; }
            }
            else { return true; }
        }
    }
}
