namespace LPWASInterface
{
	/// <summary>
	/// One field of a key definition: the value it starts with and whether its row is shown.
	/// </summary>
	public class LPWASKeyDefinitionField
	{
		public string DefaultValue = "";
		public bool Visible = true;
	}
}
