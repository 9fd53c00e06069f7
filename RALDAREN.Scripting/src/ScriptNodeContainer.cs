using System;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Xml;

namespace RALDAREN.Scripting
{
    public abstract class ScriptNodeContainer : ScriptNodeBase
    {
        ScriptNodeList _objects;
        ScriptNodeList _methods;

        Regex _re_object;
        Regex _re_method;

        // These patterns define valid Objects and Methods in command strings, respectively.
        const string _PATTERN_OBJECT = @"\A\w+[.]{1}";
        const string _PATTERN_METHOD = @"\A\w+\Z";

        protected ScriptNodeContainer(ScriptConfig owner, ScriptNodeType node_type)
          : base(owner, node_type)
        {
            _objects = new ScriptNodeList();
            _methods = new ScriptNodeList();

            _re_object = new Regex(_PATTERN_OBJECT);
            _re_method = new Regex(_PATTERN_METHOD);
        }

        protected ScriptNodeList Objects { get { return _objects; } }
        protected ScriptNodeList Methods { get { return _methods; } }

        protected virtual bool AddMethodsToList(ScriptConfig owner, IScriptable obj)
        {
            // Look for all methods with the ScriptableAttribute and add them to the method list.
            MethodInfo[] method_array = obj.GetType().GetMethods();
            Type script_type = typeof(ScriptableAttribute);

            for (int method_num = 0; method_num < method_array.Length; method_num++)
            {
                if (Attribute.IsDefined(method_array[method_num], script_type))
                {
                    ScriptableAttribute script_attr = (ScriptableAttribute)
                      Attribute.GetCustomAttribute(method_array[method_num], script_type);
                    string name = (script_attr.Name == null) ?
                      method_array[method_num].Name : script_attr.Name;
                    string description = (script_attr.Description == null) ?
                      "" : script_attr.Description;

                    _methods.Add(
                      new ScriptMethodNode(owner, method_array[method_num], obj, name, description)
                    );
                }
            }
            return true;
        }

        protected virtual bool AddObjectToList(ScriptConfig owner, IScriptable obj)
        { _objects.Add(new ScriptObjectNode(owner, obj)); return true; }

        protected virtual bool AddObjectsToList(ScriptConfig owner, IScriptableProvider obj)
        {
            bool is_success = false;
            IScriptable[] local_objects = obj.ScriptItems;

            if (local_objects != null && local_objects.Length > 0)
            {
                is_success = true;
                for (int i = 0; i < local_objects.Length; i++)
                { is_success = is_success && AddObjectToList(owner, local_objects[i]); }
            }

            return is_success;
        }

        public void ClearList() { _methods.Clear(); _objects.Clear(); }

        protected internal override XmlNode RunXmlCommand(XmlDocument doc, XmlNode command_node)
        {
            // Each command will be processed and verified as being valid here by the entire object chain.
            try
            {
                // Check for valid command format.
                XmlAttribute name_attr = (command_node as XmlElement).GetAttributeNode("name");
                if (name_attr == null)
                { throw new ScriptException(ScriptExceptionCode.Format, "Exception: Invalid command format; Command name not specified."); }
                string command_name = name_attr.Value;

                // Command name may be an object or a method, must look ahead in the
                // command string to find which one it is.
                Match match = _re_object.Match(command_name);
                if (match.Success)
                {
                    // Command should be an object...
                    // Verify it is a child.
                    string object_name = match.Value.TrimEnd('.');
                    foreach (ScriptNodeBase script_obj in _objects)
                    {
                        if (object_name.Equals(script_obj.Name))
                        {
                            // Remove the object name before calling the object's RunXmlCommand.
                            name_attr.Value = _re_object.Replace(command_name, "");
                            XmlNode ret = script_obj.RunXmlCommand(doc, command_node);
                            name_attr.Value = command_name;
                            return ret;
                        }
                    }
                    // If we've iterated through all the children and still can't find
                    // the specified object, then it's an invalid command.
                    throw new ScriptException(ScriptExceptionCode.Object, "Exception: Invalid command; Object '" + object_name + "' not found.");
                }
                else
                {
                    match = _re_method.Match(command_name);
                    if (match.Success)
                    {
                        // Command should be a method...
                        // Verify it is a child.
                        XmlNode args_node = command_node["args"];
                        if (args_node == null)
                        { throw new ScriptException(ScriptExceptionCode.Format, "Exception: Invalid command format; Arguments not correctly specified."); }

                        foreach (ScriptNodeBase script_method in _methods)
                        {
                            if (match.Value.Equals(script_method.Name))
                            {
                                return script_method.RunXmlCommand(doc, args_node);
                            }
                        }
                        // If we've iterated through all the children and still can't find
                        // the specified method, then it's an invalid command.
                        throw new ScriptException(ScriptExceptionCode.Method, "Exception: Invalid command; Method '" + match.Value + "' not found.");
                    }
                    else { throw new ScriptException(ScriptExceptionCode.Format, "Exception: Invalid command format; Missing object or method in command name."); }
                }
            }
            catch (ScriptException e) { throw e; }
            catch (System.Exception e) { throw new ScriptException(ScriptExceptionCode.Unknown, e); }
        }

        protected virtual XmlNode WriteListToXmlNode(XmlDocument doc, ScriptNodeType type)
        {
            ScriptNodeList node_list;
            string node_name;

            switch (type)
            {
                case ScriptNodeType.Object:
                    node_list = _objects; node_name = "objects"; break;
                case ScriptNodeType.Method:
                    node_list = _methods; node_name = "methods"; break;
                default: return null;
            }

            XmlElement list_node = doc.CreateElement(node_name);
            foreach (ScriptNodeBase node in node_list)
            { list_node.AppendChild(node.ToXmlNode(doc)); }

            return list_node;
        }
    }
}
