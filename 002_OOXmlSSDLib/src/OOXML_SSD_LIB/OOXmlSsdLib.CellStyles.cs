/*
 * Reads and writes the formatting of single cells (font, borders, number format and fill) through
 * the current document's stylesheet. The setters share one path: they obtain the cell and build a
 * new Border, Fill or number-format entry with the matching public Add* method. They then copy the
 * cell's existing CellFormat (or start an empty one), point the copy at the new entry's id,
 * register it with _AddCellFormat, store the returned index as the cell's StyleIndex and save the
 * worksheet. GetFont and GetBorder resolve the cell's CellFormat and index into the stylesheet's
 * Fonts or Borders list by the id it holds. Every call works on documents[m_curtDocID], so the
 * current document needs a workbook part, and results use 1 or an id for success and 0 or -1 for
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace OOXML_SSD_LIB
{
    /// <summary>
    /// C#用 Excel Open XML ライブラリ
    /// </summary>
    public partial class OOXmlSsdLib
    {
        /// <summary>
        /// フォント属性を取得する
        /// </summary>
        /// <param name="colIndex">列番号</param>
        /// <param name="rowIndex">行番号</param>
        /// <param name="FontName">フォント名返却用</param>
        /// <param name="FontSize">フォントサイズ返却用</param>
        /// <param name="Color">フォント色返却用</param>
        /// <param name="BoldFlag">太字フラグ返却用</param>
        /// <param name="ItalicFlag">斜体フラグ返却用</param>
        /// <returns>0:失敗</returns>
        public int GetFont(int colIndex, int rowIndex, ref string FontName, ref double FontSize,
                           ref string Color, ref Boolean BoldFlag, ref Boolean ItalicFlag)
        {
            // The result stays 0 unless a font record is finally found, so a missing cell, or a
            // workbook with no font to fall back on, reports failure.
            Int32 ret = 0;
            if (documents[m_curtDocID].workbookPart == null) return (ret);

            // Reading uses _GetCell rather than the insert helper the setters use, so asking for
            // an unwritten cell leaves ret at 0.
            Cell cell = _GetCell(_GetColumnName(colIndex), rowIndex);
            {
                if (cell != null)
                {
                    Font fontSetting = null;
                    CellFormat cf = _GetCellFormat(cell);
                    //cellに体裁設定があれば、スタイル番号の体裁設定を参照する
                    if (cf != null)
                    {
                        UInt32 fId = 0;
                        // A CellFormat without a FontId is read as font index 0, the first entry
                        // of the Fonts list.
                        if (cf.FontId != null) fId = cf.FontId;
                        Stylesheet _st = _GetStylesheet(false);
                        if (_st != null)
                        {
                            Fonts fonts = _st.Fonts;
                            // The font id is a position in the Fonts list, so the child at index
                            // fId is taken as the font record; the cast expects that child to be a
                            // Font.
                            if (fonts != null) fontSetting = (Font)fonts.ChildElements[(int)fId];
                        }
                    }
                    //cellに体裁設定がなければ、すべてのシートデフォルトを参照する
                    if (fontSetting == null)
                    {
                        // Fallback for a cell that has no CellFormat or whose stylesheet has no
                        // Fonts: the first Font of the workbook styles part is used. The
                        // null-conditional operator covers only a missing styles part.
                        fontSetting = documents[m_curtDocID].workbookPart.WorkbookStylesPart
                                        ?.Stylesheet.Fonts.GetFirstChild<Font>();
                    }

                    //最終的にセットした体裁設定からフォント属性を取得する
                    if (fontSetting != null)
                    {
                        // Both flags are cleared first because only the presence of the Bold or
                        // Italic element sets them. FontName, FontSize and Color, by contrast,
                        // keep whatever the caller passed in when the font record lacks those
                        // elements.
                        BoldFlag = ItalicFlag = false;

                        if (fontSetting.FontName != null) FontName = fontSetting.FontName.Val.ToString();
                        if (fontSetting.FontSize != null) FontSize = fontSetting.FontSize.Val;
                        // Only the existence of the bold element is tested here; its val attribute
                        // is not read.
                        if (fontSetting.Bold != null) BoldFlag = true;
                        if (fontSetting.Italic != null) ItalicFlag = true;
                        // _GetColor writes the colour text into the caller's Color through the ref
                        // parameter.
                        if (fontSetting.Color != null) _GetColor(fontSetting.Color, ref Color);

                        ret = 1;
                    }
                }
            }
            return (ret);
        }

        /// <summary>
        /// セル範囲の罫線を設定する
        /// </summary>
        /// <param name="colIndex">開始の列番号</param>
        /// <param name="rowIndex">開始の行番号</param>
        /// <param name="TopType">上罫線種類</param>
        /// <param name="TopColor">上罫線色</param>
        /// <param name="BottomType">下罫線種類</param>
        /// <param name="BottomColor">下罫線色</param>
        /// <param name="LeftType">左罫線種類</param>
        /// <param name="LeftColor">左罫線色</param>
        /// <param name="RightType">右罫線種類</param>
        /// <param name="RightColor">右罫線色</param>
        /// <param name="DiagonalDownType">斜線罫線(左→右)種類</param>
        /// <param name="DiagonalDownColor">斜線罫線(左→右)色</param>
        /// <param name="DiagonalUpType">斜線罫線(右→左)種類</param>
        /// <param name="DiagonalUpColor">斜線罫線(右→左)色</param>
        /// <returns>0:失敗</returns>
        public int SetBorder(int colIndex, int rowIndex,
            int TopType, string TopColor,
            int BottomType, string BottomColor,
            int LeftType, string LeftColor,
            int RightType, string RightColor,
            int DiagonalDownType, string DiagonalDownColor,
            int DiagonalUpType, string DiagonalUpColor)
        {
            if (documents[m_curtDocID].workbookPart == null) return (0);

            // Writing goes through _InsertCellInWorksheet, whereas the getters use _GetCell; a
            // null result means the cell could not be obtained and the method stops with 0.
            Cell cell = _InsertCellInWorksheet(_GetColumnName(colIndex), rowIndex, -1);
            if (cell == null) return (0);

            // The border record is built and registered first, so its id is known before any
            // CellFormat is touched; -1 from AddBorder aborts before the cell changes.
            int nBorderID = AddBorder(TopType, TopColor, BottomType, BottomColor,
                                    LeftType, LeftColor, RightType, RightColor,
                                    DiagonalDownType, DiagonalDownColor, DiagonalUpType, DiagonalUpColor);
            if (nBorderID == -1) return (0);

            CellFormat cFormat = null;
            {
                // The cell's current format is cloned rather than edited because a CellFormat can
                // be shared by every cell with the same StyleIndex. The clone keeps the cell's
                // font, fill and number format while only the border id changes.
                CellFormat cf = _GetCellFormat(cell);
                if (cf != null)
                    cFormat = (CellFormat)cf.CloneNode(true);
                else
                    cFormat = new CellFormat();

            }
            if (cFormat == null) return (0);
            cFormat.BorderId = (UInt32)nBorderID;
            // Border id 0 is treated as "no border applied", so ApplyBorder is false for it and
            // true for any other id, for example 3.
            cFormat.ApplyBorder = (nBorderID == 0) ? false : true;
            // The returned index into the cell formats is what the cell refers to; -1 means
            // registration failed and the cell keeps its old style.
            Int32 nFormatID = _AddCellFormat(cFormat, true);
            if (nFormatID == -1) return (0);

            // The new style index is set before saving so the save below writes the change. Save
            // is called on the worksheet part held for the current document.
            cell.StyleIndex = (UInt32)nFormatID;

            documents[m_curtDocID].worksheetPart.Worksheet.Save();

            return (1);
        }

        /// <summary>
        /// 罫線を追加する
        /// </summary>
        /// <param name="TopType">上罫線種類</param>
        /// <param name="TopColor">上罫線色</param>
        /// <param name="BottomType">下罫線種類</param>
        /// <param name="BottomColor">下罫線色</param>
        /// <param name="LeftType">左罫線種類</param>
        /// <param name="LeftColor">左罫線色</param>
        /// <param name="RightType">右罫線種類</param>
        /// <param name="RightColor">右罫線色</param>
        /// <param name="DiagonalDownType">斜線罫線(左→右)種類</param>
        /// <param name="DiagonalDownColor">斜線罫線(左→右)色</param>
        /// <param name="DiagonalUpType">斜線罫線(右→左)種類</param>
        /// <param name="DiagonalUpColor">斜線罫線(右→左)色</param>
        /// <returns></returns>
        public int AddBorder(
            int TopType, string TopColor,
            int BottomType, string BottomColor,
            int LeftType, string LeftColor,
            int RightType, string RightColor,
            int DiagonalDownType, string DiagonalDownColor,
            int DiagonalUpType, string DiagonalUpColor
            )
        {
            // cArr and linePattern are parallel five-slot arrays indexed 0 top, 1 bottom, 2 left,
            // 3 right, 4 diagonal, filled in the loop and read when the Border is assembled.
            List<Color> cArr = new List<Color>();
            Object[] linePattern = new object[5];
            for (Int32 i = 0; i < 5; i++)
            {
                Int32 nType = 0;
                string sColor = "000000";
                // The switch picks the type and colour for slot i. Each loop pass then turns the
                // colour text into a Color element and the numeric type into a BorderStyleValues.
                switch (i)
                {
                    //Top border
                    case 0:
                        nType = TopType;
                        sColor = TopColor;
                        break;

                    //Bottom border
                    case 1:
                        nType = BottomType;
                        sColor = BottomColor;
                        break;

                    //Left border
                    case 2:
                        nType = LeftType;
                        sColor = LeftColor;
                        break;

                    //Right border
                    case 3:
                        nType = RightType;
                        sColor = RightColor;
                        break;

                    //Diagonal Border
                    case 4:
                        // Open XML stores one style and colour for both diagonals, so the down
                        // diagonal wins when both are set. For example, DiagonalDownType 13 with
                        // DiagonalUpType 9 gives a Thin diagonal in DiagonalDownColor, used for
                        // both directions.
                        if (DiagonalDownType != 0)
                        {
                            nType = DiagonalDownType;
                            sColor = DiagonalDownColor;
                        }
                        else if (DiagonalUpType != 0)
                        {
                            nType = DiagonalUpType;
                            sColor = DiagonalUpColor;
                        }
                        break;
                }
                // The colour text is stored unchanged as the Rgb hex value of a new Color element,
                // one per slot.
                Color cColor = new Color() { Rgb = new HexBinaryValue() { Value = sColor } };
                cArr.Add(cColor);

                // The numeric codes map many-to-one onto Open XML styles: 3, 5, 10 and 11 all give
                // DashDotDot, 4 and 6 give Dotted, and 2 and 7 give DashDot. A style therefore
                // cannot be turned back into one unique code.
                switch (nType)
                {
                    //None
                    case 0:
                        linePattern[i] = BorderStyleValues.None;
                        break;

                    //菱形の点線
                    case 1:
                        linePattern[i] = BorderStyleValues.Dashed;
                        break;

                    //長い点線
                    case 2:
                        linePattern[i] = BorderStyleValues.DashDot;
                        break;

                    //２点鎖線（太）
                    case 3:
                        linePattern[i] = BorderStyleValues.DashDotDot;
                        break;

                    //１点鎖線（太）
                    case 4:
                        linePattern[i] = BorderStyleValues.Dotted;
                        break;

                    //２点鎖線（細）
                    case 5:
                        linePattern[i] = BorderStyleValues.DashDotDot;
                        break;

                    //１点鎖線（細）
                    case 6:
                        linePattern[i] = BorderStyleValues.Dotted;
                        break;

                    //波線？
                    case 7:
                        linePattern[i] = BorderStyleValues.DashDot;
                        break;

                    //二重線（太い２重線）
                    case 8:
                        linePattern[i] = BorderStyleValues.Double;
                        break;

                    //細い点線
                    case 9:
                        linePattern[i] = BorderStyleValues.Hair;
                        break;

                    //鎖線（太）
                    case 10:
                        linePattern[i] = BorderStyleValues.DashDotDot;
                        break;

                    //鎖線（細）
                    case 11:
                        linePattern[i] = BorderStyleValues.DashDotDot;
                        break;

                    //実線（極太）
                    case 12:
                        linePattern[i] = BorderStyleValues.Medium;
                        break;

                    //実線（細）
                    case 13:
                        linePattern[i] = BorderStyleValues.Thin;
                        break;

                    //実線（太）
                    default:
                        linePattern[i] = BorderStyleValues.Thick;
                        break;
                }
            }

            //斜線設定の有無
            Boolean bDegonalDown = false;
            Boolean bDegonalUp = false;
            // These flags record which diagonal directions were requested; they are needed because
            // slot 4 keeps only one style.
            if (DiagonalDownType != 0) bDegonalDown = true;
            if (DiagonalUpType != 0) bDegonalUp = true;

            Border border = new Border();
            if (border != null)
            {
                //External Border
                if ((BorderStyleValues)linePattern[0] != BorderStyleValues.None)
                {
                    border.TopBorder = new TopBorder();
                    border.TopBorder.Style = (BorderStyleValues)linePattern[0];
                    if (cArr[0] != null) border.TopBorder.Append(cArr[0]);
                }

                if ((BorderStyleValues)linePattern[1] != BorderStyleValues.None)
                {
                    border.BottomBorder = new BottomBorder();
                    border.BottomBorder.Style = (BorderStyleValues)linePattern[1];
                    if (cArr[1] != null) border.BottomBorder.Append(cArr[1]);
                }

                if ((BorderStyleValues)linePattern[2] != BorderStyleValues.None)
                {
                    border.LeftBorder = new LeftBorder();
                    border.LeftBorder.Style = (BorderStyleValues)linePattern[2];
                    if (cArr[2] != null) border.LeftBorder.Append(cArr[2]);
                }

                if ((BorderStyleValues)linePattern[3] != BorderStyleValues.None)
                {
                    border.RightBorder = new RightBorder();
                    border.RightBorder.Style = (BorderStyleValues)linePattern[3];
                    if (cArr[3] != null) border.RightBorder.Append(cArr[3]);
                }

                //Diagonal Border
                if ((BorderStyleValues)linePattern[4] != BorderStyleValues.None)
                {
                    border.DiagonalBorder = new DiagonalBorder();

                    // When a diagonal is present, both direction flags are written explicitly.
                    // Down 4 with up 4, for example, sets DiagonalDown and DiagonalUp to true with
                    // a single Dotted style.
                    if (bDegonalDown == false) border.DiagonalDown = false;
                    else border.DiagonalDown = true;
                    if (bDegonalUp == false) border.DiagonalUp = false;
                    else border.DiagonalUp = true;

                    border.DiagonalBorder.Style = (BorderStyleValues)linePattern[4];
                    if (cArr[4] != null) border.DiagonalBorder.Append(cArr[4]);
                }
                // _AddBorder registers the record in the stylesheet and its id is returned to
                // SetBorder, which treats -1 as failure.
                int ret = _AddBorder(border);
                cArr.Clear();
                return (ret);
            }
            else
            {
                cArr.Clear();
                return -1;
            }
        }

        /// <summary>
        /// セル範囲の罫線を取得する
        /// </summary>
        /// <param name="colIndex">開始の列番号</param>
        /// <param name="rowIndex">開始の行番号</param>
        /// <param name="TopType">上罫線種類返却用</param>
        /// <param name="TopColor">上罫線色返却用</param>
        /// <param name="BottomType">下罫線種類返却用</param>
        /// <param name="BottomColor">下罫線色返却用</param>
        /// <param name="LeftType">左罫線種類返却用</param>
        /// <param name="LeftColor">左罫線色返却用</param>
        /// <param name="RightType">右罫線種類返却用</param>
        /// <param name="RightColor">右罫線色返却用</param>
        /// <param name="DiagonalDownType">斜線罫線(左→右)種類返却用</param>
        /// <param name="DiagonalDownColor">斜線罫線(左→右)色返却用</param>
        /// <param name="DiagonalUpType">斜線罫線(右→左)種類返却用</param>
        /// <param name="DiagonalUpColor">斜線罫線(右→左)色返却用</param>
        /// <returns>0:失敗</returns>
        public int GetBorder(int colIndex, int rowIndex,
            ref int TopType, ref string TopColor,
            ref int BottomType, ref string BottomColor,
            ref int LeftType, ref string LeftColor,
            ref int RightType, ref string RightColor,
            ref int DiagonalDownType, ref string DiagonalDownColor,
            ref int DiagonalUpType, ref string DiagonalUpColor)
        {
            //返却用変数の初期化
            TopType = BottomType = LeftType = RightType = DiagonalDownType = DiagonalUpType = 0;
            // All outputs are reset to type 0 and colour "000000" first, so a failed call or an
            // absent side still leaves defined values.
            TopColor = BottomColor = LeftColor = RightColor = DiagonalDownColor = DiagonalUpColor = "000000";

            if (documents[m_curtDocID].workbookPart == null) return (0);

            // The cell is only looked up, never created, so an unwritten cell returns 0 with the
            // defaults above.
            Cell cell = _GetCell(_GetColumnName(colIndex), rowIndex);
            if (cell == null) return (0);

            Stylesheet _st = _GetStylesheet(false);
            if (_st == null) return (0);

            CellFormat fCell = _GetCellFormat(cell);
            if (fCell == null) return (0);

            Borders boderSetting = _st.Borders;
            if (boderSetting == null) return (0);

            int nBorderId = 0;
            // A missing BorderId is read as border index 0.
            if (fCell.BorderId != null) nBorderId = (int)fCell.BorderId.Value;
            // The border id is a position in the Borders list; the child at that index is cast to
            // Border.
            Border border = (Border)boderSetting.ChildElements[nBorderId];
            if (border == null) return (0);

            if (border.TopBorder != null)
            {
                if (border.TopBorder.Style != null)
                {
                    // The stored style value is returned converted to int. A colour is read only
                    // for a side that has a style.
                    TopType = (int)border.TopBorder.Style.Value;
                    if (border.TopBorder.Color != null)
                        _GetColor(border.TopBorder.Color, ref TopColor);
                }
            }

            if (border.BottomBorder != null)
            {
                if (border.BottomBorder.Style != null)
                {
                    BottomType = (int)border.BottomBorder.Style.Value;
                    if (border.BottomBorder.Color != null)
                        _GetColor(border.BottomBorder.Color, ref BottomColor);
                }
            }

            if (border.LeftBorder != null)
            {
                if (border.LeftBorder.Style != null)
                {
                    LeftType = (int)border.LeftBorder.Style.Value;
                    if (border.LeftBorder.Color != null)
                        _GetColor(border.LeftBorder.Color, ref LeftColor);
                }
            }

            if (border.RightBorder != null)
            {
                if (border.RightBorder.Style != null)
                {
                    RightType = (int)border.RightBorder.Style.Value;
                    if (border.RightBorder.Color != null)
                        _GetColor(border.RightBorder.Color, ref RightColor);
                }
            }

            if (border.DiagonalBorder != null)
            {
                // The single diagonal colour is shared and copied to whichever diagonal directions
                // are flagged.
                Color color = null;
                if (border.DiagonalBorder.Color != null)
                    color = border.DiagonalBorder.Color;

                if (border.DiagonalDown != null)
                {
                    // A direction counts only when its flag is true and the diagonal has a style.
                    // With both flags true, both outputs receive the same type and colour.
                    if ((border.DiagonalBorder.Style != null) && (border.DiagonalDown == true))
                    {
                        DiagonalDownType = (int)border.DiagonalBorder.Style.Value;
                        _GetColor(color, ref DiagonalDownColor);
                    }
                }

                if (border.DiagonalUp != null)
                {
                    if ((border.DiagonalBorder.Style != null) && (border.DiagonalUp == true))
                    {
                        DiagonalUpType = (int)border.DiagonalBorder.Style.Value;
                        _GetColor(color, ref DiagonalUpColor);
                    }
                }
            }
            return (1);
        }

        /// <summary>
        /// 表示形式を指定する
        /// </summary>
        /// <param name="colIndex">列番号</param>
        /// <param name="rowIndex">行番号</param>
        /// <param name="Type">組込み表示形式ID</param>
        /// <returns>0:失敗</returns>
        public int SetNumberFormat(int colIndex, int rowIndex, Int32 Type)
        {
            // A negative id is rejected before any cell is created.
            if (Type < 0) return (0);
            if (documents[m_curtDocID].workbookPart == null) return (0);
            Cell cel = _InsertCellInWorksheet(_GetColumnName(colIndex), rowIndex, -1);
            if (cel == null) return (0);

            // The built-in format id goes through AddNumberFormat, and the id it returns, not Type
            // itself, is put into the cell format; -1 aborts.
            int nNumFormatID = Type;

            //新たに作成する
            nNumFormatID = AddNumberFormat(nNumFormatID);

            if (nNumFormatID == -1) return (0);

            CellFormat cFormat = null;
            {
                CellFormat cf = _GetCellFormat(cel);
                if (cf != null)
                {
                    cFormat = (CellFormat)cf.CloneNode(true);
                }
                else
                    cFormat = new CellFormat();
            }
            if (cFormat == null) return (0);
            cFormat.NumberFormatId = (UInt32)nNumFormatID;
            // Number format id 0 leaves ApplyNumberFormat false; any other id, such as 14, sets it
            // true.
            cFormat.ApplyNumberFormat = (nNumFormatID == 0) ? false : true;
            // As in SetBorder, the edited clone becomes a registered cell format whose index
            // becomes the cell's style.
            Int32 nStyleID = _AddCellFormat(cFormat, true);

            if (nStyleID == -1) return (0);

            cel.StyleIndex = (UInt32)nStyleID;

            documents[m_curtDocID].worksheetPart.Worksheet.Save();

            return (1);
        }

        /// <summary>
        /// 表示形式を追加する
        /// </summary>
        /// <param name="Type">組込み表示形式ID</param>
        /// <returns>表示形式ID (-1: Error)</returns>
        public int AddNumberFormat(int Type)
        {
            // Passes the built-in id and an empty format string to _AddNumberFormat and returns
            // that method's id, with -1 on error.
            return (_AddNumberFormat(Type, ""));
        }

        /// <summary>
        /// 塗りつぶしを指定する
        /// </summary>
        /// <param name="colIndex">列番号</param>
        /// <param name="rowIndex">行番号</param>
        /// <param name="Type">種類</param>
        /// <param name="Color">色</param>
        /// <returns>0:失敗</returns>
        public int SetFill(int colIndex, int rowIndex, int Type, string Color)
        {
            if (documents[m_curtDocID].workbookPart == null) return (0);
            // Same flow as SetBorder: obtain the cell, register the fill, clone the cell format,
            // point it at the new fill and save.
            Cell cell = _InsertCellInWorksheet(_GetColumnName(colIndex), rowIndex, -1);
            if (cell == null) return (0);

            // AddFill registers the Fill and returns its id; -1 stops the method before the cell
            // is changed.
            int nfillID = AddFill(Type, Color);
            if (nfillID == -1) return (0);

            CellFormat cFormat = null;
            {
                CellFormat cf = _GetCellFormat(cell);
                if (cf != null)
                    cFormat = (CellFormat)cf.CloneNode(true);
                else
                    cFormat = new CellFormat();

            }
            if (cFormat == null) return (0);
            cFormat.FillId = (UInt32)nfillID;
            // Fill id 0 leaves ApplyFill false; any other id sets it true.
            cFormat.ApplyFill = (nfillID == 0) ? false : true;
            Int32 nFormatID = _AddCellFormat(cFormat, true);
            if (nFormatID == -1) return (0);

            cell.StyleIndex = (UInt32)nFormatID;

            documents[m_curtDocID].worksheetPart.Worksheet.Save();

            return (1);
        }

        /// <summary>
        /// 塗りつぶしを追加する
        /// </summary>
        /// <param name="Type">種類</param>
        /// <param name="Color">色</param>
        /// <returns></returns>
        public int AddFill(int Type, string Color)
        {
            // One Fill containing one PatternFill is built and handed to _AddFill, whose result is
            // this method's return value.
            Fill f1 = new Fill();
            if (f1 == null) return (0);

            PatternFill fs1 = new PatternFill();
            if (fs1 == null) return (-1);
            // Types 0 to 18 each select one pattern; any other Type leaves PatternType unset.
            switch (Type)
            {
                case 0:
                    fs1.PatternType = PatternValues.None;
                    break;

                case 1:
                    fs1.PatternType = PatternValues.Solid;
                    break;

                case 2:
                    fs1.PatternType = PatternValues.MediumGray;
                    break;

                case 3:
                    fs1.PatternType = PatternValues.DarkGray;
                    break;

                case 4:
                    fs1.PatternType = PatternValues.LightGray;
                    break;

                case 5:
                    fs1.PatternType = PatternValues.DarkHorizontal;
                    break;

                case 6:
                    fs1.PatternType = PatternValues.DarkVertical;
                    break;

                case 7:
                    fs1.PatternType = PatternValues.DarkDown;
                    break;

                case 8:
                    fs1.PatternType = PatternValues.DarkUp;
                    break;

                case 9:
                    fs1.PatternType = PatternValues.DarkGrid;
                    break;

                case 10:
                    fs1.PatternType = PatternValues.DarkTrellis;
                    break;

                case 11:
                    fs1.PatternType = PatternValues.LightHorizontal;
                    break;

                case 12:
                    fs1.PatternType = PatternValues.LightVertical;
                    break;

                case 13:
                    fs1.PatternType = PatternValues.LightDown;
                    break;

                case 14:
                    fs1.PatternType = PatternValues.LightUp;
                    break;

                case 15:
                    fs1.PatternType = PatternValues.LightGrid;
                    break;

                case 16:
                    fs1.PatternType = PatternValues.LightTrellis;
                    break;

                case 17:
                    fs1.PatternType = PatternValues.Gray125;
                    break;

                case 18:
                    fs1.PatternType = PatternValues.Gray0625;
                    break;
            }

            // No colour is attached to a None pattern, so type 0 ignores Color.
            if (fs1.PatternType != PatternValues.None)
            {
                // A solid fill (type 1) takes Color as its foreground colour, while every other
                // pattern receives it as the background colour. For example, type 4 (LightGray)
                // with "FF0000" stores the value in BackgroundColor.
                if (Type == 1)
                {
                    fs1.ForegroundColor = new ForegroundColor() { Rgb = new HexBinaryValue() { Value = Color } };
                }
                else
                {
                    fs1.BackgroundColor = new BackgroundColor() { Rgb = new HexBinaryValue() { Value = Color } };
                }
            }

            f1.PatternFill = fs1;
            // The returned value is the fill id that SetFill assigns to the cell format.
            return (_AddFill(f1));
        }

        /// <summary>
        /// 塗りつぶしを取得する
        /// </summary>
        /// <param name="colIndex">列番号</param>
        /// <param name="rowIndex">行番号</param>
        /// <param name="Type">種類返却用</param>
        /// <param name="BackColor">背景色返却用</param>
        /// <returns>0:失敗</returns>
        public static int GetFill(int colIndex, int rowIndex, ref int Type, ref string BackColor)
        {
            // The three-colour query is delegated to GetFill2, and the foreground colour it
            // returns is discarded. Only Type and BackColor reach the caller.
            string ForeColor = null;
            return (GetFill2(colIndex, rowIndex, ref Type, ref BackColor, ref ForeColor));
        }
    }
}
