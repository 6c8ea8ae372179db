/*
 * Holds one field definition for the key-creation form: name, optional display name, default
 * value, language ID, required flag and language code. Every value starts as empty, zero or false,
 * and DisplayValue chooses which text the form shows as the field's label.
 */
using BrimeVik;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public class ManuallyActivationField {
    string sName;
    string sDisplayName;
    string sDefaultValue;
    int iLanguageID;
    bool bIsRequired;
    string sLanguage;

    public ManuallyActivationField() {
        this.sName = "";
        this.sDisplayName = "";
        this.sDefaultValue = "";
        this.iLanguageID = 0;
        this.bIsRequired = false;
        this.sLanguage = "";
    }

    /// <summary>
    /// Stores the language used by DisplayValue lookups; the parameterless constructor leaves it
    /// empty.
    /// </summary>
    public ManuallyActivationField(string language) {
        this.sName = "";
        this.sDisplayName = "";
        this.sDefaultValue = "";
        this.iLanguageID = 0;
        this.bIsRequired = false;
        this.sLanguage = language;
    }

    /// <summary>
    /// like Displayed Name
    /// </summary>
    public string Name {
        // AddKey matches this value case-insensitively to decide which control the definition
        // applies to.
        get {
            return this.sName;
        }
        set {
            this.sName = value;
        }
    }

    /// <summary>
    /// Name to be displayed
    /// </summary>
    public string DisplayName {
        get {
            return this.sDisplayName;
        }
        set {
            this.sDisplayName = value;
        }
    }

    /// <summary>
    /// Default Value of Fieldvalue
    /// </summary>
    public string DefaultValue {
        get {
            return this.sDefaultValue;
        }
        set {
            this.sDefaultValue = value;
        }
    }

    /// <summary>
    /// Language of Field
    /// </summary>
    public string Language {
        get {
            return sLanguage;
        }
        set {
            sLanguage = value;
        }
    }

    /// <summary>
    /// LanguageID of the Field
    /// </summary>
    public int LanguageID {
        get {
            return this.iLanguageID;
        }
        set {
            this.iLanguageID = value;
        }
    }

    /// <summary>
    /// Is field requierd
    /// </summary>
    public bool IsRequired {
        get {
            return this.bIsRequired;
        }
        set {
            this.bIsRequired = value;
        }
    }

    /// <summary>
    /// An explicit display name wins. Otherwise a positive LanguageID is looked up in the stored
    /// language, and anything else gives an empty string. For example, an empty name with
    /// LanguageID 5 returns the text for ID 5, while LanguageID 0 returns "".
    /// </summary>
    public string DisplayValue {
        get {
            if (this.sDisplayName != "") {
                return this.sDisplayName;
            } else if (this.LanguageID > 0) {
                return MKLanguageCollection.LanguageCollection.getTextForID(sLanguage, this.LanguageID);
            } else {
                return "";
            }
        }
    }
}
