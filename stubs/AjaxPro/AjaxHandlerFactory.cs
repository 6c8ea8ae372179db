// Stands in for the AjaxPro library (not served by any package registry): maps ajaxpro/<Type>,<Assembly>.ashx
// (the method named in the X-AjaxPro-Method header) to a handler with the session state the method's
// [AjaxMethod] asks for.
using System;
using System.Reflection;
using System.Web;

namespace AjaxPro
{
	public class AjaxHandlerFactory : IHttpHandlerFactory
	{
		public IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
		{
			string typeName = VirtualPathUtility.GetFileName(context.Request.FilePath);
			typeName = typeName.Substring(0, typeName.Length - VirtualPathUtility.GetExtension(typeName).Length);
			Type type = Type.GetType(typeName, false, true);
			string methodName = context.Request.Headers["X-AjaxPro-Method"];
			if (type == null || methodName == null)
				throw new HttpException(404, "No AjaxPro type or method: " + typeName);

			MethodInfo method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
			AjaxMethodAttribute attribute = method == null ? null
				: (AjaxMethodAttribute)Attribute.GetCustomAttribute(method, typeof(AjaxMethodAttribute));
			if (attribute == null)
				throw new HttpException(404, "No AjaxPro method: " + typeName + "." + methodName);

			if (attribute.RequireSessionState == HttpSessionStateRequirement.Read)
				return new AjaxReadOnlyHandler(method);
			return new AjaxHandler(method);
		}

		public void ReleaseHandler(IHttpHandler handler)
		{
		}
	}
}
