/*
 * Creates, opens, saves and closes Open XML spreadsheet packages through the
 * DocumentFormat.OpenXml SDK, and adds new or copied worksheets to them. All state lives in static
 * fields: a two-entry array of per-document records, with m_curtDocID choosing the entry that
 * every public method reads and writes, so all instances share one set of open documents. Create
 * or Open must succeed before the worksheet and save methods do anything, and Close releases the
 * package held in the current entry. Font, row-height and column-width defaults kept in the entry
 * are read from an opened file, changed by the setters, and written into each sheet AddWorksheet
 * makes. Open, UpdateSave and AppendWorkSheet catch exceptions and report them as 0, while success
 * is reported as 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using x = DocumentFormat.OpenXml.Spreadsheet;
using A = DocumentFormat.OpenXml.Drawing;
using xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace OOXML_SSD_LIB
{
    public partial class OOXmlSsdLib
    {
        /// <summary>
        /// Two per-document records, one per slot; every method below touches only
        /// documents[m_curtDocID]. Because the field is static, constructing any new instance
        /// replaces the array for every instance.
        /// </summary>
        private static stData[] documents;
        /// <summary>
        /// Index of the active slot; the constructor leaves it at 0 and none of the methods here
        /// change it afterwards.
        /// </summary>
        private static uint m_curtDocID;

        /// <summary>
        /// Both start at -1 in the constructor as a not-yet-known marker; if either is still
        /// negative after both slots are initialised, 96 is used for both axes.
        /// </summary>
        static float m_DpiX;   // Pixels-per-inch in the x and y directions
        static float m_DpiY;

        private static int m_ValueType;
        private static int m_curtAreaRow;
        private static int m_curtAreaCol;

        /// <summary>
        /// Created empty by the constructor, so it is non-null for any code that runs after
        /// construction.
        /// </summary>
        private static List<stAreaDataCFromat> m_stAreaCF;

        public OOXmlSsdLib()
        {
            documents = new stData[2];

            m_DpiX = -1; m_DpiY = -1;
            m_curtDocID = 0;
            // _Init is called once with m_curtDocID set to 0 and once with it set to 1, covering
            // both entries of the array.
            while (m_curtDocID < 2)
            {
                _Init();
                m_curtDocID++;
            }

            if (m_DpiX < 0 || m_DpiY < 0)
            {
                m_DpiX = 96; m_DpiY = 96;
            }

            // Slot 0 becomes the active document for all later calls.
            m_curtDocID = 0;

            m_stAreaCF = new List<stAreaDataCFromat>();
        }
        ~OOXmlSsdLib()
        {
            ;
        }

        //[LIB EXPORT]
        public int Create(string filepath)
        {
            return (this.Create(filepath, ""));
        }
        //[LIB EXPORT]
        public int Create(string filepath, string strSheetName)
        {
            // Returns 1 once the package has a workbook, a saved stylesheet and a saved workbook
            // part, and 0 otherwise; exceptions from SpreadsheetDocument.Create are not caught
            // here and reach the caller. No worksheet is added, so AddWorksheet must follow before
            // any sheet exists.
            int r = 0;
            // A document already held in the active slot is closed first, so its package is
            // released before the slot is reused.
            if (documents[m_curtDocID].Document != null)
            {
                this.Close();
            }
            // Create a spreadsheet document by supplying the filepath;
            // by default, AutoSave = true, Editable = true, and Type = xlsx.
            documents[m_curtDocID].Document = SpreadsheetDocument.Create(filepath, SpreadsheetDocumentType.Workbook);
            if (documents[m_curtDocID].Document == null)
            {
                return r;
            }

            // Add a WorkbookPart to the document.
            documents[m_curtDocID].workbookPart = documents[m_curtDocID].Document.AddWorkbookPart();
            documents[m_curtDocID].workbookPart.Workbook = new x.Workbook();

            if (documents[m_curtDocID].workbookPart == null)
            {
                return r;
            }

            // The stylesheet built by _CreateStylesheet goes into its own part; SetWorksheetFont
            // later edits the first Font in it.
            WorkbookStylesPart wbsp = documents[m_curtDocID].workbookPart.AddNewPart<WorkbookStylesPart>();
            wbsp.Stylesheet = _CreateStylesheet();
            wbsp.Stylesheet.Save();

            // An empty string is inserted into the shared strings right after creation, before any
            // cell text is written.
            _InsertSharedStringItem("");

            documents[m_curtDocID].workbookPart.Workbook.Save();

            r = 1;
            return r;
        }

        //[LIB EXPORT]
        public int Open(string FilePath, bool OpenMode)
        {
            // Returns 1 when nothing throws and 0 when opening or any later step throws; OpenMode
            // is passed to SpreadsheetDocument.Open as its editable flag.
            int r = 0;
            UInt32 curtSheetID = 0;

            if (documents[m_curtDocID].Document != null)
            {
                this.Close();
            }
            // _Init runs before the new file is read, so the defaults read from the file below
            // replace whatever values it leaves in the slot.
            _Init();

            try
            {
                // Open a SpreadsheetDocument based on a filepath.
                documents[m_curtDocID].Document = SpreadsheetDocument.Open(FilePath, OpenMode);   // true 为可写，false 为只读
                if (documents[m_curtDocID].Document != null)
                {
                    documents[m_curtDocID].workbookPart = documents[m_curtDocID].Document.WorkbookPart;
                    if (documents[m_curtDocID].workbookPart != null)
                    {
                        // The first Font of the stylesheet supplies the default name and size,
                        // which in turn drive DefaultCharWidth; a file without a styles part
                        // yields null here and keeps the existing defaults.
                        x.Font fnt = documents[m_curtDocID].workbookPart.WorkbookStylesPart?.Stylesheet.Fonts.GetFirstChild<x.Font>();
                        if (fnt != null)
                        {
                            DocumentFormat.OpenXml.StringValue str = fnt.FontName.Val;
                            documents[m_curtDocID].DefaultFont = str.ToString();
                            documents[m_curtDocID].DefaultFontSize = fnt.FontSize.Val;
                            documents[m_curtDocID].DefaultCharWidth = _GetCharWidth(documents[m_curtDocID].DefaultFont, documents[m_curtDocID].DefaultFontSize);
                        }


                        // Sheet selection starts from the first Sheet's SheetId and then prefers
                        // the sheet named by the first WorkbookView's ActiveTab.
                        if (this.GetWorkSheetCount() > 0)
                        {
                            curtSheetID = 1;

                            x.Sheet MySheet = documents[m_curtDocID].Document.WorkbookPart.Workbook.Sheets.Elements<x.Sheet>().First();
                            if (MySheet != null)
                            {
                                curtSheetID = MySheet.SheetId;
                            }

                            if (documents[m_curtDocID].workbookPart.Workbook.BookViews != null)
                            {
                                x.WorkbookView wv = documents[m_curtDocID].workbookPart.Workbook.Descendants<x.WorkbookView>().First();
                                if (wv != null)
                                {
                                    if (wv.ActiveTab != null)
                                    {
                                        // ActiveTab is a zero-based position in the sheet list,
                                        // not a SheetId: with sheets whose ids are 1, 3 and 4 and
                                        // ActiveTab 2, the third Sheet is taken and id 4 is
                                        // selected. A position past the end throws and Open
                                        // returns 0.
                                        int nSheetCount = (int)wv.ActiveTab.Value;
                                        MySheet = documents[m_curtDocID].workbookPart.Workbook.Descendants<x.Sheet>().ElementAt(nSheetCount);
                                        if (MySheet != null)
                                        {
                                            curtSheetID = MySheet.SheetId;
                                        }
                                    }
                                }
                            }

                            SelectWorkSheet(curtSheetID);

                            // Only positive DefaultRowHeight and DefaultColumnWidth values from
                            // the selected sheet replace the slot defaults; missing or zero values
                            // keep the ones already in place.
                            if (documents[m_curtDocID].worksheetPart != null)
                            {
                                if (documents[m_curtDocID].worksheetPart.Worksheet.SheetFormatProperties?.DefaultRowHeight != null
                                    && documents[m_curtDocID].worksheetPart.Worksheet.SheetFormatProperties.DefaultRowHeight > 0)
                                {
                                    documents[m_curtDocID].DefaultRowHeight = documents[m_curtDocID].worksheetPart.Worksheet.SheetFormatProperties.DefaultRowHeight;
                                }
                                if (documents[m_curtDocID].worksheetPart.Worksheet.SheetFormatProperties?.DefaultColumnWidth != null
                                    && documents[m_curtDocID].worksheetPart.Worksheet.SheetFormatProperties.DefaultColumnWidth > 0)
                                {
                                    documents[m_curtDocID].DefaultColumnWidth = documents[m_curtDocID].worksheetPart.Worksheet.SheetFormatProperties.DefaultColumnWidth;
                                }
                            }
                        }
                    }
                }
                r = 1;
            }
            catch
            {
                r = 0;
            }
            return r;
        }

        //[LIB EXPORT]
        public int UpdateSave()
        {
            // Returns 1 after saving when a document and workbook part are present, and 0 when
            // either is missing or anything throws.
            int r = 0;

            try
            {
                if ((documents[m_curtDocID].Document != null) && (documents[m_curtDocID].workbookPart != null))
                {
                    _CrearAllCelFormulaValue();

                    // With calculation on save turned off and full calculation forced on load, the
                    // spreadsheet application recomputes every formula when the file is next
                    // opened rather than relying on values stored in it.
                    if (documents[m_curtDocID].workbookPart.Workbook.CalculationProperties != null)
                    {
                        documents[m_curtDocID].workbookPart.Workbook.CalculationProperties.CalculationOnSave = false;    // 关闭保存时自动更新单元格计算公式的操作

                        documents[m_curtDocID].workbookPart.Workbook.CalculationProperties.FullCalculationOnLoad = true;
                        documents[m_curtDocID].workbookPart.Workbook.CalculationProperties.ForceFullCalculation = true;
                    }
                    else
                    {
                        // A workbook without CalculationProperties gets a new element carrying the
                        // same three flags appended to it.
                        x.CalculationProperties cProp = new x.CalculationProperties();
                        if (cProp != null)
                        {
                            cProp.FullCalculationOnLoad = true;
                            cProp.ForceFullCalculation = true;
                            cProp.CalculationOnSave = false;    // 关闭保存时自动更新单元格计算公式的操作

                            documents[m_curtDocID].workbookPart.Workbook.Append(cProp);
                        }
                    }

                    // Only Workbook.Save is called here; this method saves no worksheet or
                    // stylesheet part explicitly.
                    documents[m_curtDocID].workbookPart.Workbook.Save();

                    r = 1;
                }
            }
            catch
            {
                r = 0;
            }
            return r;
        }

        //[LIB EXPORT]
        public void Close()
        {
            // Only the active slot is closed; afterwards its Document is null, which is the test
            // Create and Open use to decide whether a previous document must be closed first.
            if (documents[m_curtDocID].Document != null)
            {
                if (documents[m_curtDocID].numStFormats != null)
                {
                    // numStFormats is emptied from the last entry down to the first and then set
                    // to null.
                    for (int i = documents[m_curtDocID].numStFormats.Count(); i > 0; i--)
                    {
                        documents[m_curtDocID].numStFormats.RemoveAt(i - 1);
                    }
                }
                documents[m_curtDocID].numStFormats = null;

                documents[m_curtDocID].Document.Close();
                documents[m_curtDocID].Document = null;
            }
        }

        //[LIB EXPORT]
        public void SetWorksheetFont(string strFontName, int nFontSize)
        {
            this.SetWorksheetFont(strFontName, (double)nFontSize);
        }

        //[LIB EXPORT]
        public void SetWorksheetFont(string strFontName, double dFontSize)
        {
            // The slot's default name and size are updated even when no document is open; only
            // when one is open are they also written into the stylesheet.
            string str = strFontName;
            double fontsize = dFontSize;

            if (str.Length == 0)
            {
                str = documents[m_curtDocID].DefaultFont;
            }
            else
            {
                // _CheckFontName must return 1 for the name to be accepted; any other result falls
                // back to the current DefaultFont, so an unaccepted name never reaches the
                // stylesheet.
                int ffd = _CheckFontName(str);
                if (ffd == 1)
                {
                    documents[m_curtDocID].DefaultFont = str;
                }
                else
                {
                    str = documents[m_curtDocID].DefaultFont;
                }
            }

            // A size of zero or less keeps the current default; for example SetWorksheetFont("",
            // 0) writes the stored name and size back unchanged.
            if (fontsize <= 0)
            {
                fontsize = documents[m_curtDocID].DefaultFontSize;
            }
            else
            {
                documents[m_curtDocID].DefaultFontSize = dFontSize;
            }

            // DefaultCharWidth is recomputed from the stored defaults once both have been settled
            // above.
            documents[m_curtDocID].DefaultCharWidth = _GetCharWidth(documents[m_curtDocID].DefaultFont, documents[m_curtDocID].DefaultFontSize);

            if (documents[m_curtDocID].Document == null || documents[m_curtDocID].workbookPart == null)
            {
                return;
            }
            x.Stylesheet cssp = _GetStylesheet(true);
            if (cssp == null)
            {
                return;
            }
            x.Fonts fnts = cssp.Fonts;
            if (fnts != null)
            {
                if (fnts.Elements<x.Font>().Count() > 0)
                {
                    // Only the first Font is rewritten; a stylesheet with no Font elements is left
                    // as it is.
                    x.Font ft = fnts.Elements<x.Font>().ElementAt(0);
                    ft.FontName.Val = str;
                    ft.FontSize.Val = fontsize;
                }
            }
        }

        //[LIB EXPORT]
        public int GetDefaultFont(ref string strFontName, ref double dFontSize)
        {
            // Reports the active slot's stored defaults as set by Open or SetWorksheetFont; the
            // result is always 1.
            strFontName = documents[m_curtDocID].DefaultFont;
            dFontSize = documents[m_curtDocID].DefaultFontSize;

            int r = 1;
            return r;
        }

        //[LIB EXPORT]
        public void SetWorksheetHeightWidth(double dHeight, double dWidth)
        {
            // A negative argument leaves that default unchanged while zero is stored; the values
            // affect only sheets AddWorksheet creates later, and Open replaces them with positive
            // values read from the selected sheet.
            if (dHeight >= 0)
            {
                documents[m_curtDocID].DefaultRowHeight = dHeight;
            }
            if (dWidth >= 0)
            {
                documents[m_curtDocID].DefaultColumnWidth = dWidth;
            }
        }

        //[LIB EXPORT]
        public int AddWorksheet(string strName)
        {
            // Needs an open document with a workbook part and returns 0 otherwise; on success
            // returns 1 with the new sheet listed and current.
            if (documents[m_curtDocID].Document == null || documents[m_curtDocID].workbookPart == null)
            {
                return 0;
            }

            string shtname = strName;
            UInt32 sheetid = 1;
            x.Sheets sss = null;

            // The new part becomes the slot's worksheetPart at once, so it is the current sheet
            // from here on.
            documents[m_curtDocID].worksheetPart = documents[m_curtDocID].workbookPart.AddNewPart<WorksheetPart>();
            documents[m_curtDocID].worksheetPart.Worksheet = new x.Worksheet(new x.SheetData());
            if (documents[m_curtDocID].worksheetPart.Worksheet == null)
            {
                return 0;
            }

            // Each new sheet gets SheetFormatProperties carrying the slot's default row height and
            // column width, with CustomHeight set.
            documents[m_curtDocID].worksheetPart.Worksheet.SheetFormatProperties = new x.SheetFormatProperties();
            if (documents[m_curtDocID].worksheetPart.Worksheet.SheetFormatProperties == null)
            {
                return 0;
            }
            if (documents[m_curtDocID].worksheetPart.Worksheet.SheetFormatProperties.DefaultRowHeight == null)
            {
                documents[m_curtDocID].worksheetPart.Worksheet.SheetFormatProperties.DefaultRowHeight = DocumentFormat.OpenXml.DoubleValue.FromDouble(documents[m_curtDocID].DefaultRowHeight);
            }
            else
            {
                documents[m_curtDocID].worksheetPart.Worksheet.SheetFormatProperties.DefaultRowHeight = documents[m_curtDocID].DefaultRowHeight;
            }
            if (documents[m_curtDocID].worksheetPart.Worksheet.SheetFormatProperties.DefaultColumnWidth == null)
            {
                documents[m_curtDocID].worksheetPart.Worksheet.SheetFormatProperties.DefaultColumnWidth = DocumentFormat.OpenXml.DoubleValue.FromDouble(documents[m_curtDocID].DefaultColumnWidth);
            }
            else
            {
                documents[m_curtDocID].worksheetPart.Worksheet.SheetFormatProperties.DefaultColumnWidth = documents[m_curtDocID].DefaultColumnWidth;
            }

            documents[m_curtDocID].worksheetPart.Worksheet.SheetFormatProperties.CustomHeight = true;

            // The Sheets list is created when the workbook has none, as is the case straight after
            // Create.
            sss = documents[m_curtDocID].Document.WorkbookPart.Workbook.GetFirstChild<x.Sheets>();

            if (sss == null)
            {
                sss = documents[m_curtDocID].Document.WorkbookPart.Workbook.AppendChild(new x.Sheets());
            }
            // The SheetId is one above the largest existing id, so gaps left by removed sheets are
            // not reused; an empty list gives 1.
            if (sss.Elements<x.Sheet>().Count() > 0)
            {
                sheetid = sss.Elements<x.Sheet>().Select(s => s.SheetId.Value).Max() + 1;
            }

            /* 保证sheet 的名称不重复 */
            int sx = 1;
            // Duplicate names get a numeric suffix and the whole list is rescanned after each
            // rename. An empty name becomes Sheet1, then Sheet2 and so on; a given name Data with
            // Data and Data(2) present becomes Data(2) on the first pass and Data(3) on the
            // second, which matches nothing. Names are compared by exact string equality.
            if (shtname == "")
            {
                shtname = "Sheet" + sx;
            }
            String name = shtname;
            bool bDone;      //lookahead flag
            do
            {
                bDone = false;   //assume now done
                for (int i = 0; i < sss.Elements<x.Sheet>().Count(); i++)   //iterate over all table names
                {
                    if (documents[m_curtDocID].workbookPart.Workbook.Descendants<x.Sheet>().ElementAt(i).Name == name)
                    {   //found match       
                        bDone = true;   //we have a match so flag
                        //not done, do-lookahead
                        sx++;
                        if (strName == "" || shtname == "Sheet")
                        {
                            name = "Sheet" + sx;
                        }
                        else
                        {
                            name = strName + "(" + sx + ")";
                        }

                        break;
                    }   // if match found
                }
            } while (bDone);
            shtname = name;

            /* 添加新工作表 */
            string relationshipId = documents[m_curtDocID].workbookPart.GetIdOfPart(documents[m_curtDocID].worksheetPart);
            // The Sheet entry links the list to the new part through the relationship id obtained
            // from the workbook part.
            x.Sheet ss = new x.Sheet() { Id = relationshipId, SheetId = sheetid, Name = shtname };

            sss.Append(ss);
            // curtSheetID is set to match the worksheetPart assigned above.
            documents[m_curtDocID].curtSheetID = sheetid;

            return 1;
        }

        //[LIB EXPORT]
        public int AppendWorkSheet(string SheetName, string srcSheetName, bool CurrnetSheetFlag = true)
        {
            // Copies a worksheet, named by srcSheetName or the current sheet when that is empty,
            // into a new sheet of the same workbook; returns 1 on success and 0 when no document
            // is open or any step throws, including a source name that matches no sheet.
            int r = 0;

            if (documents[m_curtDocID].Document == null || (null == documents[m_curtDocID].workbookPart))
            {
                return r;
            }
            try
            {
                string srcIdSheet = "";
                if (srcSheetName.Length > 0)
                {
                    srcIdSheet = documents[m_curtDocID].workbookPart.Workbook.Descendants<x.Sheet>().Where(s => s.Name.Value.Equals(srcSheetName)).First().Id;
                }

                WorksheetPart srcWorksheetPart;
                if (srcIdSheet != "")
                {
                    srcWorksheetPart = (WorksheetPart)documents[m_curtDocID].workbookPart.GetPartById(srcIdSheet);
                }
                else
                {
                    srcWorksheetPart = documents[m_curtDocID].worksheetPart;
                }

                WorksheetPart importedWorksheetPart;
                // Adding the source part to a separate in-memory package copies it with its
                // related parts, and adding that copy back gives this workbook a new, independent
                // part rather than a second relationship to the source; the temporary package is
                // disposed once the copy is imported.
                using (MemoryStream streem = new MemoryStream())
                // Create a spreadsheet package in the memory stream
                using (SpreadsheetDocument newDoc = SpreadsheetDocument.Create(streem, documents[m_curtDocID].Document.DocumentType))
                {
                    WorkbookPart newWorkbookPart = newDoc.AddWorkbookPart();

                    // Import the worksheet part into the new package
                    WorksheetPart newWorksheetPart = newWorkbookPart.AddPart(srcWorksheetPart);

                    importedWorksheetPart = documents[m_curtDocID].workbookPart.AddPart(newWorksheetPart);
                }

                // If the worksheet has any table parts, update the relationship IDs named in 
                // the table parts so that they refer to the tables that were imported.

                int tablePartCount = srcWorksheetPart.GetPartsCountOfType<TableDefinitionPart>();
                if (tablePartCount != 0)
                {
                    _AppendWorkSheet_FixupTableParts(importedWorksheetPart, tablePartCount);
                }

                _AppendWorkSheet_CleanView(importedWorksheetPart);

                x.Sheets sheets = documents[m_curtDocID].workbookPart.Workbook.GetFirstChild<x.Sheets>();
                x.Sheet newSheet = new x.Sheet();

                string workSheetName = SheetName;
                // An empty SheetName takes the source sheet's name, or the current sheet's name
                // when no source name was given; clashes then get suffixes, so copying Data twice
                // yields Data(2) and then Data(3).
                if (workSheetName == "")
                {
                    if (srcSheetName != "")
                    {
                        workSheetName = srcSheetName;
                    }
                    else
                    {
                        this.GetCurrentWorkSeetName(ref workSheetName);
                    }
                }
                if (sheets.Elements<x.Sheet>().Count() > 0)
                {
                    /* 保证sheet 的名称不重复 */
                    int sx = 1;
                    String name = workSheetName;
                    bool bDone;      //lookahead flag
                    do
                    {
                        bDone = false;   //assume now done
                        for (int i = 0; i < sheets.Elements<x.Sheet>().Count(); i++)   //iterate over all table names
                        {
                            if (documents[m_curtDocID].workbookPart.Workbook.Descendants<x.Sheet>().ElementAt(i).Name == name)
                            {   //found match       
                                bDone = true;   //we have a match so flag
                                //not done, do-lookahead
                                sx++;
                                name = workSheetName + "(" + sx + ")";
                                break;
                            }   // if match found
                        }
                    } while (bDone);

                    workSheetName = name;
                }

                // Create the new sheet add attach it to the document.
                uint nSheetId = 1;
                // As in AddWorksheet, the new SheetId is one above the current maximum.
                if (sheets.Elements<x.Sheet>().Count() > 0)
                {
                    nSheetId = sheets.Elements<x.Sheet>().Select(s => s.SheetId.Value).Max() + 1;
                }
                newSheet.Name = workSheetName;
                newSheet.Id = documents[m_curtDocID].workbookPart.GetIdOfPart(importedWorksheetPart);
                newSheet.SheetId = (UInt32Value)nSheetId;
                sheets.Append(newSheet);
                // The workbook is saved after the Sheet entry is appended, so the new listing is
                // stored in the workbook part.
                documents[m_curtDocID].workbookPart.Workbook.Save();

                // When CurrnetSheetFlag is false the previously current sheet stays selected.
                if (CurrnetSheetFlag)
                {
                    SelectWorkSheet(workSheetName);
                }
                r = 1;
            }
            catch
            {
                r = 0;
            }

            return r;
        }
    }
}
