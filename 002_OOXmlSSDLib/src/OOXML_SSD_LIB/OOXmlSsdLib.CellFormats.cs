/*
 * Keeps cell formats and fills in the workbook stylesheet of the document chosen by
 * documents[m_curtDocID]. The add methods search the existing CellFormats or Fills list for an
 * entry equal to the given one and return its zero-based index. They append the given element only
 * when nothing matches, which avoids stacking duplicates. The get methods read an entry back by
 * position, the same position that a cell's StyleIndex or a CellFormat's FillId holds. When a list
 * is missing it is created and appended to the stylesheet, and the stylesheet is saved after each
 * append.
 */
using System;
using System.Linq;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ColorType = DocumentFormat.OpenXml.Spreadsheet.ColorType;
using DocumentFormat.OpenXml;

namespace OOXML_SSD_LIB
{
    public partial class OOXmlSsdLib
    {
        //##########################################################################
        /// <summary>
        /// CellFormatをStylesheetに追加します。
        /// </summary>
        /// <param name="inCF">追加するCellFormatクラス</param>
        /// <param name="ChkFlg">既存のセルスタイルにあるかをチェックするフラグTrue:チェック有 False:チェックを行わない</param>
        /// <returns>inCFのインデックス</returns>
        private static int _AddCellFormat(CellFormat inCF, bool ChkFlg = true)
        {
            int ret = -1;
            if (documents[m_curtDocID].workbookPart == null) return ret;
            // Stylesheetを取得
            Stylesheet s = _GetStylesheet(true);
            if (s == null) return 0;
            // If CellFormats already exists, the duplicate search below runs when ChkFlg is true.
            // Otherwise the list is created with a default entry before inCF is appended.
            CellFormats cfs = s.CellFormats;
            if (cfs != null)
            {
                // Chk_cnt drives each comparison loop, and every pass picks one attribute through
                // a switch.
                int Chk_cnt;
                if (ChkFlg)
                {
                    // 同一の内容を持つCellFormatのインデックスを取得
                    for (Int32 i = 0; i < cfs.Elements<CellFormat>().Count(); i++)
                    {
                        int itmp1, itmp2;
                        string sztmp1, sztmp2;
                        // Each pass enumerates the list again to take element i. It compares the
                        // five id attributes first, then the six Apply flags, then Alignment and
                        // Protection, and the first difference rejects this candidate.
                        CellFormat xF = s.CellFormats.Elements<CellFormat>().ElementAt(i);
                        bool chk_flg = true;
                        // 基本値Chk
                        for (Chk_cnt = 0; Chk_cnt < 5; Chk_cnt++)
                        {
                            // A missing id becomes -1, so an absent id matches only another absent
                            // id; for example, FontId 0 on one side and no FontId on the other
                            // count as different.
                            itmp1 = itmp2 = -1;
                            switch (Chk_cnt)
                            {
                                case 0:
                                    if (xF.FontId != null) itmp1 = (int)xF.FontId.Value;
                                    if (inCF.FontId != null) itmp2 = (int)inCF.FontId.Value;
                                    break;
                                case 1:
                                    if (xF.FillId != null) itmp1 = (int)xF.FillId.Value;
                                    if (inCF.FillId != null) itmp2 = (int)inCF.FillId.Value;
                                    break;
                                case 2:
                                    if (xF.BorderId != null) itmp1 = (int)xF.BorderId.Value;
                                    if (inCF.BorderId != null) itmp2 = (int)inCF.BorderId.Value;
                                    break;
                                case 3:
                                    if (xF.NumberFormatId != null) itmp1 = (int)xF.NumberFormatId.Value;
                                    if (inCF.NumberFormatId != null) itmp2 = (int)inCF.NumberFormatId.Value;
                                    break;
                                case 4:
                                    if (xF.FormatId != null) itmp1 = (int)xF.FormatId.Value;
                                    if (inCF.FormatId != null) itmp2 = (int)inCF.FormatId.Value;
                                    break;
                            }
                            if (itmp1 != itmp2)
                            {
                                chk_flg = false;
                                break;
                            }
                        }
                        // The Apply flags are checked only when all five ids matched.
                        if (chk_flg)
                        {
                            for (Chk_cnt = 0; Chk_cnt < 6; Chk_cnt++)
                            {
                                // A boolean maps to 1 or 0 and an absent flag to -1, so
                                // ApplyFill=false and no ApplyFill are treated as different.
                                itmp1 = itmp2 = -1;
                                switch (Chk_cnt)
                                {
                                    case 0:
                                        if (xF.ApplyAlignment != null) itmp1 = xF.ApplyAlignment.Value ? 1 : 0;
                                        if (inCF.ApplyAlignment != null) itmp2 = inCF.ApplyAlignment.Value ? 1 : 0;
                                        break;
                                    case 1:
                                        if (xF.ApplyBorder != null) itmp1 = xF.ApplyBorder.Value ? 1 : 0;
                                        if (inCF.ApplyBorder != null) itmp2 = inCF.ApplyBorder.Value ? 1 : 0;
                                        break;
                                    case 2:
                                        if (xF.ApplyFill != null) itmp1 = xF.ApplyFill.Value ? 1 : 0;
                                        if (inCF.ApplyFill != null) itmp2 = inCF.ApplyFill.Value ? 1 : 0;
                                        break;
                                    case 3:
                                        if (xF.ApplyFont != null) itmp1 = xF.ApplyFont.Value ? 1 : 0;
                                        if (inCF.ApplyFont != null) itmp2 = inCF.ApplyFont.Value ? 1 : 0;
                                        break;
                                    case 4:
                                        if (xF.ApplyNumberFormat != null) itmp1 = xF.ApplyNumberFormat.Value ? 1 : 0;
                                        if (inCF.ApplyNumberFormat != null) itmp2 = inCF.ApplyNumberFormat.Value ? 1 : 0;
                                        break;
                                    case 5:
                                        if (xF.ApplyProtection != null) itmp1 = xF.ApplyProtection.Value ? 1 : 0;
                                        if (inCF.ApplyProtection != null) itmp2 = inCF.ApplyProtection.Value ? 1 : 0;
                                        break;
                                    default:
                                        break;
                                }
                                if (itmp1 != itmp2)
                                {
                                    chk_flg = false;
                                    break;
                                }
                            }
                            if (chk_flg)
                            {
                                // Alignment attributes are compared only when both formats carry
                                // an Alignment. Each mismatch uses continue, which goes straight
                                // to the next candidate i because no inner loop encloses it.
                                // Otherwise the references are compared, so the candidate survives
                                // only when neither side has an Alignment.
                                if (xF.Alignment != null && inCF.Alignment != null)
                                {
                                    // Alignment内中身チェック
                                    sztmp1 = sztmp2 = "";
                                    // Vertical and Horizontal are compared as enum text, with an
                                    // absent value as the empty string, so it never equals a set
                                    // alignment.
                                    if (xF.Alignment.Vertical != null) sztmp1 = xF.Alignment.Vertical.Value.ToString();
                                    if (inCF.Alignment.Vertical != null) sztmp2 = inCF.Alignment.Vertical.Value.ToString();
                                    if (sztmp1 != sztmp2) continue;
                                    sztmp1 = sztmp2 = "";
                                    if (xF.Alignment.Horizontal != null) sztmp1 = xF.Alignment.Horizontal.Value.ToString();
                                    if (inCF.Alignment.Horizontal != null) sztmp2 = inCF.Alignment.Horizontal.Value.ToString();
                                    if (sztmp1 != sztmp2) continue;
                                    itmp1 = itmp2 = -1;
                                    if (xF.Alignment.WrapText != null) itmp1 = xF.Alignment.WrapText.Value ? 1 : 0;
                                    if (inCF.Alignment.WrapText != null) itmp2 = inCF.Alignment.WrapText.Value ? 1 : 0;
                                    if (itmp1 != itmp2) continue;
                                    itmp1 = itmp2 = -1;
                                    if (xF.Alignment.ShrinkToFit != null) itmp1 = xF.Alignment.ShrinkToFit.Value ? 1 : 0;
                                    if (inCF.Alignment.ShrinkToFit != null) itmp2 = inCF.Alignment.ShrinkToFit.Value ? 1 : 0;
                                    if (itmp1 != itmp2) continue;
                                    itmp1 = itmp2 = -1;
                                    if (xF.Alignment.Indent != null) itmp1 = (int)xF.Alignment.Indent.Value;
                                    if (inCF.Alignment.Indent != null) itmp2 = (int)inCF.Alignment.Indent.Value;
                                    if (itmp1 != itmp2) continue;
                                    itmp1 = itmp2 = -1;
                                    if (xF.Alignment.TextRotation != null) itmp1 = (int)xF.Alignment.TextRotation.Value;
                                    if (inCF.Alignment.TextRotation != null) itmp2 = (int)inCF.Alignment.TextRotation.Value;
                                    if (itmp1 != itmp2) continue;
                                    itmp1 = itmp2 = -1;
                                    if (xF.Alignment.ReadingOrder != null) itmp1 = (int)xF.Alignment.ReadingOrder.Value;
                                    if (inCF.Alignment.ReadingOrder != null) itmp2 = (int)inCF.Alignment.ReadingOrder.Value;
                                    if (itmp1 != itmp2) continue;
                                    itmp1 = itmp2 = -1;
                                    if (xF.Alignment.RelativeIndent != null) itmp1 = xF.Alignment.RelativeIndent.Value;
                                    if (inCF.Alignment.RelativeIndent != null) itmp2 = inCF.Alignment.RelativeIndent.Value;
                                    if (itmp1 != itmp2) continue;
                                    // MergeCell is compared ignoring case, unlike the other
                                    // alignment attributes.
                                    string sz1, sz2;
                                    sz1 = sz2 = "";
                                    if (xF.Alignment.MergeCell != null) sz1 = xF.Alignment.MergeCell.Value;
                                    if (inCF.Alignment.MergeCell != null) sz2 = inCF.Alignment.MergeCell.Value;
                                    if (String.Compare(sz1, sz2, true) != 0) continue;
                                }
                                else
                                {
                                    // Alignmentでって単純な比較
                                    if (xF.Alignment != inCF.Alignment) continue;
                                }
                                // Protection
                                if (xF.Protection != null && inCF.Protection != null)
                                {
                                    // Hidden and Locked follow the same -1/0/1 mapping. chk_flg is
                                    // reused here, so a mismatch clears it and the check after the
                                    // loop skips to the next candidate.
                                    for (Chk_cnt = 0; Chk_cnt < 2; Chk_cnt++)
                                    {
                                        itmp1 = itmp2 = -1;
                                        switch (Chk_cnt)
                                        {
                                            case 0:
                                                if (xF.Protection.Hidden != null) itmp1 = xF.Protection.Hidden.Value ? 1 : 0;
                                                if (inCF.Protection.Hidden != null) itmp2 = inCF.Protection.Hidden.Value ? 1 : 0;
                                                break;
                                            case 1:
                                                if (xF.Protection.Locked != null) itmp1 = xF.Protection.Locked.Value ? 1 : 0;
                                                if (inCF.Protection.Locked != null) itmp2 = inCF.Protection.Locked.Value ? 1 : 0;
                                                break;
                                        }
                                        if (itmp1 != itmp2)
                                        {
                                            chk_flg = false;
                                            break;
                                        }
                                    }
                                    if (!chk_flg) continue;
                                }
                                else
                                {
                                    // Protectionでって単純な比較
                                    if (xF.Protection != inCF.Protection) continue;
                                }
                                // すべてのプロパティが正しかったので、ここで返す。
                                ret = i;
                                // The first full match wins, so when duplicates already exist the
                                // lowest index is returned.
                                break;
                            }
                        }
                    }
                    // A match returns without appending or saving. ret stays -1 when nothing
                    // matched or ChkFlg is false, and then inCF is appended below.
                    if (ret != -1) return ret;
                }
            }
            else
            {
                // CellFormatsクラスの生成
                cfs = new CellFormats();
                // 基本となるCellFormatを加えておく。
                CellFormat cflt = new CellFormat();
                // The new list starts with an entry whose number format, font, fill, border and
                // format ids are all 0, so inCF lands after it at index 1. For example, the first
                // call on a stylesheet without CellFormats returns 1.
                cflt.NumberFormatId = 0;
                cflt.FontId = 0;
                cflt.FillId = 0;
                cflt.BorderId = 0;
                cflt.FormatId = 0;
                cfs.Append(cflt);

                // 追加
                cfs.Count = DocumentFormat.OpenXml.UInt32Value.FromUInt32((uint)cfs.ChildElements.Count);

                // Stylesheetに追加する
                s.Append(cfs);
            }


            // inCfを追加する
            cfs.Append(inCF);
            // Count is rewritten from the actual number of children after the append, so the
            // attribute keeps equal to the list length.
            cfs.Count = DocumentFormat.OpenXml.UInt32Value.FromUInt32((uint)cfs.ChildElements.Count);

            // The new entry is the last child, so its index is the child count minus one; with 3
            // existing formats, the appended one is at index 3.
            ret = cfs.ChildElements.Count - 1;
            // The stylesheet is saved only on this append path, never when an existing match is
            // returned.
            s.Save();

            return ret;
        }

        /// <summary>
        /// セルのCellFormatを取得します。
        /// </summary>
        /// <param name="cell">対象となるセルのCellオブジェクト</param>
        /// <returns>CellFormatを返します。</returns>
        private static CellFormat _GetCellFormat(Cell cell)
        {
            // Returns null when there is no workbook part or the cell has no StyleIndex. Otherwise
            // the StyleIndex is used directly as the position in CellFormats.
            CellFormat ret = null;
            if (documents[m_curtDocID].workbookPart == null) return ret;
            if (cell.StyleIndex == null) return ret;
            // StyleIndex is parsed from its text form for the sign check, while the lookup below
            // passes the unsigned value to the uint overload.
            if (int.Parse(cell.StyleIndex.ToString()) < 0) return ret;
            ret = _GetCellFormat(cell.StyleIndex);
            return ret;
        }

        /// <summary>
        /// 指定位置のCellFormatを取得します。
        /// </summary>
        /// <param name="Index">Excelフライル内でのセルのCellFormatのインデックス</param>
        /// <returns>CellFormatを返します。</returns>
        private static CellFormat _GetCellFormat(uint Index)
        {
            CellFormat ret = null;
            if (documents[m_curtDocID].workbookPart == null) return ret;
            // The stylesheet is requested with false on this read path, while the add methods pass
            // true.
            Stylesheet ss = _GetStylesheet(false);
            if (ss == null) return ret;
            if (ss.CellFormats == null) return ret;
            // An index at or past the end of the list returns null instead of failing; for
            // example, Index 5 with 5 formats returns null.
            if (Index >= ss.CellFormats.Elements<CellFormat>().Count()) return ret;
            Int32 idx = (int)Index;
            ret = ss.CellFormats.Elements<CellFormat>().ElementAt(idx);
            return ret;
        }

        /// <summary>
        /// セルのFillを取得します。
        /// </summary>
        /// <param name="cell">対象となるセルのCellオブジェクト</param>
        /// <param name="cellFormat">セルのCellFormat</param>
        /// <returns>Fillを返します。</returns>
        private static Fill _GetFillData(Cell cell, CellFormat cellFormat)
        {
            Fill ret = null;
            Stylesheet ss = _GetStylesheet(false);
            if (ss == null || ss.Fills == null) return ret;
            int idx = 0;
            // A CellFormat without FillId resolves to the first fill, and an index past the end of
            // Fills returns null.
            if (cellFormat.FillId != null) idx = (int)cellFormat.FillId.Value;
            if (idx >= ss.Fills.Elements<Fill>().Count()) return ret;
            ret = ss.Fills.Elements<Fill>().ElementAt(idx);
            return ret;
        }

        /// <summary>
        /// Adds a fill to the stylesheet's Fills list unless an equal fill exists. It returns the
        /// zero-based index of the match or of the appended fill, or -1 when the current document
        /// has no workbook part or no stylesheet is obtained.
        /// </summary>
        private static int _AddFill(Fill inFill)
        {
            int ret = -1;
            if (documents[m_curtDocID].workbookPart == null) return ret;
            Stylesheet ss = _GetStylesheet(true);
            if (ss == null) return ret;

            // The duplicate search always runs here, since this method has no flag to skip it.
            Fills fs = ss.Fills;
            if (fs != null)
            {
                int Chk_cnt;
                // 同一の内容を持つFillのインデックスを取得
                for (Int32 i = 0; i < fs.Elements<Fill>().Count(); i++)
                {
                    // A candidate must match on both the gradient part and the pattern part. Each
                    // part is compared field by field when both fills have it, and by reference
                    // otherwise, so the reference check passes only when neither side has that
                    // part.
                    Fill xF = fs.Elements<Fill>().ElementAt(i);
                    if (xF.GradientFill != null && inFill.GradientFill != null)
                    {
                        // A gradient without Type is compared as Linear, so an absent Type matches
                        // an explicit Linear.
                        if (!(xF.GradientFill.Type?.Value ?? GradientValues.Linear).Equals(inFill.GradientFill.Type?.Value ?? GradientValues.Linear))
                        {
                            continue;
                        }

                        bool chk_flg = true;
                        for (Chk_cnt = 0; Chk_cnt < 5; Chk_cnt++)
                        {
                            double dtmp1, dtmp2;
                            // A missing Top, Bottom, Left, Right or Degree becomes -999999, so an
                            // absent value equals only another absent value or one set to exactly
                            // -999999.
                            dtmp1 = dtmp2 = -999999;
                            switch (Chk_cnt)
                            {
                                case 0:
                                    if (xF.GradientFill.Top != null) dtmp1 = xF.GradientFill.Top.Value;
                                    if (inFill.GradientFill.Top != null) dtmp2 = inFill.GradientFill.Top.Value;
                                    break;
                                case 1:
                                    if (xF.GradientFill.Bottom != null) dtmp1 = xF.GradientFill.Bottom.Value;
                                    if (inFill.GradientFill.Bottom != null) dtmp2 = inFill.GradientFill.Bottom.Value;
                                    break;
                                case 2:
                                    if (xF.GradientFill.Left != null) dtmp1 = xF.GradientFill.Left.Value;
                                    if (inFill.GradientFill.Left != null) dtmp2 = inFill.GradientFill.Left.Value;
                                    break;
                                case 3:
                                    if (xF.GradientFill.Right != null) dtmp1 = xF.GradientFill.Right.Value;
                                    if (inFill.GradientFill.Right != null) dtmp2 = inFill.GradientFill.Right.Value;
                                    break;
                                case 4:
                                    if (xF.GradientFill.Degree != null) dtmp1 = xF.GradientFill.Degree.Value;
                                    if (inFill.GradientFill.Degree != null) dtmp2 = inFill.GradientFill.Degree.Value;
                                    break;
                            }
                            if (dtmp1 != dtmp2)
                            {
                                chk_flg = false;
                                break;
                            }
                        }
                        // GradientFillの比較
                        if (!chk_flg) continue;
                    }
                    else
                    {
                        if (xF.GradientFill != inFill.GradientFill)
                        {
                            continue;
                        }
                    }

                    if (xF.PatternFill != null && inFill.PatternFill != null)
                    {
                        DocumentFormat.OpenXml.Spreadsheet.PatternValues pvtmp;
                        // Both PatternFills must carry PatternType here, since its Value is read
                        // without a null check. The pattern type is compared before the colors.
                        pvtmp = xF.PatternFill.PatternType.Value;
                        if (!pvtmp.Equals(inFill.PatternFill.PatternType.Value))
                        {
                            continue;
                        }

                        bool[] chk_flg = new bool[2];
                        pvtmp = inFill.PatternFill.PatternType.Value;
                        // For a Solid pattern the background flag is preset to true, so only the
                        // foreground color decides; two solid fills with the same foreground but
                        // different backgrounds match.
                        if (pvtmp.Equals(PatternValues.Solid))
                        {
                            chk_flg[1] = true;
                        }
                        for (Chk_cnt = 0; Chk_cnt < 2; Chk_cnt++)
                        {
                            ColorType ctn_in = null;
                            ColorType ctn_ex = null;
                            switch (Chk_cnt)
                            {
                                case 0:
                                    ctn_in = inFill.PatternFill.ForegroundColor;
                                    ctn_ex = xF.PatternFill.ForegroundColor;
                                    break;
                                case 1:
                                    ctn_in = inFill.PatternFill.BackgroundColor;
                                    ctn_ex = xF.PatternFill.BackgroundColor;
                                    break;
                            }
                            // Two absent colors match. If only one side has the color, break
                            // leaves that flag unset apart from the Solid preset, and when this
                            // happens for the foreground it also skips the background check.
                            if (ctn_in == null && ctn_ex == null) chk_flg[Chk_cnt] = true;
                            else
                            {
                                if (ctn_in == null && ctn_ex != null || ctn_in != null && ctn_ex == null) break;
                                // A color pair matches when Auto, Indexed or Rgb is set on both
                                // sides with equal values, or when Theme and Tint are both set on
                                // both sides and equal. No branch handles a mismatch, so the flag
                                // simply stays false.
                                if (ctn_in.Auto != null && ctn_ex.Auto != null && ctn_in.Auto.Value == ctn_ex.Auto.Value)
                                {
                                    chk_flg[Chk_cnt] = true;
                                }
                                else if (ctn_in.Indexed != null && ctn_ex.Indexed != null && ctn_in.Indexed.Value == ctn_ex.Indexed.Value)
                                {
                                    chk_flg[Chk_cnt] = true;
                                }
                                else if (ctn_in.Rgb != null && ctn_ex.Rgb != null && ctn_in.Rgb.Value == ctn_ex.Rgb.Value)
                                {
                                    chk_flg[Chk_cnt] = true;
                                }
                                else if (ctn_in.Theme != null && ctn_ex.Theme != null && ctn_in.Theme.Value == ctn_ex.Theme.Value
                                    && ctn_in.Tint != null && ctn_ex.Tint != null && ctn_in.Tint.Value == ctn_ex.Tint.Value)
                                {
                                    chk_flg[Chk_cnt] = true;
                                }
                            }
                        }
                        // Both the foreground and background flags must be true for the candidate
                        // to be accepted.
                        if (!chk_flg[0] || !chk_flg[1]) continue;
                        ret = i;
                        break;
                    }
                    else if (xF.PatternFill == inFill.PatternFill)
                    {
                        // Equal references here mean that neither fill has a PatternFill, and the
                        // gradient check has already passed, so this candidate is the match.
                        ret = i;
                        break;
                    }
                }
                // As in _AddCellFormat, a found match returns its index without appending or
                // saving.
                if (ret != -1) return ret;
            }
            else
            {
                // Fillsクラスの生成
                fs = new Fills();
                // A newly created Fills list gets no default entries, so the first fill appended
                // to it gets index 0.
                ss.Append(fs);
                fs.Count = DocumentFormat.OpenXml.UInt32Value.FromUInt32((uint)fs.ChildElements.Count);
            }

            // inFillを追加する
            fs.Append(inFill);
            // The index comes from the Count attribute as it stood before the update, so it equals
            // the new fill's position only when Count matched the number of fills. For example,
            // Count 2 with two fills gives 2, and Count then becomes 3.
            ret = (int)fs.Count.Value;
            fs.Count = DocumentFormat.OpenXml.UInt32Value.FromUInt32((uint)fs.ChildElements.Count);


            // The stylesheet is saved only when a fill was appended.
            ss.Save();


            return ret;
        }
    }
}
