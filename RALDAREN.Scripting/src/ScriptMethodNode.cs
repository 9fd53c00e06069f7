/*
 * Binds one reflected method into the node tree. Construction builds one parameter node per
 * argument plus a return node. RunXmlCommand converts the arg elements into typed values, invokes
 * the method on its declaring object and writes the result back as XML, while ToXmlNode describes
 * the signature. Errors leave RunXmlCommand as ScriptException, each carrying a code for its kind
 * of failure.
 */
using System;
using System.Reflection;
using System.Xml;

namespace RALDAREN.Scripting
{
    public class ScriptMethodNode : ScriptNodeBase
    {
        private string _name;
        private string _description;

        private MethodInfo _item;
        private object _dec_object;
        private ScriptNodeList _params;
        private ScriptNodeBase _ret_val;

        internal ScriptMethodNode(ScriptConfig owner, MethodInfo item, object dec_object, string name, string description)
          : base(owner, ScriptNodeType.Method)
        {
            ParameterInfo[] param_array = item.GetParameters();
            _params = new ScriptNodeList();
            if (param_array != null)
            {
                // Parameter nodes keep the reflected order and names with an empty description.
                // RunXmlCommand depends on this order when it pairs arg elements by position.
                for (int i = 0; i < param_array.Length; i++)
                { _params.Add(new ScriptParameterNode(OwnerConfig, ScriptTypes.GetScriptType(param_array[i].ParameterType), param_array[i].Name, "")); }
            }

            // A return node is built even for void methods; its ParameterType later decides
            // whether a retval element is written.
            _ret_val = new ScriptParameterNode(OwnerConfig, ScriptTypes.GetScriptType(item.ReturnType), "", "", true);

            _item = item;
            _name = name;
            _description = description;
            _dec_object = dec_object;
        }

        // Properties
        public override string Name { get { return _name; } }
        public override string Description { get { return _description; } }
        public MethodInfo Item { get { return _item; } }
        public ScriptNodeList Parameters { get { return _params; } }
        public ScriptNodeBase ReturnValue { get { return _ret_val; } }

        protected internal override XmlNode RunXmlCommand(XmlDocument doc, XmlNode command_node)
        {
            try
            {
                // Verify that each node exists and then read the resulting value.
                XmlNodeList param_nodes = (command_node as XmlElement).GetElementsByTagName("arg");
                // Args are matched by position, not by name, so the count must match exactly.
                // GetElementsByTagName also counts arg elements nested at any depth.
                if (param_nodes.Count != _params.Count) { throw new TargetParameterCountException(); }

                object[] arg_array = new Object[_params.Count];
                // The inner text of each arg is converted, through the owner config's
                // TypeConverter, to the type recorded for that parameter.
                for (int i = 0; i < arg_array.Length; i++)
                { arg_array[i] = (_params[i] as ScriptParameterNode).GetValueFromXml(param_nodes[i]); }

                // _dec_object is the object whose methods were scanned, so reflection calls the
                // method on that instance.
                object ret = _item.Invoke(_dec_object, arg_array);

                XmlElement root_ret_node = doc.CreateElement("retvals");

                // A void method gives an empty retvals element; any other method gives one retval
                // child holding the converted result.
                if ((_ret_val as ScriptParameterNode).ParameterType != ScriptParameterType.Void)
                {
                    root_ret_node.AppendChild((_ret_val as ScriptParameterNode).GetXmlFromValue(doc, ret));
                }
                return root_ret_node;
            }
            catch (ScriptException e) { throw e; }
            catch (ArgumentException e) { throw new ScriptException(ScriptExceptionCode.Argument, e); }
            catch (TargetInvocationException e)
            {
                // Reflection wraps whatever the invoked method throws. A ScriptException, found by
                // its full type name, is rethrown unwrapped; anything else is wrapped in a new
                // ScriptException.
                if (e.InnerException.GetType().FullName.Equals("RALDAREN.Scripting.ScriptException"))
                { throw e.InnerException; }
                else { throw new ScriptException(e.InnerException); }
            }
            catch (TargetParameterCountException e) { throw new ScriptException(ScriptExceptionCode.ParameterCount, e); }
            catch (Exception e) { throw new ScriptException(ScriptExceptionCode.Unknown, e.Message, e); }
        }

        public override XmlNode ToXmlNode(XmlDocument doc)
        {
            XmlElement config = doc.CreateElement("method");
            XmlNode args_node = doc.CreateElement("args");
            XmlNode rets_node = doc.CreateElement("retvals");

            config.SetAttribute("name", _name);
            config.SetAttribute("description", _description);

            // Each parameter writes an arg element with name and type, and the return node writes
            // a retval element with only a type.
            foreach (ScriptNodeBase node in _params)
            { args_node.AppendChild(node.ToXmlNode(doc)); }
            rets_node.AppendChild(_ret_val.ToXmlNode(doc));

            config.AppendChild(args_node);
            config.AppendChild(rets_node);

            return config;
        }
    }
}
