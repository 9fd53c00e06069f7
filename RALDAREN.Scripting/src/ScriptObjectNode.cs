/*
 * Wraps one IScriptable as a container node. If the object provides script items, each becomes a
 * child object node, and its ScriptableAttribute methods become method nodes. Commands are
 * dispatched through the container base, one dotted name part at a time.
 */
using System;
using System.Xml;

namespace RALDAREN.Scripting
{
    public class ScriptObjectNode : ScriptNodeContainer
    {
        private IScriptable _item;

        internal ScriptObjectNode(ScriptConfig owner, IScriptable item)
          : base(owner, ScriptNodeType.Object)
        {
            // _item must be set before the checks below, since they read its type and script
            // items.
            _item = item;

            // First, check: does the object implement the IScriptableProvider interface?
            if (_item.GetType().GetInterface("IScriptableProvider", false) != null)
            { base.AddObjectsToList(owner, _item as IScriptableProvider); }

            // Children and methods are added with the same owner config, so nested nodes convert
            // values through the same TypeConverter.
            base.AddMethodsToList(owner, _item);
        }

        // Properties
        public override string Name { get { return _item.Name; } }
        public override string Description { get { return _item.Description; } }
        public new ScriptNodeList Objects { get { return base.Objects; } }
        public new ScriptNodeList Methods { get { return base.Methods; } }

        public IScriptable Item { get { return _item; } }

        protected internal override XmlNode RunXmlCommand(XmlDocument doc, XmlNode command_node)
        { return base.RunXmlCommand(doc, command_node); }

        /// <summary>
        /// Same layout as the config element, but named object. Name and description come from the
        /// wrapped item each time this is written.
        /// </summary>
        public override XmlNode ToXmlNode(XmlDocument doc)
        {
            XmlElement config = doc.CreateElement("object");
            XmlNode object_node = base.WriteListToXmlNode(doc, ScriptNodeType.Object);
            XmlNode method_node = base.WriteListToXmlNode(doc, ScriptNodeType.Method);

            config.SetAttribute("name", _item.Name);
            config.SetAttribute("description", _item.Description);
            config.AppendChild(object_node);
            config.AppendChild(method_node);

            return config;
        }
    }
}
