/*
 * Root of a tree of scriptable nodes. Objects and ScriptableAttribute methods registered on it
 * become child nodes, and XML commands are routed to them through the container base. ToXmlNode
 * writes the whole tree as a config element holding an objects list and a methods list. Nodes
 * added here receive this config as their owner, which is how parameter nodes reach TypeConverter
 * when converting values.
 */
using System;
using System.Xml;

namespace RALDAREN.Scripting
{
    public class ScriptConfig : ScriptNodeContainer
    {
        private string _name;
        private string _description;
        private string _version;
        private ScriptTypeConverterBase _type_conv;

        public ScriptConfig(string name, string description, string version)
          : base (null, ScriptNodeType.Config)
        {
            _name = name;
            _description = description;
            _version = version;
            // ASCIITypeConverter is the default. Parameter nodes read TypeConverter each time they
            // convert, so replacing it affects later commands.
            _type_conv = new ASCIITypeConverter();
        }

        // Properties
        public override string Name { get { return _name; } }
        public override string Description { get { return _description; } }
        public string Version { get { return _version; } }
        /// <summary>
        /// new re-exposes the protected lists publicly; outside code still cannot change them,
        /// because the list's mutating members are internal.
        /// </summary>
        public new ScriptNodeList Objects { get { return base.Objects; } }
        public new ScriptNodeList Methods { get { return base.Methods; } }
        public ScriptTypeConverterBase TypeConverter
        {
            get { return _type_conv; }
            // Null is ignored, so a converter is always present.
            set { if (value != null) { _type_conv = value; } }
        }

        /// <summary>
        /// Only methods marked ScriptableAttribute on obj's type are added, as direct methods of
        /// the config.
        /// </summary>
        public bool AddMethods(IScriptable obj) { return AddMethodsToList(this, obj); }

        public bool AddObject(IScriptable obj) { return AddObjectToList(this, obj); }

        public bool AddObjects(IScriptableProvider obj) { return AddObjectsToList(this, obj); }

        public void Clear() { ClearList(); }

        protected internal override XmlNode RunXmlCommand(XmlDocument doc, XmlNode command_node)
        { return base.RunXmlCommand(doc, command_node); }

        public override XmlNode ToXmlNode(XmlDocument doc)
        {
            XmlElement config = doc.CreateElement("config");
            // Objects are written before methods, so the objects element comes first under config.
            XmlNode object_node = base.WriteListToXmlNode(doc, ScriptNodeType.Object);
            XmlNode method_node = base.WriteListToXmlNode(doc, ScriptNodeType.Method);

            config.SetAttribute("name", _name);
            config.SetAttribute("version", _version);
            config.SetAttribute("description", _description);
            config.AppendChild(object_node);
            config.AppendChild(method_node);

            return config;
        }
    }
}
