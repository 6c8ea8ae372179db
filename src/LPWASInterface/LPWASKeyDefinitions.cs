using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using log4net;

namespace LPWASInterface
{
	/// <summary>
	/// The presets of the additional key form, in the order of their file (pagecontent/AdditionalKeys.xml):
	/// &lt;keydefinitions&gt;&lt;keydefinition name=".."&gt;&lt;field name=".." visible="yes|no"&gt;default&lt;/field&gt;...
	/// </summary>
	public class LPWASKeyDefinitions : ArrayList
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public LPWASKeyDefinitions(string xmlPath, string language)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(xmlPath);
				foreach (XmlElement def in doc.SelectNodes("//keydefinition"))
				{
					LPWASKeyDefinition kd = new LPWASKeyDefinition();
					kd.Name = def.GetAttribute("name");
					foreach (XmlElement field in def.SelectNodes("field"))
					{
						LPWASKeyDefinitionField kdField = new LPWASKeyDefinitionField();
						kdField.DefaultValue = field.InnerText.Trim();
						kdField.Visible = !field.HasAttribute("visible") || PelteLin.NET.SWUtil.isStrYes(field.GetAttribute("visible"));
						kd[field.GetAttribute("name")] = kdField;
					}
					Add(kd);
				}
			}
			catch (Exception ex)
			{
				log.Error("Unable to read the key definitions from " + xmlPath + ": ", ex);
			}
		}

		public new LPWASKeyDefinition this[int index]
		{
			get { return (LPWASKeyDefinition)base[index]; }
		}

		/// <summary>
		/// the definition with this name, null if there is none
		/// </summary>
		public LPWASKeyDefinition this[string name]
		{
			get
			{
				foreach (LPWASKeyDefinition kd in this)
				{
					if (kd.Name == name)
						return kd;
				}
				return null;
			}
		}
	}
}
