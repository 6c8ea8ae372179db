using System; //für Typesuche
using System.Web;

namespace DraveMex
{
    /// <summary>
    /// Collects validation errors across calls. One instance keeps every message until GetErrors is
    /// called with clearErrors set.
    /// </summary>
    public class clValidate
    {
        private string error;
        /// <summary>
        /// Setzt den Fehlerwert innerhalb der Klasse.
        /// Zwischen den Fehlernmeldungen wird ein neuer Zeilenumbruch gesetzt.
        /// </summary>
        private string Error
        {
            get { return error; }
            set
            {
                // Messages are joined with an HTML line break, so two errors "A" and "B" read
                // "A<br />B". The first message gets no leading break.
                if (!string.IsNullOrEmpty(error)) error += "<br />"; //neuer Zeilenumbruch bei mehreren Fehlermeldungen
                error += value;
            }
        }
        /// <summary>
        /// Gibt die Fehlermeldungen zurück und setzt nach belieben den Fehlerwert auf 'Nix'  (String.Empty)
        /// </summary>
        /// <param name="clearErrors">Legt fest, ob die Fehler wieder gelöscht werden sollen</param>
        /// <returns>Liefert einen String mit allen Fehlermeldungen voneinander getrennt</returns>
        public string GetErrors(bool clearErrors)
        {
            // The field starts as null, so with no error ever set this returns null. After a clear
            // it returns an empty string instead.
            if (clearErrors)
            {
                string errors = error;
                error = "";
                return errors;
            }
            else
            {
                return error;
            }
        }
        /// <summary>
        /// Prüft die Eingabe des Benutzers auf bestimmte Typen. Dabei sind alle Typen von TypeCode gemeint.
        /// </summary>
        /// <param name="val">Der Eingegebene Wert als String</param>
        /// <param name="fieldname">Der Name des Feldes wo die Eingabe getätigt wurde (für die Fehlermeldung gedacht)</param>
        /// <param name="type">Der gewünschte Typ (aus TypeCode)</param>
        /// <returns>Falls ein Fehler aufgetreten ist, wird FALSE zurückgegeben, wenn ERFOLGREICH, dann TRUE</returns>
        public bool IsUserInputValid(string val, string fieldname, TypeCode type)
        {
            // The result reflects every error gathered since the last clear, not just this field.
            // One failing field makes every later call return false until GetErrors(true) is
            // called.
            switch (type)
            {
                #region char, string
                case TypeCode.Char:
                case TypeCode.String:
                    {
                        // val must not be null here. Only the apostrophe and the angle brackets
                        // are rejected. Length is not checked, so a Char field accepts several
                        // characters.
                        if (val.ToLower().IndexOf("'") != -1
                            || val.ToLower().IndexOf("<") != -1
                            || val.ToLower().IndexOf(">") != -1
                           )
                            Error = "Die Eingabe im Feld " + fieldname + " enthält ungültige Zeichen (',&gt,&lt)!";
                        break;
                    }
                #endregion

                #region Int16
                case TypeCode.Int16:
                    {
                        // Null or empty input counts as valid for all numeric and date types.
                        // Convert parses with the current culture and throws on a bad format or on
                        // overflow, e.g. "40000" for Int16 or "-1" for UInt16.
                        try { if (!string.IsNullOrEmpty(val)) Convert.ToInt16(val); }
                        catch (Exception e) { Error = "Die Eingabe im Feld " + fieldname + " ist kein gültige Zahl(16 bit)!"; }
                        break;
                    }
                #endregion

                #region Int32
                case TypeCode.Int32:
                    {
                        try { if (!string.IsNullOrEmpty(val)) Convert.ToInt32(val); }
                        catch (Exception e) { Error = "Die Eingabe im Feld " + fieldname + " ist kein gültige Zahl(32 bit)!"; }
                        break;
                    }
                #endregion

                #region Int64
                case TypeCode.Int64:
                    {
                        try { if (!string.IsNullOrEmpty(val)) Convert.ToInt64(val); }
                        catch (Exception e) { Error = "Die Eingabe im Feld " + fieldname + " ist kein gültige Zahl(64 bit)!"; }
                        break;
                    }
                #endregion

                #region UInt16
                case TypeCode.UInt16:
                    {
                        try { if (!string.IsNullOrEmpty(val)) Convert.ToUInt16(val); }
                        catch (Exception e) { Error = "Die Eingabe im Feld " + fieldname + " ist kein gültige vorzeichenlose Zahl(16 bit)!"; }
                        break;
                    }
                #endregion

                #region UInt32
                case TypeCode.UInt32:
                    {
                        try { if (!string.IsNullOrEmpty(val)) Convert.ToUInt32(val); }
                        catch (Exception e) { Error = "Die Eingabe im Feld " + fieldname + " ist kein gültige vorzeichenlose Zahl(32 bit)!"; }
                        break;
                    }
                #endregion

                #region UInt64
                case TypeCode.UInt64:
                    {
                        try { if (!string.IsNullOrEmpty(val)) Convert.ToUInt64(val); }
                        catch (Exception e) { Error = "Die Eingabe im Feld " + fieldname + " ist kein gültige vorzeichenlose Zahl(64 bit)!"; }
                        break;
                    }
                #endregion

                #region DateTime
                case TypeCode.DateTime:
                    {
                        try { if (!string.IsNullOrEmpty(val)) Convert.ToDateTime(val); }
                        catch (Exception e) { Error = "Die Eingabe im Feld " + fieldname + " ist kein gültiges Datum!"; }
                        break;
                    }
                #endregion

                #region Decimal
                case TypeCode.Decimal:
                    {
                        try { if (!string.IsNullOrEmpty(val)) Convert.ToDecimal(val); }
                        catch (Exception e) { Error = "Die Eingabe im Feld " + fieldname + " ist keine gültige Dezimalzahl!"; }
                        break;
                    }
                #endregion

                #region Double
                case TypeCode.Double:
                    {
                        try { if (!string.IsNullOrEmpty(val)) Convert.ToDouble(val); }
                        catch (Exception e) { Error = "Die Eingabe im Feld " + fieldname + " ist keine gültige Zahl!"; }
                        break;
                    }
                #endregion
                //TypeCode.Empty (=kein typ),TypeCode.Object(=nicht genannt/Sonstige)
                //TypeCode.Boolean,TypeCode.Byte,TypeCode.SByte,TypeCode.Single
                default:
                    // Boolean, Byte, SByte, Single, Empty and Object are accepted without any
                    // check.
                    break;
            }
            //falls keine Fehler 
            return String.IsNullOrEmpty(error);
        }
        /// <summary>
        /// Percent-encodes text for the body of a mailto link, e.g. "Hallo Welt!" becomes
        /// "Hallo%20Welt%21". Characters not listed, such as "=", pass through
        /// unchanged.
        /// </summary>
        public static string ValidateEmailBody(string message)
        {
            // This must run first, or the "%" produced by later steps would be encoded again: " "
            // would become "%20" and then "%2520".
            message = message.Replace("%", "%25");

            message = message.Replace("\n", "%0A");
            message = message.Replace("\r", "%0D");

            message = message.Replace(" ", "%20");

            message = message.Replace("!", "%21");
            message = message.Replace("#", "%23");
            message = message.Replace("&", "%26");
            message = message.Replace("*", "%2A");
            message = message.Replace("/", "%2F");
            message = message.Replace("<", "%3C");
            message = message.Replace(">", "%3E");
            message = message.Replace("?", "%3F");
            //Umlaute
            message = message.Replace("ä", "%E4");
            // As with "ä" to "%E4" above, umlauts and ß become single ISO-8859-1 byte escapes, not
            // UTF-8 byte pairs.
            message = message.Replace("Ä", "%C4");
            message = message.Replace("ü", "%FC");
            message = message.Replace("Ü", "%DC");
            message = message.Replace("ö", "%F6");
            message = message.Replace("Ö", "%D6");
            message = message.Replace("ß", "%DF");

            return message;
        }
    }
}
