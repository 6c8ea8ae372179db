using System;

namespace LPWASInterface
{
	/// <summary>
	/// The representation of a row in the DataGrid that is handled by the call back mechanism.
	/// This row contains the values encapsulated in <see cref="ddmbValue"/> elements.
	/// </summary>
	public class ddmbRow
	{
		/// <summary>
		/// The values in this row.
		/// </summary>
		private ddmbValue[] ddmbValues;

		/// <summary>
		/// provides public access to the internal variable that stores the values.
		/// </summary>
		public ddmbValue[] Values
		{
			set
			{
				this.ddmbValues = value;
			}
			get
			{
				return ddmbValues;
			}
		}
		/// <summary>
		/// This constructor takes an array of ddmbValue elements as it's main parameter. Using it, a row can be constructed for the call back mechanism.
		/// </summary>
		/// <param name="values">The values that should be in the row.</param>
		public ddmbRow(ddmbValue[] values)
		{
			ddmbValues = values;
		}

		/// <summary>
		/// This constructor takes an array of plain strings as it's main parameter. This constructor will not be needed in the most cases.
		/// </summary>
		/// <param name="values">the plain string values.</param>
		public ddmbRow(string[] values)
		{
			ddmbValue[] tmpValues = new ddmbValue[values.Length];
			for (int i = 0; i < tmpValues.Length; i++)
			{
				tmpValues[i] = new ddmbValue(values[i]);
			}
			ddmbValues = tmpValues;
		}

	}
	/// <summary>
	/// This class encapsulates a plain string as a ddmbColumn value. It is necessary for the call back mechanism to discover whether there are changes in the values or not.
	/// </summary>
	public class ddmbValue
	{
		/// <summary>
		/// The real plain string as it is shown in the html page
		/// </summary>
		private string sValue;

		/// <summary>
		/// a boolean value that shows whether the element was changed or not.
		/// </summary>
		private bool bChanged;

		/// <summary>
		/// The value. This will check for changes automatically and set the bChange element according to the result.
		/// </summary>
		public string Value
		{
			set
			{
				if (sValue != null)
				{
					if (sValue != value)
					{
						this.bChanged = true;
					}
				}
				this.sValue = value;
			}
			get
			{
				return sValue;
			}
		}

		/// <summary>
		/// Gets information whether the element was changed or not.
		/// </summary>
		public bool Changed
		{
			get
			{
				return this.bChanged;
			}
		}

		/// <summary>
		/// The constructor, that takes one parameter: the value.
		/// </summary>
		/// <param name="value">The value for the ddmbValue element.</param>
		public ddmbValue(string value)
		{
			this.sValue = value;
			this.bChanged = false;
		}
	}

	/// <summary>
	/// These columns are used in the main DataGrid to show the tags correctly on the page.
	/// The property <see cref="Type"/> is used to discover which type of column should be shown.
	/// </summary>
	public class ddmbColumn
	{
		/// <summary>
		/// The column is a static label.
		/// </summary>
		public const int Type_Label = 0;

		/// <summary>
		/// The column is a text box.
		/// </summary>
		public const int Type_TextBox = 1;

		/// <summary>
		/// The column is an image.
		/// </summary>
		public const int Type_Image = 2;

		/// <summary>
		/// the column is a checkbox.
		/// </summary>
		public const int Type_CheckBox = 3;

		/// <summary>
		/// the name of the column. This string will be shown in the header of the column.
		/// </summary>
		private string sName;

		/// <summary>
		/// to define a width whether in percent or pixel.
		/// </summary>
		private string sHtmlWidth;

		/// <summary>
		/// CSS style for the column
		/// </summary>
		private string sStyle;

		/// <summary>
		/// any tag information that is needed.
		/// </summary>
		private string sTagInfo;

		/// <summary>
		/// tells which one of the Type_* constants should be used for the column.
		/// </summary>
		private int iType;

		/// <summary>
		/// provides access to the name of the column.
		/// </summary>
		public string Name
		{
			set
			{
				sName = value;
			}
			get
			{
				return sName;
			}
		}

		/// <summary>
		/// provides access to the HTML width of the column.
		/// </summary>
		public string HtmlWidth
		{
			set
			{
				this.sHtmlWidth = value;
			}
			get
			{
				return this.sHtmlWidth;
			}
		}

		/// <summary>
		/// provides access to the CSS style of the column.
		/// </summary>
		public string Style
		{
			set
			{
				this.sStyle = value;
			}
			get
			{
				return this.sStyle;
			}
		}

		/// <summary>
		/// provides access to the tag information of the column.
		/// </summary>
		public string TagInfo
		{
			set
			{
				this.sTagInfo = value;
			}
			get
			{
				return this.sTagInfo;
			}

		}

		/// <summary>
		/// provides access to the type of the column.
		/// </summary>
		public int Type
		{
			set
			{
				this.iType = value;
			}
			get
			{
				return this.iType;
			}
		}

		/// <summary>
		/// the constructor that can be used to easely create an instance as we think.
		/// </summary>
		/// <param name="name">Name of the column.</param>
		/// <param name="width">HTML width as absolute or relative string measure</param>
		/// <param name="type">Type of the column. Use the constants of this class to assign a value to this variable.</param>
		/// <param name="style">CSS style</param>
		/// <param name="taginfo">Any information that is needed to assign a special behavior for the column.</param>
		public ddmbColumn(string name, string width, int type, string style, string taginfo)
		{
			this.sName = name;
			this.sHtmlWidth = width;
			this.iType = type;
			this.sStyle = style;
			this.sTagInfo = taginfo;
		}
	}
}
