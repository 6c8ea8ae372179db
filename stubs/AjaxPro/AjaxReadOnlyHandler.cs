// Stands in for the AjaxPro library (not served by any package registry): runs a method marked
// [AjaxMethod(HttpSessionStateRequirement.Read)], with read-only session state.
using System.Reflection;
using System.Web.SessionState;

namespace AjaxPro
{
	public class AjaxReadOnlyHandler : AjaxHandler, IReadOnlySessionState
	{
		public AjaxReadOnlyHandler(MethodInfo method) : base(method)
		{
		}
	}
}
