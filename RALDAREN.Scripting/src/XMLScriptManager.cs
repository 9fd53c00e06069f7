/*
 * Answers text commands with an XML response string. Commands starting with "ID?" or "CONFIG?" get
 * built-in answers from Config. Anything else must be an XML document whose root element is
 * <command>, and Config.RunXmlCommand executes it. Every outcome, failures included, yields
 * <response> holding a results element followed by <status>, whose code attribute is "0" on
 * success.
 */
using System;
using System.Xml;

namespace RALDAREN.Scripting
{
	/// <summary>
	/// Summary description for XMLScriptManager.
	/// </summary>
	public class XMLScriptManager : ScriptManagerBase
	{
		#region Public Interface
		public XMLScriptManager(ScriptConfig config): base(config)
		{
		}

		public XMLScriptManager(string name, string description, string version): base(new ScriptConfig(name, description, version))
		{
		}
		#endregion

		#region Private Members
		protected override string RunCommand(string command)
		{
			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, LoadXml does not fetch external DTDs or entities named in the
			// command text.
			xmlDoc.XmlResolver = null;
			XmlElement xmlCmd, xmlRspns, xmlArgs, xmlStts;
			string cmdName;

			xmlRspns = xmlDoc.CreateElement("response");	// create <response>
			
			xmlStts = xmlDoc.CreateElement("status");		// create <status>

			try
			{
				// A command shorter than three characters makes Substring throw, and the general
				// catch reports it as Unknown. The same happens at the CONFIG? test for commands
				// of three to six characters that do not start with "ID?".
				if(command.Substring(0,3) == "ID?")
				{
					cmdName = "ID?";
					
					xmlArgs = xmlDoc.CreateElement("id");	// create <id>
					xmlArgs.SetAttribute("name", Config.Name);
					xmlArgs.SetAttribute("version", Config.Version);	// create name and version attributes
				}
				else if(command.Substring(0,7) == "CONFIG?")
				{
					cmdName = "CONFIG?";

					xmlArgs = (XmlElement)Config.ToXmlNode(xmlDoc);
				}
				else
				{
					try
					{
						xmlDoc.LoadXml(command);
					}
					catch(XmlException exc)
					{
						throw new ScriptException(ScriptExceptionCode.Format, "Exception: Invalid XML command format.", exc);	// XML couldn't be loaded = xml format error
					}

					// Looks for the document's root-level element named "command"; any other root
					// gives a Format error.
					xmlCmd = xmlDoc["command"];

					if(xmlCmd == null)
						throw new ScriptException(ScriptExceptionCode.Format, "Exception: Invalid command format; Command not found.", null);

					cmdName = xmlCmd.GetAttribute("name");

					// If the returned node is not an XmlElement, the cast throws and the response
					// reports Unknown.
					xmlArgs = (XmlElement)Config.RunXmlCommand(xmlDoc, xmlCmd);
				}

				xmlRspns.SetAttribute("name", cmdName);
				xmlStts.SetAttribute("code", "0");
				xmlStts.SetAttribute("description", "");
			}
			catch (ScriptException exc)
			{
				// Failure responses carry an empty <retvals> and no name attribute on <response>;
				// the status code is the exception's integer Code.
				xmlArgs = xmlDoc.CreateElement("retvals");
				xmlStts.SetAttribute("code", exc.Code.ToString());
				xmlStts.SetAttribute("description", exc.Message);
			}
			catch
			{
				// Any other exception is reported with the Unknown code and its stock text, and
				// its own message is not included.
				xmlArgs = xmlDoc.CreateElement("retvals");
				xmlStts.SetAttribute("code", ((int)(ScriptExceptionCode.Unknown)).ToString());
				xmlStts.SetAttribute("description", ScriptException.GetMessage(ScriptExceptionCode.Unknown));
			}

			// Results come before status in every response, including failures.
			xmlRspns.AppendChild(xmlArgs);		// add <retvals> to <response>
			xmlRspns.AppendChild(xmlStts);		// add status to <response>

			return xmlRspns.OuterXml;
		}
		#endregion
	}
}
