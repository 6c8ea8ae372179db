using System;
using System.Collections;

namespace LPWASInterface
{
	/// <summary>
	/// A preset of the additional key form (CreateAdditionalKey.aspx): its name and its fields by
	/// name (Projectname, ModuleID, InstCodeType, InstCode, AdditionalLicences, AdditionalDays,
	/// EndOfEvaluation, OnlineValidationRequired).
	/// </summary>
	public class LPWASKeyDefinition
	{
		private Hashtable htFields = new Hashtable(StringComparer.OrdinalIgnoreCase);

		public string Name = "";

		/// <summary>
		/// the field with this name, null if the definition does not set it
		/// </summary>
		public LPWASKeyDefinitionField this[string fieldName]
		{
			get { return htFields[fieldName] as LPWASKeyDefinitionField; }
			internal set { htFields[fieldName] = value; }
		}
	}
}
