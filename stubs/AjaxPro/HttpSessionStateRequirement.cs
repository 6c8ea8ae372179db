// Stands in for the AjaxPro library (not served by any package registry): the session access an [AjaxMethod] asks for.
namespace AjaxPro
{
	public enum HttpSessionStateRequirement
	{
		ReadWrite,
		Read
	}
}
