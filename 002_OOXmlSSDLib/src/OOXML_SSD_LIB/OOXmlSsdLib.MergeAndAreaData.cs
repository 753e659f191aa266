/*
 * Works on the worksheet of the current document, documents[m_curtDocID]: it adds and removes
 * merged-cell ranges, and it writes cell values and styles through an "area" workflow.
 * InitAreaData creates any missing rows and cells for a rectangle, clears the style cache
 * m_stAreaCF and sets the position cursors m_curtAreaRow and m_curtAreaCol. SetAreaData then uses
 * those cursors to find each cell, so it must be called in ascending row order, and within a row
 * in ascending column order. Text goes to the shared string table, and the cache lets cells that
 * ask for the same formatting share one new cell format until FinAreaData clears it. Most methods
 * return 1 on success and 0 on failure, and SetMergeCell also returns negative codes for
 * conflicts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace OOXML_SSD_LIB
{
    public partial class OOXmlSsdLib
    {
        /// <summary>
        /// セル位置文字列を行・列index値に変換する
        /// </summary>
        public static int CellPosConversion(string CellPosition, ref int colIndex, ref int rowIndex)
        {
            int result = 0;

            // Both ref outputs are assigned even when conversion fails, so callers must check the
            // return value before using them; it is 1 only when both indexes are positive.
            rowIndex = (int)_GetRowIndex(CellPosition);
            colIndex = (int)_GetColumnIndex(CellPosition);
            if (colIndex > 0 && rowIndex > 0)
            {
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// セルを結合する。
        /// </summary>
        public static int SetMergeCell(int ColumnSt, int RowSt, int ColumnEn, int RowEn, bool ChkFlg)
        {
            // The result is 1 when the range is merged and 0 on failure. It is -2 when the range
            // already lies inside an existing merge and -1 when it partly overlaps one; both
            // conflict checks run only when ChkFlg is true and a MergeCells element already
            // existed.
            int result = 0;
            int ColStp = ColumnSt;
            int ColEnp = ColumnEn;
            int RowStp = RowSt;
            int RowEnp = RowEn;
            bool NewFlg = false;

            var worksheet = documents[m_curtDocID].worksheetPart.Worksheet;
            if (worksheet == null)
            {
                return 0;
            }
            // 変換 ステップ数、開始セルより、終了セルが小さくなっていたら入れ替える
            if (ColumnSt > ColumnEn)
            {
                ColStp = ColumnEn;
                ColEnp = ColumnSt;
            }
            if (RowSt > RowEn)
            {
                RowStp = RowEn;
                RowEnp = RowSt;
            }
            if (ColEnp - ColStp < 0)
            {
                return 0;
            }
            if (RowEnp - RowStp < 0)
            {
                return 0;
            }
            // 結合済みのメモリ領域が確保済みかチェック
            var mergeCells = worksheet.Elements<MergeCells>().FirstOrDefault();
            if (mergeCells == null)
            {
                NewFlg = true;
                // The initial Count of 1 is provisional; it is recomputed from the child count
                // once the MergeCell is appended.
                mergeCells = new MergeCells() { Count = 1 };
                if (mergeCells == null)
                {
                    return 0;
                }
                // The SpreadsheetML schema orders mergeCells after sheetData, so the new element
                // is inserted right after SheetData when one exists and is appended otherwise.
                if (worksheet.GetFirstChild<SheetData>() == null)
                {
                    worksheet.Append(mergeCells);
                }
                else
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<SheetData>().First());
                }
            }
            // ワークシート全体を走査し、対象に該当する行・列分の要素を挿入しておく
            if (_InsertCellsInWorksheet(ColStp, RowStp, ColEnp, RowEnp) == 0)
            {
                return 0;
            }
            // A freshly created MergeCells has nothing to collide with. When ChkFlg is false, the
            // range is appended without any overlap test, even if it overlaps an existing merge.
            if (!ChkFlg || NewFlg)
            {
                // 存在しないので、要素を挿入
                string newMergeCellRef = _GetColumnName(ColStp) + RowStp.ToString() + ":" + _GetColumnName(ColEnp) + RowEnp.ToString();
                var mergeCell = new MergeCell() { Reference = newMergeCellRef };
                if (mergeCell == null)
                {
                    return 0;
                }
                mergeCells.Append(mergeCell);
                // Count is resynced from the actual number of children rather than incremented.
                mergeCells.Count = (UInt32)(mergeCells.ChildElements.Count);
                result = 1;
            }
            else
            {
                // Holds the positions of existing merges that the new range fully covers; they are
                // removed only if no conflict is found.
                List<int> DelIndx = new List<int>();
                DelIndx.Clear();

                // 結合済みリファレンスを走査しながら、重なっていないかをチェックする
                result = 1;
                // Count() here is the LINQ count over the element's children, not the Count
                // attribute.
                for (int i = 0; i < mergeCells.Count(); i++)
                {
                    MergeCell mergeCell = mergeCells.Elements<MergeCell>().ElementAt(i);
                    if (mergeCell != null)
                    {
                        // Each stored reference must contain both ends separated by ':'; index 1
                        // is read unconditionally.
                        string[] mergeRef = mergeCell.Reference.Value.Split(':');

                        int RecRowSt = (int)_GetRowIndex(mergeRef.ElementAt(0));
                        int RecColSt = (int)_GetColumnIndex(mergeRef.ElementAt(0));
                        int RecRowEn = (int)_GetRowIndex(mergeRef.ElementAt(1));
                        int RecColEn = (int)_GetColumnIndex(mergeRef.ElementAt(1));

                        // 設定済みのセル結合を内包しているかをチェック
                        if (RecRowSt <= RowStp && RecColSt <= ColStp && RowEnp <= RecRowEn && ColEnp <= RecColEn)
                        {
                            result = -2;
                            break;
                        }

                        // 設定済みのセル結合情報を内部で包含しているかチェック。
                        // 内部で包含していたら、他のセル結合の内容をクリアする
                        if (RowStp <= RecRowSt && ColStp <= RecColSt && RecRowEn <= RowEnp && RecColEn <= ColEnp)
                        {
                            DelIndx.Add(i);
                        }
                        else
                        {
                            // 設定済みのセル結合領域と被っているか。
                            int X1 = Math.Max(ColStp, RecColSt);
                            int Y1 = Math.Max(RowStp, RecRowSt);
                            int X2 = Math.Min(ColEnp, RecColEn);
                            int Y2 = Math.Min(RowEnp, RecRowEn);
                            if ((X2 - X1) >= 0 && (Y2 - Y1) >= 0)
                            {
                                result = -1;
                                break;
                            }
                        }
                    }
                }
                if (result == 1)
                {
                    if (DelIndx.Count() > 0)
                    {
                        // Positions are removed from highest to lowest so each removal leaves the
                        // earlier recorded positions valid.
                        for (int n = (DelIndx.Count() - 1); n >= 0; n--)
                        {
                            int d = DelIndx.ElementAt(n);
                            MergeCell delCell = mergeCells.Elements<MergeCell>().ElementAt(d);
                            if (delCell != null)
                            {
                                mergeCells.RemoveChild(delCell);
                            }
                        }
                    }
                    string newMergeCellRef = _GetColumnName(ColStp) + RowStp.ToString() + ":" + _GetColumnName(ColEnp) + RowEnp.ToString();
                    // The result takes the helper's return value, so if it returns 0 the new merge
                    // is not appended although the covered merges were already removed.
                    result = _InsertCellsInWorksheet(ColStp, RowStp, ColEnp, RowEnp);
                    if (result == 1)
                    {
                        var mergeCell = new MergeCell() { Reference = newMergeCellRef };
                        if (mergeCell == null)
                        {
                            DelIndx.Clear();
                            return 0;
                        }
                        mergeCells.Append(mergeCell);
                        mergeCells.Count = (UInt32)(mergeCells.ChildElements.Count);
                    }
                }
                DelIndx.Clear();
            }
            return result;
        }

        /// <summary>
        /// 指定されたセルのセル結合設定を解除する。
        /// </summary>
        public static int ReleaseMergeCell(int Column, int Row)
        {
            int result = 0;

            var mergeCells = documents[m_curtDocID].worksheetPart.Worksheet.Elements<MergeCells>().FirstOrDefault();
            if (mergeCells == null)
            {
                return result;
            }
            // Only the first range containing the cell is removed. The loop breaks right after
            // RemoveChild, so the shifted positions are never read.
            for (int i = 0; i < mergeCells.Count(); i++)
            {
                MergeCell mergeCell = mergeCells.Elements<MergeCell>().ElementAt(i);
                if (mergeCell != null)
                {
                    string[] rec = mergeCell.Reference.Value.Split(':');
                    int RecRowSt = (int)_GetRowIndex(rec.ElementAt(0));
                    int RecColSt = (int)_GetColumnIndex(rec.ElementAt(0));
                    int RecRowEn = (int)_GetRowIndex(rec.ElementAt(1));
                    int RecColEn = (int)_GetColumnIndex(rec.ElementAt(1));
                    // The containment test is inclusive. For a range over columns 2-4 and rows
                    // 2-4, Column 3 with Row 4 matches.
                    if (RecRowSt <= Row && Row <= RecRowEn && RecColSt <= Column && Column <= RecColEn)
                    {
                        mergeCells.RemoveChild(mergeCell);
                        mergeCells.Count = (UInt32)(mergeCells.ChildElements.Count);
                        // A MergeCells element left without children is removed from the worksheet
                        // entirely.
                        if (mergeCells.Count == 0)
                        {
                            documents[m_curtDocID].worksheetPart.Worksheet.RemoveChild(mergeCells);
                        }
                        // Unlike SetMergeCell, this method saves the worksheet itself after a
                        // successful removal.
                        documents[m_curtDocID].worksheetPart.Worksheet.Save();
                        result = 1;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// エリアデータを構成するセル書式設定クラスを初期化する
        /// </summary>
        public static int InitAreaData(int ColumnIndx, int RowIndx, int ColCnt, int RowCnt)
        {
            int result = 0;

            if (documents[m_curtDocID].workbookPart == null)
            {
                return result;
            }
            if (documents[m_curtDocID].worksheetPart.Worksheet == null)
            {
                return result;
            }
            // Each new area starts with an empty style cache, so style reuse in SetAreaData never
            // spans areas.
            m_stAreaCF.Clear();
            var sheetData = documents[m_curtDocID].worksheetPart.Worksheet.GetFirstChild<SheetData>();

            // The cursors become positions in the child lists of SheetData and the row, not row or
            // column numbers.
            m_curtAreaRow = 0;
            m_curtAreaCol = 0;
            UInt32 i, j, rIdx;
            int AreaRow = 0;
            int AreaCol = 0;
            Row currRow = null;
            Row refRow = null;
            Cell theCell = null;
            Cell refCell = null;
            Cell newCell = null;
            for (int r = 0; r < RowCnt; r++)
            {
                i = (UInt32)(RowIndx + r);
                int rCnt = sheetData.Elements<Row>().Count();
                currRow = null;
                refRow = null;
                // Existing rows must be in ascending RowIndex order, because the scan resumes at
                // the previous position. For example, with existing rows 2 and 5 and RowIndx=3,
                // RowCnt=3: row 3 is inserted before row 5 at position 1, row 4 at position 2, and
                // row 5 is found at position 3.
                for (int n = AreaRow; n < rCnt; n++)
                {
                    rIdx = sheetData.Elements<Row>().ElementAt(n).RowIndex;
                    if (rIdx == i)
                    {
                        refRow = sheetData.Elements<Row>().ElementAt(n);
                        AreaRow = n;
                        break;
                    }
                    else if (i < rIdx)
                    {
                        currRow = sheetData.Elements<Row>().ElementAt(n);
                        AreaRow = n;
                        break;
                    }
                }
                if (refRow == null)
                {
                    refRow = new Row() { RowIndex = i };
                    if (refRow == null)
                    {
                        return 0;
                    }
                    if (currRow == null)
                    {
                        sheetData.Append(refRow);
                        // An appended row is the last child, so its position is the new count
                        // minus one. After InsertBefore, AreaRow already equals the position the
                        // new row took.
                        AreaRow = sheetData.Elements<Row>().Count() - 1;
                    }
                    else
                    {
                        sheetData.InsertBefore(refRow, currRow);
                    }
                }

                // Records the child position of the area's first row so SetAreaData can start
                // without searching.
                if (r == 0)
                {
                    m_curtAreaRow = AreaRow;
                }

                // The column cursor restarts for every row because each row has its own cell list.
                AreaCol = 0;
                for (int c = 0; c < ColCnt; c++)
                {
                    j = (UInt32)(ColumnIndx + c);
                    refCell = null;
                    newCell = null;
                    theCell = null;
                    int cCnt = refRow.Elements<Cell>().Count();
                    for (int n = AreaCol; n < cCnt; n++)
                    {
                        newCell = refRow.Elements<Cell>().ElementAt(n);
                        // Every existing cell must carry a CellReference; its column index is
                        // parsed from it. Cells are also expected in ascending column order.
                        UInt32 cRef = _GetColumnIndex(newCell.CellReference.Value);
                        if (cRef == j)
                        {
                            refCell = newCell;
                            AreaCol = n;
                            break;
                        }
                        else if (j < cRef)
                        {
                            theCell = newCell;
                            AreaCol = n;
                            break;
                        }
                    }
                    if (refCell == null)
                    {
                        // New cells get a reference made of the column name and the row number,
                        // and no value or style.
                        refCell = new Cell() { CellReference = new StringValue(_GetColumnName((int)j) + i.ToString()) };
                        if (refCell == null)
                        {
                            return 0;
                        }
                        if (theCell == null)
                        {
                            refRow.Append(refCell);
                            AreaCol = refRow.Elements<Cell>().Count() - 1;
                        }
                        else
                        {
                            refRow.InsertBefore(refCell, theCell);
                        }
                    }
                    if (r == 0 && c == 0)
                    {
                        // Only the position of the area's top-left cell is recorded.
                        m_curtAreaCol = AreaCol;
                    }
                }
            }
            // The worksheet is saved, so the created rows and cells are persisted before any
            // SetAreaData call.
            documents[m_curtDocID].worksheetPart.Worksheet.Save();
            result = 1;
            return result;
        }

        /// <summary>
        /// 設定されたセルに値を設定する。 フォント、罫線、等の設定は新規に作成し、
        /// スタイルインデックス値を設定セルに対して書き換える
        /// 書式設定をするセルは案件ごとに1種類しかないように想定している。
        /// </summary>
        public static int SetAreaData(int ColumnIndx, int RowIndx, object Value,
            int FontID, int BorderID, int FillID, int NumFormID, int FormIndex,
            int VerticalType, int HorizontalType, bool UpdateFlg)
        {
            int result = 0;

            // -1 means no wrapping was requested; it becomes 1 when the value text contains a
            // newline.
            int WrapTextFlg = -1;

            if (documents[m_curtDocID].worksheetPart.Worksheet == null)
            {
                return result;
            }
            int i;
            SheetData sheetData = documents[m_curtDocID].worksheetPart.Worksheet.GetFirstChild<SheetData>();
            Row setRow = null;
            UInt32 Refrow;
            int rowCnt = sheetData.Elements<Row>().Count();
            // Fast path: the cursor row is used directly when its RowIndex matches.
            if (m_curtAreaRow < rowCnt)
            {
                setRow = sheetData.Elements<Row>().ElementAt(m_curtAreaRow);
                Refrow = setRow.RowIndex;
                if (Refrow != RowIndx)
                {
                    setRow = null;
                }
            }

            if (setRow == null)
            {
                // The fallback scan goes only from the cursor to the end, so a row before the
                // cursor is never found. The loop has no break, but with unique row indexes it
                // ends on the matching row, and the column cursor restarts at 0 for that row.
                for (i = m_curtAreaRow; i < rowCnt; i++)
                {
                    Refrow = sheetData.Elements<Row>().ElementAt(i).RowIndex;
                    if (Refrow == RowIndx)
                    {
                        setRow = sheetData.Elements<Row>().ElementAt(i);
                        m_curtAreaRow = i;
                        m_curtAreaCol = 0;
                    }
                }
            }
            // The row must already exist, normally created by InitAreaData; otherwise nothing is
            // written and 0 is returned.
            if (setRow == null)
            {
                return result;
            }

            Cell currCell = null;
            Cell setCell = null;
            rowCnt = setRow.Elements<Cell>().Count();
            // The same cursor logic applies to cells. Within a row, a column left of the current
            // cell position is not found.
            if (m_curtAreaCol < rowCnt)
            {
                currCell = setRow.Elements<Cell>().ElementAt(m_curtAreaCol);
                int ColRef = (int)_GetColumnIndex(currCell.CellReference.Value);
                if (ColRef != ColumnIndx)
                {
                    currCell = null;
                }
            }
            if (currCell == null)
            {
                for (i = m_curtAreaCol; i < rowCnt; i++)
                {
                    setCell = setRow.Elements<Cell>().ElementAt(i);
                    int ColRef = (int)_GetColumnIndex(setCell.CellReference.Value);
                    if (ColRef == ColumnIndx)
                    {
                        currCell = setCell;
                        m_curtAreaCol = i;
                        break;
                    }
                }
            }

            if (currCell == null)
            {
                return result;
            }

            // A null Value leaves the cell's content untouched, so only formatting is applied.
            if (Value != null)
            {
                // 文字列挿入
                string strv = Value.ToString();
                if (strv.IndexOf("\n") > -1)
                {
                    WrapTextFlg = 1;
                }
                // Every value is stored as shared-string text, including numbers: 42 is written as
                // the text "42" and the cell holds its table index.
                int strIndx = _InsertSharedStringItem(strv);
                if (currCell.CellValue != null)
                {
                    currCell.CellValue.Remove();
                }
                currCell.CellValue = new CellValue(strIndx.ToString());
                if (currCell.DataType == null)
                {
                    currCell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
                }
                else
                {
                    currCell.DataType = CellValues.SharedString;
                }
            }

            // A negative argument means "leave this property unchanged". The style path runs only
            // if at least one property was requested or the text needs wrapping.
            if (FontID >= 0 || BorderID >= 0 || FillID >= 0 || NumFormID >= 0
                || FormIndex >= 0 || VerticalType >= 0 || HorizontalType >= 0 || WrapTextFlg >= 0)
            {
                CellFormat setFormat = null;
                bool bFind = false;
                UInt32 orgIndx = 0;
                UInt32 FindIndx = 0;
                // With UpdateFlg, the cell's current format is cloned, so requested properties are
                // layered on top of it, and the original style index becomes part of the cache
                // key.
                if (UpdateFlg)
                {
                    var orgCellFormat = _GetCellFormat(currCell);
                    if (orgCellFormat != null)
                    {
                        orgIndx = currCell.StyleIndex;
                        setFormat = (CellFormat)orgCellFormat.CloneNode(true);
                    }
                }
                if (setFormat == null)
                {
                    setFormat = new CellFormat();
                }

                if (setFormat == null)
                {
                    return result;
                }


                // すでに、同じフォント、色の作成要求がないかを走査する
                for (i = 0; i < m_stAreaCF.Count; i++)
                {
                    if (m_stAreaCF[i].OrgStyleID == orgIndx &&
                        m_stAreaCF[i].FontID == FontID && m_stAreaCF[i].BorderID == BorderID &&
                        m_stAreaCF[i].FillID == FillID && m_stAreaCF[i].NumFormID == NumFormID &&
                        m_stAreaCF[i].FormIndex == FormIndex && m_stAreaCF[i].VerticalType == VerticalType &&
                        m_stAreaCF[i].HorizontalType == HorizontalType && m_stAreaCF[i].WrapText == WrapTextFlg)
                    {
                        FindIndx = m_stAreaCF[i].NewStyleID;
                        bFind = true;
                        break;
                    }
                }
                if (bFind)
                {
                    currCell.StyleIndex = FindIndx;
                }
                else
                {
                    // スタイルを新規に作って項目を差し替える
                    if (FontID >= 0)
                    {
                        setFormat.FontId = (UInt32)FontID;
                        // Each Apply flag is set only for a nonzero id, so id 0 is recorded but
                        // not flagged as applied.
                        setFormat.ApplyFont = (FontID != 0 ? true : false);
                    }
                    if (BorderID >= 0)
                    {
                        setFormat.BorderId = (UInt32)BorderID;
                        setFormat.ApplyBorder = (BorderID != 0 ? true : false);
                    }
                    if (FillID >= 0)
                    {
                        setFormat.FillId = (UInt32)FillID;
                        setFormat.ApplyFill = (FillID != 0 ? true : false);
                    }
                    if (NumFormID >= 0)
                    {
                        setFormat.NumberFormatId = (UInt32)NumFormID;
                        setFormat.ApplyNumberFormat = (NumFormID != 0 ? true : false);
                    }

                    // 文字配置設定、自動改行設定
                    if (VerticalType >= 0 || HorizontalType >= 0 || WrapTextFlg >= 0)
                    {
                        Alignment newAlignment = null;
                        // An existing Alignment from a cloned format is edited in place; otherwise
                        // a new one is attached.
                        if (setFormat.Alignment == null)
                        {
                            newAlignment = new Alignment();
                            if (newAlignment != null)
                            {
                                setFormat.Append(newAlignment);
                            }
                        }
                        else
                        {
                            newAlignment = setFormat.Alignment;
                        }
                        if (newAlignment == null)
                        {
                            // Returning here leaves any value already written above in place.
                            return result;
                        }

                        // Alignment
                        if (0 <= VerticalType && VerticalType <= 4)
                        {
                            newAlignment.Vertical = (VerticalAlignmentValues)VerticalType;
                        }
                        if ((0 <= HorizontalType && HorizontalType <= 7))
                        {
                            newAlignment.Horizontal = (HorizontalAlignmentValues)HorizontalType;
                        }
                        if (WrapTextFlg == 1)
                        {
                            // Wrapping is only ever switched on here, never cleared.
                            newAlignment.WrapText = true;
                        }
                        setFormat.ApplyAlignment = true;
                    }

                    // _AddCellFormat returns the new format's index or -1; on -1 the cell keeps
                    // its previous style and 0 is returned.
                    int NewIndex = _AddCellFormat(setFormat, false);
                    if (NewIndex == -1)
                    {
                        return result;
                    }
                    currCell.StyleIndex = (UInt32)NewIndex;

                    // Caches this request together with the resulting style index so matching
                    // later calls skip creating another format.
                    stAreaDataCFromat setCF;
                    setCF.OrgStyleID = orgIndx;
                    setCF.FontID = FontID;
                    setCF.BorderID = BorderID;
                    setCF.FillID = FillID;
                    setCF.NumFormID = NumFormID;
                    setCF.FormIndex = FormIndex;
                    setCF.VerticalType = VerticalType;
                    setCF.HorizontalType = HorizontalType;
                    setCF.NewStyleID = currCell.StyleIndex;
                    setCF.WrapText = WrapTextFlg;
                    m_stAreaCF.Add(setCF);
                }
            }

            result = 1;
            return result;
        }

        /// <summary>
        /// セル内部データ管理クラスを解放する
        /// </summary>
        public static void FinAreaData()
        {
            // Clears the style cache; the cursors keep their values until the next InitAreaData.
            m_stAreaCF.Clear();
        }

        private static void _Init()
        {
            // Resets every field of the current document slot to its defaults.
            documents[m_curtDocID].Document = null;
            documents[m_curtDocID].workbookPart = null;
            documents[m_curtDocID].worksheetPart = null;
            documents[m_curtDocID].sharedStringPart = null;
            documents[m_curtDocID].curtSheetID = 0;
            documents[m_curtDocID].DefaultFont = "ＭＳ Ｐゴシック";
            documents[m_curtDocID].DefaultFontSize = 11;
            documents[m_curtDocID].DefaultRowHeight = 12.75;
            documents[m_curtDocID].DefaultColumnWidth = 8.38;
            documents[m_curtDocID].numStFormats = null;
            // The default character width is derived from the default font and size, so it must be
            // computed after both are assigned.
            documents[m_curtDocID].DefaultCharWidth = _GetCharWidth(documents[m_curtDocID].DefaultFont, documents[m_curtDocID].DefaultFontSize);
        }

        /// <summary>
        /// シェアドストリングファイルを開く。
        /// </summary>
        private static void _OpensharedStringPart()
        {
            // Without an open document the part stays null.
            if (documents[m_curtDocID].Document == null)
            {
                return;
            }

            // The first existing shared string part is reused; a new part is added only when none
            // exists.
            if (documents[m_curtDocID].Document.WorkbookPart.GetPartsOfType<DocumentFormat.OpenXml.Packaging.SharedStringTablePart>().Count() > 0)
            {
                documents[m_curtDocID].sharedStringPart = documents[m_curtDocID].Document.WorkbookPart.GetPartsOfType<DocumentFormat.OpenXml.Packaging.SharedStringTablePart>().First();
            }
            else
            {
                documents[m_curtDocID].sharedStringPart = documents[m_curtDocID].Document.WorkbookPart.AddNewPart<DocumentFormat.OpenXml.Packaging.SharedStringTablePart>();
            }
        }

        /// <summary>
        /// シェアドストリングに文字を挿入する。
        /// すでに内容が含まれている場合はインデックスを返す。
        /// </summary>
        private static int _InsertSharedStringItem(string text)
        {
            // Open SharedString file to append string.
            if (documents[m_curtDocID].sharedStringPart == null)
            {
                // The part is opened lazily on the first insertion.
                _OpensharedStringPart();
            }

            if (documents[m_curtDocID].sharedStringPart.SharedStringTable == null)
            {
                documents[m_curtDocID].sharedStringPart.SharedStringTable = new SharedStringTable();
            }

            int i = 0;
            // Items are compared by InnerText in a linear scan, so repeated text returns the index
            // of its first occurrence.
            foreach (SharedStringItem item in documents[m_curtDocID].sharedStringPart.SharedStringTable.Elements<SharedStringItem>())
            {
                if (item.InnerText == text)
                {
                    // The text already exists in the part. Return its index.
                    return i;
                }
                i++;
            }
            // After the scan, i equals the number of existing items, which is the index of the
            // appended item: with 3 items, new text gets index 3.
            documents[m_curtDocID].sharedStringPart.SharedStringTable.AppendChild(new SharedStringItem(new Text(text)));

            // Return the index as an int.
            return i;
        }

    }
}
