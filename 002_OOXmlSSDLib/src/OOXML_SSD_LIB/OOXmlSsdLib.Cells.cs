/*
 * These methods read and edit the document selected by m_curtDocID and the worksheet held in its
 * worksheetPart. They cover sheet names and 1-based sheet positions, column widths in the
 * worksheet's Columns element and row heights in SheetData. They also write cell values as shared
 * strings, dates or numbers, read values and value types back, and give a cell a font by cloning
 * its cell format. Most methods first check that workbookPart is set, and the sheet queries also
 * need a non-zero curtSheetID, so a document and sheet must be selected beforehand. SetValue and
 * SetFont save the worksheet at once; the width and height setters only change the in-memory tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Office2013.ExcelAc;
using System.Drawing;

using  DocumentFormat.OpenXml.Packaging;
using  DocumentFormat.OpenXml.Spreadsheet;

namespace  OOXML_SSD_LIB
{

    public partial class OOXmlSsdLib
    {

        /// <summary>
        /// Looks up the selected sheet by its SheetId, not by position. Returns 1 and fills Name on
        /// success; otherwise returns 0 with Name left empty.
        /// </summary>
        public int GetCurrentWorkSeetName( ref string Name )
        {
            int nRet = 0;
            Name = "";
            if (null == documents[m_curtDocID].workbookPart)
                return nRet;

            // A curtSheetID of 0 means no sheet is selected, so no lookup is attempted.
            if (documents[m_curtDocID].curtSheetID == 0)
                return nRet;
            Sheet theSheet = documents[m_curtDocID].workbookPart.Workbook
                .Descendants<Sheet>().Where(s => s.SheetId == documents[m_curtDocID].curtSheetID)
                .FirstOrDefault();
            if (theSheet == null)
                return nRet;
            Name = theSheet.Name;
            nRet = 1;
            return nRet;
        }

        // GetCurrentWorkSeetNo
        public int GetCurrentWorkSeetNo()
        {
            // Returns 1 when there is no workbook or when no sheet matches curtSheetID, so the
            // result is always at least 1.
            int nRet = 1;
            if (null == documents[m_curtDocID].workbookPart)
                return nRet;

            int nCnt = GetWorkSheetCount();
            for (int i = 0; i < nCnt; i++)
            {
                // The number returned is the sheet's 1-based position in the workbook's sheet
                // list, which can differ from its SheetId; ElementAt walks the descendants again
                // on each pass.
                Sheet sh = documents[m_curtDocID].workbookPart.Workbook.Descendants<Sheet>().ElementAt( i );
                if (null != sh)
                {
                    if (sh.SheetId == documents[m_curtDocID].curtSheetID)
                    {
                        nRet = i + 1;
                        break;
                    }
                }
            }
            return nRet;
        }

        // GetWorkSeetName
        public int GetWorkSeetName( int No, ref string Name )
        {
            // No is a 1-based position in the sheet list; 0, a negative value or one past
            // GetWorkSheetCount returns 0.
            int nRet = 0;
            Name = "";
            if (null == documents[m_curtDocID].workbookPart)
                return nRet;

            if (No <= 0 || GetWorkSheetCount() < No)
                return nRet;
            Sheet sh = documents[m_curtDocID].workbookPart.Workbook.Descendants<Sheet>().ElementAt( No - 1 );
            if (null != sh)
            {
                Name = sh.Name;
                nRet = 1;
            }
            return nRet;
        }

        /// <summary>
        /// Stores a width for one column, splitting any Column range that covers it so that only
        /// colIndex changes. A positive dWidth is a character count converted to the stored width;
        /// zero or a negative value is stored unchanged.
        /// </summary>
        public void SetCellWidth( int colIndex, double dWidth )
        {
            if (null == documents[m_curtDocID].workbookPart)
                return;
            Worksheet wsh = documents[ m_curtDocID ].worksheetPart.Worksheet;

            // The worksheet schema puts cols before sheetData, so a missing Columns element is
            // inserted ahead of SheetData and appended only when no SheetData exists.
            Columns cols = wsh.Elements<Columns>().FirstOrDefault();
            if (null == cols)
            {
                // first one, insert!
                SheetData sheetData = wsh.Elements<SheetData>().FirstOrDefault();

                if (sheetData != null)
                    cols = wsh.InsertBefore(new Columns(), sheetData);
                else
                {
                    cols = new Columns();
                    wsh.Append(cols);
                }

            }

            DocumentFormat.OpenXml.Spreadsheet.Column column = null;
            // The scan expects Column ranges in ascending Min order; the first range that covers
            // or passes colIndex decides where the new entry goes.
            foreach (DocumentFormat.OpenXml.Spreadsheet.Column col in cols.Elements<DocumentFormat.OpenXml.Spreadsheet.Column>())
            {
                if (col.Min <= colIndex && colIndex <= col.Max)
                {
                    // A single-column range is reused as is and keeps its existing attributes,
                    // including CustomWidth.
                    if (col.Min.Value == col.Max.Value)
                    {
                        column = col;
                        break;
                    }
                    else
                    {
                        column = new DocumentFormat.OpenXml.Spreadsheet.Column()
                        {
                            Min = (UInt32)colIndex,
                            Max = (UInt32)colIndex,
                            CustomWidth = true
                        };
                        if (null != column)
                        {
                            // colIndex at the start of a range: the old range shrinks from the
                            // left and the new column goes in front of it, e.g. 3..7 becomes 3 and
                            // 4..7.
                            if (col.Min.Value == colIndex)
                            {
                                ++col.Min.Value;
                                cols.InsertBefore(column, col);
                                break;
                            }
                            // colIndex at the end of a range: the old range shrinks from the right
                            // and the new column follows it, e.g. 3..7 becomes 3..6 and 7.
                            if (col.Max.Value == colIndex)
                            {
                                --col.Max.Value;
                                cols.InsertAfter(column, col);
                                break;
                            }

                            DocumentFormat.OpenXml.Spreadsheet.Column columnNext = new DocumentFormat.OpenXml.Spreadsheet.Column();
                            if (null != columnNext)
                            {
                                // colIndex inside a range: a deep clone keeps the right part with
                                // all attributes. For example, 3..7 with colIndex 5 becomes 3..4,
                                // the new 5 and the clone 6..7.
                                columnNext = (DocumentFormat.OpenXml.Spreadsheet.Column)col.CloneNode(true);
                                columnNext.Min.Value = (UInt32)(colIndex + 1);
                            }
                            col.Max.Value = (UInt32)(colIndex - 1);
                            cols.InsertAfter(column, col);
                            cols.InsertAfter(columnNext, column);
                            break;
                        }
                    }
                }
                // The first range starting beyond colIndex marks the gap where the column belongs,
                // so the new entry is placed before it to keep the order.
                if (col.Min > colIndex)
                {
                    column = new DocumentFormat.OpenXml.Spreadsheet.Column()
                    {
                        Min = (UInt32)colIndex,
                        Max = (UInt32)colIndex,
                        CustomWidth = true
                    };
                    if (null == column)
                        break;
                    cols.InsertBefore(column, col);
                    break;
                }
            }
            // No range covered or followed colIndex, so the column goes at the end.
            if (null == column)
            {
                column = new DocumentFormat.OpenXml.Spreadsheet.Column()
                {
                    Min = (UInt32)colIndex,
                    Max = (UInt32)colIndex,
                    CustomWidth = true
                };
                if (null != column)
                {
                    cols.Append(column);
                }
            }

            if (null != column)
            {
                double dWidth2 = dWidth;
                // DefaultCharWidth is treated as the pixel width of one character, with 8 used
                // when it is unset or not positive.
                if (dWidth > 0.0)
                {
                    double defaultCharWidth = documents[m_curtDocID].DefaultCharWidth;
                    if (defaultCharWidth <= 0.0)
                        defaultCharWidth = 8.0;
                    // Fractions below one character are rounded up to whole pixels. With width 8:
                    // wUnit is 1/13 and max is 13, so 0.5 gives nWidth 7 and a stored width of
                    // floor(7/8*256)/256 = 0.875.
                    if (dWidth < 1.0)
                    {
                        double wUnit = 1.0 / (defaultCharWidth + 5);
                        int max = (int)(defaultCharWidth + 0.9) + 5;
                        int nWidth = 1;
                        for (; nWidth < max; ++nWidth)
                        {
                            if (dWidth <= nWidth * wUnit)
                                break;
                        }
                        dWidth2 = Math.Floor(nWidth / defaultCharWidth * 256) / 256;
                    }
                    else
                    {
                        // Adds 5 pixels of padding and truncates to 1/256 of a character; with
                        // width 8, 10 characters become floor(85/8*256)/256 = 10.625.
                        dWidth2 = Math.Floor((dWidth2 * defaultCharWidth + 5) / defaultCharWidth * 256) / 256;
                    }
                }
                column.Width = dWidth2;
            }
        }

        /// <summary>
        /// Converts dWidth with UnitConversion and turns the result into the character count that
        /// SetCellWidth expects. Zero is passed through as is, and a negative width leaves the
        /// column unchanged.
        /// </summary>
        public void SetCellWidth2(int colIndex, double dWidth)
        {
            if (dWidth == 0.0)
            {
                SetCellWidth(colIndex, dWidth);
                return;
            }

            if (dWidth > 0.0)
            {
                // The codes 4 and 5 and the 96.0 argument are passed to UnitConversion as given;
                // its result is held in pixels.
                double pixels = UnitConversion(4, dWidth, 5, 96.0);
                double defaultCharWidth = documents[m_curtDocID].DefaultCharWidth;
                if (defaultCharWidth <= 0.0)
                    defaultCharWidth = 8.0;

                double dActual2 = 1.0;
                int max = (int)(defaultCharWidth + 0.9) + 5;
                // Values below the padded width of one character become a fraction of max.
                // SetCellWidth maps that back to whole pixels: with width 8, 7 gives 7/13 and then
                // 0.875.
                if (pixels < max)
                {
                    double wUnit = 1.0 / max;
                    dActual2 = pixels * wUnit;
                }
                else
                {
                    // Larger values lose the 5 pixels of padding and are rounded to two decimals;
                    // with width 8, 85 gives 10.00, which SetCellWidth then stores as 10.625.
                    dActual2 = Math.Floor(((pixels - 5) / defaultCharWidth * 100) + 0.5) / 100;
                }

                if (dActual2 < 0)
                    dActual2 = 0;
                SetCellWidth(colIndex, dActual2);
            }
        }

        /// <summary>
        /// Returns the width of the first Column range that covers colIndex and whose CustomWidth
        /// is absent or true. A hidden column counts as 0, and DefaultColumnWidth is used when no
        /// such range or no Width exists.
        /// </summary>
        public static double GetCellWidth(int colIndex)
        {
            double dRet = documents[m_curtDocID].DefaultColumnWidth;
            if (null != documents[m_curtDocID].workbookPart)
            {
                var theColumn = documents[m_curtDocID].worksheetPart.Worksheet.Elements<Columns>().FirstOrDefault();
                if (null == theColumn)
                    return dRet;

                foreach (DocumentFormat.OpenXml.Spreadsheet.Column tcolumn in theColumn.Elements<DocumentFormat.OpenXml.Spreadsheet.Column>())
                {
                    if (tcolumn.Min.Value <= colIndex && colIndex <= tcolumn.Max.Value)
                    {
                        // A range with CustomWidth explicitly false is skipped, and the search
                        // goes on to later ranges.
                        if (tcolumn.CustomWidth == null || (bool)tcolumn.CustomWidth)
                        {
                            if (tcolumn.Hidden != null && (bool)tcolumn.Hidden)
                            {
                                dRet = 0.0;
                                break;
                            }
                            // A matching range with no Width stops the search and leaves the
                            // default in place.
                            if (tcolumn.Width == null)
                                break;
                            dRet = tcolumn.Width.Value;
                            break;
                        }
                    }
                }
            }
            return dRet;
        }

        public static double GetCellWidthInPixelValue(int colIndex)
        {
            return _GetCellWidthInPixelValue(colIndex);
        }

        /// <summary>
        /// Sets a custom row height, creating the Row when it is missing; Row elements stay in
        /// ascending RowIndex order.
        /// </summary>
        public void SetCellHeight(int rowIndex, double dHeight)
        {
            if (null == documents[m_curtDocID].workbookPart)
                return;
            if (null == documents[m_curtDocID].worksheetPart.Worksheet)
                return;
            Worksheet wsh = documents[m_curtDocID].worksheetPart.Worksheet;
            if (null == wsh)
                return;

            // The SheetData object will contain all the data.
            SheetData sheetData = wsh.GetFirstChild<SheetData>();
            if (null == sheetData)
                return;

            DocumentFormat.OpenXml.Spreadsheet.Row row;
            if (sheetData.Elements<Row>().Where(r => r.RowIndex == rowIndex).Count() != 0)
            {
                row = sheetData.Elements<Row>().Where(r => r.RowIndex == rowIndex).First();
            }
            else
            {
                // If no row, creat a row and insert it
                // If the worksheet does not contain a row with the specified
                // row index, insert one.
                DocumentFormat.OpenXml.Spreadsheet.Row refRow = null;
                // The new row goes before the first row with a higher index, or at the end, so the
                // order that GetCellHeight's fast path relies on is kept.
                foreach (DocumentFormat.OpenXml.Spreadsheet.Row orw in sheetData.Elements<Row>())
                {
                    if (orw.RowIndex > rowIndex)
                    {
                        refRow = orw;
                        break;
                    }
                }
                row = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = (UInt32)rowIndex };
                if (null != refRow)
                {
                    sheetData.InsertBefore(row, refRow);
                }
                else
                {
                    sheetData.Append(row);
                }
            }
            row.Height = dHeight;
            // Marking the height as custom is what makes GetCellHeight report it; a row with
            // CustomHeight false reads back as the default.
            row.CustomHeight = true;
        }

        /// <summary>
        /// Returns the row's stored height, 0 for a hidden row, or DefaultRowHeight when the row,
        /// its Height or a true CustomHeight is missing.
        /// </summary>
        public static double GetCellHeight(int rowIndex)
        {
            double dRet = documents[m_curtDocID].DefaultRowHeight;
            Worksheet wsh = documents[m_curtDocID].worksheetPart.Worksheet;
            if (null == wsh)
                return dRet;

            SheetData sheetData = wsh.GetFirstChild<SheetData>();
            if (null == sheetData)
                return dRet;

            DocumentFormat.OpenXml.Spreadsheet.Row row = null;
            int nCnt = sheetData.Elements<Row>().Count();
            // Fast path for densely filled sheets, where the row at position rowIndex-1 often has
            // RowIndex rowIndex. For rows 1, 2 and 5, asking for row 5 skips this check because
            // only 3 rows exist.
            if (rowIndex <= nCnt)
            {
                DocumentFormat.OpenXml.Spreadsheet.Row row2 = sheetData.Elements<Row>().ElementAt( rowIndex - 1 );
                if (row2.RowIndex == rowIndex)
                    row = row2;
            }
            if (null == row)
            {
                // Falls back to a linear search when the positional guess misses.
                foreach (DocumentFormat.OpenXml.Spreadsheet.Row orw in sheetData.Elements<Row>())
                {
                    if (orw.RowIndex == rowIndex)
                    {
                        row = orw;
                        break;
                    }
                }
            }
            if (null != row)
            {
                // An explicit CustomHeight of false returns the default even when a Height or
                // Hidden flag is present.
                if (row.CustomHeight != null && !(bool)row.CustomHeight)
                    return dRet;
                if (row.Hidden != null && (bool)row.Hidden)
                {
                    dRet = 0.0;
                }
                else if (row.Height != null)
                {
                    dRet = row.Height.Value;
                }
            }
            return dRet;
        }

        /// <summary>
        /// Converts the 1-based column number to its column name; zero or a negative number writes
        /// nothing.
        /// </summary>
        public void SetValue( int colIndex, int rowIndex, object value, int nType, int StyleIndex)
        {
            if ( colIndex <= 0 )
                return;
		    SetValue(_GetColumnName(colIndex), rowIndex, value, nType, StyleIndex);
        }

        /// <summary>
        /// Writes value into the cell. nType 0 or 2 stores a shared string, 3 stores a date and any
        /// other value stores a number. A StyleIndex of 0 or more replaces the cell's style, and a
        /// negative one keeps the current style.
        /// </summary>
        public void SetValue( string columnName, int rowIndex, object value, int nType, int StyleIndex)
        {
            string sValue = "";
            if ( null != value )
                sValue = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            DocumentFormat.OpenXml.Spreadsheet.Cell theCell = _InsertCellInWorksheet(columnName, rowIndex, -1);
            if (StyleIndex >= 0)
            {
                theCell.StyleIndex = (uint)StyleIndex;
            }
            // Text with a line break needs wrapping, so the cell gets a format with WrapText on.
            if (sValue.IndexOf("\n") > -1)
            {
                uint stIndex = 0;
                if (theCell.StyleIndex != null)
                    stIndex = theCell.StyleIndex.Value;
                if (StyleIndex >= 0)
                    stIndex = (uint)StyleIndex;
                DocumentFormat.OpenXml.Spreadsheet.CellFormat CxtClf = _GetCellFormat(stIndex);
                // If the cell's style index has no format, format 0 is used as the base.
                if ( null == CxtClf)
                    CxtClf = _GetCellFormat(0u);
                if (null != CxtClf)
                {
                    DocumentFormat.OpenXml.Spreadsheet.CellFormat newClf = null;
                    // Cloning leaves the shared format untouched for other cells using it;
                    // _AddCellFormat registers the copy and its index becomes the cell's style.
                    newClf = (DocumentFormat.OpenXml.Spreadsheet.CellFormat)CxtClf.CloneNode(true);
                    if (null != newClf)
                    {
                        Alignment alignment = newClf.Alignment;
                        if (null == alignment)
                        {
                            alignment = new Alignment() { WrapText = true };
                            if ( null != alignment) 
                                newClf.Append(alignment);
                        }
                        if (null != alignment)
                        {
                            alignment.WrapText = true;
                            newClf.ApplyAlignment = true;
                            theCell.StyleIndex = (uint)_AddCellFormat(newClf, true);
                        }
                    }
                }
            }

            if (nType == 0 || nType == 2)
            {
                // The cell stores only the shared string index returned by
                // _InsertSharedStringItem, not the text itself.
                int stringItemIndex = _InsertSharedStringItem(sValue);

                // If the cell already contains a value, remove it.
                if (theCell.CellValue != null)
                    theCell.CellValue.Remove();
                // Insert the cell value, that is the result of SISI
                theCell.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(stringItemIndex.ToString());

                if (theCell.DataType == null)
                {
                    theCell.DataType = new DocumentFormat.OpenXml.EnumValue<DocumentFormat.OpenXml.Spreadsheet.CellValues>(CellValues.SharedString);
                }
                else
                    theCell.DataType = CellValues.SharedString;
            }
            else if (nType == 3)
            {
                // Dates are stored as the converted text with type Date; the text is not
                // reformatted here.
                if (theCell.CellValue != null)
                    theCell.CellValue.Remove();
                theCell.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(sValue);
                if (theCell.DataType == null)
                {
                    theCell.DataType = new DocumentFormat.OpenXml.EnumValue<DocumentFormat.OpenXml.Spreadsheet.CellValues>(CellValues.Date);
                }
                else
                    theCell.DataType = CellValues.Date;
            }
            else
            {
                // Insert the cell value
                if (theCell.CellValue != null)
                    theCell.CellValue.Remove();
                // Text is stored as given under type Number, with no check that it parses as a
                // number.
                theCell.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(sValue);

                if (theCell.DataType == null)
                {
                    theCell.DataType = new DocumentFormat.OpenXml.EnumValue<DocumentFormat.OpenXml.Spreadsheet.CellValues>(CellValues.Number);
                }
                else
                    theCell.DataType = CellValues.Number;
            }

            // Each call saves the worksheet, so bulk writes save once per cell.
            documents[m_curtDocID].worksheetPart.Worksheet.Save();

        }

        /// <summary>
        /// Returns the length of the formatted text placed in value, which is 0 when the cell is
        /// missing. type reports m_ValueType as left by the lookup calls.
        /// </summary>
        public int GetStringValue(int colIndex, int rowIndex, int flag, int calcflag, ref string value, ref int type)
        {
            value = "";
            m_ValueType = 0;
            // get the Cell object
            DocumentFormat.OpenXml.Spreadsheet.Cell theCell = _GetCell(_GetColumnName(colIndex), rowIndex);
            if (theCell != null)
            {
                value = _GetCellFormatValue( theCell, flag, calcflag);
            }
            // When either flag is 0 the reported type is forced to 0, whatever the formatter set.
            if (flag == 0)
                m_ValueType = 0;
            if (calcflag == 0)
                m_ValueType = 0;
            type = m_ValueType;
            return value.Length;
        }

        public int GetValueType(int colIndex, int rowIndex)
        {

            int nRet = 0;// 0: none, 1: Double, 2: SSI, 3: Date, 4: String
            if (null == documents[m_curtDocID].workbookPart )
                return nRet;
            if (documents[m_curtDocID].curtSheetID == 0)
                return nRet;

            // get the Cell object
            DocumentFormat.OpenXml.Spreadsheet.Cell theCell = _GetCell(_GetColumnName(colIndex), rowIndex);
            if (null == theCell)
                return nRet;
            if (theCell.CellValue == null)
                return nRet;

            // A missing DataType counts as a number, the Open XML default. Any other type, such as
            // Boolean or Error, leaves the result at 0.
            if (theCell.DataType == null || theCell.DataType == CellValues.Number)
                nRet = 1;
            else if (theCell.DataType == CellValues.SharedString)
                nRet = 2;
            else if (theCell.DataType == CellValues.Date)
                nRet = 3;
            else if (theCell.DataType == CellValues.String)
                nRet = 4;
            return nRet;
        }

        /// <summary>
        /// Gives one cell a font, creating the cell if needed. Returns 1 on success and 0 when
        /// there is no workbook, no cell, no font or no format index.
        /// </summary>
        public int SetFont(int colIndex, int rowIndex, string FontName, double FontSize, string Color, bool BoldFlag, bool ItalicFlag)
        {
            if (null == documents[m_curtDocID].workbookPart )
                return 0;
            DocumentFormat.OpenXml.Spreadsheet.Cell theCell = _InsertCellInWorksheet(_GetColumnName(colIndex), rowIndex, -1);
            if (null == theCell)
                return 0;
            int FontIndex = AddFont(FontName, FontSize, Color, BoldFlag, ItalicFlag);
            if (FontIndex == -1)
                return 0;
            DocumentFormat.OpenXml.Spreadsheet.CellFormat CxtClf = null;
            // The cell's current format, or an empty one, is cloned so that other cells sharing
            // the old format keep their font.
            DocumentFormat.OpenXml.Spreadsheet.CellFormat ClfSS = _GetCellFormat(theCell);
            if (null != ClfSS)
                CxtClf = (DocumentFormat.OpenXml.Spreadsheet.CellFormat)ClfSS.CloneNode(true);
            else
                CxtClf = new DocumentFormat.OpenXml.Spreadsheet.CellFormat();
            if (null == CxtClf)
                return 0;
            CxtClf.FontId = (UInt32)FontIndex;
            // Font index 0 is treated as the default font, so ApplyFont is set only for other
            // fonts.
            if (FontIndex == 0)
                CxtClf.ApplyFont = false;
            else
                CxtClf.ApplyFont = true;
            int nCellXfIdx = _AddCellFormat(CxtClf,true);
            if (nCellXfIdx == -1)
                return 0;

            // The new format's index replaces the cell's style, and the worksheet is saved
            // immediately.
            theCell.StyleIndex = (UInt32)nCellXfIdx;

            documents[m_curtDocID].worksheetPart.Worksheet.Save();
            return 1;
        }

        /// <summary>
        /// Builds a Font element and returns the index from _AddFont, or -1 when the font name is
        /// rejected.
        /// </summary>
        public int AddFont(string FontName, double FontSize, string Color, bool BoldFlag, bool ItalicFlag)
        {
            // The Color string is used unchanged as the font's Rgb hex value.
            DocumentFormat.OpenXml.Spreadsheet.Color color = new DocumentFormat.OpenXml.Spreadsheet.Color() { Rgb = new DocumentFormat.OpenXml.HexBinaryValue() { Value = Color } };
            string strFont = FontName;
            double dSize = FontSize;
            // An empty name or a size of zero or less falls back to the document's default font
            // and size.
            if (strFont.Length == 0)
                strFont = documents[m_curtDocID].DefaultFont;
            if (dSize <= 0.0)
                dSize = documents[m_curtDocID].DefaultFontSize;
            // _CheckFontName returning 0 rejects the name before any font is built.
            if (_CheckFontName(strFont) == 0)
                return -1;
            DocumentFormat.OpenXml.Spreadsheet.Font fnt = new DocumentFormat.OpenXml.Spreadsheet.Font();
            if (null == fnt)
                return -1;
            // Create a font element.
            DocumentFormat.OpenXml.Spreadsheet.FontName FN = new DocumentFormat.OpenXml.Spreadsheet.FontName() { Val = StringValue.FromString(strFont) };
            // Create a font size.
            DocumentFormat.OpenXml.Spreadsheet.FontSize FS = new DocumentFormat.OpenXml.Spreadsheet.FontSize() { Val = DoubleValue.FromDouble(dSize) };

            fnt.FontName = FN;
            fnt.FontSize = FS;
            if (BoldFlag)
                fnt.Bold = new Bold();
            if (ItalicFlag)
                fnt.Italic = new Italic();
            fnt.Color = color;
            return _AddFont(fnt);
        }
    }
}
