/*
 * Shifts row-dependent worksheet data when a row is inserted or deleted: row and cell references,
 * merged ranges, hyperlinks and formula text. It also clears cells by type, forces formula
 * recalculation, increments cell references and maps image extensions to part types. Every
 * worksheet method works on the document selected by documents[m_curtDocID] and does nothing if
 * its part is null. Formula rewriting runs through three methods: _UpdateAllCelFormulaText walks
 * the cells, _UpdateCelFormulaText renumbers one formula, and _ExtractionOfRow splits the formula
 * into text and row-number tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;

using P = DocumentFormat.OpenXml.Presentation;
using D = DocumentFormat.OpenXml.Drawing;


namespace OOXML_SSD_LIB
{
    public partial class OOXmlSsdLib
    {
        /// <summary>
        /// Moves every row whose index is at least rowIndex down by one on insert or up by one on
        /// delete, and renames each of its cells to match; the row at rowIndex itself is shifted
        /// too.
        /// </summary>
        private static void _UpdateRowIndexes(uint rowIndex, bool isDeletedRow)
        {
            if (documents[m_curtDocID].worksheetPart == null)
                return;

            // The query is lazy and is re-evaluated as the loop runs, but each row is still
            // visited once. For example, on insert at 5, row 5 becomes 6 before the row that was 6
            // is reached.
            var rows = documents[m_curtDocID].worksheetPart.Worksheet.Descendants<Row>().Where(r => r.RowIndex >= rowIndex);
            foreach (Row row in rows)
            {
                var newIndex = isDeletedRow ? row.RowIndex - 1 : row.RowIndex + 1;
                var oldIndex = row.RowIndex.ToString();
                var newIndexStr = newIndex.ToString();

                foreach (Cell cell in row.Elements<Cell>())
                {
                    // Column letters hold no digits, so replacing the old row text only touches
                    // the row part. For example, "C7" with old index 7 becomes "C8" on insert.
                    cell.CellReference = new StringValue(cell.CellReference.Value.Replace(oldIndex, newIndexStr));
                }

                row.RowIndex = newIndex;
            }
        }

        /// <summary>
        /// Shifts the ends of merged ranges at or below rowIndex by one row. For example, inserting
        /// at 3 turns "B2:C4" into "B2:C5", and deleting 3 turns "B4:C6" into "B3:C5". References
        /// that do not split into exactly two parts are ignored.
        /// </summary>
        private static void _UpdateMergedCellReferences(uint rowIndex, bool isDeletedRow)
        {
            if (documents[m_curtDocID].worksheetPart == null)
                return;

            if (documents[m_curtDocID].worksheetPart.Worksheet.Elements<MergeCells>().Count() > 0)
            {
                MergeCells mergeCells = documents[m_curtDocID].worksheetPart.Worksheet.Elements<MergeCells>().FirstOrDefault();
                if (mergeCells != null)
                {
                    var cellsCoord = mergeCells.Elements<MergeCell>().Where(tt => tt.Reference.Value.Split(':').Length == 2).Where(mc => _GetRowIndex(mc.Reference.Value.Split(':').ElementAt(0)) >= rowIndex || _GetRowIndex(mc.Reference.Value.Split(':').ElementAt(1)) >= rowIndex).ToList();
                    if (isDeletedRow)
                    {
                        // On delete, a merge that lies wholly on the deleted row, such as "A3:D3"
                        // for row 3, is removed instead of shifted.
                        foreach (var mergeCellDel in cellsCoord.Where(cel => _GetRowIndex(cel.Reference.Value.Split(':').ElementAt(0)) == rowIndex && _GetRowIndex(cel.Reference.Value.Split(':').ElementAt(1)) == rowIndex).ToList())
                        {
                            mergeCellDel.Remove();
                        }
                        // The candidate list is rebuilt after the removals so the shift loop never
                        // touches a removed MergeCell.
                        cellsCoord = mergeCells.Elements<MergeCell>().Where(tt => tt.Reference.Value.Split(':').Length == 2).Where(mc => _GetRowIndex(mc.Reference.Value.Split(':').ElementAt(0)) >= rowIndex || _GetRowIndex(mc.Reference.Value.Split(':').ElementAt(1)) >= rowIndex).ToList();
                    }
                    foreach (var mergeCell in cellsCoord)
                    {
                        string[] mergedRefs = mergeCell.Reference.Value.Split(':');
                        if (_GetRowIndex(mergedRefs.ElementAt(0)) >= rowIndex)
                        {
                            var colName = _GetColumnName(mergedRefs.ElementAt(0));
                            // Delete rebuilds the end from its column name and row minus one.
                            // Insert reuses _IncrementCellReference in row mode, so "C4" becomes
                            // "C5".
                            mergedRefs[0] = isDeletedRow ? colName + (_GetRowIndex(mergedRefs.ElementAt(0)) - 1) : _IncrementCellReference(mergedRefs.ElementAt(0), CellReferencePartEnum.Row);
                        }

                        if (_GetRowIndex(mergedRefs.ElementAt(1)) >= rowIndex)
                        {
                            var colName = _GetColumnName(mergedRefs.ElementAt(1));
                            mergedRefs[1] = isDeletedRow ? colName + (_GetRowIndex(mergedRefs.ElementAt(1)) - 1) : _IncrementCellReference(mergedRefs.ElementAt(1), CellReferencePartEnum.Row);
                        }

                        mergeCell.Reference = new StringValue(mergedRefs[0] + ':' + mergedRefs[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Shifts hyperlink cell references around an inserted or deleted row. The last number in a
        /// reference decides whether the hyperlink is affected.
        /// </summary>
        private static void _UpdateHyperlinkReferences(uint rowIndex, bool isDeletedRow)
        {
            if (documents[m_curtDocID].worksheetPart == null)
                return;

            Hyperlinks hyperlinks = documents[m_curtDocID].worksheetPart.Worksheet.Elements<Hyperlinks>().FirstOrDefault();
            if (hyperlinks != null)
            {
                // ToList copies the hyperlinks so Remove inside the loop does not disturb the
                // enumeration.
                foreach (Hyperlink hyperlink in hyperlinks.Elements<Hyperlink>().ToList())
                {
                    var match = Regex.Match(hyperlink.Reference.Value, @"[0-9]+", RegexOptions.RightToLeft);   // the last row of a range
                    uint hyperlinkRowIndex = 0u;
                    // A hyperlink whose last row is above rowIndex is left alone, even when it
                    // starts higher up.
                    if (match.Success && uint.TryParse(match.Value, out hyperlinkRowIndex) && hyperlinkRowIndex >= rowIndex)
                    {
                        if (isDeletedRow)
                        {
                            if (hyperlinkRowIndex == rowIndex)
                            {
                                hyperlink.Remove();
                            }
                            else
                            {
                                // On delete, only numbers past the deleted row drop by one. For
                                // example, deleting row 3 turns "A2:B5" into "A2:B4".
                                hyperlink.Reference.Value = Regex.Replace(hyperlink.Reference.Value, @"[0-9]+", m => (uint.Parse(m.Value) > rowIndex ? uint.Parse(m.Value) - 1 : uint.Parse(m.Value)).ToString());
                            }
                        }
                        else
                        {
                            // On insert, every number at or past rowIndex grows by one. For
                            // example, inserting at 2 turns "A2:B5" into "A3:B6".
                            hyperlink.Reference.Value = Regex.Replace(hyperlink.Reference.Value, @"[0-9]+", m => (uint.Parse(m.Value) >= rowIndex ? uint.Parse(m.Value) + 1 : uint.Parse(m.Value)).ToString());
                        }
                    }
                }
                // The Hyperlinks container is dropped once deletions leave it with no children.
                if (hyperlinks.Elements<Hyperlink>().Count() == 0)
                {
                    hyperlinks.Remove();
                }
            }
        }

        /// <summary>
        /// Clears parts of each cell in the row according to Type. Type 1 clears value and style, 2
        /// clears formula and style, 3 clears formula and value, 4 clears the value only, and 5
        /// clears the formula only. Any other nonzero Type clears all three, and 0 changes nothing.
        /// </summary>
        private static int _DeleteByRowType(ref Row row, int Type)
        {
            int retCode = 1;
            if (Type == 0)
            {
                return retCode;
            }

            foreach (Cell cel in row.Elements<Cell>())
            {
                switch (Type)
                {
                    case 1:
                    case 4:
                        break;
                    default:
                        if (cel.CellFormula != null)
                        {
                            cel.CellFormula.Remove();
                            cel.CellFormula = null;
                        }
                        break;
                }
                switch (Type)
                {
                    case 2:
                    case 5:
                        break;
                    default:
                        if (cel.CellValue != null)
                        {
                            cel.CellValue.Remove();
                            cel.CellValue = null;
                        }
                        break;
                }
                // Resetting the style sets StyleIndex to 0; cells with no StyleIndex are not given
                // one.
                if (Type != 3 && Type != 4 && Type != 5)
                {
                    if (cel.StyleIndex != null)
                    {
                        cel.StyleIndex = 0;
                    }
                }
            }
            // The result is 1 on every path.
            return retCode;
        }

        /// <summary>
        /// Returns the reference with its column letters, its row number or both advanced by one.
        /// None or an empty reference is returned unchanged.
        /// </summary>
        private static string _IncrementCellReference(string reference, CellReferencePartEnum cellRefPart)
        {
            string columnInc = reference;
            if (cellRefPart != CellReferencePartEnum.None && !string.IsNullOrEmpty(reference))
            {
                // The capturing split keeps the letters as their own element. For example, "AB12"
                // gives ["", "AB", "12"], so parts[1] is the column and parts[2] is the row.
                string[] parts = Regex.Split(reference, @"([A-Z]+)");
                if (cellRefPart == CellReferencePartEnum.Column || cellRefPart == CellReferencePartEnum.Both)
                {
                    var letters = parts[1].ToCharArray().ToList();
                    var carry = true;
                    // This adds one from the rightmost letter, wrapping the last entry of Letters
                    // to the first and carrying left. If Letters holds A to Z in order, "AZ"
                    // becomes "BA".
                    for (int i = letters.Count - 1; i >= 0; i--)
                    {
                        if (letters[i] == Letters[Letters.Count - 1])
                            letters[i] = Letters[0];
                        else
                        {
                            letters[i] = Letters[Letters.IndexOf(letters[i]) + 1];
                            carry = false;
                        }

                        if (!carry)
                            break;
                    }
                    // A carry that leaves the leftmost letter appends one more letter. With A to
                    // Z, "ZZ" wraps to "AA" and then becomes "AAA".
                    if (carry)
                    {
                        letters.Add(Letters[0]);
                    }
                    parts[1] = new string(letters.ToArray());
                }
                if (cellRefPart == CellReferencePartEnum.Row || cellRefPart == CellReferencePartEnum.Both)
                {
                    parts[2] = (Int32.Parse(parts[2]) + 1).ToString();
                }

                columnInc = parts[1] + parts[2];
            }
            return columnInc;
        }

        /// <summary>
        /// Across every worksheet of the workbook, drops the cached value of each formula cell and
        /// marks the formula for calculation. The sheets then hold no stale results and are
        /// recomputed from their formulas.
        /// </summary>
        private static void _CrearAllCelFormulaValue()
        {
            if (documents[m_curtDocID].Document == null || documents[m_curtDocID].workbookPart == null)
                return;

            foreach (WorksheetPart worksheetPart in documents[m_curtDocID].workbookPart.Workbook.WorkbookPart.WorksheetParts)
            {
                Worksheet worksheet = worksheetPart.Worksheet;
                if (worksheet != null)
                {

                    // Each worksheet is expected to have a SheetData child.
                    foreach (Row row in worksheet.GetFirstChild<SheetData>().Elements<Row>())
                    {

                        foreach (Cell cel in row.Elements<Cell>())
                        {
                            if (cel.CellFormula != null)
                            {
                                if (cel.CellValue != null)
                                {
                                    cel.CellValue.Remove();
                                }
                                if (cel.CellFormula.CalculateCell == null)
                                {
                                    cel.CellFormula.CalculateCell = new BooleanValue(true);
                                }
                                else
                                {
                                    cel.CellFormula.CalculateCell = true;
                                }
                            }
                        }
                    }
                    // Each sheet is saved after its own cells are updated, not once at the end.
                    worksheet.Save();
                }
            }
        }


        /// <summary>
        /// Rewrites the row numbers in every formula of the current worksheet after a row change.
        /// Pass a nonzero srcRowIndex for an inserted or copied row, and 0 for a deleted row.
        /// </summary>
        private static void _UpdateAllCelFormulaText(uint rowIndex, uint srcRowIndex)
        {
            if (documents[m_curtDocID].worksheetPart == null)
                return;

            Worksheet worksheet = documents[m_curtDocID].worksheetPart.Worksheet;

            foreach (Row row in worksheet.GetFirstChild<SheetData>().Elements<Row>())
            {
                foreach (Cell cel in row.Elements<Cell>())
                {
                    if (cel.CellFormula != null)
                    {
                        if (cel.CellFormula.Text.Length > 0)
                        {
                            // Each cell's own row is passed so that formulas sitting in the target
                            // row can be handled as copied formulas.
                            string newForm = _UpdateCelFormulaText(row.RowIndex, rowIndex, srcRowIndex, cel.CellFormula.Text);
                            if (newForm.Length > 0)
                            {
                                cel.CellFormula.Text = newForm;
                                // A changed formula loses its cached value so the stored result is
                                // not left out of step with the new text.
                                if (cel.CellValue != null)
                                {
                                    cel.CellValue.Remove();
                                }
                            }
                        }
                        // The Reference attribute holds a range such as a shared formula's extent,
                        // and its row numbers are shifted the same way.
                        if (cel.CellFormula.Reference != null)
                        {
                            string newForm = _UpdateCelFormulaText(row.RowIndex, rowIndex, srcRowIndex, cel.CellFormula.Reference);
                            if (newForm.Length > 0)
                            {
                                cel.CellFormula.Reference = new StringValue(newForm);
                            }
                        }
                    }
                }
            }
            worksheet.Save();
        }

        /// <summary>
        /// Rebuilds the formula by copying text tokens as they are and recomputing each row-number
        /// token. A row at or below 0 turns that reference into "#REF!".
        /// </summary>
        private static string _UpdateCelFormulaText(uint curRowIndex, uint rowIndex, uint srcRowIndex, string form)
        {
            string newForm = "";

            List<stFormulaString> form_list = _ExtractionOfRow(form);
            for (int i = 0; i < form_list.Count; i++)
            {
                switch (form_list[i].type)
                {
                    case 0:
                        {
                            newForm += form_list[i].value;
                        }
                        break;
                    case 1:
                        {
                            long lk = long.Parse(form_list[i].value);
                            // an absolute row ($) keeps its number in the copied row
                            if (rowIndex == curRowIndex && srcRowIndex > 0 && !newForm.EndsWith("$"))
                            {
                                // The formula sits in the row at rowIndex, so its relative rows
                                // are moved by the distance from the source row. For example,
                                // copying row 2 to row 5 turns "A2+A1" into "A5+A4".
                                if (lk == srcRowIndex)
                                    lk = rowIndex;
                                else
                                {
                                    long lns = (long)rowIndex - (long)srcRowIndex;
                                    // When the source row is at or below the target, rows above
                                    // the target are shifted one further. For example, rowIndex 3
                                    // and srcRowIndex 6 move row 2 by -4.
                                    if (lk < rowIndex && srcRowIndex >= rowIndex)
                                        lns--;
                                    lk += lns;
                                }
                            }
                            else
                            {
                                // For other formulas, insertion adds one and deletion subtracts
                                // one from rows at or below rowIndex. For example, deleting row 3
                                // turns "A5" into "A4" and "A1" stays as it is.
                                long lns = srcRowIndex > 0 ? 1 : -1;
                                if (lk >= rowIndex)
                                    lk += lns;
                            }
                            if (lk <= 0)
                            {
                                // The column letters and '$' signs already written for this
                                // reference are stripped back. For example, deleting row 1 turns
                                // "SUM(A1)" into "SUM(#REF!)".
                                int j = newForm.Length - 1;
                                for (; j >= 0; j--)
                                {
                                    if (!('A' <= newForm[j] && newForm[j] <= 'Z') && newForm[j] != '$')
                                        break;
                                }
                                if (j >= 0)
                                    newForm = newForm.Remove(j + 1);
                                else
                                    newForm = "";
                                newForm += "#REF!";
                            }
                            else
                            {
                                newForm += lk.ToString();
                            }
                        }
                        break;

                }
            }
            return newForm;
        }

        /// <summary>
        /// Splits a formula into tokens of type 0 for text and type 1 for the digits of a row
        /// reference. Concatenating the values in order gives back the input.
        /// </summary>
        private static List<stFormulaString> _ExtractionOfRow(string text)
        {
            List<stFormulaString> retList = new List<stFormulaString>();

            string inString = text;

            bool isLetter = false;
            bool isNextNumber = false;
            bool isQuotation = false;
            char quotation = '\"';
            string outName = "";
            string outNumb = "";
            for (int i = 0; i < inString.Length; i++)
            {
                // Inside quotes, characters are copied as text until the same quote character
                // appears again, so numbers in strings and quoted sheet names are never
                // renumbered.
                if (isQuotation)
                {
                    outName += (inString[i].ToString());
                    if (inString[i] == quotation)
                        isQuotation = false;
                    continue;
                }
                if (Char.IsNumber(inString, i))
                {
                    // Digits right after letters start a row number; the pending text is emitted
                    // first. A second digit emits an empty text token, so "A12" yields "A", "",
                    // "12".
                    if (isLetter == true)
                    {
                        stFormulaString FormulaInfoLC = new stFormulaString(outName, 0);
                        retList.Add(FormulaInfoLC);
                        outName = "";

                        outNumb += (inString[i].ToString());
                        isNextNumber = true;
                        continue;
                    }
                    // Digits not preceded by letters, such as the constant in "+10", stay part of
                    // the text.
                    isNextNumber = false;
                    outName += (inString[i].ToString());
                    continue;
                }
                // a string, or a quoted sheet name
                if (inString[i] == '\"' || inString[i] == '\'')
                {
                    // Any row number in progress is emitted before the quote opens.
                    quotation = inString[i];
                    if (outNumb.Length > 0)
                    {
                        stFormulaString FormulaInfoLC = new stFormulaString(outNumb, 1);
                        retList.Add(FormulaInfoLC);
                        outNumb = "";
                    }

                    isQuotation = isQuotation ? false : true;
                    outName += (inString[i].ToString());
                    isLetter = false;
                    isNextNumber = false;

                    continue;
                }
                if ('A' <= (inString[i]) && ((inString[i]) <= 'Z') || 'a' <= (inString[i]) && ((inString[i]) <= 'z'))
                {
                    if (isLetter == true)
                    {
                        // A letter after a row number, as in "A1B", folds those digits back into
                        // the text, so they are not treated as a row.
                        if (isNextNumber == true)
                        {
                            outName += (outNumb);
                            outNumb = "";
                            isNextNumber = false;
                        }
                    }
                    outName += (inString[i].ToString());
                    isLetter = true;
                }
                else
                {
                    // digits that end a sheet name (Sheet1!) or a function name (LOG10() are no row
                    if (inString[i] == '!' || inString[i] == '(')
                    {
                        outName += (outNumb);
                        outNumb = "";
                    }
                    // Any other character ends a row number, which is then emitted as a type-1
                    // token.
                    if (outNumb.Length > 0)
                    {
                        stFormulaString FormulaInfoLC = new stFormulaString(outNumb, 1);
                        retList.Add(FormulaInfoLC);
                        outNumb = "";
                    }

                    outName += (inString[i].ToString());
                    // the row of an absolute reference ($A$1) follows its '$'
                    isLetter = (isLetter && inString[i] == '$');
                }
            }
            // At most one of the two buffers is nonempty here, because starting a row number
            // always empties the text buffer.
            if (outName.Length > 0)
            {
                stFormulaString FormulaInfoLC = new stFormulaString(outName, 0);
                retList.Add(FormulaInfoLC);
            }

            if (outNumb.Length > 0)
            {
                stFormulaString FormulaInfoLC = new stFormulaString(outNumb, 1);
                retList.Add(FormulaInfoLC);
            }

            return retList;
        }

        /// <summary>
        /// Maps a file extension, matched case-insensitively, to the Open XML image part type. An
        /// unknown or missing extension falls back to Bmp.
        /// </summary>
        private static ImagePartType _GetImageType(string sImagePath)
        {
            ImagePartType retType = ImagePartType.Bmp;
            switch (Path.GetExtension(sImagePath).ToUpper())
            {
                case ".BMP":    // Windows OS/2 Bitmap Graphics
                case ".DIB":    // Device-Independent Bitmap Graphics
                case ".RLE":    // Run-Length Encoded Bitmap
                case ".BMZ":
                    retType = ImagePartType.Bmp;
                    break;
                case ".GIF":    // Graphics Interchange Format
                    retType = ImagePartType.Gif;
                    break;
                case ".PNG":    // Portable Network Graphics
                    retType = ImagePartType.Png;
                    break;
                case ".TIFF":   // Tag Image File Format
                case ".TIF":
                    retType = ImagePartType.Tiff;
                    break;
                case ".ICO":    // Icon Image
                    retType = ImagePartType.Icon;
                    break;
                case ".PCX":    // ZSoft Paintbrush
                    retType = ImagePartType.Pcx;
                    break;
                case ".JPEG":   // JPEG Image
                case ".JPG":
                case ".JFIF":   // JPEG File Interchange Format
                case ".JPE":
                    retType = ImagePartType.Jpeg;
                    break;
                case ".EMF":    // Enhanced Meta File
                    retType = ImagePartType.Emf;
                    break;
                case ".WMF":    // Windows Meta File
                    retType = ImagePartType.Wmf;
                    break;
                default:        
                    retType = ImagePartType.Bmp;
                    break;
            }
            return retType;
        }

    }
}
