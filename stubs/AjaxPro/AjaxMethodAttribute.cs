// Stands in for the AjaxPro library (not served by any package registry): marks a method that the page's script may call.
using System;

namespace AjaxPro
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class AjaxMethodAttribute : Attribute
	{
		private HttpSessionStateRequirement requireSessionState;

		public AjaxMethodAttribute(HttpSessionStateRequirement requireSessionState)
		{
			this.requireSessionState = requireSessionState;
		}

		public HttpSessionStateRequirement RequireSessionState
		{
			get { return requireSessionState; }
		}
	}
}
