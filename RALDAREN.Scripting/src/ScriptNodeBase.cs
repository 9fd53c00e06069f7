/*
 * Common base for every node in the script tree. It holds the node's type and the ScriptConfig
 * that owns it, while subclasses provide names, XML command handling and XML output.
 */
using System.Xml;

namespace RALDAREN.Scripting
{
    public abstract class ScriptNodeBase
    {
        private ScriptNodeType _node_type;
        private ScriptConfig _owner;

        public abstract string Name { get; }
        public abstract string Description { get; }

        protected internal abstract XmlNode RunXmlCommand(XmlDocument doc, XmlNode command_node);
        public abstract XmlNode ToXmlNode(XmlDocument doc);

        protected ScriptNodeBase(ScriptConfig owner, ScriptNodeType node_type)
        {
            _node_type = node_type;
            _owner = owner;
        }

        public ScriptNodeType NodeType { get { return _node_type; } }
        public ScriptConfig OwnerConfig { get { return _owner; } }
        /// <summary>
        /// Lets a subclass change its node type after construction.
        /// </summary>
        protected void SetType(ScriptNodeType node_type) { _node_type = node_type; }
    }
}
