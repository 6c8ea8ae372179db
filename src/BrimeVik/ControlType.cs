namespace BrimeVik
{
	/// <summary>
	/// Names of the DataField.ControlType values used by GridViewFrame.
	/// </summary>
	public class ControlType
	{
		public const int HyperLink = DataField.ControlType_Link;
		public const int EmailLink = DataField.ControlType_Email;
		public const int Image = DataField.ControlType_Image;
		public const int ImageJS = DataField.ControlType_ImageJS;
		public const int ImageLink = DataField.ControlType_ImageLink;
		public const int CheckBox = DataField.ControlType_CheckBox;
	}
}
