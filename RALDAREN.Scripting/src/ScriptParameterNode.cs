/*
 * Describes one method parameter or return value and converts its values between XML text and
 * typed objects through the owner config's TypeConverter. The is_ret_val flag chooses both the
 * node type and the element name, arg or retval.
 */
using System.Xml;

namespace RALDAREN.Scripting
{
    public class ScriptParameterNode : ScriptNodeBase
    {
        string _name;
        string _description;
        ScriptParameterType _type;
        bool _is_ret_val;

        internal ScriptParameterNode(ScriptConfig owner, ScriptParameterType type, string name, string description)
          : base(owner, ScriptNodeType.Parameter)
        { _name = name; _description = description; _type = type; _is_ret_val = false; }

        /// <summary>
        /// Passing is_ret_val true gives a Return node; false behaves like the four-argument
        /// constructor.
        /// </summary>
        internal ScriptParameterNode(ScriptConfig owner, ScriptParameterType type, string name, string description, bool is_ret_val)
          : base(owner, is_ret_val ? ScriptNodeType.Return : ScriptNodeType.Parameter)
        { _name = name; _description = description; _type = type; _is_ret_val = is_ret_val; }

        public override string Name { get { return _name; } }
        public override string Description { get { return _description; } }
        public bool IsRetVal { get { return _is_ret_val; } }
        public ScriptParameterType ParameterType { get { return _type; } }

        protected internal object GetValueFromXml(XmlNode param_node)
        {
            // Only InnerText is read, so any attributes on the arg element are ignored.
            return OwnerConfig.TypeConverter.FromString(param_node.InnerText, _type);
        }

        protected internal XmlNode GetXmlFromValue(XmlDocument doc, object value)
        {
            XmlElement config = doc.CreateElement(_is_ret_val ? "retval" : "arg");
            config.InnerText = OwnerConfig.TypeConverter.ToString(value, _type);
            return config;
        }

        /// <summary>
        /// Parameters are leaves and handle no commands, so null is returned.
        /// </summary>
        protected internal override XmlNode RunXmlCommand(XmlDocument doc, XmlNode command_node)
        { return null; }

        public override XmlNode ToXmlNode(XmlDocument doc)
        {
            XmlElement config = doc.CreateElement(_is_ret_val ? "retval" : "arg");
            // Return nodes are built with an empty name, so only parameters write a name
            // attribute; both write the script name of their type.
            if (!_is_ret_val)
            { config.SetAttribute("name", _name); }
            config.SetAttribute("type", ScriptTypes.GetScriptName(_type));

            return config;
        }
    }
}
