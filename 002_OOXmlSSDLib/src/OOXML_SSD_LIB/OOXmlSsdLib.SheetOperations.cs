/*
 * Reads and writes cell formatting, row and merge data, image counts and unit conversions for the
 * sheet of the document chosen by `m_curtDocID` in the shared `documents` table. Most methods
 * start from `documents[m_curtDocID]` and return 0 or an empty result when its workbook or
 * worksheet part is missing. Cell lookups go through helpers (`_GetCell`, `_GetCellFormat`,
 * `_GetColumnName`, `_GetColumnIndex`, `_GetRowIndex`) that turn 1-based numbers and "A1"-style
 * references into one another. Style changes never edit a cell format in place: a copy is altered
 * and registered through `_AddCellFormat`, and the cell is pointed at the new index. Length
 * conversion passes every value through EMU as a common unit.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Collections.Generic;
using A = DocumentFormat.OpenXml.Drawing;
using D = DocumentFormat.OpenXml.Drawing.Diagrams;
using X = DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Op = DocumentFormat.OpenXml.Presentation;
using Drawing = System.Drawing;

namespace OOXML_SSD_LIB
{
    public partial class OOXmlSsdLib
    {
        #region 読込み・書込み

        #region 文書情報

        /// <summary>
        /// 塗りつぶしを取得(引数の順序を変更 4.0.0.8)
        /// </summary>
        /// <param name="colIndex">列</param>
        /// <param name="rowIndex">行</param>
        /// <param name="Type">塗りつぶしタイプ 0:背景色ベタ 1:パターン色ベタ 2以降:パターンロジック参照</param>
        /// <param name="BackColor">背景色(#RRGGBB形式)</param>
        /// <param name="PatternColor">パターン色(#RRGGBB形式)</param>
        /// <returns>1:OK 0:NG</returns>
        public static int GetFill2(int colIndex, int rowIndex, ref int Type, ref string BackColor, ref string PatternColor)
        {
            // The result stays 0 only when the cell has a format but `_GetFillData` returns null;
            // in that case the ref arguments are left as the caller passed them. Every other path
            // sets them and returns 1.
            int ret = 0;
            int nCnt = 0;
            int nVal = 0;
            // Holds the `Tint` attribute of the colour being resolved, in the range the file
            // stores, where negative darkens and positive lightens.
            double tint = 0.0f;
            //セルヘッダー
            Cell ExcelCell = _GetCell(_GetColumnName(colIndex), rowIndex);
            // A missing cell is reported like an unfilled one: Type 0, empty colours, return 1
            // (see the final else branch).
            if (ExcelCell != null)
            {
                Fill fillResult = null;
                CellFormat ExcelCellFormat = _GetCellFormat(ExcelCell);
                if (ExcelCellFormat != null)
                {
                    if (ExcelCellFormat.FillId != null)
                    {
                        nVal = (int)ExcelCellFormat.FillId.Value;
                    }
                    // The fill is resolved from both the cell and its format.
                    fillResult = _GetFillData(ExcelCell, ExcelCellFormat);
                    if (fillResult != null)
                    {
                        // Only pattern fills are decoded. A fill with no `PatternFill` child is
                        // reported below as Type 0 with empty colours.
                        PatternFill patternType = fillResult.PatternFill;
                        if (patternType != null)
                        {
                            // Maps the pattern enum to this library's numeric codes, e.g.
                            // `Gray125` gives 17. Type stays 0 only for `None`.
                            PatternValues patternDataB = (PatternValues)patternType.PatternType;
                            switch (patternDataB)
                            {
                                case PatternValues.None: Type = 0; break;
                                case PatternValues.Solid: Type = 1; break;
                                case PatternValues.MediumGray: Type = 2; break;
                                case PatternValues.DarkGray: Type = 3; break;
                                case PatternValues.LightGray: Type = 4; break;
                                case PatternValues.DarkHorizontal: Type = 5; break;
                                case PatternValues.DarkVertical: Type = 6; break;
                                case PatternValues.DarkDown: Type = 7; break;
                                case PatternValues.DarkUp: Type = 8; break;
                                case PatternValues.DarkGrid: Type = 9; break;
                                case PatternValues.DarkTrellis: Type = 10; break;
                                case PatternValues.LightHorizontal: Type = 11; break;
                                case PatternValues.LightVertical: Type = 12; break;
                                case PatternValues.LightDown: Type = 13; break;
                                case PatternValues.LightUp: Type = 14; break;
                                case PatternValues.LightGrid: Type = 15; break;
                                case PatternValues.LightTrellis: Type = 16; break;
                                case PatternValues.Gray125: Type = 17; break;
                                case PatternValues.Gray0625: Type = 18; break;
                            }
                            // With no pattern there are no colours to report, so both outputs are
                            // cleared.
                            if (Type == 0)
                            {
                                BackColor = "";
                                PatternColor = "";
                                ret = 1;
                            }
                            else
                            {
                                // `pCol[0]` collects the foreground colour and `pCol[1]` the
                                // background colour. Each starts empty, so an absent colour
                                // element is returned as "".
                                string[] pCol = new string[2];
                                pCol[0] = "";
                                pCol[1] = "";

                                for (nCnt = 0; nCnt < 2; nCnt++)
                                {
                                    ColorType fillColor;
                                    if (nCnt == 0)
                                    {
                                        fillColor = patternType.ForegroundColor;
                                    }
                                    else
                                    {
                                        fillColor = patternType.BackgroundColor;
                                    }

                                    if (fillColor != null)
                                    {
                                        // When the colour element exists, black is the starting
                                        // value. Each later source (auto, rgb, indexed, theme)
                                        // that is present overwrites the one before it.
                                        pCol[nCnt] = "000000";

                                        // An auto colour takes the system window-text colour as
                                        // eight hex digits with alpha first (AARRGGBB).
                                        if ((fillColor.Auto != null) && (fillColor.Auto == true))
                                        {
                                            //色付きデフォルト
                                            pCol[nCnt] = Drawing.SystemColors.WindowText.A.ToString("X02");
                                            pCol[nCnt] += Drawing.SystemColors.WindowText.R.ToString("X02");
                                            pCol[nCnt] += Drawing.SystemColors.WindowText.G.ToString("X02");
                                            pCol[nCnt] += Drawing.SystemColors.WindowText.B.ToString("X02");
                                        }

                                        if (fillColor.Rgb != null)
                                            pCol[nCnt] = fillColor.Rgb.Value;

                                        // When `_GetIndexedColorValue` returns 1, the rest of this
                                        // colour's processing, theme and tint included, is
                                        // skipped, leaving whatever that call wrote.
                                        if (fillColor.Indexed != null)
                                        {
                                            if (_GetIndexedColorValue((int)fillColor.Indexed.Value, ref pCol[nCnt]) == 1)
                                            {
                                                continue;
                                            }
                                        }

                                        if (fillColor.Theme != null)
                                        {
                                            try
                                            {
                                                // The theme number is mapped by
                                                // `_GetThemeColorIndex` to a child of the theme's
                                                // colour scheme. Only an sRGB hex child changes the
                                                // value. Any exception here, such as a missing theme
                                                // part, an index out of range or a child of another
                                                // type, skips the tint for this colour and keeps the
                                                // earlier value.
                                                A.Color2Type themeColor = (A.Color2Type)documents[m_curtDocID].workbookPart.ThemePart.Theme.ThemeElements.ColorScheme.ChildElements[_GetThemeColorIndex(fillColor.Theme.Value)];
                                                if (themeColor.RgbColorModelHex != null)
                                                    pCol[nCnt] = themeColor.RgbColorModelHex.Val;
                                            }
                                            catch
                                            {
                                                continue;
                                            }
                                        }

                                        if (fillColor.Tint != null)
                                        {
                                            tint = fillColor.Tint.Value;

                                            // Tint needs at least six hex digits. Only the last
                                            // six are used, so an ARGB value such as "FF4472C4" is
                                            // read as 44, 72, C4 and its alpha is dropped.
                                            if ((tint != 0) && (pCol[nCnt].Length >= 6))
                                            {
                                                double[] tint_calc = new double[3];

                                                for (int cnt = 0; cnt < 3; cnt++)
                                                {
                                                    // Each pass parses one two-digit channel. A negative
                                                    // tint scales the channel toward 0: with tint -0.25,
                                                    // 0x44 (68) becomes 68 × 0.75 = 51.
                                                    tint_calc[cnt] = Convert.ToInt32(pCol[nCnt].Substring(pCol[nCnt].Length - 6 + (cnt * 2), 2), 16);

                                                    if (tint < 0)
                                                    {
                                                        tint_calc[cnt] = tint_calc[cnt] * (1.0 + tint);
                                                    }
                                                    else if (tint > 0)
                                                    {
                                                        // A positive tint moves the channel toward 255,
                                                        // since the added term equals 255 × tint. With tint
                                                        // 0.4, 68 becomes 68 × 0.6 + 102 = 142.8.
                                                        tint_calc[cnt] = tint_calc[cnt] * (1.0 - tint) + (255 - 255 * (1.0 - tint));
                                                    }
                                                }

                                                // The rebuilt colour is six digits (RRGGBB), without
                                                // alpha, unlike an untinted ARGB input.
                                                pCol[nCnt] = "";

                                                for (int cnt = 0; cnt < 3; cnt++)
                                                {
                                                    // Adding 0.5 before truncation rounds half up, so
                                                    // 142.8 becomes 143 ("8F"). Results above 255 are
                                                    // capped.
                                                    int work = (int)(tint_calc[cnt] + 0.5);

                                                    if (work >= 256)
                                                        work = 255;

                                                    pCol[nCnt] += work.ToString("X02");
                                                }
                                            }
                                        }
                                    }
                                }

                                // A solid fill is drawn in its foreground colour, so that colour
                                // is returned as `BackColor` and `PatternColor` is left empty.
                                if (Type == 1)
                                {
                                    PatternColor = "";
                                    BackColor = pCol[0];
                                    ret = 1;
                                }
                                else
                                {
                                    // For hatched patterns the foreground is the pattern ink and
                                    // the background fills behind it.
                                    PatternColor = pCol[0];
                                    BackColor = pCol[1];
                                    ret = 1;
                                }
                            }
                        }
                        else
                        {
                            // A fill with no pattern element counts as no fill.
                            Type = 0;
                            BackColor = "";
                            PatternColor = "";
                            ret = 1;
                        }
                    }
                }
                else
                {
                    // A cell without a resolvable format has the default empty fill.
                    Type = 0;
                    BackColor = "";
                    PatternColor = "";
                    ret = 1;
                }
            }
            else
            {
                Type = 0;
                BackColor = "";
                PatternColor = "";
                ret = 1;
            }
            return ret;
        }

        #endregion

        #region 位置設定

        /// <summary>
        /// 配置設定
        /// </summary>
        public int SetAlignment(int colIndex, int rowIndex, int nVType, int nHType)
        {
            // Without a workbook part there is no stylesheet to register the new format in.
            if (documents[m_curtDocID].workbookPart == null)
            {
                return 0;
            }

            // -1 on an axis means "leave unchanged". Another out-of-range value matches no case
            // below but still sets `ApplyAlignment`.
            if ((nVType < 0) && (nHType < 0))
            {
                return 0;
            }
            // The cell is obtained through `_InsertCellInWorksheet` (third argument -1). A null
            // result aborts with 0 before any style work.
            Cell Cell = _InsertCellInWorksheet(_GetColumnName(colIndex), rowIndex, -1);
            if (Cell == null)
            {
                return 0;
            }

            Alignment alignment = null;
            CellFormat NewCellFormat = null;
            CellFormat cellFormat = _GetCellFormat(Cell);
            if (cellFormat != null)
            {
                // The format is copied because a cell format is shared by every cell whose
                // `StyleIndex` points at it. Editing it in place would realign all of those cells.
                NewCellFormat = (CellFormat)(cellFormat.CloneNode(true));
            }
            else
            {
                NewCellFormat = new CellFormat();
            }

            if (NewCellFormat == null)
            {
                return 0;
            }
            // An `Alignment` child is added only when the copy has none, so existing settings on
            // the other axis are kept.
            if (NewCellFormat.Alignment == null)
            {
                alignment = new Alignment();
                if (alignment != null)
                {
                    NewCellFormat.Append(alignment);
                }
            }
            else
            {
                alignment = NewCellFormat.Alignment;
            }

            if (alignment == null)
            {
                return 0;
            }

            if (nVType != -1)
            {
                switch (nVType)
                {
                    case 0:
                        alignment.Vertical = VerticalAlignmentValues.Top;
                        break;
                    case 1:
                        alignment.Vertical = VerticalAlignmentValues.Center;
                        break;
                    case 2:
                        alignment.Vertical = VerticalAlignmentValues.Bottom;
                        break;
                    case 3:
                        alignment.Vertical = VerticalAlignmentValues.Justify;
                        break;
                    case 4:
                        alignment.Vertical = VerticalAlignmentValues.Distributed;
                        break;
                }
                // Without `ApplyAlignment` the alignment values in the format may be ignored when
                // the cell is displayed.
                NewCellFormat.ApplyAlignment = true;
            }

            if (nHType != -1)
            {
                switch (nHType)
                {
                    case 0:
                        alignment.Horizontal = HorizontalAlignmentValues.General;
                        break;
                    case 1:
                        alignment.Horizontal = HorizontalAlignmentValues.Left;
                        break;
                    case 2:
                        alignment.Horizontal = HorizontalAlignmentValues.Center;
                        break;
                    case 3:
                        alignment.Horizontal = HorizontalAlignmentValues.Right;
                        break;
                    case 4:
                        alignment.Horizontal = HorizontalAlignmentValues.Fill;
                        break;
                    case 5:
                        alignment.Horizontal = HorizontalAlignmentValues.Justify;
                        break;
                    case 6:
                        alignment.Horizontal = HorizontalAlignmentValues.CenterContinuous;
                        break;
                    case 7:
                        alignment.Horizontal = HorizontalAlignmentValues.Distributed;
                        break;
                }
                NewCellFormat.ApplyAlignment = true;
            }

            // `_AddCellFormat` returns the index of the registered format, or -1 on failure. On
            // failure the cell keeps its old style.
            int NewCellFormatId = _AddCellFormat(NewCellFormat);
            if (NewCellFormatId == -1)
            {
                return 0;
            }
            Cell.StyleIndex = (uint)NewCellFormatId;

            // Saves the worksheet so the cell's new `StyleIndex` is written to the part.
            documents[m_curtDocID].worksheetPart.Worksheet.Save();

            return 1;
        }

        /// <summary>
        /// 配置取得
        /// </summary>
        public void GetAlignment(int colIndex, int rowIndex, ref int nVType, ref int nHType)
        {
            //初期値一致させる
            nVType = 2;
            // Vertical 2 (bottom) and horizontal 0 (general) are returned whenever the cell, its
            // format or its alignment is missing.
            nHType = 0;

            if (documents[m_curtDocID].workbookPart == null)
            {
                return;
            }

            Cell Cell = _GetCell(_GetColumnName(colIndex), rowIndex);
            if (Cell != null)
            {
                CellFormat ExcelCellFormat = _GetCellFormat(Cell);
                if (ExcelCellFormat != null)
                {
                    if (ExcelCellFormat.Alignment != null)
                    {
                        //縦位置
                        if (ExcelCellFormat.Alignment.Vertical != null)
                        {
                            // The codes are the same as in `SetAlignment` (0 top … 4 distributed,
                            // 0 general … 7 distributed), so a value read here can be passed back
                            // unchanged.
                            if ((VerticalAlignmentValues)ExcelCellFormat.Alignment.Vertical == VerticalAlignmentValues.Top)
                            {
                                nVType = 0;
                            }
                            if ((VerticalAlignmentValues)ExcelCellFormat.Alignment.Vertical == VerticalAlignmentValues.Center)
                            {
                                nVType = 1;
                            }
                            if ((VerticalAlignmentValues)ExcelCellFormat.Alignment.Vertical == VerticalAlignmentValues.Bottom)
                            {
                                nVType = 2;
                            }
                            if ((VerticalAlignmentValues)ExcelCellFormat.Alignment.Vertical == VerticalAlignmentValues.Justify)
                            {
                                nVType = 3;
                            }
                            if ((VerticalAlignmentValues)ExcelCellFormat.Alignment.Vertical == VerticalAlignmentValues.Distributed)
                            {
                                nVType = 4;
                            }
                        }

                        //横位置
                        if (ExcelCellFormat.Alignment.Horizontal != null)
                        {
                            // An attribute value outside the listed cases leaves the default 0 in
                            // place.
                            if ((HorizontalAlignmentValues)ExcelCellFormat.Alignment.Horizontal == HorizontalAlignmentValues.General)
                            {
                                nHType = 0;
                            }
                            if ((HorizontalAlignmentValues)ExcelCellFormat.Alignment.Horizontal == HorizontalAlignmentValues.Left)
                            {
                                nHType = 1;
                            }
                            if ((HorizontalAlignmentValues)ExcelCellFormat.Alignment.Horizontal == HorizontalAlignmentValues.Center)
                            {
                                nHType = 2;
                            }
                            if ((HorizontalAlignmentValues)ExcelCellFormat.Alignment.Horizontal == HorizontalAlignmentValues.Right)
                            {
                                nHType = 3;
                            }
                            if ((HorizontalAlignmentValues)ExcelCellFormat.Alignment.Horizontal == HorizontalAlignmentValues.Fill)
                            {
                                nHType = 4;
                            }
                            if ((HorizontalAlignmentValues)ExcelCellFormat.Alignment.Horizontal == HorizontalAlignmentValues.Justify)
                            {
                                nHType = 5;
                            }
                            if ((HorizontalAlignmentValues)ExcelCellFormat.Alignment.Horizontal == HorizontalAlignmentValues.CenterContinuous)
                            {
                                nHType = 6;
                            }
                            if ((HorizontalAlignmentValues)ExcelCellFormat.Alignment.Horizontal == HorizontalAlignmentValues.Distributed)
                            {
                                nHType = 7;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// 色を追加
        /// </summary>
        public int AddColor(string strColor)
        {
            // -1 is returned when there is no workbook, no stylesheet, or nothing could be added.
            int newColorIndex = -1;

            if (documents[m_curtDocID].workbookPart != null)
            {
                // The argument `true` is passed to `_GetStylesheet`, and a null result ends the
                // call with -1.
                Stylesheet stylesheet = _GetStylesheet(true);
                if (stylesheet == null)
                {
                    return newColorIndex;
                }

                // A missing `Colors` element is created and appended to the stylesheet before the
                // search.
                Colors colors = stylesheet.Colors;
                if (colors == null)
                {
                    colors = new Colors();
                    stylesheet.Append(colors);
                }

                //既に追加済みならスルー
                Color addData = null;
                int cnt = 0;
                // Each entry's `Rgb` is compared with `strColor`, and on a match that entry's
                // position is returned without adding anything. `cnt` counts only `Color`
                // elements.
                foreach (Color color in stylesheet.Colors.Elements<Color>())
                {
                    if (color.Rgb == HexBinaryValue.FromString(strColor))
                    {
                        newColorIndex = cnt;
                        addData = color;
                        break;
                    }
                    cnt++;
                }

                if (addData == null)
                {
                    Color newColor = new Color() { Rgb = new HexBinaryValue() { Value = strColor } };
                    addData = newColor;
                    if (addData != null)
                    {
                        colors.Append(addData);

                        // The new entry is last, so its position is the child count minus one. For
                        // example, with three existing children it gets index 3.
                        newColorIndex = colors.ChildElements.Count - 1;

                        // The stylesheet is saved only when an entry was appended.
                        stylesheet.Save();
                    }
                }
            }

            return newColorIndex;
        }

        #endregion

        #region 行・列関連

        /// <summary>
        /// 行挿入
        /// </summary>
        public static int InsertRow(int rowIndex, int srcRowIndex, int Type)
        {
            int ret = 1;

            // Both the row and the merge ranges touching it are copied before anything is
            // inserted. The insertion works only from these copies.
            Row srcRow = _CopyRow((uint)srcRowIndex);
            List<MergeCell> mergeCellData = _CopyMergeCell((uint)srcRowIndex);

            if (Type != 0)
            {
                // A nonzero `Type` has `_DeleteByRowType` strip the copied row before insertion.
                // If that returns 0, nothing is inserted and 0 is returned.
                if (_DeleteByRowType(ref srcRow, Type) == 0)
                {
                    ret = 0;
                    return ret;
                }
            }

            // `_InsertRowMain` returns null on failure, and in that case the formula update is
            // skipped.
            Row dstRow = _InsertRowMain((uint)rowIndex, srcRow, mergeCellData, false);
            if (dstRow != null)
            {
                //数式内で挿入行に対応できていない分を辻褄を合わす
                _UpdateAllCelFormulaText((uint)rowIndex, (uint)srcRowIndex);

                ret = 1;
            }
            else
            {
                ret = 0;
            }

            return ret;
        }

        /// <summary>
        /// 行数
        /// </summary>
        /// <returns></returns>
        public static int GetRowCount()
        {
            // The result is the highest `RowIndex` present, not the number of row elements. Rows
            // 1, 3 and 10 give 10, and an empty sheet gives 0.
            int rowIndexMax = 0;

            if (documents[m_curtDocID].worksheetPart == null)
            {
                return rowIndexMax;
            }

            uint rowIndex;
            // Assumes the worksheet has a `SheetData` child.
            foreach (Row row in documents[m_curtDocID].worksheetPart.Worksheet.GetFirstChild<SheetData>().Elements<Row>())
            {
                rowIndex = (uint)row.RowIndex;
                if (rowIndexMax < rowIndex)
                {
                    rowIndexMax = (int)rowIndex;
                }
            }
            return rowIndexMax;
        }

        /// <summary>
        /// 列数
        /// </summary>
        /// <returns></returns>
        public static int GetColumnCount()
        {
            // The result is the highest column number among all cells: a sheet whose widest cell
            // is in column D gives 4. An empty sheet gives 0.
            int colIndexMax = 0;

            if (documents[m_curtDocID].worksheetPart == null)
            {
                return colIndexMax;
            }

            foreach (Row row in documents[m_curtDocID].worksheetPart.Worksheet.GetFirstChild<SheetData>().Elements<Row>())
            {
                foreach (Cell cell in row.Elements<Cell>())
                {
                    // Reads `CellReference.Value` of every cell, so each cell must carry a
                    // reference.
                    int colIndex = (int)_GetColumnIndex(cell.CellReference.Value);
                    if (colIndexMax < colIndex)
                        colIndexMax = colIndex;
                }
            }


            return colIndexMax;
        }

        #endregion

        #region 画像置換

        /// <summary>
        /// 画像置処理ー(Bitmap)
        /// </summary>
        public static int SubstitutionOfImage(string ImageName, string FilePath, int Type = 1, int ChkFlag = 1, int SerialNo = -1)
        {
            // Forwards every argument unchanged to `_SubstitutionOfImage`. The defaults give Type
            // 1, ChkFlag 1, and `SerialNo` -1.
            return _SubstitutionOfImage(ImageName, FilePath, Type, ChkFlag, SerialNo);
        }

        /// <summary>
        /// 画像数
        /// </summary>
        /// <returns></returns>
        public static int GetImageCount()
        {
            int imageCount = 0;

            if (documents[m_curtDocID].worksheetPart == null)
            {
                return imageCount;
            }
            // A sheet with no drawing part has no images, so 0 is returned.
            DrawingsPart drawingsPart = documents[m_curtDocID].worksheetPart.DrawingsPart;
            if (drawingsPart == null)
            {
                return imageCount;
            }

            // Counts image parts related to the drawing part, not picture shapes in the drawing.
            imageCount = drawingsPart.GetPartsOfType<ImagePart>().Count();

            return imageCount;
        }

        #endregion

        #region Csv変換

        /// <summary>
        /// EXCEL形式をCSV形式に変換
        /// </summary>
        public static int ConvertXlsxToCsv(string XlsxFile, string CsvFile, string Delimiter, int EncodeNo)
        {
            // Any exception, such as a bad path, an unknown encoding name or a null delimiter, is
            // caught and reported as 0.
            int ret = 0;

            try
            {
                if (documents[m_curtDocID].worksheetPart == null)
                {
                    return ret;
                }

                SheetData sheetData = documents[m_curtDocID].worksheetPart.Worksheet.GetFirstChild<SheetData>();

                string Code = "shift_jis";
                // An `EncodeNo` outside 0–5 keeps the Shift_JIS default.
                switch (EncodeNo)
                {
                    case 0: Code = "shift_jis"; break;
                    case 1: Code = "iso-2022-jp"; break;
                    case 2: Code = "euc-jp"; break;
                    case 3: Code = "utf-16"; break;
                    case 4: Code = "utf-7"; break;
                    case 5: Code = "utf-8"; break;
                }

                using (StreamWriter sw = new StreamWriter(CsvFile, false, Encoding.GetEncoding(Code)))
                {
                    foreach (Row row in sheetData.Elements<Row>())
                    {
                        string Data = "";

                        foreach (Cell cell in row.Elements<Cell>())
                        {
                            String CellData = _GetCellFormatValue(cell, 0, 0);
                            // Fields containing the delimiter, a double quote or a line feed are
                            // wrapped in quotes, with inner quotes doubled: a"b becomes "a""b". An
                            // empty delimiter matches every field, since `IndexOf("")` returns 0,
                            // so every field gets quoted.
                            if (CellData.IndexOf(Delimiter) >= 0 || CellData.IndexOf("\"") >= 0 || CellData.IndexOf("\n") >= 0)
                            {
                                CellData = "\"" + CellData.Replace("\"", "\"\"") + "\"";
                            }

                            // Values come from `_GetCellFormatValue(cell, 0, 0)`. Only cells
                            // present in the row are written, with no placeholders for skipped
                            // columns or missing rows.
                            Data += CellData;

                            // The delimiter follows every field, the last included, so each line
                            // ends with the delimiter before its line feed.
                            Data += Delimiter;

                        }
                        // Lines end with "\n" alone, not "\r\n".
                        Data += "\n";

                        sw.Write(Data);
                    }
                    sw.Close();
                }
                ret = 1;
            }
            catch
            {
                ret = 0;
            }

            return ret;
        }

        #endregion

        #region 結合セル

        /// <summary>
        /// 結合セル数取得
        /// </summary>
        /// <returns></returns>
        public static int GetMergeCellsSize()
        {
            // Counts every child of the first `MergeCells` element. A sheet without one gives 0.
            int Ret = 0;

            if (documents[m_curtDocID].worksheetPart == null)
            {
                return 0;
            }

            MergeCells mergeCells = documents[m_curtDocID].worksheetPart.Worksheet.Elements<MergeCells>().FirstOrDefault();

            if (mergeCells != null)
            {
                Ret = mergeCells.Elements().Count();
            }

            return Ret;
        }

        /// <summary>
        /// 結合セル取得
        /// </summary>
        /// <param name="Index">取得する結合セルのインデックス値
        /// インデックスは、1からの値</param>
        /// <param name="StColIndex">結合セルの始まりの列インデックス値
        /// 指定した結合セルが存在しない時、0が返ります。</param>
        /// <param name="StRowIndex">結合セルの始まりの行インデックス値
        /// 指定した結合セルが存在しない時、0が返ります。</param>
        /// <param name="EnColIndex">結合セルの終わりの列インデックス値
        /// 指定した結合セルが存在しない時、0が返ります。</param>
        /// <param name="EnRowIndex">結合セルの終わりの行インデックス値
        /// 指定した結合セルが存在しない時、0が返ります。</param>
        /// <returns>1:OK 0:NG</returns>
        public static int GetMergeCells(int Index, ref int StColIndex, ref int StRowIndex, ref int EnColIndex, ref int EnRowIndex)
        {
            int Ret = 0;

            // Outputs are zeroed first, so every failure path reports 0 for all four.
            StColIndex = StRowIndex = EnColIndex = EnRowIndex = 0;

            if (documents[m_curtDocID].worksheetPart == null)
            {
                return Ret;
            }

            MergeCells mergeCells = documents[m_curtDocID].worksheetPart.Worksheet.Elements<MergeCells>().FirstOrDefault();

            if (mergeCells != null)
            {
                // `Index` is 1-based. A value above the count returns 0, and a value below 1 is
                // not checked and makes `ElementAt` throw.
                if (mergeCells.Elements().Count() < Index)
                {
                    return Ret;
                }

                MergeCell mergeCell = mergeCells.Elements<MergeCell>().ElementAt(Index - 1);
                if (mergeCell != null)
                {
                    //マージセルの始まりと終わりのセルを格納
                    string[] refereces = mergeCell.Reference.Value.Split(':');

                    StRowIndex = (int)_GetRowIndex(refereces.ElementAt(0));
                    StColIndex = (int)_GetColumnIndex(refereces.ElementAt(0));

                    EnRowIndex = (int)_GetRowIndex(refereces.ElementAt(1));
                    EnColIndex = (int)_GetColumnIndex(refereces.ElementAt(1));

                    Ret = 1;
                }
            }

            return Ret;
        }

        /// <summary>
        /// 参照セルが結合セルか判定する(4.3.0.19)
        /// </summary>
        /// <param name="ColIndex">参照する列インデックス値
        /// インデックスは、0からの値</param>
        /// <param name="RowIndex">参照する行インデックス値
        /// インデックスは、0からの値</param>
        /// <param name="retColIndex">結合セルの開始列インデックスを格納</param>
        /// <param name="retRowIndex">結合セルの開始行インデックスを格納</param>
        /// <returns>1:結合セル 0:結合セルではない</returns>
        public static int IsMergeCell(int ColIndex, int RowIndex, ref int retColIndex, ref int retRowIndex)
        {
            int Ret = 0;

            // This early return happens before the outputs are reset, so they keep the caller's
            // values when there is no worksheet.
            if (documents[m_curtDocID].worksheetPart == null)
            {
                return Ret;
            }
            
            retColIndex = retRowIndex = 0;

            MergeCells mergeCells = documents[m_curtDocID].worksheetPart.Worksheet.Elements<MergeCells>().FirstOrDefault();

            if (mergeCells != null)
            {
                // Scans ranges in document order and stops at the first one containing the cell.
                // Each `ElementAt` call walks from the start, so the scan is quadratic in the
                // number of ranges.
                for (int cnt = 0; cnt < mergeCells.Count(); cnt++)
                {
                    MergeCell mergeCell = mergeCells.Elements<MergeCell>().ElementAt(cnt);
                    if (mergeCell != null)
                    {
                        //マージセルの始まりと終わりのセルを格納
                        string[] refereces = mergeCell.Reference.Value.Split(':');

                        int Start_RowIndex = (int)_GetRowIndex(refereces.ElementAt(0));
                        int Start_ColIndex = (int)_GetColumnIndex(refereces.ElementAt(0));
                        int End_RowIndex = (int)_GetRowIndex(refereces.ElementAt(1));
                        int End_ColIndex = (int)_GetColumnIndex(refereces.ElementAt(1));

                        // Bounds are inclusive and use the numbering returned by `_GetRowIndex`
                        // and `_GetColumnIndex`. For the range "B2:D5", the cell (column 3, row 4)
                        // matches and reports column 2, row 2.
                        if (Start_RowIndex <= RowIndex && RowIndex <= End_RowIndex &&
                            Start_ColIndex <= ColIndex && ColIndex <= End_ColIndex)
                        {
                            retColIndex = Start_ColIndex;
                            retRowIndex = Start_RowIndex;
                            Ret = 1;
                            break;
                        }
                    }
                }
            }

            return Ret;
        }

        #endregion

        #region ユニット変換

        /// <summary>
        /// ユニット変換
        /// </summary>
        /// <param name="srcType">変換元タイプ</param>
        /// <param name="srcVal">変換元データ</param>
        /// <param name="dstType">変換先タイプ</param>
        /// <returns>変換先データ</returns>
        public static double UnitConversion(int srcType, double srcVal, int dstType, double dpi = 96.0)
        {
            double dstVal = 0.0;

            // Identical codes return the input unchanged, even when the code is not one of 0–6.
            if (srcType == dstType)
            {
                return srcVal;
            }

            #region 変換元Points/mm/cm/inch/EMU/ピクセル/文字幅 => EMU変換
            //変換元データをEMUへ
            double TempVal = 0.0;

            //変換元の解像度
            double gamen_dpi = dpi;
            // Converts to EMU at 914400 per inch: code 0 is metres, 1 centimetres, 2 millimetres,
            // 3 inches, 4 points (12700 EMU each), 5 pixels at `dpi`, and 6 is EMU itself. For
            // example, 10 mm is 10 / 25.4 × 914400 = 360000 EMU.
            switch (srcType)
            {
                case 0:
                    TempVal = (srcVal / 0.0254) * 914400;
                    break;
                case 1:
                    TempVal = (srcVal / 2.54) * 914400;
                    break;
                case 2:
                    TempVal = (srcVal / 25.4) * 914400;
                    break;
                case 3:
                    TempVal = (srcVal / 1) * 914400;
                    break;
                case 4:
                    TempVal = (srcVal / 1) * 12700;
                    break;
                case 5:
                    // A zero `dpi` returns 0 rather than dividing by zero.
                    if (gamen_dpi == 0) return 0;
                    TempVal = (srcVal / gamen_dpi) * 914400;
                    break;
                case 6://4.2.0.32
                    TempVal = srcVal;
                    break;

                // An unknown source code returns 0.
                default:
                    return dstVal;
            }
            #endregion

            #region EMU => 変換先Points/mm/cm/inch/EMU/ピクセル/文字幅 へ変換
            // Divides the EMU value back out by the target factor: 360000 EMU is 28.35 points, or
            // 37.8 pixels at 96 dpi.
            switch (dstType)
            {
                case 0:
                    dstVal = TempVal / 914400 * 0.0254;
                    break;
                case 1:
                    dstVal = TempVal / 914400 * 2.54;
                    break;
                case 2:
                    dstVal = TempVal / 914400 * 25.4;
                    break;
                case 3:
                    dstVal = TempVal / 914400 * 1;
                    break;
                case 4:
                    dstVal = TempVal / 12700 * 1;
                    break;
                case 5:
                    // Pixels are inches times `dpi`, so a zero `dpi` returns 0 here as well.
                    if (gamen_dpi == 0) return 0;
                    TempVal = (TempVal / 914400) * gamen_dpi;
                    dstVal = TempVal;
                    break;
                case 6://4.2.0.32
                    dstVal = TempVal;
                    break;
                // An unknown target code returns 0.
                default:
                    return dstVal;
            }
            #endregion

            return dstVal;
        }

        #endregion
    }
}
