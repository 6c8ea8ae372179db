/*
 * Wraps an ASP.NET GridView so that its columns come from a DataFields collection, and rewrites
 * each bound row for display. The constructor sets paging and attaches OnRowDataBound and
 * OnDataBound to the grid. OnSorting and OnPageIndexChanging are left for the caller to attach.
 * During binding, OnRowDataBound rewrites every data cell: image URLs, JavaScript click calls,
 * page-index links, mailto links and info-box hovers. OnDataBound then runs once after the rows
 * and sets column visibility, using the DisplayImage flag that the row pass sets on image fields.
 * Every handler reads gv.DataSource as a DataTable, so a DataTable must be bound before any
 * binding or event.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Collections;
using System.Web.Security;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace BrimeVik
{
    /// <summary>
    /// Kapselt die Anzeige und Bearbeitungsfunktionen für ein GridView
    /// </summary>
    public class GridViewFrame
    {
        /// <summary>
        /// The wrapped grid, assigned only in the constructor; every handler works on this instance
        /// rather than on the event sender.
        /// </summary>
        private GridView gv;
        /// <summary>
        /// DataFields für die Spaltenbreite etc.
        /// </summary>
        private DataFields dfColumns = new DataFields();
        /// <summary>
        /// Gibt die verwendeten DataFields aus
        /// </summary>
        public DataFields DataFields
        {
            get { return dfColumns; }
            // Replacing the collection changes which DataField each cell maps to in OnRowDataBound
            // right away, but GenerateColumns rebuilds the grid columns only when the count
            // differs.
            set { dfColumns = value; }
        }
        /// <summary>
        /// Grid wird von anderer Klasse verwendet.
        /// </summary>
        public GridView Grid
        {
            get { return gv; }
        }

        /// <summary>
        /// Generiert das DataBinding für die vorhandenen DataFields.
        /// </summary>
        public void GenerateColumns()
        {
            DataField df;
            if (dfColumns != null)
            {
                // Columns are rebuilt only when the counts disagree. With 5 grid columns and 5
                // DataFields nothing changes, even if the fields themselves are different.
                if (gv.Columns.Count != dfColumns.Count)
                {
                    gv.Columns.Clear();
                    for (int i = 0; i < dfColumns.Count; i++)
                    {
                        df = dfColumns.Get(i);
                        // Each DataField supplies its own column object for its control type; any
                        // type not listed here, InfoBox-style fields included, becomes a plain
                        // BoundField.
                        switch (df.ControlType)
                        {
                            case ControlType.HyperLink:
                                gv.Columns.Add(df.AsHyperLinkField);
                                break;
                            case ControlType.EmailLink:
                                gv.Columns.Add(df.AsEmailField);
                                break;
                            case ControlType.Image:
                                gv.Columns.Add(df.AsImageField);
                                break;
                            case ControlType.ImageJS:
                                gv.Columns.Add(df.AsImageJSField);
                                break;
                            case ControlType.ImageLink:
                                gv.Columns.Add(df.AsImageLinkField);
                                break;
                            case ControlType.CheckBox:
                                gv.Columns.Add(df.AsCheckBoxField);
                                break;
                            default:
                                gv.Columns.Add(df.AsBoundField);
                                break;
                        }
                    }
                    // Set again after the rebuild so the grid shows only the generated columns and
                    // adds none of its own from the data.
                    gv.AutoGenerateColumns = false;
                }
            }
        }

        #region Konstruktoren, Destruktor
        /// <summary>
        /// Stellt ein neues GridView auf die Basissettings ein
        /// </summary>
        public GridViewFrame(GridView gridview)
        {
            gv = gridview;
            gv.AutoGenerateColumns = false;
            gv.PagerSettings.Mode = PagerButtons.NumericFirstLast;
            gv.PagerSettings.Position = PagerPosition.TopAndBottom;
            // Only these two events are hooked here; sorting and paging work only if the page
            // attaches OnSorting and OnPageIndexChanging itself.
            gv.RowDataBound += OnRowDataBound;
            gv.DataBound += OnDataBound;
        }
        #endregion
        /// <summary>
        /// Beim Sortieren im Grid wird die Übergebene Datatable sortiert und neu gebunden
        /// </summary>
        public void OnSorting(object sender, GridViewSortEventArgs e)
        {
            // The DataSource must be a DataTable, because the sort is written into its
            // DefaultView. The grid binds a DataTable through that view, so the rebind shows the
            // new order. For example, expression "Name" with descending direction gives "Name
            // DESC".
            DataTable dt = gv.DataSource as DataTable;
            dt.DefaultView.Sort = e.SortExpression + (e.SortDirection == SortDirection.Descending ? " DESC" : " ASC");
            gv.DataBind();
        }
        /// <summary>
        /// Regelt Events, die gelten sollen, wenn das Binding abgeschlossen ist
        /// </summary>
        public void OnDataBound(object sender, EventArgs e)
        {
            // Runs after all RowDataBound events of this binding, so the DisplayImage flags set
            // there describe the rows just rendered.
            DataTable dbtable = gv.DataSource as DataTable;
            //Zerkleinerung mittels Unschrittzähler
            for (int i = dbtable.Columns.Count - 1; 0 <= i; i--)
            {
                // Columns are matched to DataFields by column name; table columns without a
                // DataField keep their current grid visibility.
                DataField df = DataFields.Get(dbtable.Columns[i].ColumnName);
                if (df != null)
                {
                    // df.Index is the grid column position of the field, which need not equal the
                    // table column position i.
                    Grid.Columns[df.Index].Visible = df.VisibleInGrid;
                    // Bei den Bildern wird geprüft, ob ein Bild in den Daten vorhanden ist
                    // Wenn ja die Spalte angezeigt, falls nicht ausblenden
                    if (df.IsImageField)
                    {
                        // An image column stays visible only if at least one row set DisplayImage
                        // while binding; with no image in any row the column is hidden.
                        if (!df.DisplayImage)
                        {
                            Grid.Columns[df.Index].Visible = false;
                        }
                        else
                        {
                            // The flag is reset so the next binding starts from false and must
                            // prove again that it has an image.
                            df.DisplayImage = false;
                        }
                    }
                }
            }
            // With an empty table, one blank row is added and bound, so the grid shows a blank row
            // instead of its empty-data output. This changes the caller's DataTable.
            if (dbtable.Rows.Count == 0)
            {
                // The column types are switched to string before the row is added, because a
                // DataColumn's type can only be changed while the table holds no data; this also
                // lets every cell accept "".
                for (int i = 0; i < dbtable.Columns.Count; ++i)
                    dbtable.Columns[i].DataType = typeof(string);
                DataRow dr = dbtable.Rows.Add();
                for (int i = 0; i < dbtable.Columns.Count; ++i)
                    dr[i] = "";
                // The rebind raises OnDataBound again; now Rows.Count is 1, so this branch does
                // not repeat.
                gv.DataBind();
            }
        }

        /// <summary>
        /// Regelt die die Bearbeitung der gebundenen Daten in den einzelnen Spalten des GridViews
        /// </summary>
        public void OnRowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Header, footer and pager rows are skipped; only data rows are rewritten.
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                DataField temp;
                // The table is needed only by the dependent-field branch, to resolve the other
                // column's index.
                DataTable dtable = gv.DataSource as DataTable;
                for (int i = 0; i < e.Row.Cells.Count; i++)
                {
                    // Cell i is matched to the i-th DataField by position. Cells beyond the field
                    // count are looked up by the row item's string form, and any cell without a
                    // field is left unchanged.
                    if (i < dfColumns.Count) temp = dfColumns.Get(i);
                    else temp = dfColumns.Get(e.Row.DataItem.ToString());
                    if (temp == null) continue;

                    // Für die Anfügung von Links
                    if (temp.Manipulate)
                    {
                        #region ImageField
                        if (temp.IsImageField)
                        {
                            // Bildersuche nach einer HREF Control, bei zusammengesetzten Pfaden
                            // durch ; getrennt
                            for (int j = 0; j < e.Row.Cells[i].Controls.Count; j++)
                            {
                                if (e.Row.Cells[i].Controls[j].ToString() == "System.Web.UI.WebControls.Image")
                                {
                                    // An image with an empty URL is removed. The loop breaks right
                                    // after, so the shifted control indexes are never used.
                                    if ((e.Row.Cells[i].Controls[j] as Image).ImageUrl != "")
                                    {
                                        // A ';'-separated value yields one image per part. The
                                        // first part reuses the existing control and later parts
                                        // are appended as new Images. For "a;b", the first image
                                        // gets ImageURL plus the display value of "a", and a new
                                        // image is made for "b".
                                        if ((e.Row.Cells[i].Controls[j] as Image).ImageUrl.IndexOf(";") != -1)
                                        {
                                            ArrayList arlist = String2ArrayList((e.Row.Cells[i].Controls[j] as Image).ImageUrl, ";");
                                            for (int k = 0; k < arlist.Count; k++)
                                            {
                                                if (k == 0)
                                                {
                                                    Image imgTemp = (e.Row.Cells[i].Controls[j] as Image);
                                                    imgTemp.AlternateText = temp.ManipulationData.DB2ImageText(arlist[k].ToString());
                                                    imgTemp.ToolTip = imgTemp.AlternateText;
                                                    imgTemp.ImageUrl = temp.ImageURL + temp.ManipulationData.DB2DisplayValue(arlist[k].ToString(), "");
                                                }
                                                else
                                                {
                                                    Image imtemp = new Image();
                                                    imtemp.AlternateText = temp.ManipulationData.DB2ImageText(arlist[k].ToString());
                                                    imtemp.ToolTip = imtemp.AlternateText;
                                                    imtemp.ImageUrl = temp.ImageURL + temp.ManipulationData.DB2DisplayValue(arlist[k].ToString(), "");
                                                    e.Row.Cells[i].Controls.Add(imtemp);
                                                }
                                            }
                                            // Tells OnDataBound that this column has at least one
                                            // image, so it stays visible.
                                            temp.DisplayImage = true;
                                        }
                                        else
                                        {
                                            Image imgTemp = (e.Row.Cells[i].Controls[j] as Image);
                                            imgTemp.AlternateText = temp.ManipulationData.DB2ImageText((e.Row.Cells[i].Controls[j] as Image).ImageUrl);
                                            imgTemp.ToolTip = imgTemp.AlternateText;
                                            imgTemp.ImageUrl = temp.ImageURL + temp.ManipulationData.DB2DisplayValue((e.Row.Cells[i].Controls[j] as Image).ImageUrl, "");
                                            temp.DisplayImage = true;
                                        }
                                    }
                                    else
                                    {
                                        e.Row.Cells[i].Controls.RemoveAt(j);
                                    }
                                    break;
                                }
                            }
                        }
                        #endregion ImageField

                        #region ImageJSField
                        else if (temp.IsImageJSField)
                        {
                            // Generiert die JavaScript-Methode aus dem Funktionsnamen, die bereits
                            // als String in dem DatenFeld steht.
                            string[] datafields = temp.Parent.DataNavigateUrlFields;
                            // Builds the argument list for the client function from the cells
                            // named in the parent's DataNavigateUrlFields. Each value is quoted
                            // and JavaScript-encoded, so x and O'Neil give Func('x', 'O\'Neil').
                            // Cells left of column i already hold their converted text, while
                            // cells to the right still hold the raw bound text.
                            string js = "";
                            for (int j = 0; j < datafields.Length; j++)
                            {
                                TableCell cell = e.Row.Cells[temp.Parent[datafields[j]].Index];
                                if (!String.IsNullOrEmpty(js))
                                    js += ", ";
                                // For hyperlink columns the value is taken from the link's text,
                                // which requires the link to be the cell's first control.
                                if (temp.Parent[datafields[j]].IsHyperLinkField)
                                    js += "'" + HttpUtility.JavaScriptStringEncode(((cell.Controls[0]) as HyperLink).Text) + "'";
                                else
                                    js += "'" + HttpUtility.JavaScriptStringEncode(cell.Text) + "'";
                            }
                            js = temp.JSFunction + "(" + js + ")";
                            // Bildersuche nach einer HREF Control, bei zusammengesetzten Pfaden
                            // durch ; getrennt
                            for (int j = 0; j < e.Row.Cells[i].Controls.Count; j++)
                            {
                                if (e.Row.Cells[i].Controls[j].ToString() == "System.Web.UI.WebControls.Image")
                                {
                                    if ((e.Row.Cells[i].Controls[j] as Image).ImageUrl != "")
                                    {
                                        if ((e.Row.Cells[i].Controls[j] as Image).ImageUrl.IndexOf(";") != -1)
                                        {
                                            ArrayList arlist = String2ArrayList((e.Row.Cells[i].Controls[j] as Image).ImageUrl, ";");
                                            for (int k = 0; k < arlist.Count; k++)
                                            {
                                                if (k == 0)
                                                {
                                                    Image imgTemp = (e.Row.Cells[i].Controls[j] as Image);
                                                    imgTemp.AlternateText = temp.ManipulationData.DB2ImageText(arlist[k].ToString());
                                                    imgTemp.ToolTip = imgTemp.AlternateText;
                                                    imgTemp.ImageUrl = temp.ImageURL + temp.ManipulationData.DB2DisplayValue(arlist[k].ToString(), "");
                                                    // The click call and pointer cursor make the image
                                                    // act like a button that runs the built JavaScript.
                                                    imgTemp.Attributes.Add("onclick", js);
                                                    imgTemp.Attributes.Add("style", "cursor: pointer;");
                                                }
                                                else
                                                {
                                                    Image imtemp = new Image();
                                                    imtemp.AlternateText = temp.ManipulationData.DB2ImageText(arlist[k].ToString());
                                                    imtemp.ToolTip = imtemp.AlternateText;
                                                    imtemp.ImageUrl = temp.ImageURL + temp.ManipulationData.DB2DisplayValue(arlist[k].ToString(), "");

                                                    // For later parts the click attributes are set on
                                                    // the first image again; the appended images receive
                                                    // no onclick.
                                                    Image imgTemp = (e.Row.Cells[i].Controls[j] as Image);
                                                    imgTemp.Attributes.Add("onclick", js);
                                                    imgTemp.Attributes.Add("style", "cursor: pointer;");
                                                    e.Row.Cells[i].Controls.Add(imtemp);
                                                }
                                            }
                                            // Marks the column as having an image for OnDataBound,
                                            // as in the plain image branch.
                                            temp.DisplayImage = true;
                                        }
                                        else
                                        {
                                            Image imgTemp = (e.Row.Cells[i].Controls[j] as Image);
                                            imgTemp.AlternateText = temp.ManipulationData.DB2ImageText((e.Row.Cells[i].Controls[j] as Image).ImageUrl);
                                            imgTemp.ToolTip = imgTemp.AlternateText;
                                            imgTemp.ImageUrl = temp.ImageURL + temp.ManipulationData.DB2DisplayValue((e.Row.Cells[i].Controls[j] as Image).ImageUrl, "");
                                            imgTemp.Attributes.Add("onclick", js);
                                            imgTemp.Attributes.Add("style", "cursor: pointer;");
                                            temp.DisplayImage = true;
                                        }
                                    }
                                    else
                                    {
                                        e.Row.Cells[i].Controls.RemoveAt(j);
                                    }
                                    break;
                                }
                            }
                        }
                        #endregion ImageJSField

                        #region ImageLinkField
                        else if (temp.IsImageLinkField)
                        {
                            // Bildersuche nach einer HREF Control
                            for (int j = 0; j < e.Row.Cells[i].Controls.Count; j++)
                            {
                                // The link gets the current zero-based page index appended, e.g.
                                // the third page adds "&PI=2". The image is placed inside the link
                                // only when its combined URL does not end with "/"; otherwise the
                                // link keeps only its text.
                                if (e.Row.Cells[i].Controls[j].ToString() == "System.Web.UI.WebControls.HyperLink")
                                {
                                    (e.Row.Cells[i].Controls[j] as HyperLink).NavigateUrl += "&PI=" + gv.PageIndex; //PageIndex ist schon 0-basierend
                                    Image img = new Image();
                                    img.AlternateText = temp.ManipulationData.DB2ImageText((e.Row.Cells[i].Controls[j] as HyperLink).Text); //getImageText
                                    img.ToolTip = img.AlternateText;
                                    img.ImageUrl = temp.ImageURL + temp.ManipulationData.DB2DisplayValue((e.Row.Cells[i].Controls[j] as HyperLink).Text, "");
                                    // Bei Infofeldern wird der Inhalt nicht als HREF verlinkt, sondern ersetzt
                                    // durch ein Image.
                                    if (!img.ImageUrl.EndsWith("/"))
                                    {
                                        (e.Row.Cells[i].Controls[j] as HyperLink).Controls.Add(img);
                                    }
                                    // Only the first HyperLink in the cell is changed.
                                    break;
                                }
                            }
                        }
                        #endregion ImageLinkField
                        else if (temp.ManipulationData.IsDepending)
                        {
                            // The second argument is the value of another column in the same
                            // DataTable row, chosen by GetDepGridIndex. The row is taken from the
                            // bound data item.
                            e.Row.Cells[i].Text = temp.ManipulationData.DB2DisplayValue(e.Row.Cells[i].Text, ((DataRowView)e.Row.DataItem).Row.ItemArray.GetValue(temp.ManipulationData.GetDepGridIndex(dtable.Columns, e.Row.Cells[i].Text)).ToString());
                        }
                        else
                        {
                            // Other manipulated fields have their text replaced by the converted
                            // display value, with no dependent value passed.
                            e.Row.Cells[i].Text = temp.ManipulationData.DB2DisplayValue(e.Row.Cells[i].Text, "");
                        }
                    }

                    #region EmailField
                    else if (temp.IsEmailField)
                    {
                        // The link target becomes "mailto:" followed by the displayed link text,
                        // and the text itself stays unchanged.
                        for (int j = 0; j < e.Row.Cells[i].Controls.Count; j++)
                        {
                            if (e.Row.Cells[i].Controls[j].ToString() == "System.Web.UI.WebControls.HyperLink")
                            {
                                (e.Row.Cells[i].Controls[j] as HyperLink).NavigateUrl = "mailto:" + (e.Row.Cells[i].Controls[j] as HyperLink).Text;
                                break;
                            }
                        }
                    }
                    #endregion EmailField

                    #region InfoBox
                    else if (temp.IsInfoBox)
                    {
                        // The hover handlers call the client functions ShowInfoBox and
                        // CloseInfoBox, which the page must define. The page index is appended as
                        // for plain hyperlinks.
                        for (int j = 0; j < e.Row.Cells[i].Controls.Count; j++)
                        {
                            if (e.Row.Cells[i].Controls[j].ToString() == "System.Web.UI.WebControls.HyperLink")
                            {
                                (e.Row.Cells[i].Controls[j] as HyperLink).Attributes.Add("onmouseover", "ShowInfoBox('InfoBoxPlaceholder', this)");
                                (e.Row.Cells[i].Controls[j] as HyperLink).Attributes.Add("onmouseout", "CloseInfoBox()");
                                (e.Row.Cells[i].Controls[j] as HyperLink).NavigateUrl += "&PI=" + gv.PageIndex;
                                break;
                            }
                        }
                    }
                    #endregion InfoBox

                    #region HyperLink
                    else if (temp.IsHyperLinkField)
                    {
                        // Alle Hyperlinks im angegebenen Index werden in die Liste eingereiht
                        for (int j = 0; j < e.Row.Cells[i].Controls.Count; j++)
                        {
                            // After "&PI=" is added, each '?' after the first is turned into '&',
                            // working from the last one back. For example, "p.aspx?a=1?b=2&PI=0"
                            // becomes "p.aspx?a=1&b=2&PI=0". A URL without any '?' is left as is.
                            if (e.Row.Cells[i].Controls[j].ToString() == "System.Web.UI.WebControls.HyperLink")
                            {
                                (e.Row.Cells[i].Controls[j] as HyperLink).NavigateUrl += "&PI=" + gv.PageIndex;
                                while ((e.Row.Cells[i].Controls[j] as HyperLink).NavigateUrl.IndexOf("?") != (e.Row.Cells[i].Controls[j] as HyperLink).NavigateUrl.LastIndexOf("?"))
                                    (e.Row.Cells[i].Controls[j] as HyperLink).NavigateUrl = (e.Row.Cells[i].Controls[j] as HyperLink).NavigateUrl.Substring(0, (e.Row.Cells[i].Controls[j] as HyperLink).NavigateUrl.LastIndexOf("?")) + "&" + (e.Row.Cells[i].Controls[j] as HyperLink).NavigateUrl.Substring((e.Row.Cells[i].Controls[j] as HyperLink).NavigateUrl.LastIndexOf("?") + 1);
                                break;
                            }
                        }
                    }
                    #endregion HyperLink

                }
            }
        }
        /// <summary>
        /// Beim Sprung auf eine andere Seite des Grid wird die gewünschte neue Seite geladen
        /// </summary>
        public void OnPageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // Rebinding uses the DataSource already on the grid, so it must have been set again in
            // this request for the new page to show data.
            gv.PageIndex = e.NewPageIndex;
            gv.DataBind();
        }

        #region String2ArrayList
        /// <summary>
        /// Splittet einen String und trennt ihn mittels eines Seperators auf
        /// </summary>
        /// <param name="sString">Source String</param>
        /// <param name="sSeperator">String, der seperieren soll</param>
        /// <returns>ArrayList</returns>
        private ArrayList String2ArrayList(string sString, string sSeperator)
        {
            // Scans the input one character at a time and compares the window starting there with
            // the separator. A match closes the current part and starts a new one. With ";",
            // "a;;b" gives "a", "", "b" and ";a" gives "", "a".
            ArrayList arlist = new ArrayList();
            string strTemp = "";
            string seperator = "";
            for (int i = 0; i < sString.Length; i++)
            {
                seperator = "";
                for (int j = 0; j < sSeperator.Length; j++)
                {
                    // Near the end of the input the window is shorter than the separator, so it
                    // cannot match there.
                    if (i + j < sString.Length)
                        seperator += sString[i + j];
                }
                if (seperator == sSeperator)
                {
                    arlist.Add(strTemp);
                    strTemp = "";
                }
                else
                {
                    strTemp += sString[i];
                }
            }
            // The last part is added only if it is non-empty, so "a;" gives just "a" and an empty
            // input gives an empty list.
            if (strTemp != "") arlist.Add(strTemp);
            return arlist;
        }
        #endregion
    }
}
