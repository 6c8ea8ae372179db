// Stands in for the AjaxPro library (not served by any package registry): runs one [AjaxMethod] on a new
// instance of its type. The request body is a JSON object holding the arguments by parameter name; the
// answer is the JSON object {"value": <return value>, "error": null | {"Message": ..., "Type": ...}}.
// This class asks for read-write session state; AjaxReadOnlyHandler for read-only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.SessionState;

namespace AjaxPro
{
	public class AjaxHandler : IHttpHandler, IRequiresSessionState
	{
		private MethodInfo method;

		public AjaxHandler(MethodInfo method)
		{
			this.method = method;
		}

		public bool IsReusable
		{
			get { return false; }
		}

		public void ProcessRequest(HttpContext context)
		{
			JavaScriptSerializer serializer = new JavaScriptSerializer();
			Dictionary<string, object> answer = new Dictionary<string, object>();
			try
			{
				string body;
				using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				{
					body = reader.ReadToEnd();
				}
				Dictionary<string, object> args = body.Trim().Length == 0
					? new Dictionary<string, object>()
					: serializer.Deserialize<Dictionary<string, object>>(body);

				ParameterInfo[] parameters = method.GetParameters();
				object[] values = new object[parameters.Length];
				for (int i = 0; i < parameters.Length; i++)
				{
					object arg;
					Type type = parameters[i].ParameterType;
					if (args != null && args.TryGetValue(parameters[i].Name, out arg) && arg != null)
						values[i] = serializer.ConvertToType(arg, type);
					else
						values[i] = type.IsValueType ? Activator.CreateInstance(type) : null;
				}

				object instance = Activator.CreateInstance(method.ReflectedType);
				answer["value"] = method.Invoke(instance, values);
				answer["error"] = null;
			}
			catch (Exception ex)
			{
				if (ex is TargetInvocationException && ex.InnerException != null)
					ex = ex.InnerException;
				Dictionary<string, object> error = new Dictionary<string, object>();
				error["Message"] = ex.Message;
				error["Type"] = ex.GetType().FullName;
				answer["value"] = null;
				answer["error"] = error;
			}
			context.Response.ContentType = "application/json";
			context.Response.ContentEncoding = Encoding.UTF8;
			context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			context.Response.Write(serializer.Serialize(answer));
		}
	}
}
