/*
 * Edits cells, rows, merged ranges and styles of the current worksheet in the shared `documents`
 * collection, selected by `m_curtDocID`, through the Open XML SDK spreadsheet model. Cell lookup
 * and creation keep rows in ascending RowIndex order and cells in ascending column order, using
 * the column-letter and row-number helpers to compare references. A default stylesheet can be
 * built and attached on request. Row insertion is done in steps: _CopyRow and _CopyMergeCell make
 * detached clones of a source row and its merged ranges, then _InsertRowMain places them at a
 * target index, re-points their references and saves the worksheet. Every method reads the same
 * current-document state, so that selection must be set before any call.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System;

namespace OOXML_SSD_LIB
{
    public partial class OOXmlSsdLib
    {
        //-------------------------------------------------------------------------
        private static Cell _InsertCellInWorksheet(string columnName, int rowIndex, int styleIndex)
        {
            // Returns null when the workbook part, worksheet part or worksheet is missing, so
            // callers must handle a null cell.
            if (documents[m_curtDocID].workbookPart == null) { return null; }
            if (documents[m_curtDocID].worksheetPart == null) { return null; }
            if (documents[m_curtDocID].worksheetPart.Worksheet == null) { return null; }
            SheetData sheetData = documents[m_curtDocID].worksheetPart.Worksheet.GetFirstChild<SheetData>();
            // The reference is column letters followed by the row number, e.g. "B" and 7 give
            // "B7".
            string cellReference = columnName + rowIndex.ToString();
            Row row;
            if (sheetData.Elements<Row>().Where(r => r.RowIndex == rowIndex).Count() != 0)
            {
                row = sheetData.Elements<Row>().Where(r => r.RowIndex == rowIndex).First();
            }
            else
            {
                // No row has this index, so a new row goes before the first row with a larger
                // index, keeping rows ascending; with rows 2 and 5 and a target of 4 it lands
                // before row 5.
                Row refRow = null;
                foreach (Row row2 in sheetData.Elements<Row>())
                {
                    if (row2.RowIndex > rowIndex)
                    {
                        refRow = new Row { RowIndex = (uint)rowIndex};
                        if (refRow == null) { return null; }
                        sheetData.InsertBefore(refRow, row2);
                        break;
                    }
                }
                // No larger row was found, including on an empty sheet, so the new row becomes the
                // last one.
                if (refRow == null)
                {
                    refRow = new Row { RowIndex = (uint)rowIndex};
                    if (refRow == null) { return null; }
                    sheetData.Append(refRow);
                }
                row = refRow;
            }
            // A cell whose reference matches exactly is returned as it is, and styleIndex is not
            // applied to it on this path.
            if (row.Elements<Cell>().Where(c => c.CellReference.Value == cellReference).Count() > 0)
            {
                return row.Elements<Cell>().Where(c => c.CellReference.Value == cellReference).First();
            }
            else
            {
                // Cells are compared by numeric column index rather than by text, so "AA" (27)
                // sorts after "Z" (26) even though it would sort before it as a string; the new
                // cell goes before the first cell with a larger column.
                Cell refCell = null;
                uint colIndex = _GetColumnIndex(cellReference);
                foreach (Cell cell in row.Elements<Cell>())
                {
                    uint refColIndex = _GetColumnIndex(cell.CellReference);
                    // A cell in the same column whose reference text differs, e.g. in lower case,
                    // is reused instead of adding a second cell for that column.
                    if (refColIndex == colIndex)
                    {
                        refCell = cell;
                        break;
                    }
                    else
                    {
                        if (refColIndex > colIndex)
                        {
                            Cell newCell = new Cell();
                            newCell.CellReference = cellReference;
                            refCell = newCell;
                            if (refCell == null) { return null; }
                            row.InsertBefore(refCell, cell);
                            break;
                        }
                    }                   
                }
                // Every existing cell has a smaller column, or the row is empty, so the cell is
                // appended at the end of the row.
                if (refCell == null)
                {
                    Cell newCell = new Cell();
                    newCell.CellReference = cellReference;
                    refCell = newCell;
                    if (refCell == null) {  return null; }
                    row.Append(refCell);
                } 
                // A negative styleIndex leaves StyleIndex unset; zero or more sets it on the new
                // or reused cell.
                if (styleIndex >= 0) { refCell.StyleIndex = (uint)styleIndex; }
                return refCell;                
            }
        }

        private static int _InsertCellsInWorksheet(int StColIndex, int StRowIndex, int EnColIndex, int EnRowIndex)
        {      
             // Counts are inclusive, so columns 2 to 4 and rows 1 to 1 give 3 columns and 1 row.
             int colCount = EnColIndex - StColIndex + 1;
                int rowCount = EnRowIndex - StRowIndex + 1;

                // A negative start, or an end before its start, returns 0 without calling
                // InitAreaData.
                if ((StColIndex < 0) || (StRowIndex < 0) || (colCount <= 0) || (rowCount <= 0)) {  return 0; }

               return InitAreaData(StColIndex, StRowIndex, colCount, rowCount);

              
        }

        private static Cell _GetCell(string columnName, int rowIndex)
        {          
            // Only looks up an existing cell by exact reference across the whole worksheet and
            // never creates one; returns null when none matches.
            if (documents[m_curtDocID].workbookPart == null) {return null;}
            string cellReference = columnName + rowIndex.ToString();
            return documents[m_curtDocID].worksheetPart.Worksheet.Descendants<Cell>().Where(c => c.CellReference == cellReference).FirstOrDefault();
        }

        //====================Calc
        private static String _GetColumnName(int column)
        {
            // Converts a 1-based column number to letters in base 26 with no zero digit; for 28,
            // modulo is 1 ("B") and dividend becomes 1, then modulo is 0 ("A"), giving "AB". Zero
            // or a negative number gives an empty string.
            int dividend = 0;
            int modulo = 0;
            string colName = string.Empty;

            dividend = column;
            while (dividend > 0)
            {
                modulo = (dividend - 1) % 26;
                colName = Convert.ToChar(65 + modulo).ToString() + colName;
                dividend = (dividend - modulo) / 26;
            }

            return colName;
        }

        private static String _GetColumnName(string cellName)
        {
            // Takes the first run of letters, so "AB12" gives "AB"; a reference with no letters
            // gives an empty string.
            string tmp = string.Empty;
            Regex regex = new Regex("[A-Za-z]+");
            if (regex !=null ) { tmp =  regex.Match(cellName).Value; } 
            return tmp;
        }

        private static uint _GetColumnIndex(string cellReference)
        {
            // remove digits
            uint nn = 0;
            // A null or empty reference yields column 0.
            if (string.IsNullOrEmpty(cellReference)) {return nn ; }
            // Digits are removed and the text is upper-cased, so "b12" becomes "B" and case does
            // not affect the result.
            string columnReference = Regex.Replace(cellReference.ToUpper(), @"[\d]", string.Empty);

            int columnNumber = -1;
            int mulitplier = 1;

            // working from the end of the letters take the ASCII code less 64 (so A = 1, B =2...etc)
            // then multiply that number by our multiplier (which starts at 1)
            // multiply our multiplier by 26 as there are 26 letters

            foreach (char c in columnReference.ToCharArray().Reverse())
            {
                // For "AB", reading from the end: B adds 1*2 to -1, giving 1; A adds 26*1, giving
                // 27; the final +1 then gives 28, matching _GetColumnName(28).
                columnNumber += mulitplier * ((int)c - 64);
                mulitplier = mulitplier * 26;
            }

            nn = (uint)(columnNumber + 1);
            return nn; 
        }

        private static uint _GetRowIndex(string cellReference)
        {
            uint nn = 0;
            Regex regex = new Regex(@"\d+");
            // Parses the first run of digits, so "AB12" gives 12; with no digits the match is
            // empty and UInt32.Parse throws a FormatException.
            if (regex != null) { nn = UInt32.Parse(regex.Match(cellReference).Value); }
            return nn;
        }

        private static Stylesheet _CreateStylesheet()
        {

            // Builds the smallest stylesheet that cell style 0 can use: one font taken from the
            // current document's DefaultFont and DefaultFontSize, one fill list, one empty border,
            // and one style and one cell format that each point at entry 0. Each Count attribute
            // is set from the number of children actually appended.
            Stylesheet stylesheet = new Stylesheet();

            //Fonts
            Fonts fonts = new Fonts();

            Font font = new Font();
            FontName fontName = new FontName();
            fontName.Val = StringValue.FromString(documents[m_curtDocID].DefaultFont);
            FontSize fontSize = new FontSize();
            fontSize.Val = DoubleValue.FromDouble(documents[m_curtDocID].DefaultFontSize);
            font.FontName = fontName;
            font.FontSize = fontSize;

            fonts.Append(font);
            fonts.Count = UInt32Value.FromUInt32((uint)fonts.ChildElements.Count);

            stylesheet.Append(fonts);

            Fills fills = new Fills();
            Fill fill = new Fill();
            PatternFill patternFill = new PatternFill();
            patternFill.PatternType = PatternValues.None;
            fill.PatternFill = patternFill;

            fills.Append(fill);


            // The second fill uses the gray125 pattern, so entries 0 and 1 hold the none and
            // gray125 pair that spreadsheet applications reserve for the first two fills.
            fill = new Fill();
            patternFill = new PatternFill();
            patternFill.PatternType = PatternValues.Gray125;
            fill.PatternFill = patternFill;

            fills.Append(fill);
            fills.Count = UInt32Value.FromUInt32((uint)fills.ChildElements.Count);


            Borders borders = new Borders();
            Border border = new Border();
            borders.Append(border);
            borders.Count = UInt32Value.FromUInt32((uint)borders.ChildElements.Count);

            CellStyleFormats cellStyleFormats = new CellStyleFormats();
            CellFormat cellFormat = new CellFormat();
            cellFormat.FontId = 0;
            cellFormat.FillId = 0;
            cellFormat.BorderId = 0;
            cellStyleFormats.Append(cellFormat);
            cellStyleFormats.Count = UInt32Value.FromUInt32((uint)cellStyleFormats.ChildElements.Count);


            CellFormats cellFormats = new CellFormats();


            // This entry is cell format index 0, which cells with StyleIndex 0 use; it points at
            // number format 0 (General), font 0, fill 0, border 0 and cell style format 0.
            cellFormat = new CellFormat();
            cellFormat.NumberFormatId = 0;
            cellFormat.FontId = 0;
            cellFormat.FillId = 0;
            cellFormat.BorderId = 0;
            cellFormat.FormatId = 0;
            cellFormats.Append(cellFormat);

            cellFormats.Count = UInt32Value.FromUInt32((uint)cellFormats.ChildElements.Count);

            // Append FILLS, BORDERS & CellFormats objects to the stylesheet
            stylesheet.Append(fills);
            // Fills, borders, cell style formats and cell formats are appended after fonts in the
            // order the stylesheet schema requires, and cell styles, differential formats and
            // table styles come after them.
            stylesheet.Append(borders);
            stylesheet.Append(cellStyleFormats);
            stylesheet.Append(cellFormats);

            CellStyles cellStyles = new CellStyles();
            // The built-in Normal style (BuiltinId 0) links to cell style format 0 through
            // FormatId.
            CellStyle cellStyle = new CellStyle() { Name = StringValue.FromString("Normal"), FormatId = 0, BuiltinId = 0 };
            cellStyles.Append(cellStyle);
            cellStyles.Count = UInt32Value.FromUInt32((uint)cellStyles.ChildElements.Count);
            stylesheet.Append(cellStyles);


            DifferentialFormats differentialFormats = new DifferentialFormats();
            differentialFormats.Count = 0;
            stylesheet.Append(differentialFormats);
            TableStyles tableStyles = new TableStyles();
            tableStyles.Count = 0;
            tableStyles.DefaultTableStyle = StringValue.FromString("TableStyleMedium9");
            tableStyles.DefaultPivotStyle = StringValue.FromString("PivotStyleLight16");
            stylesheet.Append(tableStyles);
            return stylesheet;
        }

        private static Stylesheet _GetStylesheet(bool bflag=false)
        {
            // Returns the stylesheet already in the workbook when there is one; with bflag true
            // and no stylesheet, a new styles part with the default stylesheet is added and saved
            // first; otherwise the result is null.
            if (documents[m_curtDocID].workbookPart == null) { return null ; }
            Stylesheet stylesheet = documents[m_curtDocID].workbookPart.WorkbookStylesPart?.Stylesheet;
            if (stylesheet == null)
            {
                if (bflag == true)  //set default
                {
                    WorkbookStylesPart stylesPart = documents[m_curtDocID].workbookPart.AddNewPart<WorkbookStylesPart>();
                    stylesPart.Stylesheet = _CreateStylesheet();
                    stylesPart.Stylesheet.Save();
                    stylesheet = stylesPart.Stylesheet;
                }
               
            }
            return stylesheet;
        }


     
         private static Row _CopyRow (uint rowIndex)
         {
             // Returns a deep clone of the row with this RowIndex, detached from the sheet, or
             // null when there is no worksheet part or no such row; the clone keeps its original
             // RowIndex and cell references until _InsertRowMain re-points them.
             Row origRow = null;
             if (documents[m_curtDocID].worksheetPart != null)
             {
                 SheetData sheetData = documents[m_curtDocID].worksheetPart.Worksheet.GetFirstChild<SheetData>();
                 if (sheetData.Elements<Row>().Where(r => r.RowIndex == rowIndex).Count() != 0)
                 {
                     Row row1 = sheetData.Elements<Row>().Where(r => r.RowIndex == rowIndex).First();
                     if (row1 != null)
                     {
                         origRow = (Row)row1.CloneNode(true);
                     }
                 }
             }

             return origRow;
         }


         private static List<MergeCell> _CopyMergeCell(uint rowIndex)
         {
             // Stays null, not an empty list, when nothing is found.
             List<MergeCell> arlNeedCell = null;
             if (documents[m_curtDocID].worksheetPart == null) { return arlNeedCell; }
             if ( documents[m_curtDocID].worksheetPart.Worksheet.Elements<MergeCells>().Count() > 0 )
             {
                 MergeCells mergeCell = documents[m_curtDocID].worksheetPart.Worksheet.Elements<MergeCells>().FirstOrDefault();   
                 if (mergeCell != null)
                 {
                     // Keeps only ranges whose first or last corner is on this row, so for row 2
                     // the range A1:A3 is not copied; each reference is split on ':' into two
                     // corners.
                     List<MergeCell> rows = mergeCell.Elements<MergeCell>().Where(r => r.Reference.HasValue).Where(r => _GetRowIndex(r.Reference.Value.Split(':')[0]) == rowIndex || _GetRowIndex(r.Reference.Value.Split(':')[1]) == rowIndex).ToList();
                     if (rows.Count > 0)
                     {
                         arlNeedCell = new List<MergeCell>();
                         foreach (MergeCell mCell in rows)
                         {
                             arlNeedCell.Add((MergeCell)(mCell.CloneNode(true)));
                         }
                     }
                 }
             }
           
             return arlNeedCell;
         }



         private static Row _InsertRowMain(uint rowIndex, Row insertRow, List<MergeCell> insertMergeCell=null ,  bool isNewLastRow = false)
         {
             if (documents[m_curtDocID].worksheetPart == null) { return null; }
             SheetData sheetData = documents[m_curtDocID].worksheetPart.Worksheet.GetFirstChild<SheetData>();

             // With isNewLastRow set, the lookup is skipped and the row is always placed through
             // the else branch.
             var existrow = !isNewLastRow ? sheetData.Elements<Row>().FirstOrDefault(row => (uint)row.RowIndex == rowIndex) : null;
             if (existrow!=null)
             {
                 // When a row already has this index but no insertRow is given, nothing is
                 // inserted and the existing row is saved and returned.
                 if (insertRow!=null)
                 {
                     // The row, merge and hyperlink updates run before the insert, all keyed on
                     // the target index.
                     _UpdateRowIndexes(rowIndex, false);
                     _UpdateMergedCellReferences(rowIndex, false);
                     _UpdateHyperlinkReferences(rowIndex, false);
                    
                     existrow = sheetData.InsertBefore(insertRow, existrow);   //update existrow

                     // The old index comes from the inserted row itself; a row copied from 3 and
                     // inserted at 5 has "B3" rewritten to "B5".
                     string oldRowIndex = existrow.RowIndex.ToString();
                     string newRowIndex = rowIndex.ToString();
                     // Loop thru the cells in the new row and change the row index
                     foreach (Cell cell in existrow.Elements<Cell>())
                     {
                         cell.CellReference = new StringValue(cell.CellReference.Value.Replace(oldRowIndex, newRowIndex));
                     }
                     existrow.RowIndex = rowIndex;  //update row index   
                 }
             }
             else
             {
                 // newrow is the first row with a larger index; it is null when isNewLastRow is
                 // set or no later row exists, and that null is passed to InsertBefore below.
                 var newrow = !isNewLastRow ? sheetData.Elements<Row>().FirstOrDefault(row => (uint)row.RowIndex > rowIndex) : null;
                 // Without a row to insert, an empty row carrying the target index is created.
                 if (insertRow == null)
                 {
                     insertRow = new Row();
                     insertRow.RowIndex = rowIndex;
                 }

                 existrow = insertRow;  //update existrow                          

                 var refcells = existrow.Elements<Cell>(); ;
                 // Only a row that has cells gets its references and RowIndex rewritten here, so
                 // an insertRow with no cells keeps the RowIndex it already has.
                 if (refcells.Any())
                 {
                     string oldRowIndex = existrow.RowIndex.ToString();
                     string newRowIndex = rowIndex.ToString();
                     // Loop thru the cells in the new row and change the row index
                     foreach (Cell cell in refcells)
                     {
                         cell.CellReference = new StringValue(cell.CellReference.Value.Replace(oldRowIndex, newRowIndex));
                     }
                     existrow.RowIndex = rowIndex;  //update row index
                 }

                 sheetData.InsertBefore(existrow, newrow);
             }

             // Each cloned range is moved so that its top row is rowIndex and its height is kept;
             // B3:D4 inserted at 7 becomes B7:D8.
             if (insertMergeCell != null)
             {
                 if (insertMergeCell.Count > 0)
                 {
                     MergeCells mergeCells = documents[m_curtDocID].worksheetPart.Worksheet.Elements<MergeCells>().FirstOrDefault();
                     // When the worksheet has no MergeCells element yet, one is created and
                     // appended at the end of the worksheet.
                     if (mergeCells == null)
                     {
                         mergeCells = new MergeCells();
                         if (mergeCells != null) { documents[m_curtDocID].worksheetPart.Worksheet.Append(mergeCells); }
                     }

                     if (mergeCells != null)
                     {
                         foreach (MergeCell mm1 in insertMergeCell)
                         {
                             String[] refList = mm1.Reference.Value.Split(':');
                             uint nr1 = _GetRowIndex(refList[0]);
                             uint nr2 = _GetRowIndex(refList[1]);
                             string cn1 = _GetColumnName(refList[0]);
                             string cn2 = _GetColumnName(refList[1]);
                             refList[0] = cn1 + rowIndex.ToString();
                             refList[1] = cn2 + (rowIndex + (nr2 - nr1)).ToString();
                             mm1.Reference = new StringValue(refList[0] + ':' + refList[1]);
                             mergeCells.Append(mm1);
                         }
                     }
                 }
             }

             //save       
             if (existrow != null)
             {
                 // The worksheet is saved whenever a row is returned, including when an existing
                 // row is returned unchanged.
                 documents[m_curtDocID].worksheetPart.Worksheet.Save();
             }
             return existrow;
         }
    }
}
