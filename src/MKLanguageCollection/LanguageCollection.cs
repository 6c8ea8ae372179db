/*
 * Loads the user interface languages and their numbered texts from an XML file into one static
 * Languages collection that every request shares. ReadLanguageFile(path) remembers the path and
 * builds a Language for each language element. Each Language takes its references from its own
 * file when that path exists, otherwise from the main file's reference elements. getTextForID
 * loads lazily and reloads from the remembered path whenever a lookup yields no text, so
 * ReadLanguageFile(path) must run once with a valid path before parameterless reloads do anything.
 * GetDefaultLanguageFromBrowser matches the browser's preferred languages against the loaded
 * codes.
 */
using System;
using System.IO;
using System.Web;
using System.Xml;

namespace MKLanguageCollection
{
    public class LanguageCollection
    {
        /// <summary>
        /// Static, so every request shares one collection. A reload fills a new collection and then
        /// replaces the shared one, so readers never see it cleared or half-filled.
        /// </summary>
        private static string sPath;
        private static volatile Languages languages = new Languages();

        public LanguageCollection()
        {
        }

        public static Languages Languages
        {
            get { return languages; }
        }

        public static bool Exists(string language)
        {
            // Exact, case-sensitive TagName match, unlike getTextForID, which ignores case.
            for (int i = 0; i < Languages.Count; i++)
            {
                if (Languages[i].TagName == language)
                {
                    return true;
                }
            }
            return false;
        }

        public static void ReadLanguageFile()
        {
            ReadLanguageFile(sPath);
        }

        public static void ReadLanguageFile(string path)
        {
            // An empty or missing path returns without touching the remembered path or the loaded
            // languages.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return;
            }

            // The path is remembered before loading, so later parameterless reloads use it even if
            // this load throws.
            sPath = path;
            XmlDocument document = new XmlDocument();
            // With no resolver the parser does not fetch external resources, such as DTDs, that
            // the file references.
            document.XmlResolver = null;
            document.Load(path);
            XmlNodeList languageNodes = document.GetElementsByTagName("language");
            // Every reference element anywhere in the file is collected and passed to each
            // language, which picks its own text through its tag name.
            XmlNodeList referenceNodes = document.GetElementsByTagName("reference");
            // Filled into a new collection that replaces the shared one only once complete, so an
            // exception thrown by a Language constructor below leaves the current languages intact.
            Languages loaded = new Languages();
            if (languageNodes.Count > 0)
            {
                for (int i = 0; i < languageNodes.Count; i++)
                {
                    loaded.Add(new Language(languageNodes.Item(i), referenceNodes));
                }
            }
            // A file with no language elements replaces the current languages with an empty
            // collection.
            languages = loaded;
        }

        public static string getTextForID(string language, int id)
        {
            string text = "";
            // Lazy first load; it does nothing if no path has been remembered yet.
            if (Languages.Count == 0)
            {
                ReadLanguageFile();
            }
            // Takes one snapshot so that a reload on another thread cannot swap the collection in
            // the middle of the loop.
            Languages current = Languages;
            for (int i = 0; i < current.Count; i++)
            {
                if (current[i].TagName.ToLower() == language.ToLower())
                {
                    // Tabs are removed and surrounding whitespace trimmed, so a text made only of
                    // whitespace counts as missing.
                    text = current[i].getTextForID(id).Replace("\t", "").Trim();
                    break;
                }
            }
            if (text == "")
            {
                // A missing text triggers a reload so that later calls see an edited file, but
                // this call still returns the empty string.
                ReadLanguageFile();
            }
            return text;
        }

        public static string GetDefaultLanguageFromBrowser(HttpRequest Request, string defaultLanguage)
        {
            string result = "";
            try
            {
                for (int i = 0; i < Request.UserLanguages.Length; i++)
                {
                    string browserLanguage = Request.UserLanguages[i];
                    // Strips the region, so "de-DE" becomes "de"; entries without a hyphen, such
                    // as "fr;q=0.8", stay whole.
                    if (browserLanguage.IndexOf("-") != -1)
                    {
                        browserLanguage = browserLanguage.Split(new char[] { '-' })[0];
                    }
                    for (int j = 0; j < Languages.Count; j++)
                    {
                        // Substring match, so "fr;q=0.8" still matches code fr; browser entries
                        // are tried in order, and the first one matching any language decides.
                        if (browserLanguage.IndexOf(Languages[j].Code) != -1)
                        {
                            result = Languages[j].TagName;
                            break;
                        }
                    }
                    if (result != "")
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception in the scan counts as no match and leads to defaultLanguage.
                result = "";
            }
            if (result == "")
            {
                result = defaultLanguage;
            }
            return result;
        }
    }

    public class Languages : System.Collections.CollectionBase
    {
        public Languages()
        {
        }

        public void Add(Language obj)
        {
            List.Add(obj);
        }

        public Language this[int index]
        {
            get { return List[index] as Language; }
        }

        /// <summary>
        /// All three lookups compare exactly and case-sensitively, return the first match and
        /// return null when nothing matches.
        /// </summary>
        public Language GetLanguageByName(string name)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Name == name)
                {
                    return this[i];
                }
            }
            return null;
        }

        public Language GetLanguageByTagName(string tagname)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].TagName == tagname)
                {
                    return this[i];
                }
            }
            return null;
        }

        public Language GetLanguageByCode(string code)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Code == code)
                {
                    return this[i];
                }
            }
            return null;
        }
    }

    public class Language : System.Collections.CollectionBase
    {
        private string sName;
        private string sTagName;
        private string sImagePath;
        private string sLanguageFilePath;
        private string sCode;

        public string Name
        {
            get { return sName; }
        }

        public string TagName
        {
            get { return sTagName; }
        }

        public string Image
        {
            get { return sImagePath; }
        }

        public string Code
        {
            get { return sCode; }
        }

        public LanguageReference this[int index]
        {
            get { return List[index] as LanguageReference; }
        }

        public Language()
        {
            sName = "";
        }

        public Language(XmlNode node, XmlNodeList list)
        {
            // Missing child elements leave the corresponding field null.
            XmlNode nameNode = node.SelectSingleNode("name");
            if (nameNode != null && nameNode.InnerText != null)
            {
                sName = nameNode.InnerText;
            }
            XmlNode tagNameNode = node.SelectSingleNode("tagname");
            if (tagNameNode != null && tagNameNode.InnerText != null)
            {
                sTagName = tagNameNode.InnerText;
            }
            XmlNode imageNode = node.SelectSingleNode("image");
            if (imageNode != null && imageNode.InnerText != null)
            {
                sImagePath = imageNode.InnerText;
            }
            XmlNode pathNode = node.SelectSingleNode("path");
            if (pathNode != null && pathNode.InnerText != null)
            {
                sLanguageFilePath = pathNode.InnerText;
            }
            XmlNode codeNode = node.SelectSingleNode("code");
            if (codeNode != null && codeNode.InnerText != null)
            {
                sCode = codeNode.InnerText;
            }

            // File.Exists gives false for a null or absent path, so a language without its own
            // file uses the main file's references; an own file replaces those entirely.
            if (sLanguageFilePath != "" && File.Exists(sLanguageFilePath))
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(sLanguageFilePath);
                XmlNodeList references = document.GetElementsByTagName("reference");
                ReadReferences(references);
            }
            else if (list != null)
            {
                ReadReferences(list);
            }
        }

        private void ReadReferences(XmlNodeList list)
        {
            // An empty reference list or an empty tag name throws, and the exception leaves
            // ReadLanguageFile's current languages in place.
            if (list.Count > 0 && sTagName != "")
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Each reference reads its id and the child element named by this language's
                    // tag name.
                    List.Add(new LanguageReference(list[i], sTagName));
                }
            }
            else
            {
                throw new Exception("Couldn't read language data. The language file seems to be invalid!");
            }
        }

        /// <summary>
        /// Linear scan: with duplicate ids the first one wins, and an unknown id gives an empty
        /// string.
        /// </summary>
        public string getTextForID(int id)
        {
            for (int i = 0; i < Count; i++)
            {
                if ((List[i] as LanguageReference).ID == id)
                {
                    return (List[i] as LanguageReference).Value;
                }
            }
            return "";
        }
    }

    public class LanguageReference
    {
        private int iID;
        private string sValue;

        public int ID
        {
            get { return iID; }
            set { iID = value; }
        }

        public string Value
        {
            get { return sValue; }
            set { sValue = value; }
        }

        public LanguageReference()
        {
            iID = 0;
            sValue = "";
        }

        public LanguageReference(XmlNode node, string tagname)
        {
            if (node.SelectSingleNode("id").InnerText != null)
            {
                // Parsed as base 10; a non-numeric id throws FormatException, which ends the whole
                // language load.
                iID = Convert.ToInt32(node.SelectSingleNode("id").InnerText, 10);
            }
            if (node.SelectSingleNode(tagname).InnerText != null)
            {
                sValue = node.SelectSingleNode(tagname).InnerText;
            }
        }
    }
}
