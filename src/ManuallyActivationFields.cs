/*
 * Loads the settings file once in the constructor and builds one ManuallyActivationField per field
 * element, in file order. Count and both Get overloads only read the list. A file that can't be
 * loaded, or a non-numeric languageid, is logged, and reading stops there. The fields read before
 * that point are kept, so the list may be partial or empty.
 */
using System;
using System.Collections;
using System.Xml;
using log4net;

/// <summary>
/// The fields of a manually entered activation (label, default value, required flag), read from a
/// settings file such as pagecontent/ManuallyActivations.xml:
/// &lt;fields&gt;&lt;field&gt;&lt;name/&gt;&lt;languageid/&gt;&lt;displayname/&gt;&lt;defaultvalue/&gt;&lt;required/&gt;&lt;/field&gt;...&lt;/fields&gt;
/// </summary>
public class ManuallyActivationFields {
    private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    private ArrayList alFields = new ArrayList();

    public ManuallyActivationFields(string xmlPath, string language) {
        try {
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlPath);
            // "//field" matches field elements at any depth, not only the children of fields.
            foreach (XmlNode node in doc.SelectNodes("//field")) {
                ManuallyActivationField field = new ManuallyActivationField(language);
                field.Language = language;
                field.Name = Value(node, "name");
                field.DisplayName = Value(node, "displayname");
                field.DefaultValue = Value(node, "defaultvalue");
                // A missing or empty languageid leaves LanguageID unset.
                if (Value(node, "languageid") != "") {
                    field.LanguageID = Convert.ToInt32(Value(node, "languageid"), 10);
                }
                // Only yes, y, true, 1, ja, j and on count as required, with case and surrounding
                // spaces ignored. A missing element gives false.
                field.IsRequired = PelteLin.NET.SWUtil.isStrYes(Value(node, "required"));
                alFields.Add(field);
            }
        } catch (Exception ex) {
            log.Error("Unable to read the fields from " + xmlPath + ": ", ex);
        }
    }

    private static string Value(XmlNode node, string name) {
        XmlNode child = node.SelectSingleNode(name);
        // A missing child gives "" rather than null, so callers can compare with "" safely.
        return child == null ? "" : child.InnerText.Trim();
    }

    public int Count {
        get {
            return alFields.Count;
        }
    }

    public ManuallyActivationField Get(int index) {
        return (ManuallyActivationField)alFields[index];
    }

    /// <summary>
    /// the field with this name (case is ignored), null if there is none
    /// </summary>
    public ManuallyActivationField Get(string name) {
        foreach (ManuallyActivationField field in alFields) {
            // With duplicate names, the first field in file order wins.
            if (String.Compare(field.Name, name, true) == 0) {
                return field;
            }
        }
        return null;
    }
}
