// Stands in for the AjaxPro library (not served by any package registry): gives a page a client script
// proxy for each [AjaxMethod] of a type. The script calls them as Namespace.Class.Method(args..., callback[, context]);
// the callback receives { value, error, context }. Without a callback the call waits and returns that object.
using System;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;

namespace AjaxPro
{
	public class Utility
	{
		private const string CoreScript =
			"window.AjaxPro = window.AjaxPro || {};\n" +
			"AjaxPro.invoke = function(url, method, args, callback, context) {\n" +
			"\tvar xhr = new XMLHttpRequest();\n" +
			"\tvar async = typeof callback == 'function';\n" +
			"\txhr.open('POST', url, async);\n" +
			"\txhr.setRequestHeader('Content-Type', 'application/json; charset=utf-8');\n" +
			"\txhr.setRequestHeader('X-AjaxPro-Method', method);\n" +
			"\tvar result = function() {\n" +
			"\t\tvar res;\n" +
			"\t\ttry { res = JSON.parse(xhr.responseText); }\n" +
			"\t\tcatch (e) { res = { value: null, error: { Message: xhr.status + ' ' + xhr.statusText, Type: '' } }; }\n" +
			"\t\tres.context = context;\n" +
			"\t\tres.request = xhr;\n" +
			"\t\treturn res;\n" +
			"\t};\n" +
			"\tif (async) xhr.onreadystatechange = function() { if (xhr.readyState == 4) callback(result()); };\n" +
			"\txhr.send(JSON.stringify(args));\n" +
			"\treturn async ? xhr : result();\n" +
			"};\n";

		public static void RegisterTypeForAjax(Type type)
		{
			RegisterTypeForAjax(type, HttpContext.Current.Handler as Page);
		}

		public static void RegisterTypeForAjax(Type type, Page page)
		{
			JavaScriptSerializer serializer = new JavaScriptSerializer();
			string url = VirtualPathUtility.ToAbsolute("~/ajaxpro/" + type.FullName + "," + type.Assembly.GetName().Name + ".ashx");
			StringBuilder script = new StringBuilder();

			// Namespace objects first, then the class object holding one function per [AjaxMethod]
			string[] names = type.FullName.Split('.');
			string path = "window";
			for (int i = 0; i < names.Length - 1; i++)
			{
				path += "[" + serializer.Serialize(names[i]) + "]";
				script.Append("if (typeof " + path + " == 'undefined') " + path + " = {};\n");
			}
			path += "[" + serializer.Serialize(names[names.Length - 1]) + "]";
			script.Append(path + " = {\n");

			string separator = "";
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!Attribute.IsDefined(method, typeof(AjaxMethodAttribute)))
					continue;
				StringBuilder parameters = new StringBuilder();
				StringBuilder args = new StringBuilder();
				foreach (ParameterInfo parameter in method.GetParameters())
				{
					parameters.Append(parameter.Name + ", ");
					args.Append((args.Length > 0 ? ", " : "") + serializer.Serialize(parameter.Name) + ": " + parameter.Name);
				}
				script.Append(separator + "\t" + method.Name + ": function(" + parameters + "callback, context) {\n");
				script.Append("\t\treturn AjaxPro.invoke(" + serializer.Serialize(url) + ", " + serializer.Serialize(method.Name)
					+ ", {" + args + "}, callback, context);\n\t}");
				separator = ",\n";
			}
			script.Append("\n};\n");

			// This stub writes the core script and each type's proxy inline into the page, while
			// AjaxPro itself links them as script files served under the ajaxpro path.
			page.ClientScript.RegisterClientScriptBlock(typeof(Utility), "AjaxPro.core", CoreScript, true);
			page.ClientScript.RegisterClientScriptBlock(typeof(Utility), type.FullName, script.ToString(), true);
		}
	}
}
