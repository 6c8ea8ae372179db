using System;
using System.Configuration;
using System.Globalization;
using System.Web;

namespace PelteLin.NET
{
	/// <summary>
	/// Static helper functions of the PelteLin library.
	/// </summary>
	public class SWUtil
	{
		/// <summary>
		/// value of an appSetting, or the default; a relative path is taken from the application's root
		/// </summary>
		public static string getAppConfig(string key, string defaultValue, bool isPath)
		{
			string sValue = ConfigurationManager.AppSettings[key];
			if (sValue == null || sValue.Trim().Equals(""))
			{
				sValue = defaultValue;
			}
			if (isPath && !System.IO.Path.IsPathRooted(sValue) && !sValue.StartsWith("\\"))
			{
				string sRoot = HttpRuntime.AppDomainAppPath;
				if (sRoot == null)
				{
					sRoot = AppDomain.CurrentDomain.BaseDirectory;
				}
				sValue = fitPath(sRoot) + sValue;
			}
			return sValue;
		}

		/// <summary>
		/// value of a parameter in a connection string like "Data Source=x;User ID=u", "" if missing
		/// </summary>
		public static string extractParamValue(string connectionString, string param)
		{
			foreach (string sPair in connectionString.Split(';'))
			{
				int i = sPair.IndexOf('=');
				if (i > 0 && String.Compare(sPair.Substring(0, i).Trim(), param.Trim(), true) == 0)
				{
					return sPair.Substring(i + 1).Trim();
				}
			}
			return "";
		}

		/// <summary>
		/// path with a closing separator
		/// </summary>
		public static string fitPath(string path)
		{
			if (path == null || path.Equals(""))
			{
				return "";
			}
			if (!path.EndsWith("\\") && !path.EndsWith("/"))
			{
				path += "\\";
			}
			return path;
		}

		public static string fillString(string s, char fill, int count, bool left)
		{
			string sFill = new string(fill, Math.Max(count, 0));
			return left ? sFill + s : s + sFill;
		}

		public static bool isStrYes(string s)
		{
			if (s == null)
			{
				return false;
			}
			switch (s.Trim().ToLower())
			{
				case "yes": case "y": case "true": case "1": case "ja": case "j": case "on":
					return true;
			}
			return false;
		}

		public static bool isStrNo(string s)
		{
			if (s == null)
			{
				return false;
			}
			switch (s.Trim().ToLower())
			{
				case "no": case "n": case "false": case "0": case "nein": case "off":
					return true;
			}
			return false;
		}

		public static int strToIntDef(string s, int def)
		{
			int i;
			return Int32.TryParse(s, out i) ? i : def;
		}

		/// <summary>
		/// timestamp as quoted SQL Server literal
		/// </summary>
		public static string getDateTimeToMSSQLStr(DateTime dt)
		{
			return "'" + dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
		}

		/// <summary>
		/// date as quoted SQL Server literal
		/// </summary>
		public static string getDateToMSSQLStr(DateTime dt)
		{
			return "'" + dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
		}

		public static string getDateTimeToISOStr(DateTime dt)
		{
			return dt.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
		}

		public static DateTime parseISO(string s)
		{
			string[] formats = { "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd", "yyyyMMdd" };
			return DateTime.ParseExact(s.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None);
		}

		public static string scrambleText(string s)
		{
			return SWsecurity.scramble(s);
		}

		public static string unscrambleText(string s)
		{
			return SWsecurity.unscramble(s);
		}

		/// <summary>
		/// the minutes of the timestamp as base64 number of len digits, encrypted with the key
		/// </summary>
		public static string scrambleTimestamp(DateTime dt, string key, int len)
		{
			long lMinutes = dt.Ticks / TimeSpan.TicksPerMinute;
			return PelteLin64.encryptBase64(PelteLin64.getLongIntAsBase64(lMinutes, len), key);
		}

		/// <summary>
		/// ticket for a call: the current UTC time in minutes, scrambled with the key
		/// </summary>
		public static string getTicket(string key)
		{
			return scrambleTimestamp(DateTime.UtcNow, key, 6);
		}
	}
}
