/*
 * Describes the columns of a data grid: each DataField holds a column's source field, caption,
 * display control code and data type, and builds a matching ASP.NET grid column (bound, image,
 * check box, hyperlink or mailto) or a list item. DataFields keeps the fields in order and stamps
 * each one with its Parent and Index. The link columns read that parent to find the Requested
 * fields, and build matching DataNavigateUrlFields and a format string through GetURL. DataFields
 * also trims a DataTable to known, optionally visible, columns and swaps columns that carry
 * manipulation data for converted text columns.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;

namespace BrimeVik
{
    /// <summary>
    /// Holds one grid column's settings; each read of an As... property creates a new ASP.NET
    /// column object, so changes to a returned object do not flow back into this field.
    /// </summary>
    public class DataField
    {
        /// <summary>
        /// Codes stored in ControlType; the Is...Field properties compare against them, and the
        /// image-style constructors set Image, ImageJS or ImageLink directly.
        /// </summary>
        public const int ControlType_Textfield = 1;
        public const int ControlType_Dropdownlist = 2;
        public const int ControlType_Calendar = 3;
        public const int ControlType_Lookup = 4;
        public const int ControlType_Label = 5;
        public const int ControlType_Link = 6;
        public const int ControlType_Image = 7;
        public const int ControlType_Email = 8;
        public const int ControlType_CheckBox = 9;
        public const int ControlType_ImageLink = 10;
        public const int ControlType_ImageJS = 11;

        /// <summary>Other names of the ControlType codes.</summary>
        public class FieldType
        {
            public const int Data = ControlType_Label;
            public const int Link = ControlType_Link;
        }

        /// <summary>
        /// Its values are the ControlType codes themselves, so casting eTypes.Link to int gives 6,
        /// equal to ControlType_Link.
        /// </summary>
        public enum eTypes
        {
            TextField = ControlType_Textfield,
            Link = ControlType_Link
        }

        public class COL_TYPES
        {
            /// <summary>
            /// Equal to ControlType_Textfield, that is 1.
            /// </summary>
            public const int COLTY_NUMBER = ControlType_Textfield;
        }

        private string sField;
        private string sCaption;
        private int ctControlType;
        private TypeCode tcDataType;
        private bool bVisibleInGrid;
        /// <summary>
        /// Requested fields are the ones that link columns pass as query parameters (see GetURL),
        /// and the ones that DataNavigateUrlFields and GetRequestedFieldsAsCSV list.
        /// </summary>
        private bool bRequested;
        private bool bInfoBox;
        private string sLookupSQL;
        /// <summary>
        /// Either a page address or the marker "{VALUE}", which makes link columns use the field's
        /// own value as the target.
        /// </summary>
        private string sNavigationURL;
        private string sImageURL;
        /// <summary>
        /// Converts raw database values to display text for this field;
        /// DataFields.ManipulateDataTable uses it only when its Count is non-zero (see Manipulate).
        /// </summary>
        private MKDataManipulation.ManipulationField mfManipulationData;
        /// <summary>
        /// Set by DataFields.Add, Insert and the string indexer's setter; GetURL and the link
        /// column builders dereference it, so the field must belong to a DataFields before they are
        /// used.
        /// </summary>
        private DataFields dfsParent;
        private bool bDisplayImage;
        private string sJSFunction;
        /// <summary>
        /// Stays -1 until the field is added to a DataFields, which sets it to the field's position
        /// at that time.
        /// </summary>
        private int iIndex = -1;

        public string Field
        {
            get { return sField; }
            set { sField = value; }
        }

        public string Caption
        {
            get { return sCaption; }
            set { sCaption = value; }
        }

        public int ControlType
        {
            get { return ctControlType; }
            set { ctControlType = value; }
        }

        public TypeCode DataType
        {
            get { return tcDataType; }
            set { tcDataType = value; }
        }

        /// <summary>
        /// Both Int16 and Int32 give Int, while Int64 and all three unsigned integers give BigInt;
        /// any TypeCode not listed, such as Single, Object or DBNull, falls through to Variant.
        /// </summary>
        public SqlDbType SQLDataType
        {
            get
            {
                switch (tcDataType)
                {
                    case TypeCode.Boolean:
                        return SqlDbType.Bit;
                    case TypeCode.Byte:
                        return SqlDbType.VarBinary;
                    case TypeCode.Char:
                        return SqlDbType.Char;
                    case TypeCode.DateTime:
                        return SqlDbType.DateTime;
                    case TypeCode.Decimal:
                        return SqlDbType.Decimal;
                    case TypeCode.Double:
                        return SqlDbType.Money;
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                        return SqlDbType.Int;
                    case TypeCode.Int64:
                        return SqlDbType.BigInt;
                    case TypeCode.SByte:
                        return SqlDbType.Binary;
                    case TypeCode.String:
                        return SqlDbType.VarChar;
                    case TypeCode.UInt16:
                    case TypeCode.UInt32:
                    case TypeCode.UInt64:
                        return SqlDbType.BigInt;
                }
                return SqlDbType.Variant;
            }
        }

        public bool VisibleInGrid
        {
            get { return bVisibleInGrid; }
            set { bVisibleInGrid = value; }
        }

        public bool Requested
        {
            get { return bRequested; }
            set { bRequested = value; }
        }

        public bool IsInfoBox
        {
            get { return bInfoBox; }
            set { bInfoBox = value; }
        }

        public string LookupSQL
        {
            get { return sLookupSQL; }
            set { sLookupSQL = value; }
        }

        public string NavigationURL
        {
            get { return sNavigationURL; }
            set { sNavigationURL = value; }
        }

        public string ImageURL
        {
            get
            {
                // Normalizes the stored value in place, so "img/icons" becomes "img/icons/" and an
                // empty path becomes "/"; the change persists in sImageURL, so later reads return
                // it unchanged.
                if (!sImageURL.EndsWith("/"))
                {
                    sImageURL += "/";
                }
                return sImageURL;
            }
            set { sImageURL = value; }
        }

        public DataFields Parent
        {
            get { return dfsParent; }
            set { dfsParent = value; }
        }

        public MKDataManipulation.ManipulationField ManipulationData
        {
            get { return mfManipulationData; }
            set
            {
                // Pushes the current Field and Caption into the assigned object; later changes to
                // Field or Caption are not copied over unless ManipulationData is set again.
                mfManipulationData = value;
                mfManipulationData.DataField = Field;
                mfManipulationData.FieldCaption = Caption;
            }
        }

        public bool Manipulate
        {
            get
            {
                if (mfManipulationData == null)
                {
                    return false;
                }
                // A manipulation object with no entries counts as off, so ManipulateDataTable
                // leaves the column's values untouched and only renames it.
                return mfManipulationData.Count != 0;
            }
        }

        public bool IsEmailField
        {
            get { return ctControlType == ControlType_Email; }
        }

        public bool IsImageField
        {
            get { return ctControlType == ControlType_Image; }
        }

        public bool IsImageJSField
        {
            get { return ctControlType == ControlType_ImageJS; }
        }

        public bool IsImageLinkField
        {
            get { return ctControlType == ControlType_ImageLink; }
        }

        public bool IsHyperLinkField
        {
            get { return ctControlType == ControlType_Link; }
        }

        public bool DisplayImage
        {
            get { return bDisplayImage; }
            set { bDisplayImage = value; }
        }

        public int Index
        {
            get { return iIndex; }
            set { iIndex = value; }
        }

        public string JSFunction
        {
            get { return sJSFunction; }
            set { sJSFunction = value; }
        }

        // the length of a date as ModuleView stores it, "2030-12-31 00:00:00"
        public int DataStringLength { get; set; } = 19;

        /// <summary>
        /// Defaults: visible in grid, not requested, no lookup, link or image; the manipulation
        /// object is newly built from the field name and caption.
        /// </summary>
        public DataField(string text, string field, int type, TypeCode datatype)
        {
            sCaption = text;
            sField = field;
            ctControlType = type;
            tcDataType = datatype;
            bVisibleInGrid = true;
            bRequested = false;
            bInfoBox = false;
            sLookupSQL = "";
            sNavigationURL = "";
            sImageURL = "";
            mfManipulationData = new MKDataManipulation.ManipulationField(sField, sCaption);
        }

        /// <summary>
        /// Same defaults as the first constructor except visibility and Requested, which decide
        /// grid display and whether the field takes part in link query strings.
        /// </summary>
        public DataField(string text, string field, int type, TypeCode datatype, bool visible, bool requested)
        {
            sCaption = text;
            sField = field;
            ctControlType = type;
            tcDataType = datatype;
            bVisibleInGrid = visible;
            bRequested = requested;
            bInfoBox = false;
            sLookupSQL = "";
            sNavigationURL = "";
            sImageURL = "";
            mfManipulationData = new MKDataManipulation.ManipulationField(sField, sCaption);
        }

        /// <summary>
        /// A navigationURL of "{VALUE}" makes link columns point at the field's own value; any
        /// other value is a page that receives the requested fields (see GetURL).
        /// </summary>
        public DataField(string text, string field, int type, TypeCode datatype, bool visible, bool requested, string lookupSQL, string navigationURL, bool infoBox)
        {
            sCaption = text;
            sField = field;
            ctControlType = type;
            tcDataType = datatype;
            bVisibleInGrid = visible;
            bRequested = requested;
            bInfoBox = infoBox;
            sLookupSQL = lookupSQL;
            sNavigationURL = navigationURL;
            sImageURL = "";
            mfManipulationData = new MKDataManipulation.ManipulationField(sField, sCaption);
        }

        /// <summary>
        /// Fixes the control type to Image and the data type to String; the given manipulation
        /// object is stored and gets this field's name and caption written into it.
        /// </summary>
        public DataField(string text, string field, string imagePath, MKDataManipulation.ManipulationField dbval2imagename)
        {
            sCaption = text;
            sField = field;
            ctControlType = ControlType_Image;
            tcDataType = TypeCode.String;
            bVisibleInGrid = true;
            bRequested = false;
            bInfoBox = false;
            sLookupSQL = "";
            sNavigationURL = "";
            sImageURL = imagePath;
            mfManipulationData = dbval2imagename;
            mfManipulationData.DataField = sField;
            mfManipulationData.FieldCaption = sCaption;
        }

        /// <summary>
        /// Same as the image constructor, but with control type ImageJS and a stored JSFunction
        /// name.
        /// </summary>
        public DataField(string text, string field, string imagePath, MKDataManipulation.ManipulationField dbval2imagename, string jsFunction)
        {
            sCaption = text;
            sField = field;
            ctControlType = ControlType_ImageJS;
            tcDataType = TypeCode.String;
            bVisibleInGrid = true;
            bRequested = false;
            bInfoBox = false;
            sLookupSQL = "";
            sNavigationURL = "";
            sJSFunction = jsFunction;
            sImageURL = imagePath;
            mfManipulationData = dbval2imagename;
            mfManipulationData.DataField = sField;
            mfManipulationData.FieldCaption = sCaption;
        }

        /// <summary>
        /// Image link variant: control type ImageLink, with navigationURL used by AsImageLinkField
        /// and GetURL to build the link.
        /// </summary>
        public DataField(string text, string field, string navigationURL, string imagePath, MKDataManipulation.ManipulationField dbval2imagename)
        {
            sCaption = text;
            sField = field;
            ctControlType = ControlType_ImageLink;
            tcDataType = TypeCode.String;
            bVisibleInGrid = true;
            bRequested = false;
            bInfoBox = false;
            sLookupSQL = "";
            sNavigationURL = navigationURL;
            sImageURL = imagePath;
            mfManipulationData = dbval2imagename;
            mfManipulationData.DataField = sField;
            mfManipulationData.FieldCaption = sCaption;
        }

        /// <summary>
        /// SortExpression is the field name, so sorting by this column sorts by the source field.
        /// </summary>
        public BoundField AsBoundField
        {
            get
            {
                BoundField boundField = new BoundField();
                boundField.DataField = sField;
                boundField.HeaderText = sCaption;
                boundField.SortExpression = sField;
                return boundField;
            }
        }

        /// <summary>
        /// DataImageUrlField is the field itself, so each cell's value becomes the image URL; null
        /// values render as empty text.
        /// </summary>
        public ImageField AsImageField
        {
            get
            {
                ImageField imageField = new ImageField();
                imageField.AlternateText = "";
                imageField.HeaderText = sCaption;
                imageField.DataImageUrlField = sField;
                imageField.SortExpression = sField;
                imageField.NullDisplayText = "";
                return imageField;
            }
        }

        /// <summary>
        /// Built with the same settings as AsImageField.
        /// </summary>
        public ImageField AsImageJSField
        {
            get
            {
                ImageField imageField = new ImageField();
                imageField.AlternateText = "";
                imageField.HeaderText = sCaption;
                imageField.DataImageUrlField = sField;
                imageField.SortExpression = sField;
                imageField.NullDisplayText = "";
                return imageField;
            }
        }

        /// <summary>
        /// The caption goes into Text, shown next to each check box in the column, while the header
        /// stays empty.
        /// </summary>
        public CheckBoxField AsCheckBoxField
        {
            get
            {
                CheckBoxField checkBoxField = new CheckBoxField();
                checkBoxField.DataField = sField;
                checkBoxField.HeaderText = "";
                checkBoxField.Text = sCaption;
                return checkBoxField;
            }
        }

        public HyperLinkField AsHyperLinkField
        {
            get
            {
                HyperLinkField linkField = new HyperLinkField();
                linkField.HeaderText = sCaption;
                linkField.DataTextField = sField;
                // With "{VALUE}" the only URL field is this one, which matches the "{0}" that
                // GetURL returns; otherwise the parent's requested fields fill the numbered
                // placeholders in the order GetURL writes them.
                string[] urlFields = sNavigationURL == "{VALUE}" ? new string[] { sField } : dfsParent.DataNavigateUrlFields;
                linkField.DataNavigateUrlFields = urlFields;
                linkField.SortExpression = sField;
                linkField.DataNavigateUrlFormatString = GetURL();
                return linkField;
            }
        }

        /// <summary>
        /// Same link wiring as AsHyperLinkField, but without header text or a sort expression.
        /// </summary>
        public HyperLinkField AsImageLinkField
        {
            get
            {
                HyperLinkField linkField = new HyperLinkField();
                linkField.DataTextField = sField;
                string[] urlFields = sNavigationURL == "{VALUE}" ? new string[] { sField } : dfsParent.DataNavigateUrlFields;
                linkField.DataNavigateUrlFields = urlFields;
                linkField.DataNavigateUrlFormatString = GetURL();
                return linkField;
            }
        }

        public HyperLinkField AsEmailField
        {
            get
            {
                HyperLinkField linkField = new HyperLinkField();
                linkField.HeaderText = sCaption;
                linkField.DataTextField = sField;
                linkField.SortExpression = sField;
                // The field itself is the only URL field, so the grid fills its value into the
                // mailto link target.
                linkField.DataNavigateUrlFields = new string[] { sField };
                linkField.DataNavigateUrlFormatString = "mailto:{0}";
                return linkField;
            }
        }

        public ListItem AsListItem
        {
            // Caption is the visible text and Field the submitted value.
            get { return new ListItem(Caption, Field); }
        }

        /// <summary>
        /// Builds the DataNavigateUrlFormatString for link columns. The special value "{VALUE}"
        /// makes the link target the field's own value, given as placeholder {0}.
        /// </summary>
        public string GetURL()
        {
            if (sNavigationURL == "{VALUE}")
            {
                // This loop matches by field name and gives "{0}", the single own-value URL field
                // the link builders pass. Returns empty if the field is not in its parent.
                for (int i = 0; i < dfsParent.Count; i++)
                {
                    if (dfsParent.Get(i).Field == Field)
                    {
                        return "{0}";
                    }
                }
                return "";
            }

            // Otherwise lists every Requested field as MKWebRF_<name>={i}. For "page.aspx" with A
            // and C requested this gives "page.aspx?MKWebRF_A={0}&MKWebRF_C={1}".
            string query = "";
            int position = 0;
            for (int i = 0; i < dfsParent.Count; i++)
            {
                if (dfsParent.Get(i).Requested)
                {
                    if (query.Length > 0)
                    {
                        query += "&";
                    }
                    // The placeholder uses the position among requested fields only, matching
                    // DataNavigateUrlFields, which holds only requested fields.
                    query = query + "MKWebRF_" + dfsParent.Get(i).Field + "={" + position + "}";
                    position++;
                }
            }
            // With no requested fields the query is empty, so the result is e.g. "page.aspx?".
            return sNavigationURL + "?" + query;
        }
    }

    /// <summary>
    /// Ordered list of DataField objects; besides storing them, it keeps each field's Parent and
    /// Index and derives link parameters and table formatting from the fields' flags.
    /// </summary>
    public class DataFields : System.Collections.CollectionBase
    {
        public DataFields()
        {
        }

        public void Add(DataField obj)
        {
            obj.Parent = this;
            // Index is taken before adding, so it equals the new item's position: the first field
            // added gets 0.
            obj.Index = Count;
            List.Add(obj);
        }

        public DataField Get(int index)
        {
            // An index outside 0..Count-1 throws ArgumentOutOfRangeException from the underlying
            // list.
            return (DataField)List[index];
        }

        public DataField Get(string datafield)
        {
            return this[datafield];
        }

        public DataField this[string datafield]
        {
            get
            {
                // Matching ignores case through ToLower, and the first match wins when names
                // repeat; null means no field has that name.
                for (int i = 0; i < Count; i++)
                {
                    if (Get(i).Field.ToLower() == datafield.ToLower())
                    {
                        return Get(i);
                    }
                }
                return null;
            }
            set
            {
                // Unlike the getter, this loop does not stop at the first match, so every field
                // with that name is replaced by the same object; an unknown name changes nothing.
                for (int i = 0; i < Count; i++)
                {
                    if (Get(i).Field.ToLower() == datafield.ToLower())
                    {
                        // The replacement gets Parent and Index set here.
                        value.Parent = this;
                        value.Index = i;
                        List[i] = value;
                    }
                }
            }
        }

        public void Insert(int index, DataField obj)
        {
            obj.Parent = this;
            obj.Index = index;
            List.Insert(index, obj);
            // Renumbers from the insertion point on, since every later field moved up one place;
            // e.g. inserting at 1 into A,B changes B's Index from 1 to 2.
            for (int i = index; i < Count; i++)
            {
                Get(i).Index = i;
            }
        }

        public DataFields Clone
        {
            get
            {
                // The clone holds the same DataField objects, not copies; because Add rewrites
                // Parent and Index, each shared field's Parent afterwards points at the clone.
                DataFields clone = new DataFields();
                for (int i = 0; i < Count; i++)
                {
                    clone.Add(Get(i));
                }
                return clone;
            }
        }

        public string[] DataNavigateUrlFields
        {
            get
            {
                // Counts first to size the array exactly, then fills it in list order, the same
                // order in which GetURL numbers its placeholders; with none requested the result
                // is an empty array.
                int requestedCount = 0;
                for (int i = 0; i < Count; i++)
                {
                    if (Get(i).Requested)
                    {
                        requestedCount++;
                    }
                }

                string[] fields = new string[requestedCount];
                int position = 0;
                for (int i = 0; i < Count; i++)
                {
                    if (Get(i).Requested)
                    {
                        fields[position] = Get(i).Field;
                        position++;
                    }
                }
                return fields;
            }
        }

        public string GetRequestedFieldsAsCSV()
        {
            // Joins requested field names with commas in list order, e.g. "A,C"; the result is
            // empty when no field is requested.
            string csv = "";
            for (int i = 0; i < Count; i++)
            {
                if (Get(i).Requested)
                {
                    if (csv.Length > 0)
                    {
                        csv += ",";
                    }
                    csv += Get(i).Field;
                }
            }
            return csv;
        }

        public void FormatDataTable(DataTable dt, bool removeInvisibles)
        {
            // Walks the columns from the end so that RemoveAt does not shift the columns still to
            // visit.
            for (int col = dt.Columns.Count - 1; col >= 0; col--)
            {
                bool keep = false;
                for (int i = 0; i < Count; i++)
                {
                    // The column's Caption is compared exactly, with case, against the field name
                    // or caption; DataColumn.Caption returns ColumnName when no caption was set. A
                    // match on an invisible field does not end the search, so another matching
                    // visible field can still keep the column.
                    if (dt.Columns[col].Caption == Get(i).Field || dt.Columns[col].Caption == Get(i).Caption)
                    {
                        if (!removeInvisibles || Get(i).VisibleInGrid)
                        {
                            keep = true;
                            break;
                        }
                    }
                }
                if (!keep)
                {
                    // Columns matching no field are dropped whatever removeInvisibles says.
                    dt.Columns.RemoveAt(col);
                }
            }
        }

        public void ManipulateDataTable(DataTable dt)
        {
            // Starts from the original last column and moves down, so the converted columns
            // appended at the end are never visited again.
            for (int col = dt.Columns.Count - 1; col >= 0; col--)
            {
                // Looks the field up by column caption through the case-insensitive indexer;
                // columns with no matching field are left as they are.
                DataField field = Get(dt.Columns[col].Caption);
                if (field == null)
                {
                    continue;
                }

                if (field.Manipulate)
                {
                    // The converted text column is appended, named after the original plus
                    // "_Manipulated" (Status becomes Status_Manipulated), so converted columns end
                    // up last in the table's column order.
                    DataColumn column = new DataColumn(dt.Columns[col].ColumnName + "_Manipulated", typeof(string));
                    column.Caption = dt.Columns[col].Caption;
                    dt.Columns.Add(column);
                    for (int row = 0; row < dt.Rows.Count; row++)
                    {
                        // Values are read through ItemArray at the original indexes, which stay
                        // valid because the original column is removed only after all rows are
                        // filled; DBNull values become empty strings via ToString.
                        int depIndex = field.ManipulationData.GetDepGridIndex(dt.Columns, dt.Rows[row].ItemArray.GetValue(col).ToString());
                        string display = field.ManipulationData.DB2DisplayValue(dt.Rows[row].ItemArray.GetValue(col).ToString(), dt.Rows[row].ItemArray.GetValue(depIndex).ToString());
                        // Count-1 addresses the column just added.
                        dt.Rows[row][dt.Columns.Count - 1] = display;
                    }
                    // Removing the original shifts the later columns, the new one included, left
                    // by one; the new column stays last and takes the field's caption.
                    dt.Columns.RemoveAt(col);
                    dt.Columns[dt.Columns.Count - 1].Caption = field.Caption;
                }
                else
                {
                    // An unconverted column keeps its data and only takes the field's caption as
                    // its header.
                    dt.Columns[col].Caption = field.Caption;
                }
            }
        }
    }
}
