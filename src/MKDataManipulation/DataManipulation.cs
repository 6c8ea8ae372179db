/*
 * Maps values stored in a database to display text and back, field by field. A ManipulationField
 * is a list of ManipulationItem rules, and ManipulationFields groups fields by data field name.
 * The item rules either return fixed text or format the raw value as a date, time or hex number. A
 * rule can also hand the lookup to another field. For such depending rules, the two fields call
 * each other through DB2DisplayValue and Display2DBValue with the from-depending flag set, so that
 * a miss gives an empty string instead of the raw input.
 */
using System;
using System.Collections;

namespace MKDataManipulation
{
    public class ManipulationItem
    {
        /// <summary>
        /// Value compared exactly against the raw database value; the special value "{VALUE}" makes
        /// the item match any input in ManipulationField lookups.
        /// </summary>
        string sDatabaseValue;
        /// <summary>
        /// Second raw value the item also matches; the constructors fill it from the display text
        /// or default value when passed an empty string.
        /// </summary>
        string sAlternateDatabaseValue;
        /// <summary>
        /// Either fixed display text or one of the markers "{DATETIME}", "{DATE}", "{TIME}",
        /// "{DEPENDING}" or "{HEX2INTEGER}" that GetDisplayValue switches on.
        /// </summary>
        string sDisplayValue;
        /// <summary>
        /// Shared storage for both DateFormat and ImageText, so setting one changes the other.
        /// </summary>
        string sDateFormat;
        /// <summary>
        /// Field consulted for depending items; only the depending constructor sets it.
        /// </summary>
        ManipulationField mfDependingField;
        string sDefaultValue;
        /// <summary>
        /// True only for items built with the depending constructor.
        /// </summary>
        bool bDepending;

        public string DatabaseValue
        {
            get { return sDatabaseValue; }
            set { sDatabaseValue = value; }
        }
        public string AlternateDatabaseValue
        {
            get { return sAlternateDatabaseValue; }
            set { sAlternateDatabaseValue = value; }
        }
        public string DisplayValue
        {
            get { return sDisplayValue; }
            set { sDisplayValue = value; }
        }
        public string DateFormat
        {
            get { return sDateFormat; }
            set { sDateFormat = value; }
        }
        public string ImageText
        {
            get { return sDateFormat; }
            set { sDateFormat = value; }
        }
        public ManipulationField DependingField
        {
            get { return mfDependingField; }
            set { mfDependingField = value; }
        }
        public string DefaultValue
        {
            get { return sDefaultValue; }
            set { sDefaultValue = value; }
        }
        public bool IsDepending
        {
            get { return bDepending; }
        }

        /// <summary>
        /// Builds a fixed-text or marker item with no date format; an empty alternate value falls
        /// back to the display text.
        /// </summary>
        public ManipulationItem(string dbvalue, string alternateDatabaseValue, string display)
        {
            sDatabaseValue = dbvalue;
            if (alternateDatabaseValue == "")
                sAlternateDatabaseValue = display;
            else
                sAlternateDatabaseValue = alternateDatabaseValue;
            sDisplayValue = display;

            sDateFormat = "";
            bDepending = false;
        }

        /// <summary>
        /// Same as the three-argument constructor, but the fourth argument is stored as the date
        /// format, which ImageText also returns.
        /// </summary>
        public ManipulationItem(string dbvalue, string alternateDatabaseValue, string display, string dateFormatOrImageText)
        {
            sDatabaseValue = dbvalue;
            if (alternateDatabaseValue == "")
                sAlternateDatabaseValue = display;
            else
                sAlternateDatabaseValue = alternateDatabaseValue;
            sDisplayValue = display;

            sDateFormat = dateFormatOrImageText;
            bDepending = false;
        }

        /// <summary>
        /// Builds a depending item whose display text is the "{DEPENDING}" marker; an empty
        /// alternate value falls back to defaultValue.
        /// </summary>
        public ManipulationItem(string dbvalue, string alternateDatabaseValue, ManipulationField dependingField, string defaultValue)
        {
            sDatabaseValue = dbvalue;
            if (alternateDatabaseValue == "")
                sAlternateDatabaseValue = defaultValue;
            else
                sAlternateDatabaseValue = alternateDatabaseValue;

            sDisplayValue = "{DEPENDING}";
            mfDependingField = dependingField;
            sDefaultValue = defaultValue;

            bDepending = true;
        }

        /// <summary>
        /// Converts a raw value according to the marker in DisplayValue; any other display text is
        /// returned as is, whatever dbval is.
        /// </summary>
        public string GetDisplayValue(string dbval, string dependingValue)
        {
            if (sDisplayValue == "{DATETIME}")
            {
                // A value that fails to parse as a date is returned unchanged instead of throwing.
                try
                {
                    if (sDateFormat != "")
                        return FormateDate(Convert.ToDateTime(dbval), sDateFormat, false);
                    else
                        return dbval;
                }
                catch (Exception)
                {
                    return dbval;
                }
            }
            else if (sDisplayValue == "{DATE}")
            {
                try
                {
                    if (sDateFormat != "")
                        return FormateDate(Convert.ToDateTime(dbval), sDateFormat, true);
                    else
                        return dbval;
                }
                catch (Exception)
                {
                    return dbval;
                }
            }
            else if (sDisplayValue == "{TIME}")
            {
                try
                {
                    // Only checks that a format is set; the output always uses the short "T"
                    // pattern of the current culture.
                    if (sDateFormat != "")
                        return Convert.ToDateTime(dbval).ToString("T");
                    else
                        return dbval;
                }
                catch (Exception)
                {
                    return dbval;
                }
            }
            else if (sDisplayValue == "{DEPENDING}")
            {
                // The flag true makes the other field return "" on no match, which selects the
                // default value or the raw value below.
                string dbDependingValue = mfDependingField.DB2DisplayValue(dependingValue, "", true);
                if (dbDependingValue == "")
                {
                    if (sDefaultValue == "")
                        return dbval;
                    else
                        return sDefaultValue;
                }
                else
                    return dbDependingValue;
            }
            else if (sDisplayValue == "{HEX2INTEGER}")
            {
                try
                {
                    // Parses base 16, so "1F" gives "31"; invalid hex or overflow returns the
                    // input unchanged.
                    return Convert.ToInt32(dbval, 16).ToString();
                }
                catch (Exception)
                {
                    return dbval;
                }
            }
            else
                return DisplayValue;
        }

        /// <summary>
        /// Reverse lookup by case-insensitive substring, so "act" matches display text "Active"; an
        /// empty displayval matches every item because IndexOf("") is 0.
        /// </summary>
        public string GetDBValue(string displayval)
        {
            if (DisplayValue.ToLower().IndexOf(displayval.ToLower()) != -1)
                return DatabaseValue;
            else if ((DisplayValue == "{DEPENDING}") && (sDefaultValue.ToLower().IndexOf(displayval.ToLower()) != -1))
                return DatabaseValue;
            else if (IsDepending)
            {
                // The result comes back prefixed with the other field's DataField, so a match
                // gives for example "A,Status=X".
                string depVal = DependingField.Display2DBValue(displayval, true);
                if (depVal != "")
                    return DatabaseValue + "," + depVal;
                else
                    return "";
            }
            else
                return "";
        }

        /// <summary>
        /// Reads day, month and year at the positions of DD, MM and YYYY in the format; German TT
        /// and JJJJ are accepted too. For "25.12.2023" with "DD.MM.YYYY", it reads 25 at 0, 12 at 3
        /// and 2023 at 6, then applies toStringFormat. Empty input gives "" and parse errors return
        /// date unchanged.
        /// </summary>
        public static string DecodeDate(string date, string format, string toStringFormat)
        {
            string sReturn = "";
            try
            {
                if ((date != "") && (format != ""))
                {
                    int iDay;
                    int iMonth;
                    int iYear;

                    iDay = Convert.ToInt32(date.Substring(format.Replace("TT", "DD").IndexOf("DD"), 2), 10);
                    iMonth = Convert.ToInt32(date.Substring(format.IndexOf("MM"), 2), 10);
                    iYear = Convert.ToInt32(date.Substring(format.Replace("JJJJ", "YYYY").IndexOf("YYYY"), 4), 10);

                    DateTime dt = new DateTime(iYear, iMonth, iDay);
                    sReturn = dt.ToString(toStringFormat);
                }
            }
            catch (Exception)
            {
                sReturn = date;
            }
            return sReturn;
        }

        /// <summary>
        /// Builds the text by hand from the format's parts. The first separator found wins, in the
        /// order ".", "-", then "/". For 5 March 2024 14:07:09 and "DD.MM.YYYY" the result is
        /// "05.03.2024 14:07:09", or "05.03.2024" when bDateOnly is set. An empty format gives "".
        /// </summary>
        public static string FormateDate(DateTime dtVal, string Format, bool bDateOnly)
        {
            string sRet = "";
            string sSeper = "";
            if (Format != "")
            {
                ArrayList dateElements = new ArrayList();
                if (Format.IndexOf(".") != -1)
                    sSeper = ".";
                else if (Format.IndexOf("-") != -1)
                    sSeper = "-";
                else
                    sSeper = "/";

                dateElements = String2ArrayList(Format, sSeper);
                for (int i=0;i<dateElements.Count;i++)
                {
                    // Parts not recognised below add nothing, but their separator is still
                    // written.
                    if (sRet != "")
                        sRet += sSeper;
                    if (dateElements[i].ToString().ToUpper() == "DD")
                        if (dtVal.Day < 10)
                            sRet += "0" + dtVal.Day.ToString();
                        else
                            sRet += dtVal.Day.ToString();
                    else if (dateElements[i].ToString().ToUpper() == "MM")
                        if (dtVal.Month < 10)
                            sRet += "0" + dtVal.Month.ToString();
                        else
                            sRet += dtVal.Month.ToString();
                    else if ((dateElements[i].ToString().ToUpper() == "YYYY")||(dateElements[i].ToString().ToUpper() == "JJJJ"))
                        sRet += dtVal.Year.ToString();
                    else if (dateElements[i].ToString().ToUpper() == "TT")
                        if (dtVal.Day < 10)
                            sRet += "0" + dtVal.Day.ToString();
                        else
                            sRet += dtVal.Day.ToString();
                }
                if (!bDateOnly)
                {
                    string sHour = dtVal.Hour.ToString();
                    string sMinute = dtVal.Minute.ToString();
                    string sSecond = dtVal.Second.ToString();
                    if (dtVal.Hour < 10)
                        sHour = "0" + dtVal.Hour;
                    if (dtVal.Minute < 10)
                        sMinute = "0" + dtVal.Minute;
                    if (dtVal.Second < 10)
                        sSecond = "0" + dtVal.Second;
                    sRet += " " + sHour + ":" + sMinute + ":" + sSecond;
                }
            }
            return sRet;
        }

        /// <summary>
        /// Splits on a possibly multi-character separator. "DD.MM.YYYY" with "." gives DD, MM and
        /// YYYY. A separator is only detected while index plus separator length is below the string
        /// length, and an empty last part is dropped.
        /// </summary>
        public static ArrayList String2ArrayList(string sString, string sSeperator)
        {
            ArrayList retVal = new ArrayList();
            string akt = "";
            string curr = "";
            for(int i = 0;i<sString.Length;i++)
            {
                curr = "";
                if (i + sSeperator.Length < sString.Length)
                    for (int k = 0; k < sSeperator.Length; k++)
                        curr += sString[i + k];
                if (curr == sSeperator)
                {
                    retVal.Add(akt);
                    akt = "";
                }
                else
                    akt += sString[i];
            }
            if (akt != "")
                retVal.Add(akt);
            return retVal;
        }
    }

    /// <summary>
    /// Ordered list of item rules for one data field; lookups return the first matching item, so
    /// list order decides which rule wins.
    /// </summary>
    public class ManipulationField : CollectionBase
    {
        string sDataField;
        string sFieldCaption;
        bool bDepending;

        public string DataField
        {
            get { return sDataField; }
            set { sDataField = value; }
        }
        public string FieldCaption
        {
            get { return sFieldCaption; }
            set { sFieldCaption = value; }
        }

        public ManipulationItem this[int index]
        {
            get { return (List[index] as ManipulationItem); }
            set { List[index] = value; }
        }
        public bool IsDepending
        {
            get { return bDepending; }
        }

        public ManipulationItem Get(int index)
        {
            return (List[index] as ManipulationItem);
        }

        /// <summary>
        /// Marks the field as depending as soon as one depending item is added; only the
        /// constructor sets the flag back to false.
        /// </summary>
        public void Add(ManipulationItem item)
        {
            if (item.IsDepending)
                bDepending = true;
            List.Add(item);
        }

        public ManipulationField(string datafield, string caption)
        {
            sDataField = datafield;
            sFieldCaption = caption;
            bDepending = false;
        }

        /// <summary>
        /// Trims the raw value, then uses the three-argument overload with bFromDepending set to
        /// false, so a miss returns the trimmed input.
        /// </summary>
        public string DB2DisplayValue(string dbval, string dependingValue)
        {
            dbval = dbval.Trim();
            return DB2DisplayValue(dbval, dependingValue, false);
        }

        public string DB2DisplayValue(string dbval, string dependingValue, bool bFromDepending)
        {
           for (int i = 0; i < Count; i++)
            {
                // The non-short-circuit | evaluates all four tests, and an item with DatabaseValue
                // "{VALUE}" catches any value not matched by earlier items.
                if ((Get(i).DatabaseValue == dbval.Trim()) | (Get(i).AlternateDatabaseValue == dbval) | (Get(i).DisplayValue == dbval) | (Get(i).DatabaseValue == "{VALUE}"))
                    return Get(i).GetDisplayValue(dbval, dependingValue);
            }
            // Depending lookups need "" on a miss so the caller can fall back to its default
            // value.
            if (bFromDepending)
                return "";
            else
                return dbval;
        }

        /// <summary>
        /// Uses the same matching as DB2DisplayValue but returns the fourth constructor argument of
        /// the first match, or "" if nothing matches.
        /// </summary>
        public string DB2ImageText(string dbval)
        {
            for (int i = 0; i < Count; i++)
            {
                if ((Get(i).DatabaseValue == dbval) | (Get(i).AlternateDatabaseValue == dbval) | (Get(i).DisplayValue == dbval) | (Get(i).DatabaseValue == "{VALUE}"))
                    return Get(i).ImageText;
            }
            return "";
        }

        /// <summary>
        /// Finds the first column whose Caption equals the DataField of the depending field of a
        /// matching depending item. When nothing matches, the result is 0, the same as a match in
        /// the first column.
        /// </summary>
        public int GetDepGridIndex(System.Data.DataColumnCollection columns, string dbval)
        {
            for (int blah = 0; blah < columns.Count; blah++)
                for (int i = 0; i < Count; i++)
                {
                    if ((Get(i).DatabaseValue == dbval) | (Get(i).AlternateDatabaseValue == dbval) | (Get(i).DisplayValue == dbval) | (Get(i).DatabaseValue == "{VALUE}"))
                        if (Get(i).IsDepending)
                            if (columns[blah].Caption == Get(i).DependingField.DataField)
                                return blah;
                }
            return 0;
        }

        public string Display2DBValue(string displayval)
        {
            return Display2DBValue(displayval, false);
        }

        /// <summary>
        /// Unlike the display lookup, this collects every matching item and joins them with commas,
        /// so "a" can give "A,B". In depending mode each part is prefixed, as in "Status=A". A miss
        /// returns "" in that mode, and the input itself otherwise.
        /// </summary>
        public string Display2DBValue(string displayval, bool depending)
        {
            string retVal = "";
            string retAkt;
            for (int i = 0; i < Count; i++)
            {
                retAkt = Get(i).GetDBValue(displayval);
                if (retAkt != "")
                {
                    if (retVal != "")
                        retVal += ",";
                    if (depending)
                        retVal += DataField + "=" + retAkt;
                    else
                        retVal += retAkt;
                }
            }
            if (retVal != "")
                return retVal;
            else
            {
                if (depending)
                    return "";
                else
                    return displayval;
            }
        }

        /// <summary>
        /// Builds "Display-|-db" pairs joined by ";". When a display value is already present, the
        /// new database value goes right after its "-|-", so items (A,"Yes") and (B,"Yes") give
        /// "Yes-|-B-,-A". The presence test is a plain substring search over the whole string.
        /// </summary>
        public string Prepare4DDL()
        {
            string retVal = "";
            for (int i = 0; i < Count; i++)
            {
                if (retVal.IndexOf(this[i].DisplayValue) != -1)
                {
                    // Only rewrites when the display value appears in front of a "-|-" and not
                    // right after one.
                    if (retVal.IndexOf("-|-" + this[i].DisplayValue) == -1)
                        retVal = retVal.Replace(this[i].DisplayValue + "-|-", this[i].DisplayValue + "-|-" + this[i].DatabaseValue + "-,-");
                }
                else
                {
                    if (retVal.Length > 0)
                        retVal += ";";
                    retVal += this[i].DisplayValue + "-|-" + this[i].DatabaseValue;
                }
            }
            return retVal;
        }
    }

    /// <summary>
    /// Groups fields so a caller can find one by its data field name.
    /// </summary>
    public class ManipulationFields : CollectionBase
    {
        public ManipulationField Get(int index)
        {
            return (List[index] as ManipulationField);
        }

        /// <summary>
        /// Returns the first field with an exact, case-sensitive name match and throws when none
        /// exists, so callers can't get null back.
        /// </summary>
        public ManipulationField Get(string datafield)
        {
            for (int i = 0; i < Count; i++)
            {
                if (Get(i).DataField == datafield)
                    return Get(i);
            }
            throw new Exception("No ManipulationField found for datafield '" + datafield + "'");
        }

        public void Add(ManipulationField field)
        {
            List.Add(field);
        }
    }
}
