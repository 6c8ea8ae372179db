using System;
using MKLanguageCollection;
using PelteLin.NET;

namespace LPWASInterface
{
	/// <summary>
	/// Maps error keys to localized texts from the language file, filling in up to three
	/// parameters.
	/// </summary>
	public class LPWASLanguageCollection
    : LanguageCollection
	{
        /// <summary>
        ///For LPApp reads the Language-File.
        /// (Different Language-Files for different apps)
        /// </summary>
        public static void ReadLanguageFile() {
            // The "languagefile" setting wins; otherwise languages\langConfig.xml is used.
            String languagefilepath = SWUtil.getAppConfig("languagefile", "languages\\langConfig.xml", true);
            LanguageCollection.ReadLanguageFile(languagefilepath);
        }

        /// <summary>
        /// Returns the error-text for the specified errorcode.
        /// </summary>
        /// <param name="language">language of the error-text</param>
        /// <param name="errortext">the errortext that is to be returned by this function</param>
        /// <returns>the error-text in the specified language</returns>
		public static String getErrorText(String language, String errortext) {
			// The overloads chain down, passing "" for missing parameters. A placeholder with no
			// value given is therefore replaced by an empty string.
			return getErrorText(language, errortext, "");
        }

        /// <summary>
        /// Returns the error-text for the specified errorcode with parameters.
        /// </summary>
        /// <param name="language">language of the error-text</param>
        /// <param name="errortext">the errortext that is to be returned by this function</param>
        /// <param name="param1">first parameter for the error-text</param>
        /// <returns>the error-text in the specified language</returns>
		public static String getErrorText(String language, String errortext, String param1) {
			return getErrorText(language, errortext, param1, "");
        }

        /// <summary>
        /// Returns the error-text for the specified errorcode with parameters.
        /// </summary>
        /// <param name="language">language of the error-text</param>
        /// <param name="errortext">the errortext that is to be returned by this function</param>
        /// <param name="param1">first parameter for the error-text</param>
        /// <param name="param2">second parameter for the error-text</param>
        /// <returns>the error-text in the specified language</returns>
		public static String getErrorText(String language, String errortext, String param1, String param2) {
			return getErrorText(language, errortext, param1, param2, "");
        }

        /// <summary>
        /// Returns the error-text for the specified errorcode with parameters.
        /// </summary>
        /// <param name="language">language of the error-text</param>
        /// <param name="errortext">the errortext that is to be returned by this function</param>
        /// <param name="param1">first parameter for the error-text</param>
        /// <param name="param2">second parameter for the error-text</param>
        /// <param name="param3">third parameter for the error-text</param>
        /// <returns>the error-text in the specified language</returns>
        public static String getErrorText(String language, String errortext, String param1, String param2, String param3) {
			// An unknown key matches no case and yields "".
			String retValue = "";
			String returnstring = "";

			// Keys are matched case-insensitively. A null errortext throws here.
			switch (errortext.ToLower()) {
				// "(n)" markers in the localized text are replaced by the matching parameter, and
				// Replace affects every occurrence.
				case "must.be.greater.then": returnstring = getTextForID(language, 335); returnstring = returnstring.Replace("(1)", param1); returnstring = returnstring.Replace("(2)", param2); retValue = returnstring; break;
				case "wrong.type": returnstring = getTextForID(language, 58); returnstring = returnstring.Replace("(1)", param1); returnstring = returnstring.Replace("(2)", param2); retValue = returnstring; break;
				case "wrong.type.and.length": returnstring = getTextForID(language, 483); returnstring = returnstring.Replace("(1)", param1); returnstring = returnstring.Replace("(2)", param2); returnstring = returnstring.Replace("(3)", param3); retValue = returnstring; break;
				case "wrong.type.extended": returnstring = getTextForID(language, 168); returnstring = returnstring.Replace("(1)", param1); returnstring = returnstring.Replace("(2)", param2); retValue = returnstring; break;
				case "select.first": returnstring = getTextForID(language, 63); returnstring = returnstring.Replace("(1)", param1); retValue = returnstring; break;
				case "specify.field": returnstring = getTextForID(language, 43); returnstring = returnstring.Replace("(1)", param1); retValue = returnstring; break;
				// Only a non-empty param1 gets a leading space, so an omitted one leaves no stray
				// blank. For example, param1 "X" turns "(1)" into " X".
				case "delete.failed": returnstring = getTextForID(language, 235); if(param1 == "") returnstring = returnstring.Replace("(1)", ""); else returnstring = returnstring.Replace("(1)", " " + param1); returnstring = returnstring.Replace("(2)", param2); returnstring = returnstring.Replace("(3)", param3); retValue = returnstring; break;
				// These keys take no parameters, and any that are passed are ignored.
				case "no.valid.email.address": retValue = getTextForID(language, 261); break;
				case "save.failed": retValue = getTextForID(language, 127); break;
				case "no.occurances.allowed": retValue = getTextForID(language, 175); break;
				case "increase.tries.failed": retValue = getTextForID(language, 177); break;
				case "insert.failed": returnstring = getTextForID(language, 176); returnstring = returnstring.Replace("(1)", param1); retValue = returnstring; break;
				case "too.long": returnstring = getTextForID(language, 154); returnstring = returnstring.Replace("(1)", param1); returnstring = returnstring.Replace("(2)", param2); retValue = returnstring; break;
				case "invalid.range": returnstring = getTextForID(language, 219); returnstring = returnstring.Replace("(1)", param1); returnstring = returnstring.Replace("(2)", param2); returnstring = returnstring.Replace("(3)", param3); retValue = returnstring; break;
				case "unique.activation": retValue = getTextForID(language, 20); break;
				// This text is built in code, not looked up, so it is English whatever language is
				// requested. param1 is the period, and param2 is when the next request is
				// possible.
				case "requests.exhausted": retValue = "The maximum number of requests per " + param1 + " has been reached. Next request is available at " + param2 + "."; break;
				case "unexpected.error": retValue = getTextForID(language, 348); break;
			}


			return retValue;
		}

    }
}
