/*
 * Holds one stored-procedure parameter read from a Param element, whose name and type attributes
 * are required. The type sets one of three kinds; only constants take their value from the XML,
 * and the others get it through SetParameterValue. A parameter marked SQLIgnore is never added to
 * the command.
 */
using System;
using System.Xml;

namespace briberix
{
	/// <summary>
	/// SP Params holds information about the type of parameter that is
	/// required in order to run the stored procedure

	/// </summary>
	/// 
	[Serializable()]
	public class SPParam
	{
		public string Name;
		public string Value;
		public string Type;
		public bool ConstantType = false;
		public bool SystemType = false;
		public bool CustomType = false;
		public bool SQLIgnore = false;

		public SPParam(XmlNode node)
		{
			Load(node);
		}

		public SPParam()
		{
		}

		public bool Load(XmlNode node)
		{
			Name = node.Attributes["name"].Value;
			Type = node.Attributes["type"].Value;
			if(node.Attributes["SQLIgnore"] != null)
				SQLIgnore = true;

			// Trimmed and lower-cased, so "System" matches; an unknown type sets no flag.
			switch(Type.Trim().ToLower())
			{
				case "custom":
					CustomType = true;
					break;
				case "system":
					SystemType = true;
					break;
				case "constant":
					ConstantType = true;
					Value = node.InnerText;
					break;
			}

			return true;
		}
	}
}
