using System;

namespace LPWASInterface
{
	/// <summary>
	/// Values shared by the pages and the master page.
	/// </summary>
	public class LPWASEnumerations
	{
		/// <summary>
		/// Values of ASMaster.Theme (0 reports, 1 view and modify, 2 tools): the selected tab and
		/// the sidebar's menu.
		/// </summary>
		public class DialogMasterPageThemes
		{
			public const int LPThemeWithImages = 0;
		}
	}
}
