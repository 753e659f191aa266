/*
 * Copies a worksheet from the document in documents[0] into a second file opened as documents[1],
 * then re-creates that sheet's styles and shared-string values against the second file's own
 * tables; it also selects the active worksheet and counts sheets. AppendWorkSheetToFile clones the
 * worksheet part through a temporary in-memory package, fixes tables and view settings, adds a
 * Sheet entry with a unique name and the next SheetId, and makes it the selected sheet. It then
 * records every styled column, row and cell of the source in four parallel lists and replays them
 * onto the copy. The shared field m_curtDocID is flipped between 0 (source) and 1 (destination)
 * before each step, and the method leaves it at 0 when it returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace OOXML_SSD_LIB
{
  public partial class OOXmlSsdLib {

    #region MergeExcelDataFiles
    /// <summary>
    /// Returns 1 on success and 0 on failure, including any exception. An empty SheetName falls
    /// back to srcSheetName, and then to the source's current sheet name. An empty srcSheetName
    /// copies the source's current worksheetPart instead of looking a sheet up by name.
    /// </summary>
    public int AppendWorkSheetToFile(string FilePath, string SheetName, string srcSheetName) 
    {
      // append WorkSheet in documents[0] to documents[1]
      int iRtn = 0;
      // These checks use whatever document m_curtDocID points at on entry, and returning here
      // leaves the field unchanged; every later exit puts it back to 0.
      if (documents[m_curtDocID].Document == null) return iRtn;
      if (documents[m_curtDocID].workbookPart == null) return iRtn;

      try
      {
        #region
        // The target file is opened into slot 1. If Open reports 0, the slot index goes back to 0
        // and nothing is closed.
        m_curtDocID = 1;
        if (Open(FilePath, true) == 0) {
          m_curtDocID = 0;
          return iRtn;
        }

        m_curtDocID = 0;
        string strRelationshipId = "";
        WorksheetPart srcWSP = null;

        if (srcSheetName.Length > 0)
        {
          // First throws when no sheet has this exact name. The catch below turns that into a
          // return of 0 after closing the target.
          strRelationshipId = documents[m_curtDocID].workbookPart.Workbook.Descendants<Sheet>().Where((s) => s.Name.Value.Equals(srcSheetName)).First().Id;
        }
        
        if(strRelationshipId != "")
        {
          srcWSP = (WorksheetPart)documents[m_curtDocID].workbookPart.GetPartById(strRelationshipId);
        }
        else
        {
          srcWSP = documents[m_curtDocID].worksheetPart;
        }

        WorksheetPart newWorksheetPart;
        // AddPart given a part from another package copies that part and its related parts. The
        // clone therefore goes source, then temporary package, then target workbook, and the
        // temporary package is disposed once the target holds its own copy.
        using (SpreadsheetDocument ssDoc = SpreadsheetDocument.Create(new MemoryStream(), documents[m_curtDocID].Document.DocumentType))
        {
          WorkbookPart tempWorkbookPart = ssDoc.AddWorkbookPart();

          WorksheetPart cloneWSP = tempWorkbookPart.AddPart<WorksheetPart>(srcWSP);

          m_curtDocID = 1;
          newWorksheetPart = documents[m_curtDocID].workbookPart.AddPart<WorksheetPart>(cloneWSP);
        }
        #endregion copy wrksheet

        #region Fixup TablePart
        // The copied part still carries the source's table parts and view settings. Both are
        // adjusted before the sheet is registered in the target workbook.
        if (newWorksheetPart != null)
        {
          // fix table
          int tablesPartCount = srcWSP.GetPartsCountOfType<TableDefinitionPart>();
          if (tablesPartCount != 0) _AppendWorkSheet_FixupTableParts(newWorksheetPart, tablesPartCount);

          // fix property
          _AppendWorkSheet_CleanView(newWorksheetPart);

          #region Add New WorkSheet to Workbook 

          #region val & const for add sheet
          m_curtDocID = 1;
          Sheets sheets = documents[m_curtDocID].workbookPart.Workbook.GetFirstChild<Sheets>();
          Sheet newSheet = new Sheet();

          string strName = SheetName;

          // Name choice order: explicit SheetName, then srcSheetName, then the name of the
          // source's current sheet, read with m_curtDocID briefly set to 0.
          if (strName == "")
          {
            if (srcSheetName != "")
            {
              strName = srcSheetName;
            }
            else
            {
              m_curtDocID = 0;
              GetCurrentWorkSeetName(ref strName);
              m_curtDocID = 1;
            }
          }

          // Appends "(n)" until no existing sheet matches, restarting the scan after each change.
          // If "Data" and "Data(2)" both exist, the candidates run "Data", "Data(2)", "Data(3)",
          // and the loop stops at "Data(3)".
          if (sheets.Elements<Sheet>().Count() > 0)
          {
            int idx = 1;
            string checkName = strName;

            bool bLoop;
            do
            {
              bLoop = false;

              for (int iCheck = 0; iCheck < sheets.Elements<Sheet>().Count(); iCheck++)
              {
                if (documents[m_curtDocID].workbookPart.Workbook.Descendants<Sheet>().ElementAt(iCheck).Name == checkName)
                {
                  bLoop = true;
                  idx++;
                  checkName = strName + "(" + idx.ToString() + ")"; 
                  break;
                }
              }
            } while (bLoop == true);

            strName = checkName;
          }
                    
          uint iSheetId = 1;

          if (sheets.Elements<Sheet>().Count() > 0)
          {
            // The new SheetId is one above the highest existing id, not the count. With ids 1, 2
            // and 5 the new sheet gets 6, and an empty Sheets element leaves it at 1.
            iSheetId = sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
          }
          #endregion

          newSheet.Name = strName;
          m_curtDocID = 1;
          // The Sheet element links to the copied part through the relationship id the target
          // workbook assigned when the part was added.
          newSheet.Id = documents[m_curtDocID].workbookPart.GetIdOfPart(newWorksheetPart);
          newSheet.SheetId = iSheetId;

          sheets.Append(newSheet);
          
          m_curtDocID = 1;
          documents[m_curtDocID].workbookPart.Workbook.Save();

          // Selecting the new sheet in slot 1 also points documents[1].worksheetPart at the copied
          // part. The destination Worksheet read further down comes from that pointer, so this
          // call must come first.
          SelectWorkSheet(strName);
          #endregion add

          #region Capture SrcWSP's formatting
          m_curtDocID = 0;

          // 0: column idx , 1: row idx, 2: style idx
          List<int> StyleIdx = new List<int>();
          List<int> RowIdx = new List<int>();
          List<int> ColumnIdx = new List<int>();


          List<int> ValIdx = new List<int>();
          // 0: column idx , 1: row idx, 2: val

          bool bSheetEdited = false;  // if true need save

          Worksheet worksheet = srcWSP.Worksheet;
          SheetData srcSheetData = worksheet.GetFirstChild<SheetData>();
          Columns srcCols = worksheet.Elements<Columns>().FirstOrDefault();



          // Fetched with m_curtDocID at 0. Inside the replay loop below, srcStyles is only tested
          // for null and read for its Fonts, Fills and Borders lists.
          Stylesheet srcStyles = _GetStylesheet(false);

          m_curtDocID = 1;
          Worksheet desWorksheet = documents[m_curtDocID].worksheetPart.Worksheet;
          SheetData desSheetData = desWorksheet.GetFirstChild<SheetData>();
          Columns desCols = desWorksheet.Elements<Columns>().FirstOrDefault();

           Stylesheet desStyles = _GetStylesheet(false);

          m_curtDocID = 0;

          #region Get Column formatting

          if (srcCols != null)
          {
            foreach (Column srcCol in srcCols.Elements<Column>())
            {
              if (srcCol.Style != null)
              {
                // Only Min is recorded, so a Column element covering a range of columns is keyed
                // by its first column. It is matched the same way on the destination side.
                ColumnIdx.Add((int)srcCol.Min.Value);
                RowIdx.Add(-1);
                StyleIdx.Add((int)srcCol.Style.Value);
                ValIdx.Add(-1);
              }
            }
          }
          #endregion

          #region Get Row formatting
          foreach (Row srcRow in srcSheetData.Elements<Row>())
          {
            if (srcRow.StyleIndex != null)
            {
              ColumnIdx.Add(-1);
              RowIdx.Add((int)srcRow.RowIndex.Value);
              StyleIdx.Add((int)srcRow.StyleIndex.Value);
              ValIdx.Add(-1);
            }

            #region Get Cell formatting
            foreach (Cell srcCell in srcRow.Elements<Cell>())
            {
              bool bStyle = false;
              bool bVal = false;

              if (srcCell.StyleIndex != null) 
                bStyle = true;

              // Shared-string cells are recorded even without a style. Their stored value is an
              // index into the source's shared string table, which means nothing in the target's
              // table.
              if (srcCell.DataType != null && srcCell.DataType == CellValues.SharedString)
                bVal = true;

              if (bStyle == true || bVal == true)
              {
                ColumnIdx.Add((int)_GetColumnIndex(srcCell.CellReference.Value));
                RowIdx.Add((int)_GetRowIndex(srcCell.CellReference.Value));

                if (srcCell.StyleIndex == null)
                {
                  StyleIdx.Add(-1);
                }
                else
                {
                  StyleIdx.Add((int)srcCell.StyleIndex.Value);
                }

                if (srcCell.DataType == null)
                {
                  ValIdx.Add(-1);
                }
                else if (srcCell.DataType.Value != CellValues.SharedString)
                {
                  ValIdx.Add(-1);
                }
                else
                {
                  // int.Parse throws on non-numeric text, and the surrounding catch turns that
                  // into a failed copy.
                  ValIdx.Add(int.Parse(srcCell.InnerText));
                }
              }
            }
            #endregion
          }
          #endregion
          #endregion

          

          // Replays each recorded entry. Style 0, the default format, is skipped unless the entry
          // also carries a shared string. Entries already handled by an earlier pass have been set
          // to -1 and are skipped too.
          for(int iStyleIdx = 0; iStyleIdx < StyleIdx.Count(); iStyleIdx++)
          {
            if (StyleIdx[iStyleIdx] > 0 || ValIdx[iStyleIdx] >= 0)
            {
              m_curtDocID = 0;
              Cell srcCell = null;

              if (ColumnIdx[iStyleIdx] >= 1 && RowIdx[iStyleIdx] >= 1) 
              {
                // Column and row entries leave srcCell null. Only cell entries look up the source
                // cell, which the shared-string step later reads its text from.
                srcCell = worksheet.Descendants<Cell>().Where(c => c.CellReference == _GetColumnName(ColumnIdx[iStyleIdx]) + RowIdx[iStyleIdx].ToString()).FirstOrDefault();
              }

              if (StyleIdx[iStyleIdx] > 0)
              {
                if (srcStyles != null)
                {  
                  CellFormat srcCellFormat = _GetCellFormat((uint)StyleIdx[iStyleIdx]);
                  if(srcCellFormat != null)
                  {
                    Font srcFont = null;
                    Fill srcFill = null;
                    Border srcBorder = null;
                    NumberingFormat srcNumFormat = null;

                    bool bApplyFont = false, bApplyFill = false, bApplyBorder = false, bApplyNumFormat = false;
                    
                    // A missing Apply flag counts as false. A font, fill, border or number format
                    // is copied only when the source format explicitly sets its Apply flag.
                    if (srcCellFormat.ApplyFont != null) bApplyFont = srcCellFormat.ApplyFont.Value;                    
                    if (srcCellFormat.ApplyFill != null) bApplyFill = srcCellFormat.ApplyFill.Value;
                    if (srcCellFormat.ApplyBorder != null) bApplyBorder = srcCellFormat.ApplyBorder.Value;
                    if (srcCellFormat.ApplyNumberFormat != null) bApplyNumFormat = srcCellFormat.ApplyNumberFormat.Value;
                                         
                    // Font
                    if (srcCellFormat.FontId != null)
                    {
                      if (bApplyFont)
                      {
                        // FontId is a zero-based position in the source Fonts list. The node is
                        // cloned so the source stylesheet is not altered when the copy is added to
                        // the target.
                        srcFont = (Font)srcStyles.Fonts.Elements<Font>().ElementAt(int.Parse(srcCellFormat.FontId)).CloneNode(true);
                      }
                    }

                    // Fill
                    if (srcCellFormat.FillId != null)
                    {
                      if (bApplyFill)
                      {
                        srcFill = (Fill)srcStyles.Fills.Elements<Fill>().ElementAt(int.Parse(srcCellFormat.FillId)).CloneNode(true);
                      }
                    }

                    // Border
                    if (srcCellFormat.BorderId != null)
                    {
                      if (bApplyBorder)
                      {
                        srcBorder = (Border)srcStyles.Borders.Elements<Border>().ElementAt(int.Parse(srcCellFormat.BorderId)).CloneNode(true);
                      }
                    }

                    // NumFormat
                    if (srcCellFormat.NumberFormatId != null)
                    {
                      if (bApplyNumFormat)
                      {
                        srcNumFormat = _GetNumberFormat((int)srcCellFormat.NumberFormatId.Value);
                      }
                    }

                    #region Add Format To New WorkSheet
                    
                    int iFontID = 0, iFillID = 0, iBorderID = 0, iNumFormatID = 0 ;
                    int iNewStyleID = -1;

                    m_curtDocID = 1;

                    // The clone keeps every attribute of the source format. Only components with
                    // their Apply flag set get replaced by ids valid in the destination
                    // stylesheet; the rest keep the source ids as they are.
                    CellFormat newCellFormat = (CellFormat)srcCellFormat.CloneNode(true);
                                       
                    if (newCellFormat != null)
                    {
                      #region Font
                      if (srcFont != null)
                      {
                        iFontID = _AddFont(srcFont);
                        // A -1 result from _AddFont falls back to font 0. The same fallback is
                        // used for fills, borders and number formats.
                        if (iFontID == -1) iFontID = 0;

                        newCellFormat.FontId = (uint)iFontID;
                      }
                      #endregion

                      #region Fill
                      if (srcFill != null)
                      {
                        iFillID = _AddFill(srcFill);
                        if (iFillID == -1) iFillID = 0;

                        newCellFormat.FillId = (uint)iFillID;
                      }
                      #endregion

                      #region Border
                      if (srcBorder != null)
                      {
                        iBorderID = _AddBorder(srcBorder);
                        if (iBorderID == -1) iBorderID = 0;
                        newCellFormat.BorderId = (uint)iBorderID;
                      }
                      #endregion

                      #region NumFormat
                      // A custom format passes its code and id to _AddNumberFormat. When no
                      // matching custom format is found, the built-in id from the cell format goes
                      // in with an empty code.
                      if (bApplyNumFormat == true)
                      {
                        string strFormatCode = "";
                        iNumFormatID = 0;
                        if (srcNumFormat != null)
                        {
                          // for custom
                          if(srcNumFormat.FormatCode != null)
                          {
                            strFormatCode = srcNumFormat.FormatCode;
                          }

                          
                          if(srcNumFormat.NumberFormatId != null)
                          {
                            iNumFormatID = (int)srcNumFormat.NumberFormatId.Value;
                          }
                        }  
                        else if(srcCellFormat.NumberFormatId != null)
                        {
                          // for default
                          iNumFormatID = (int)srcCellFormat.NumberFormatId.Value;
                        }

                        iNumFormatID = _AddNumberFormat(iNumFormatID, strFormatCode);
                        if (iNumFormatID == -1) iNumFormatID = 0;

                        newCellFormat.NumberFormatId = (uint)iNumFormatID;
                      }
                      #endregion

                      iNewStyleID = _AddCellFormat(newCellFormat, true);
                      if (iNewStyleID >= 0)
                      {
                        // Once the format exists in the destination, every remaining entry with
                        // the same source style index is rewritten to it and marked -1. Each
                        // distinct source style is therefore added once: if B2 and C5 both use
                        // style 3 and the new id is 12, both get 12 on the first pass, and C5's
                        // entry is skipped later.
                        int iCheckStyleIdx = StyleIdx[iStyleIdx];

                        for (int jStyleIdx = iStyleIdx; jStyleIdx < StyleIdx.Count(); jStyleIdx++)
                        {
                          if (iCheckStyleIdx == StyleIdx[jStyleIdx])
                          {
                            // The three entry kinds are handled in turn: cell (both indexes set),
                            // row (column -1) and column (row -1). An entry whose target is not
                            // found keeps its style index.
                            if (ColumnIdx[jStyleIdx] >= 1 && RowIdx[jStyleIdx] >= 1)
                            {
                              Cell desCell = _GetCell(_GetColumnName(ColumnIdx[jStyleIdx]), RowIdx[jStyleIdx]);

                              if (desCell != null)
                              {
                                desCell.StyleIndex = (uint)iNewStyleID;
                                StyleIdx[jStyleIdx] = -1;
                                bSheetEdited = true;
                              }
                            }
                            else if (ColumnIdx[jStyleIdx] == -1 && RowIdx[jStyleIdx] >= 1)
                            {
                              if (desSheetData != null)
                              {
                                foreach (Row desRow in desSheetData.Elements<Row>())
                                {
                                  if (desRow.RowIndex.Value == RowIdx[jStyleIdx])
                                  {
                                    desRow.StyleIndex.Value = (uint)iNewStyleID;
                                    StyleIdx[jStyleIdx] = -1;
                                    bSheetEdited = true;
                                    break;
                                  }
                                }
                              }
                            }
                            else if (ColumnIdx[jStyleIdx] >= 1 && RowIdx[jStyleIdx] == -1)
                            {
                              if (desCols != null)
                              {
                                foreach (Column desCol in desCols.Elements<Column>())
                                {
                                  // Columns are matched by Min and only if they already carry a
                                  // Style, mirroring how the source columns were captured.
                                  if (desCol.Style != null && desCol.Min.Value == ColumnIdx[jStyleIdx])
                                  {
                                    desCol.Style.Value = (uint)iNewStyleID;
                                    StyleIdx[jStyleIdx] = -1;
                                    bSheetEdited = true;
                                    break;
                                  }
                                }
                              }
                            }
                          }
                        }
                      }                      
                    }
                    #endregion
                  }
                }
              }

              #region Data
              // Resolves the source cell's text with m_curtDocID at 0, adds it to the
              // destination's shared string table, and points every later entry holding the same
              // source index at the new one.
              if (ValIdx[iStyleIdx] >= 0)
              {
                m_curtDocID = 0;

                string strVal = _GetCellFormatValue(srcCell, 0,0);
                // Empty text skips the rewrite for this entry.
                if (strVal.Length > 0)
                {
                  int iInsertIdx = 0;

                  m_curtDocID = 1;
                  iInsertIdx  = _InsertSharedStringItem(strVal);

                  if (iInsertIdx >= 0)
                  {
                    int iCheckValIdx = ValIdx[iStyleIdx];

                    for (int jStyleIdx = iStyleIdx; jStyleIdx < StyleIdx.Count(); jStyleIdx++)
                    {
                      if (iCheckValIdx == ValIdx[jStyleIdx])
                      {
                        // _InsertCellInWorksheet is used here rather than _GetCell, which only
                        // reads an existing cell; it is called on the destination with m_curtDocID
                        // set to 1.
                        Cell desCell = _InsertCellInWorksheet(_GetColumnName(ColumnIdx[jStyleIdx]), RowIdx[jStyleIdx], -1);
                        if (desCell != null)
                        {
                          if (desCell.CellValue != null)
                          {
                            // The old CellValue is removed before a new one is assigned, so the
                            // cell ends up with a single value.
                            desCell.CellValue.Remove();
                          }

                          desCell.CellValue = new CellValue(iInsertIdx.ToString());
                          desCell.DataType = CellValues.SharedString;

                          ValIdx[jStyleIdx] = -1;
                          bSheetEdited = true;
                        }
                      }
                    }
                  }
                }
              }
              #endregion

              m_curtDocID = 0;
            }
          }

          // The destination stylesheet and worksheet are saved only when at least one style or
          // value was actually applied.
          if(bSheetEdited == true)
          {
            m_curtDocID = 1;
            documents[m_curtDocID].workbookPart.WorkbookStylesPart.Stylesheet.Save();
            documents[m_curtDocID].worksheetPart.Worksheet.Save();
            m_curtDocID = 0;
          }

          StyleIdx.Clear();
          RowIdx.Clear();
          ColumnIdx.Clear();
          ValIdx.Clear();

          // save Excel data
          m_curtDocID = 1;
          if (documents[m_curtDocID].Document != null)
          {

            // UpdateSave runs only while the target document is still open in slot 1; Close
            // follows it whether or not this block ran.
            UpdateSave();
          }
          iRtn = 1;
        }

        #endregion

        m_curtDocID = 1;
        if (documents[m_curtDocID].Document != null)
        {
          Close();
        }
        
      }
      catch
      {
        iRtn = 0;
        m_curtDocID = 1;
        Close();
      }
      // Every path past the first two checks hands control back to callers with the source slot
      // selected.
      m_curtDocID = 0;

      return iRtn;
    }
    #endregion

    #region Workbook & Worksheet

    /// <summary>
    /// Returns the selected sheet's SheetId, or 0 when there is no workbook part or no sheet has
    /// that name. It makes the sheet the active tab, marks it as the selected tab in the sheet
    /// views, and stores its part and id as the current sheet of documents[m_curtDocID].
    /// </summary>
    public uint SelectWorkSheet(string strSheetName)
    {
      if (documents[m_curtDocID].workbookPart == null) return 0;

      Sheet sheet = null;
      sheet = documents[m_curtDocID].workbookPart.Workbook.Descendants<Sheet>().Where((s) => s.Name == strSheetName).FirstOrDefault();
      if (sheet == null) return 0;

      // ActiveTab is the zero-based position among the Sheet elements, not the SheetId; the third
      // sheet gives 2.
      int iIndexOfSheetToUse = documents[m_curtDocID].workbookPart.Workbook.Descendants<Sheet>().ToList().IndexOf(sheet);

      WorkbookView objWV = null;
      DocumentFormat.OpenXml.Spreadsheet.BookViews objBVs = documents[m_curtDocID].workbookPart.Workbook.BookViews;
      // A workbook without BookViews gets one holding a single WorkbookView. That view has
      // ActiveTab set and all other attributes left at defaults.
      if (objBVs == null)
      {
        objBVs = new DocumentFormat.OpenXml.Spreadsheet.BookViews();
        if (objBVs != null)
        {
          documents[m_curtDocID].workbookPart.Workbook.BookViews = objBVs;
          objWV = new WorkbookView() { ActiveTab = Convert.ToUInt32(iIndexOfSheetToUse) };
          if (objWV != null)
          {
            objBVs.Append(objWV);
          }
        }
      }
      else
      {
        objWV = objBVs.Descendants<WorkbookView>().First();
        if (objWV == null)
        {
          objWV = new WorkbookView();

          if (objWV != null)
          {
            objBVs.Append(objWV);
          }
        }
        if (objWV != null)
        {
          objWV.ActiveTab = Convert.ToUInt32(iIndexOfSheetToUse);
        }
      }

      // Saving is skipped for documents opened read-only; the in-memory changes are still made.
      if (documents[m_curtDocID].Document.FileOpenAccess != FileAccess.Read) documents[m_curtDocID].workbookPart.Workbook.Save();

      foreach (Sheet sh in documents[m_curtDocID].workbookPart.Workbook.Descendants<Sheet>())
      {
        WorksheetPart targetSheetPart = documents[m_curtDocID].workbookPart.GetPartById(sh.Id) as WorksheetPart;
        if (targetSheetPart != null)
        {
          SheetViews oSVs = targetSheetPart.Worksheet.SheetViews;

          if (oSVs == null)
          {
            oSVs = new SheetViews();
            if (oSVs == null)
              return 0;

            targetSheetPart.Worksheet.SheetViews = oSVs;
          }

          SheetView oSV = oSVs.GetFirstChild<SheetView>();
          if (oSV == null)
          {
            // A sheet without a SheetView gets one tied to workbook view 0 and starting
            // unselected.
            oSV = new SheetView() { TabSelected = false, WorkbookViewId = (UInt32Value)0U };
            if (oSV == null)
              return 0;

            oSVs.Append(oSV);
          }


          // The target sheet always gets TabSelected true. Other sheets are set to false only if
          // their view already has the attribute, so sheets without it keep the default.
          if (oSV.TabSelected != null || sh == sheet)
          {
            if (sh == sheet)
            {
              oSV.TabSelected = true;
            }
            else
            {
              oSV.TabSelected = false;
            }
          }
        }
      }

      // This pointer is what later worksheet operations on this document work against, so
      // selecting a sheet changes their target.
      documents[m_curtDocID].worksheetPart = (WorksheetPart)documents[m_curtDocID].workbookPart.GetPartById(sheet.Id);
      documents[m_curtDocID].curtSheetID = sheet.SheetId;
      if (documents[m_curtDocID].Document.FileOpenAccess != FileAccess.Read) documents[m_curtDocID].workbookPart.Workbook.Save();

      return documents[m_curtDocID].curtSheetID;
    }


    /// <summary>
    /// Looks up the sheet by SheetId and delegates to the name overload, so both overloads have the
    /// same side effects. Returns null when the id is unknown or selection fails.
    /// </summary>
    public Sheet SelectWorkSheet(uint uiSheetID)
    {
      if (documents[m_curtDocID].workbookPart == null) return null;

      Sheet sheet = null;
      sheet = documents[m_curtDocID].workbookPart.Workbook.Descendants<Sheet>().Where((s) => s.SheetId == uiSheetID).FirstOrDefault();
      if (sheet == null) return null;

      if (SelectWorkSheet(sheet.Name) == 0) return null;

      return sheet;
    }

    /// <summary>
    /// Counts the Sheet children of the workbook's Sheets element. Returns 0 when no document is
    /// open or the workbook has no Sheets element.
    /// </summary>
    public int GetWorkSheetCount()
    {
      if (documents[m_curtDocID].Document == null) return 0;

      Sheets theSheets = documents[m_curtDocID].Document.WorkbookPart.Workbook.GetFirstChild<Sheets>();
      if (theSheets == null) return 0;

      return theSheets.Elements<Sheet>().Count();
    }
    #endregion
  }
}
