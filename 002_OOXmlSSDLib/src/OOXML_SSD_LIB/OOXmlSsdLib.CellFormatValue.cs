/*
 * Private static helpers of the partial OOXmlSsdLib class that work on the workbook selected by
 * m_curtDocID in the shared documents table. One counts the pictures in every sheet's drawing that
 * embed a given relationship id. Two adjust a worksheet part being appended: one clears its tab
 * selection and one renumbers its tables. The last turns a cell's stored content into the text a
 * caller reads: it resolves formulas and shared strings first, and when formatting is requested it
 * rewrites the cell's number format code into .NET format syntax, classifies the value as text,
 * date, time or number, and formats it. It fills the shared-string part and the standard-format
 * table on first use, and it leaves m_ValueType at 1 unless it returns formula text, a non-numeric
 * formula result or a text-formatted value, which set it to 0.
 */
#region Using directives

using System;
using System.Text;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Drawing = System.Drawing;
using SSDM = DocumentFormat.OpenXml.Drawing.Spreadsheet;
using SSD = DocumentFormat.OpenXml.Spreadsheet;

#endregion

namespace OOXML_SSD_LIB
{
    public partial class OOXmlSsdLib
    {
        #region Private method

        /// <summary>
        /// Counts the picture blip fills, across every sheet of the current workbook, whose embed
        /// relationship id equals InID. Sheets without a worksheet part, drawings part or drawing
        /// are skipped.
        /// </summary>
        private static int _GetNumberOfSameImage(string InID) {
            int rtn = 0;
            // With no workbook part there is nothing to search, so the count is 0.
            if (documents[m_curtDocID].workbookPart == null) {
                return rtn;
            }
            IEnumerable<SSD::Sheet> sheets = documents[m_curtDocID].workbookPart.Workbook.Descendants<SSD::Sheet>();
            if (sheets == null) {
                return rtn;
            }
            foreach (SSD::Sheet sheet in sheets) {
                // Sheet.Id is a relationship id of the workbook part, so GetPartById resolves it
                // to the sheet's part; a part that is not a WorksheetPart fails the cast and the
                // sheet is skipped.
                WorksheetPart worksheetPart = documents[m_curtDocID].workbookPart.GetPartById(sheet.Id) as WorksheetPart;
                if (worksheetPart == null) {
                    continue;
                }
                DrawingsPart drawingsPart = worksheetPart.DrawingsPart;
                if (drawingsPart == null) {
                    continue;
                }
                SSDM::WorksheetDrawing worksheetDrawing = drawingsPart.WorksheetDrawing;
                if (worksheetDrawing == null) {
                    continue;
                }
                // Each BlipFill holds a Blip whose Embed attribute is an image relationship id,
                // and every match adds one, so a picture with several blip fills can add more than
                // one.
                foreach (SSDM::Picture cp in worksheetDrawing.Descendants<SSDM::Picture>().ToList()) {
                    foreach (SSDM::BlipFill bf in cp.Descendants<SSDM::BlipFill>().ToList()) {
                        DocumentFormat.OpenXml.Drawing.Blip b = bf.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().First();
                        if (b != null) {
                            if (b.Embed != null) {
                                if (InID.CompareTo(b.Embed) == 0) {
                                    rtn++;
                                }
                            }
                        }
                    }
                }
            }
            return rtn;
        }

        /// <summary>
        /// Clears TabSelected on the first view in the worksheet's SheetViews, so the sheet no
        /// longer shows as a selected tab. The worksheet is saved only when SheetViews exists;
        /// otherwise nothing changes.
        /// </summary>
        private static void _AppendWorkSheet_CleanView(WorksheetPart worksheetPart)
        {
            SSD::SheetViews sheetViews = worksheetPart.Worksheet.GetFirstChild<SSD::SheetViews>();
            if (sheetViews != null) {
                SSD::SheetView sheetView = sheetViews.GetFirstChild<SSD::SheetView>();
                if (sheetView != null) {
                    sheetView.TabSelected = false;
                }
                worksheetPart.Worksheet.Save();
            }
        }

        /// <summary>
        /// Gives each table of worksheetPart a new id above both numTableDefParts and the highest
        /// table id found in any worksheet of the current workbook, and suffixes its name with that
        /// id. Each table is saved as soon as it is changed.
        /// </summary>
        private static void _AppendWorkSheet_FixupTableParts(
            WorksheetPart worksheetPart, int numTableDefParts)
        {
            // table ids and names must be unique in the workbook the sheet was added to
            int currentNumTableDefParts = Math.Max(numTableDefParts, (int)documents[m_curtDocID].workbookPart.WorksheetParts
                .SelectMany(w => w.TableDefinitionParts).Max(t => t.Table.Id.Value));
            foreach ( TableDefinitionPart tableDefPart in worksheetPart.TableDefinitionParts )
            {
                // Incrementing before use makes the first new id one above the starting maximum,
                // never equal to it.
                currentNumTableDefParts++;
                tableDefPart.Table.Id = (UInt32)currentNumTableDefParts;
                tableDefPart.Table.DisplayName = tableDefPart.Table.DisplayName + "_" + currentNumTableDefParts.ToString();
                // Name is copied from the suffixed DisplayName, so both attributes carry the same
                // unique value.
                tableDefPart.Table.Name = tableDefPart.Table.DisplayName;
                tableDefPart.Table.Save();
            }
        }

        /// <summary>
        /// Returns the text for a cell. CalcFlag 0 returns a formula's own text, and any other
        /// value uses the cached result. Flag 0 returns the raw value with numbers normalised, and
        /// any other value applies the cell's number format. In the format path, dataType is 0 for
        /// text, 1 for a date, 2 for a time and 3 for a plain number, and it decides which .NET
        /// formatter runs at the end.
        /// </summary>
        private static string _GetCellFormatValue(SSD::Cell cell,int Flag, int CalcFlag) {
            // Default source text; the formula and shared-string steps below replace it when they
            // apply.
            string strTextValue = cell.InnerText;
            // Set once the value is known to be text (a non-numeric formula result or a shared
            // string); it stops every later numeric parsing step.
            bool NoNumericFlag = false;

            // Default: the result counts as a value, and the text paths below lower it to 0.
            m_ValueType = 1;
            if (cell.CellFormula != null) {
                if (CalcFlag == 0) {
                    // An empty formula text does not return here; it falls through to the value
                    // handling with the cell's inner text.
                    if (cell.CellFormula.Text.Length > 0) {
                        m_ValueType = 0;
                        return cell.CellFormula.Text;
                    }
                }else {
                    // With CalcFlag set, the cached result in CellValue is used. A result that
                    // does not parse as a number in the current culture is flagged as text, so it
                    // is never reformatted as a number or date.
                    if (cell.CellValue != null) {
                        strTextValue = cell.CellValue.Text;
                        if (double.TryParse(strTextValue, System.Globalization.NumberStyles.Any
                             , null, out double parse_dt)) {
                            m_ValueType = 1;
                        }else {
                            m_ValueType = 0;
                            NoNumericFlag = true;
                        }
                    }
                }
            }
            // Loads the shared-string part on first need, only when it has not been opened for
            // this document yet and the workbook actually has one.
            if ((documents[m_curtDocID].sharedStringPart == null) && 
                (documents[m_curtDocID].Document.WorkbookPart.SharedStringTablePart != null)) {
                _OpensharedStringPart();
            }

            // A shared-string cell stores an index into the shared-string table; ElementAt picks
            // the item at that position among the table's children.
            if ((cell.DataType != null) && (documents[m_curtDocID].sharedStringPart != null) && 
                (cell.DataType.Value == SSD::CellValues.SharedString) && (strTextValue.Length > 0)) {
                DocumentFormat.OpenXml.OpenXmlElement item = documents[m_curtDocID].sharedStringPart.
                    SharedStringTable.ElementAt(Int32.Parse(strTextValue));
                
                // A plain item's InnerText is its whole text.
                if (!item.HasChildren) {
                    strTextValue = item.InnerText;
                }else {
                    // A rich-text item is rebuilt from its t and r children only, so any other
                    // child, such as phonetic runs or phonetic properties, adds nothing to the
                    // result.
                    StringBuilder text = new StringBuilder();
                    System.Collections.Generic.IEnumerable<DocumentFormat.OpenXml.OpenXmlElement> items = item.ChildElements;

                    foreach (DocumentFormat.OpenXml.OpenXmlElement item1 in items)
                    {
                        string item1Name = item1.LocalName;
                        if (item1Name == "t" || item1Name == "r")
                        {
                            text.Append(item1.InnerText);
                        }
                    }
                    strTextValue = text.ToString();
                }
                // From here on, shared strings count as text even when they look numeric; with
                // Flag 0, a stored string 007 comes back as 007, not 7.
                NoNumericFlag = true;
            }

            // Raw mode: numeric text is re-emitted through decimal and double, so 1.50 becomes
            // 1.5, written with the current culture's separators even though parsing is invariant.
            // Exponent forms such as 1E-05 parse as double but not as decimal, so the
            // FormatException is swallowed and they stay as stored.
            if ((Flag == 0) && (strTextValue.Length > 0) && (!NoNumericFlag)) {
                double parse_dt2;
                if (double.TryParse(strTextValue, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out parse_dt2)) {
                    try {
                        parse_dt2 = (double) Convert.ToDecimal(strTextValue, CultureInfo.InvariantCulture);
                        strTextValue = parse_dt2.ToString();
                    } catch (OverflowException) {
                    }
                    catch (FormatException) {
                    }
                }
            }

            // Format mode runs only for non-empty values, and the cell's style must carry a
            // NumberFormatId for anything to change.
            if ((Flag != 0) && (strTextValue.Length > 0)) {
                SSD::CellFormat cellFormat = _GetCellFormat(cell);
                if (cellFormat != null && cellFormat.NumberFormatId != null) {
                    // The standard-formats table is built once per document, on first use.
                    if (documents[m_curtDocID].numStFormats == null) {
                        _InitializeStandardFormats();
                    }
                    // Without a styles part no format can apply, and the value is returned as it
                    // stands.
                    if (
                        documents[m_curtDocID].workbookPart.GetPartsOfType<WorkbookStylesPart>().FirstOrDefault() !=
                        null) {
                        int nf;
                        bool Get_flg = false;
                        string formatCode = "";

                        // Ids are matched as strings. The built-in table is searched first, and
                        // _GetNumberFormat is consulted only when that table has no entry for the
                        // id.
                        for (nf = 0; nf < documents[m_curtDocID].numStFormats.Count(); nf++) {
                            if (documents[m_curtDocID].numStFormats[nf].NumberFormatId.ToString() ==
                                cellFormat.NumberFormatId.ToString()) {
                                formatCode = documents[m_curtDocID].numStFormats[nf].FormatCode.ToString();
                                Get_flg = true;
                                break;
                            }
                        }
                        if (!Get_flg) {
                            SSD::NumberingFormat bnf =
                                _GetNumberFormat((int) cellFormat.NumberFormatId.Value);
                            if (bnf != null) {
                                formatCode = bnf.FormatCode.ToString();
                                Get_flg = true;
                                // Two format codes carrying the $-F800 and $-F400 tags are swapped
                                // for fixed patterns before conversion; every other code keeps its
                                // text.
                                if (formatCode == "[$-F800]dddd\\,\\ mmmm\\ dd\\,\\ yyyy") {
                                    formatCode = "yyyy年m月d日";
                                }
                                if (formatCode == "[$-F400]h:mm:ss\\ AM/PM") {
                                    formatCode = "h:mm:ss";
                                }
                            }
                        }
                        double parse_dt2;
                        // If the id resolves to no code, numeric values are only normalised as in
                        // raw mode, here using the current culture.
                        if ((formatCode.Length == 0) && (!NoNumericFlag)) {
                            if (double.TryParse(strTextValue, System.Globalization.NumberStyles.Any, null,
                                out parse_dt2)) {
                                try {
                                    parse_dt2 = (double) Convert.ToDecimal(strTextValue);
                                    strTextValue = parse_dt2.ToString();
                                } catch (OverflowException) {
                                }
                                catch (FormatException) {
                                }
                            }
                        }

                        // Conversion runs only when a non-empty code was found.
                        if ((Get_flg) && (formatCode.Length > 0)) {
                            if ((formatCode.Length != 1) || (formatCode.IndexOf('@') != 1)) {
                                // Defaults: culture id 0x409 until a [$-...] tag or a date token
                                // changes it, dataType 0 (text), no era-relative year, no
                                // elapsed-time unit.
                                int LCID = 0x409;
                                int dataType = 0;
                                int baseDate = 0;
                                int timeType = 0;
                                // A value that parses as a number starts as a plain number (3);
                                // the token checks below may turn it into a date (1) or a time
                                // (2).
                                if ((!NoNumericFlag) &&
                                    (double.TryParse(strTextValue, System.Globalization.NumberStyles.Any, null,
                                        out parse_dt2))) {
                                    dataType = 3;
                                }
                                // When the code holds a backslash, _) before a section break
                                // becomes _ plus a space, so the padded ) does not survive as a
                                // literal once _ turns into a space.
                                string format = formatCode;
                                if (format.IndexOf("\\") >= 0) {
                                    format = format.Replace("_);", "_ ;");
                                }
                                // ? becomes the digit placeholder 0, the _ padding and * fill
                                // markers become spaces, and General\ becomes 0, moving the code
                                // towards .NET custom format syntax.
                                format = format.Replace('?', '0');
                                format = format.Replace('_', ' ');
                                format = format.Replace('*', ' ');
                                format = format.Replace("General\\", "0");

                                // fIdx and valueL bracket the current ;-separated section, and
                                // index holds the position of the @ text marker.
                                int fIdx = 0;
                                int valueL = format.IndexOf(';');
                                int index = format.IndexOf('@');
                                int pos;
                                string[] SYSTEM_DATETIME_START_TAG = new[] {
                                    "DBNum1",
                                    "DBNum2",
                                    "DBNum3"
                                };
                                string tmp = "";
                                // With several sections and an @, this finds the section holding
                                // @. Example: for 0.00;-0.00;0;@, a text value keeps only @, while
                                // a numeric value keeps 0.00;-0.00;0, whose sections .NET then
                                // applies itself.
                                if ((valueL >= 0) && (index >= 0)) {
                                    bool chg_flg = false;
                                    do {
                                        if ((fIdx <= index) && (index < valueL)) {
                                            chg_flg = true;
                                            break;
                                        }
                                        fIdx = valueL + 1;
                                        valueL = format.IndexOf(';', fIdx);
                                        if (valueL < 0) {
                                            if ((fIdx <= index) && (index < format.Length)) {
                                                chg_flg = true;
                                            }
                                            break;
                                        }
                                    } while (fIdx < format.Length);
                                    if (chg_flg) {
                                        // Text keeps the @ section and anything after it; a number
                                        // keeps everything before it and drops the separator at
                                        // fIdx - 1.
                                        if (dataType == 0) {
                                            int len = format.Length - fIdx;
                                            if (len <= 0) {
                                                format = "";
                                            }else {
                                                format = format.Substring(fIdx);
                                            }
                                        }else {
                                            format = format.Substring(0, fIdx - 1);
                                        }
                                    }
                                }

                                // Pass over [ ] tags. The elapsed-time tags [h], [m], [mm], [s]
                                // and [ss] are kept in tmp and set timeType to 10, 20, 21, 30 or
                                // 31. Every other tag is removed, and a $- tag also sets the
                                // culture id from its hex digits. Example: [$-411]yyyy/m/d becomes
                                // yyyy/m/d with culture id 0x411.
                                fIdx = 0;
                                do {
                                    valueL = format.IndexOf('[', fIdx);
                                    if (valueL < 0) {
                                        break;
                                    }
                                    index = format.IndexOf(']', valueL + 1);
                                    if ((index < 0) || (valueL > index)) {
                                        break;
                                    }
                                    // Text between [ and ]; an empty [] is simply dropped.
                                    string tag = format.Substring(valueL + 1, (index - valueL) - 1);
                                    if (tag.Length != 0) {
                                        pos = Array.IndexOf(SYSTEM_DATETIME_START_TAG, tag);
                                        // After an elapsed tag matches, fIdx moves past ], and
                                        // continue re-checks fIdx against the length before the
                                        // next search.
                                        if ((tag.Length == 1) && (string.Compare(tag, "h") == 0)) {
                                            timeType = 10;
                                            tmp = tmp + "[h]";
                                            fIdx = index + 1;
                                            continue;
                                        }
                                        if ((tag.Length == 1) && (string.Compare(tag, "m") == 0)) {
                                            timeType = 20;
                                            tmp = tmp + "[m]";
                                            fIdx = index + 1;
                                            continue;
                                        }
                                        if ((tag.Length == 2) && (string.Compare(tag, "mm") == 0)) {
                                            timeType = 21;
                                            tmp = tmp + "[mm]";
                                            fIdx = index + 1;
                                            continue;
                                        }
                                        if ((tag.Length == 1) && (string.Compare(tag, "s") == 0)) {
                                            timeType = 30;
                                            tmp = tmp + "[s]";
                                            fIdx = index + 1;
                                            continue;
                                        }
                                        if ((tag.Length == 2) && (string.Compare(tag, "ss") == 0)) {
                                            timeType = 31;
                                            tmp = tmp + "[ss]";
                                            fIdx = index + 1;
                                            continue;
                                        }
                                        // Locale tags: the hex digits after $- become the culture
                                        // id; the $-F800 and $-F400 tags are excluded.
                                        if (
                                            (tag.IndexOf("$-") >= 0) &&
                                            (string.Compare(tag, "$-F800") != 0) &&
                                            (string.Compare(tag, "$-F400") != 0)
                                            ) {
                                            LCID = Convert.ToInt32(tag.Substring(tag.IndexOf("$-") + 2), 16);
                                        }
                                    }
                                    // Literal text between the previous tag and this one is
                                    // carried into tmp; the tag itself is not.
                                    if (fIdx < valueL) {
                                        int len = valueL - fIdx;
                                        tmp = tmp + format.Substring(fIdx, len);
                                    }
                                    fIdx = index + 1;
                                } while (fIdx < format.Length);
                                // The tail after the last ] is appended. When the code has no
                                // tags, tmp receives the whole string, so format is unchanged.
                                if (fIdx < format.Length) {
                                    tmp = tmp + format.Substring(fIdx);
                                }
                                if (tmp.Length > 0) {
                                    format = tmp;
                                }
                                // An elapsed-time tag makes a numeric value a time (2).
                                if ((timeType != 0) && (dataType == 3)) {
                                    dataType = 2;
                                }

                                // Date token map, applied in order: aaaa and aaa become the day
                                // names dddd and ddd, ee and e become yy and y and mark an
                                // era-relative year (baseDate 2 or 1), and mmmmm, mmmm and mmm
                                // become month names. Longer tokens come first, so aaaa is never
                                // consumed as aaa plus a.
                                string[] excelDatePattern = new[] {
                                    "aaaa", "aaa", "yyyy", "ee",
                                    "e", "mmmmm", "mmmm", "mmm"
                                };
                                string[] netDatePattern = new[] {
                                    "dddd", "ddd", "yyyy", "yy",
                                    "y", "MMM", "MMMM", "MMM"
                                };
                                // yy anywhere marks a numeric value as a date.
                                if ((format.IndexOf("yy") >= 0) && (dataType == 3)) {
                                    dataType = 1;
                                }
                                for (fIdx = 0; fIdx < excelDatePattern.Length; fIdx++) {
                                    pos = format.IndexOf(excelDatePattern[fIdx], StringComparison.Ordinal);
                                    if (pos >= 0) {
                                        // aaaa, aaa, ee and e switch the culture id to 0x411, and
                                        // any matched token turns a plain number into a date.
                                        if ((fIdx == 0) || (fIdx == 1) || (fIdx == 3) || (fIdx == 4)) {
                                            LCID = 0x411;
                                        }
                                        if (fIdx == 3) {
                                            baseDate = 2;
                                        }
                                        if (fIdx == 4) {
                                            baseDate = 1;
                                        }
                                        if (dataType == 3) {
                                            dataType = 1;
                                        }
                                        format = format.Replace(excelDatePattern[fIdx], netDatePattern[fIdx]);
                                    }
                                }
                                // An era letter g also forces culture id 0x411 and a date.
                                if (format.IndexOf("g") >= 0) {
                                    if (dataType == 3) {
                                        dataType = 1;
                                    }
                                    LCID = 0x411;
                                }
                                // Time token map: AM/PM and A/P become tt and t, and hh and h
                                // become HH and H. Once an AM/PM marker is found, the hour tokens
                                // stay lowercase, so .NET keeps a 12-hour clock. Example: h:mm
                                // AM/PM becomes h:mm tt, while h:mm becomes H:mm.
                                string[] excelTimePattern = new[] {"AM/PM", "A/P", "hh", "h"};
                                string[] netTimePattern = new[] {"tt", "t", "HH", "H"};
                                bool ampmFlag = false;
                                for (fIdx = 0; fIdx < excelTimePattern.Length; fIdx++) {
                                    pos = format.IndexOf(excelTimePattern[fIdx], StringComparison.Ordinal);
                                    if (pos >= 0) {
                                        if (fIdx <= 1) {
                                            ampmFlag = true;
                                        }else if (ampmFlag) {
                                            continue;
                                        }
                                        if (dataType == 3) {
                                            dataType = 2;
                                        }
                                        format = format.Replace(excelTimePattern[fIdx], netTimePattern[fIdx]);
                                    }
                                }

                                // A value that is still a plain number falls back on single
                                // letters: d means a date, s means a time, and m means a time when
                                // an h is present and a date otherwise.
                                if (dataType == 3) {
                                    if (format.IndexOf("d") >= 0) {
                                        dataType = 1;
                                    }else if (format.IndexOf("s") >= 0) {
                                        dataType = 2;
                                    }else if (format.IndexOf("m", StringComparison.OrdinalIgnoreCase) >= 0) {
                                        if (format.IndexOf("h", StringComparison.OrdinalIgnoreCase) >= 0) {
                                            dataType = 2;
                                        }else {
                                            dataType = 1;
                                        }
                                    }
                                }

                                // Decides whether m is a month or a minute. A run of one or two
                                // m's becomes M or MM when a y, /, 年, g, e, d or 月 sits in the
                                // same group. Spaces, quotes, tabs and newlines do not end a
                                // group, but any other character does. Example: yyyy/M/d from
                                // yyyy/m/d, while H:mm keeps mm because : ends the group.
                                if (dataType != 0) {
                                    if (format.IndexOf("mm", StringComparison.Ordinal) >= 0 ||
                                        format.IndexOf("m", StringComparison.Ordinal) >= 0) {
                                        bool yflag = false;
                                        int IndexM = -1;
                                        pos = 0;
                                        index = 0;
                                        string[] yPattern = new[] {
                                            "y", "/", "年",
                                            "g", "e", "d", "月"
                                        };
                                        string[] trimPattern = new[] {
                                            " ", "\"", "\n", "\t"
                                        };
                                        for (fIdx = 0; fIdx < format.Length; fIdx++) {
                                            tmp = format.Substring(fIdx, 1);
                                            if (string.Compare(tmp, "m") == 0) {
                                                if (index == 0) {
                                                    IndexM = fIdx;
                                                }
                                                index++;
                                            } else if (Array.IndexOf(yPattern, tmp) >= 0) {
                                                yflag = true;
                                            } else if (Array.IndexOf(trimPattern, tmp) < 0) {
                                                // A group ends here. Uppercasing keeps the string
                                                // length unchanged, so the loop index stays valid.
                                                if ((IndexM >= 0) && (index <= 2)) {
                                                    if (yflag) {
                                                        tmp = format.Substring(0, IndexM);
                                                        for (int i = 0; i < index; i++) {
                                                            tmp = tmp + "M";
                                                        }
                                                        tmp = tmp + format.Substring(IndexM + index, format.Length - (IndexM + index));
                                                        format = tmp;
                                                    }
                                                }
                                                IndexM = -1;
                                                index = 0;
                                                yflag = false;
                                            }
                                        }
                                        // A group still open at the end of the code gets the same
                                        // check.
                                        if ((IndexM >= 0) && (index <= 2)) {
                                            if (yflag) {
                                                tmp = format.Substring(0, IndexM);
                                                for (int i = 0; i < index; i++) {
                                                    tmp = tmp + "M";
                                                }
                                                tmp = tmp + format.Substring(IndexM + index, format.Length - (IndexM + index));
                                                format = tmp;
                                            }
                                        }
                                    }
                                }

                                // An @ makes the value text, whatever was decided above, and
                                // becomes the {0} slot for string.Format.
                                if (format.IndexOf("@") >= 0) {
                                    dataType = 0;
                                    format = format.Replace("@", "{0}");
                                }
                                formatCode = format;

                                // Text path: the value is marked as text and numbers are
                                // normalised as in raw mode. Without an @ slot the value is
                                // returned unformatted.
                                if (dataType == 0) {
                                    m_ValueType = 0;
                                    double parse_dt;
                                    if (!NoNumericFlag && double.TryParse(
                                            strTextValue, System.Globalization.NumberStyles.Any, null,
                                            out parse_dt)) {
                                        try {
                                            parse_dt = (double) Convert.ToDecimal(strTextValue);
                                            strTextValue = parse_dt.ToString();
                                        } catch (OverflowException) {
                                        }
                                        catch (FormatException) {
                                        }
                                    }
                                    if (formatCode.IndexOf("{0}") >= 0) {
                                        // Quote characters are removed and the text they enclose
                                        // is kept. Example: the code "Qty "@ becomes "Qty "{0} and
                                        // then Qty {0}, so the value 5 is returned as Qty 5.
                                        if (formatCode.IndexOf("\"") >= 0) {
                                            format = formatCode;
                                            tmp = ""; // RESULT
                                            fIdx = 0; // START POSITION
                                            for (;;)
                                            {
                                                valueL = format.IndexOf("\"", fIdx);
                                                if (valueL < 0) // CAN'T FIND
                                                    break;
                                                index = format.IndexOf("\"", valueL + 1);
                                                // An empty pair of quotes moves the scan past both
                                                // characters.
                                                if (valueL + 1 == index) {
                                                    fIdx = index + 1;
                                                }else {
                                                    if (valueL - fIdx > 0) {
                                                        tmp = tmp + format.Substring(fIdx, valueL - fIdx);
                                                    }
                                                    fIdx = valueL + 1;
                                                }
                                            }
                                            if (fIdx < format.Length) // REST ALPHABET
                                            {
                                                tmp = tmp + format.Substring(fIdx);
                                            }
                                            if (tmp.Length > 0) {
                                                formatCode = tmp;
                                            }
                                        }

                                        strTextValue = string.Format(formatCode, strTextValue);
                                    }
                                    
                                } else {
                                    // Date, time and number output use the culture built from the
                                    // collected culture id.
                                    CultureInfo culture = new CultureInfo(LCID);
                                    double d;
                                    if ((dataType == 3) && (!NoNumericFlag) && (double.TryParse(
                                        strTextValue, System.Globalization.NumberStyles.Any, null,
                                        out d))) {
                                        try {
                                            d = (double) Convert.ToDecimal(strTextValue);
                                            strTextValue = d.ToString();
                                        } catch (OverflowException) {
                                        }
                                        catch (FormatException) {
                                        }
                                    }
                                    // The date, time and number paths need the text to parse as a
                                    // double in the current culture.
                                    double parse_d = Convert.ToDouble(strTextValue);
                                    if ((dataType == 1) || (dataType == 2)) {
                                        try {
                                            // The value is an OLE Automation date serial: whole
                                            // days from FromOADate(0.0) plus a day fraction, so
                                            // 0.75 is 18:00 on the base day. FromOADate rejects
                                            // out-of-range serials with ArgumentException, which
                                            // leaves the text unformatted.
                                            DateTime time = DateTime.FromOADate(parse_d);
                                            if (timeType == 0) {
                                                // With no elapsed-time tag, era tokens need the
                                                // Japanese calendar on the culture; ggg is cut to
                                                // gg, which .NET formats as the era name.
                                                if (format.IndexOf("ggg") >= 0) {
                                                    culture.DateTimeFormat.Calendar = new JapaneseCalendar();
                                                    formatCode = formatCode.Replace("ggg", "gg");
                                                    strTextValue = time.ToString(formatCode, culture);
                                                }else if (format.IndexOf("gg") >= 0) {
                                                    culture.DateTimeFormat.Calendar = new JapaneseCalendar();
                                                    format = time.ToString("g", culture);
                                                    if (format.Length >= 1) {
                                                        format = format.Substring(0, 1);
                                                        formatCode = formatCode.Replace("gg", format);
                                                    }
                                                    strTextValue = time.ToString(formatCode, culture);
                                                }else if (format.IndexOf("g") >= 0) {
                                                    culture.DateTimeFormat.Calendar = new JapaneseCalendar();
                                                    string[] eraNames = (string[]) culture.DateTimeFormat.GetType().
                                                        GetProperty("AbbreviatedEnglishEraNames",
                                                            BindingFlags.NonPublic | BindingFlags.Instance)
                                                        .GetValue(culture.DateTimeFormat, null);
                                                    DateTimeFormatInfo dateTimeFormatInfo = culture.DateTimeFormat;
                                                    dateTimeFormatInfo.Calendar = culture.DateTimeFormat.Calendar;
                                                    int era = dateTimeFormatInfo.Calendar.GetEra(time);
                                                    if (era <= eraNames.Length) {
                                                        format = formatCode.Replace("g", "[++]");
                                                        strTextValue = time.ToString(format, culture);
                                                        strTextValue = strTextValue.Replace("[++]", eraNames[era - 1]);
                                                    }else {
                                                        strTextValue = time.ToString(formatCode, culture);
                                                    }
                                                }else if (baseDate >= 1) {
                                                    if (format.IndexOf("g") >= 0) {
                                                        strTextValue = time.ToString(formatCode, culture);
                                                    }else {
                                                        culture.DateTimeFormat.Calendar = new JapaneseCalendar();
                                                        string t;
                                                        if (baseDate == 1) {
                                                            t = time.ToString("gy", culture);
                                                            if (t.Length >= 3) {
                                                                t = t.Substring(2);
                                                                formatCode = formatCode.Replace("y", t);
                                                                // .NET reads a one-character format string as a
                                                                // standard specifier, so a code reduced to a single
                                                                // character is returned as the text itself.
                                                                if (formatCode.Length == 1) {
                                                                    strTextValue = formatCode;
                                                                }else {
                                                                    strTextValue = time.ToString(formatCode, culture);
                                                                }
                                                            }else {
                                                                strTextValue = time.ToString(formatCode, culture);
                                                            }
                                                        }else if (baseDate == 2) {
                                                            t = time.ToString("gyy", culture);
                                                            if (t.Length >= 3) {
                                                                t = t.Substring(2);
                                                                formatCode = formatCode.Replace("yy", t);

                                                            }
                                                            strTextValue = time.ToString(formatCode, culture);
                                                        }
                                                    }
                                                }else {
                                                    strTextValue = time.ToString(formatCode, culture);
                                                }
                                            }else {
                                                // Elapsed time: OAtime is the span since the serial
                                                // origin. The total in the tag's unit replaces the
                                                // tag as literal digits, and baseTime keeps only the
                                                // smaller units for the rest of the format. Example:
                                                // 1.5 with [h]:mm, already rewritten to [H]:mm,
                                                // gives 36:00.
                                                DateTime baseTime = DateTime.FromOADate(0.0);
                                                TimeSpan OAtime = time - baseTime;
                                                long l;
                                                switch (timeType) {
                                                    case 10: {
                                                        // Hours beyond a day stay in the total, so only
                                                        // minutes, seconds and milliseconds are added back.
                                                        // Both the [H] and [HH] spellings are replaced.
                                                        l = (int) OAtime.TotalHours;
                                                        formatCode = formatCode.Replace("[H]", l.ToString());
                                                        formatCode = formatCode.Replace("[HH]", l.ToString());
                                                        baseTime = baseTime.AddMinutes(OAtime.Minutes);
                                                        baseTime = baseTime.AddSeconds(OAtime.Seconds);
                                                        baseTime = baseTime.AddMilliseconds(OAtime.Milliseconds);
                                                        break;
                                                    }

                                                    // Elapsed minutes: seconds and milliseconds stay in
                                                    // baseTime, so 0.5 with [m]:ss gives 720:00.
                                                    case 20:
                                                    case 21: {
                                                        l = (int) OAtime.TotalMinutes;
                                                        if (timeType == 20) {
                                                            formatCode = formatCode.Replace("[m]", l.ToString());
                                                        }else {
                                                            formatCode = formatCode.Replace("[mm]", l.ToString());
                                                        }
                                                        baseTime = baseTime.AddSeconds(OAtime.Seconds);
                                                        baseTime = baseTime.AddMilliseconds(OAtime.Milliseconds);
                                                        break;
                                                    }

                                                    // Elapsed seconds: only milliseconds stay in
                                                    // baseTime.
                                                    case 30:
                                                    case 31: {
                                                        l = (int) OAtime.TotalSeconds;
                                                        if (timeType == 30) {
                                                            formatCode = formatCode.Replace("[s]", l.ToString());
                                                        }else {
                                                            formatCode = formatCode.Replace("[ss]", l.ToString());
                                                        }
                                                        baseTime = baseTime.AddMilliseconds(OAtime.Milliseconds);
                                                        break;
                                                    }
                                                }
                                                // Formatted with the current culture, not the
                                                // collected culture id.
                                                strTextValue = baseTime.ToString(formatCode);
                                            }
                                        } catch (ArgumentException) {
                                        }
                                    }else {
                                        // Plain number: a .NET custom numeric format in the
                                        // collected culture. For example, #,##0.00 turns 1234.5
                                        // into 1,234.50 when that culture groups with commas and
                                        // uses a period.
                                        strTextValue = parse_d.ToString(formatCode, culture);
                                    }
                                }
                                // Walks the result's backslashes: a doubled pair is copied through
                                // unchanged and a single one is copied as one backslash, with the
                                // text around them kept. This loop does not touch quote
                                // characters.
                                if ((strTextValue.IndexOf("\\") >= 0) || (strTextValue.IndexOf("\"") >= 0)) {
                                    format = strTextValue;
                                    tmp = ""; // RESULT
                                    fIdx = 0; // START POSITION
                                    for (;;) // FIND \
                                    {
                                        valueL = format.IndexOf("\\", fIdx);
                                        if (valueL < 0) // CAN'T FIND
                                            break;
                                        index = format.IndexOf("\\", valueL + 1);
                                        if (valueL + 1 == index) {
                                            tmp = tmp + format.Substring(fIdx, index + 1 - fIdx);
                                            fIdx = index + 1;
                                        }else {
                                            tmp = tmp + format.Substring(fIdx, valueL - fIdx);
                                            tmp = tmp + "\\";
                                            fIdx = valueL + 1;
                                        }
                                    } // FIND \
                                    if (fIdx < format.Length) // REST ALPHABET
                                    {
                                        tmp = tmp + format.Substring(fIdx);
                                    }
                                    if (tmp.Length > 0) {
                                        strTextValue = tmp;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return strTextValue;
        }
        #endregion
    }
}
