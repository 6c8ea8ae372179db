using System;
using System.Collections;

namespace LPWASInterface
{
	/// <summary>
	/// The entries of one menu (tools, view and modify, reports), in the order they are shown.
	/// </summary>
	public class LPWASMenuItems : ArrayList
	{
		public LPWASMenuItems()
		{
		}

		public LPWASMenuItem Get(int index)
		{
			return (LPWASMenuItem)this[index];
		}
	}
}
