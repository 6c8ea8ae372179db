/*
 * Writes the rows of a grid frame's DataTable into a new one-sheet Excel workbook at the given
 * path. Above the data it writes a header block: report name, a localized caption, user and
 * company, a timestamp and, when filter values are given, filter lines. The short overload
 * forwards empty filter strings, so no filter block appears. Every cell is an inline string, and
 * rows are appended in order without explicit indexes, so each append becomes the next sheet row.
 * A failure is logged and returned as false, and the document is closed either way.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using BrimeVik;
using log4net;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using PelteLin.NET;
using DataField = BrimeVik.DataField;

namespace LPWASInterface
{
    public class ASReportGenerator
    {
        /// <summary>
        /// One logger shared by all instances, named after the declaring type.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public ASReportGenerator()
        {
        }

        /// <summary>
        /// Report without filter lines; the eight empty strings passed below make the filter test
        /// false.
        /// </summary>
        public Boolean GenerateReport(string filename, string reportName,
            BrimeVik.GridViewFrame frame,
            LPWebFrontend lpwebfrontent,
            SJDBProperty dbp)
        {
            return GenerateReport(filename, reportName, frame, lpwebfrontent, dbp, "", "", "", "", "", "", "", "");
        }

        /// <summary>
        /// Builds the workbook and returns true on success or false after logging an exception.
        /// prj, key, cust, from, to and val each add a filter line when non-empty; field and cond
        /// are printed only beside a non-empty val.
        /// </summary>
        public Boolean GenerateReport(string filename, string reportName,
            BrimeVik.GridViewFrame frame,
            LPWebFrontend lpwebfrontent,
            SJDBProperty dbp,
            string prj,
            string key,
            string from,
            string to,
            string field,
            string cond,
            string val,
            string cust)

        {
            // Starts true and is cleared only in the catch, so the return value reflects whether
            // the try block ran to its end.
            Boolean transactionOK = true;
            // Declared outside the try so the finally block can close it even when a later step
            // throws.
            SpreadsheetDocument spreadsheetDocument = null;
            try
            {
                // The cast gives null when the grid's source is not a DataTable; the data loop
                // then throws on table.Rows and the method returns false.
                DataTable table = frame.Grid.DataSource as DataTable;
                spreadsheetDocument = SpreadsheetDocument.Create(filename, SpreadsheetDocumentType.Workbook);

                // ExcelWriter
                WorkbookPart workbookpart = spreadsheetDocument.AddWorkbookPart();

                // The worksheet part is added before the Workbook element exists; its relationship
                // id is looked up again when the Sheet entry is created at the end.
                WorksheetPart worksheetPart = workbookpart.AddNewPart<WorksheetPart>();
                workbookpart.Workbook = new Workbook();

                // Collects every row in order: report name, blank, caption, user and company,
                // timestamp, blank, optional filter block, column captions, then one row per table
                // row.
                SheetData sheetData = new SheetData();

                Row row = new Row();
                // Row 1 holds the report name in column A.
                Cell cell = new Cell(new InlineString(new Text(reportName))) { DataType = CellValues.InlineString };

                row.Append(cell);

                sheetData.Append(row);

                row = new Row();
                // Blank spacer row 2.
                cell = new Cell(new InlineString(new Text("")))
                { DataType = CellValues.InlineString };

                row.Append(cell);

                sheetData.Append(row);

                 row = new Row();
                // Row 3 is the text stored under id 472 for the front end's current language.
                cell = new Cell(new InlineString(new Text(
                    MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontent.Language, 472))))
                { DataType = CellValues.InlineString };
                row.Append(cell);

                sheetData.Append(row);

                row = new Row();

                // Full name of the logged-in user, built as first name, a space, then last name.
                string usr = lpwebfrontent.userloggedin.getFieldByName("Firstname").AsString + " " +
                    lpwebfrontent.userloggedin.getFieldByName("Lastname").AsString;

                // Company name read through the database property helper; it may come back empty.
                string comp = dbp.getStr("select Companyname from tblCompanyinformation",
                   "Companyname");

                string usrandcomp = usr;
                // With no company the cell holds only the name, so no trailing comma appears; e.g.
                // name "A B" and company "C" give "A B, C".
                if (!string.IsNullOrEmpty(comp))
                {
                    usrandcomp += ", " + comp;
                }

                cell = new Cell(new InlineString(new Text(usrandcomp)))
                { DataType = CellValues.InlineString };

                row.Append(cell);

                sheetData.Append(row);

                row = new Row();
                // Row 5: the current time formatted with the general "G" pattern of the current
                // culture, then converted by the front end's date display routine.
                cell = new Cell(new InlineString(new Text(
                    lpwebfrontent.DataManipulation.DateTime.DB2DisplayValue(DateTime.Now.ToString("G"), ""))))
                { DataType = CellValues.InlineString };

                row.Append(cell);

                sheetData.Append(row);

                row = new Row();
                // Blank spacer row 6 before the filter block or the column captions.
                cell = new Cell(new InlineString(new Text("")))
                { DataType = CellValues.InlineString };

                row.Append(cell);
                sheetData.Append(row);

                //now the filter
                if (!string.IsNullOrEmpty(prj) || !string.IsNullOrEmpty(key) || !string.IsNullOrEmpty(cust) ||
                    !string.IsNullOrEmpty(from) || !string.IsNullOrEmpty(to) || !string.IsNullOrEmpty(val))
                {
                    //Filter:
                    row = new Row();
                    // The enclosing test leaves out field and cond, so those two alone never
                    // produce a filter block. The "Filter:" heading is a fixed text, not a
                    // localized one.
                    cell = new Cell(new InlineString(new Text("Filter:")))
                    { DataType = CellValues.InlineString };

                    row.Append(cell);
                    sheetData.Append(row);

                    if (!string.IsNullOrEmpty(prj))
                    {
                        // Each filter line starts with an empty cell, so labels sit in column B
                        // under the "Filter:" heading.
                        row = new Row();
                        cell = new Cell(new InlineString(new Text("")))
                        { DataType = CellValues.InlineString };

                        row.Append(cell);

                        // Label is the localized text for id 40 followed by a colon, and the value
                        // goes in column C.
                        cell = new Cell(new InlineString(new Text(
                        MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontent.Language, 40) + ":")))
                        { DataType = CellValues.InlineString };

                        row.Append(cell);

                        cell = new Cell(new InlineString(new Text(prj)))
                             { DataType = CellValues.InlineString };
                        row.Append(cell);

                        sheetData.Append(row);

                    }
                    if (!string.IsNullOrEmpty(key))
                    {
                        // Same layout as the line above, labelled with text id 39.
                        row = new Row();
                        cell = new Cell(new InlineString(new Text("")))
                        { DataType = CellValues.InlineString };

                        row.Append(cell);

                        cell = new Cell(new InlineString(new Text(
                        MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontent.Language, 39) + ":")))
                        { DataType = CellValues.InlineString };

                        row.Append(cell);

                        cell = new Cell(new InlineString(new Text(key)))
                             { DataType = CellValues.InlineString };
                        row.Append(cell);

                        sheetData.Append(row);

                    }

                    if (!string.IsNullOrEmpty(cust))
                    {
                        // Same layout, labelled with text id 38.
                        row = new Row();
                        cell = new Cell(new InlineString(new Text("")))
                        { DataType = CellValues.InlineString };

                        row.Append(cell);

                        cell = new Cell(new InlineString(new Text(
                        MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontent.Language, 38) + ":")))
                        { DataType = CellValues.InlineString };

                        row.Append(cell);

                        cell = new Cell(new InlineString(new Text(cust)))
                             { DataType = CellValues.InlineString };
                        row.Append(cell);

                        sheetData.Append(row);

                    }

                    if (!string.IsNullOrEmpty(val))
                    {
                        // Condition line without a localized label: blank, field, cond, val in
                        // columns A to D; e.g. "Status", "=", "Open" give blank | Status | = |
                        // Open.
                        row = new Row();
                        cell = new Cell(new InlineString(new Text("")))
                        { DataType = CellValues.InlineString };

                        row.Append(cell);

                        cell = new Cell(new InlineString(new Text(field)))
                        { DataType = CellValues.InlineString };
                        row.Append(cell);

                        cell = new Cell(new InlineString(new Text(cond)))
                        { DataType = CellValues.InlineString };
                        row.Append(cell);

                        cell = new Cell(new InlineString(new Text(val)))
                             { DataType = CellValues.InlineString };
                        row.Append(cell);

                        sheetData.Append(row);

                    }
                    // Date range: a single row whose content depends on which bounds are present.
                    if (!string.IsNullOrEmpty(from) || !string.IsNullOrEmpty(to))
                    {
                        if (!string.IsNullOrEmpty(from) && !string.IsNullOrEmpty(to))
                        {
                            // Both bounds present: blank | label 51: | from | label 52: | to, five
                            // cells in one row.
                            row = new Row();
                            cell = new Cell(new InlineString(new Text("")))
                            { DataType = CellValues.InlineString };

                            row.Append(cell);

                            cell = new Cell(new InlineString(new Text(
                            MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontent.Language, 51) + ":")))
                            { DataType = CellValues.InlineString };

                            row.Append(cell);

                            cell = new Cell(new InlineString(new Text(from)))
                                 { DataType = CellValues.InlineString };
                            row.Append(cell);

                            cell = new Cell(new InlineString(new Text(
                            MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontent.Language, 52) + ":")))
                            { DataType = CellValues.InlineString };

                            row.Append(cell);

                            cell = new Cell(new InlineString(new Text(to)))
                                 { DataType = CellValues.InlineString };
                            row.Append(cell);
                            sheetData.Append(row);
                        }
                        else if (!string.IsNullOrEmpty(from))
                        {
                            // Only the lower bound is present, so only the label 51 pair is
                            // written.
                            row = new Row();
                            cell = new Cell(new InlineString(new Text("")))
                            { DataType = CellValues.InlineString };

                            row.Append(cell);

                            cell = new Cell(new InlineString(new Text(
                            MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontent.Language, 51) + ":")))
                            { DataType = CellValues.InlineString };

                            row.Append(cell);

                            cell = new Cell(new InlineString(new Text(from)))
                                 { DataType = CellValues.InlineString };
                            row.Append(cell);

                            sheetData.Append(row);

                        }
                        else
                        {
                            // Only the upper bound is present, so only the label 52 pair is
                            // written.
                            row = new Row();
                            cell = new Cell(new InlineString(new Text("")))
                            { DataType = CellValues.InlineString };

                            row.Append(cell);

                            cell = new Cell(new InlineString(new Text(
                            MKLanguageCollection.LanguageCollection.getTextForID(lpwebfrontent.Language, 52) + ":")))
                            { DataType = CellValues.InlineString };

                            row.Append(cell);

                            cell = new Cell(new InlineString(new Text(to)))
                                 { DataType = CellValues.InlineString };
                            row.Append(cell);

                            sheetData.Append(row);

                        }
                    }
                    // Blank row closing the filter block, keeping it apart from the column
                    // captions.
                    row = new Row();
                    cell = new Cell(new InlineString(new Text("")))
                    { DataType = CellValues.InlineString };

                    row.Append(cell);
                    sheetData.Append(row);

                }

                //column descriptions
                row = new Row();

                // Caption row: only fields visible in the grid with a non-empty caption get a
                // cell, packed left. Because of this, sheet column positions can differ from
                // DataFields indexes.
                for (int i = 0; i < frame.DataFields.Count; i++)
                {
                    DataField field1 = frame.DataFields.Get(i);
                    if (field1.VisibleInGrid && !string.IsNullOrEmpty(field1.Caption))
                    {
                        cell = new Cell(new InlineString(new Text(field1.Caption)))
                        { DataType = CellValues.InlineString };
                        row.Append(cell);
                    }
                }

                // Appended even when no field qualifies, leaving an empty row.
                sheetData.Append(row);

                //data
                for (int j = 0; j < table.Rows.Count; j++)
                {
                    row = new Row();
                    for (int i = 0; i < frame.DataFields.Count; i++)
                    {
                        DataField field1 = frame.DataFields.Get(i);
                        // Must use the same test as the caption loop; otherwise data cells shift
                        // against their captions.
                        if (!field1.VisibleInGrid || string.IsNullOrEmpty(field1.Caption))
                            continue;

                        string value1;
                        // Fields marked for manipulation are converted from their stored form to
                        // display text before writing.
                        if (field1.Manipulate)
                        {
                            if (field1.ManipulationData.IsDepending)
                            {
                                // For dependent fields the second argument is the value of another
                                // column of the same row, at the index GetDepGridIndex picks from
                                // the table's columns and this field's raw value.
                                value1 = field1.ManipulationData.DB2DisplayValue(
                                    table.Rows[j][field1.Field].ToString(),
                                    table.Rows[j].ItemArray.GetValue(field1.ManipulationData.GetDepGridIndex(table.Columns,
                                    table.Rows[j][field1.Field].ToString())).ToString());
                            }
                            else
                            {
                                value1 = field1.ManipulationData.DB2DisplayValue(table.Rows[j][field1.Field].ToString(), "");
                            }
                        }
                        else
                        {
                            // Unmanipulated values are written as their ToString text; a DBNull
                            // cell becomes an empty string.
                            value1 = table.Rows[j][field1.Field].ToString();
                        }
                        cell = new Cell(new InlineString(new Text(value1)))
                        { DataType = CellValues.InlineString };

                        row.Append(cell);
                    }
                    sheetData.Append(row);
                }


                // The worksheet wraps all collected rows and is saved before the workbook's sheet
                // list is built.
                worksheetPart.Worksheet = new Worksheet(sheetData);
                worksheetPart.Worksheet.Save();

                // Add Sheets to the Workbook.
                workbookpart.Workbook.AppendChild<Sheets>(new Sheets());

                // Append a new worksheet and associate it with the workbook.
                Sheets sheets = workbookpart.Workbook.GetFirstChild<Sheets>();

                // Links the only worksheet part to the workbook as sheet 1; reportName is also the
                // sheet tab's name.
                Sheet sheet = new Sheet()
                {
                    Id = workbookpart.GetIdOfPart(workbookpart.WorksheetParts.First()),
                    SheetId = 1,
                    Name = reportName
                };

                sheets.AppendChild(sheet);

                // Saves the workbook part after the Sheets element is complete.
                workbookpart.Workbook.Save();
            }
            catch (Exception ex)
            {
                // Any exception, whether from the spreadsheet SDK, the data access or the language
                // lookups, is logged and turned into a false result instead of being thrown to the
                // caller.
                transactionOK = false;
                log.Error("ASReportGenerator.GenerateReport causes an exception: ", ex);
            }

            finally
            {
                // Null when Create itself threw; otherwise Close writes and releases the package
                // on both success and failure.
                if (spreadsheetDocument != null)
                    spreadsheetDocument.Close();
            }

            return transactionOK;
        }

    }
}
