/*
 * Wraps one Open XML word-processing package that is held in static fields, so every instance and
 * the static methods share the same open document, body and selected table. Open or Create must
 * run first. The table calls then act on a body-level table chosen by number: InsertRow clones a
 * row, inserts it and renumbers row references in field codes, and SetStringValue writes cell
 * text. SubstitutionOfImage walks body paragraphs and body-level table cells down through
 * DrawingML and VML containers to a matching image. It stores the new file as a package part,
 * repoints the reference and runs a second counting walk to decide whether the old part can be
 * deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OOXML_WPD_LIB
{
  public partial class OOXmlWpdLib
  {
    /// <summary>
    /// Static, so it is shared by every instance; a null value is what the table, save and image
    /// methods test for 'no document open'. Close nulls only this field, so m_MainDocumentPart and
    /// m_Body keep pointing at the closed package until Open, Create or Init reassigns them.
    /// </summary>
    private static DocumentFormat.OpenXml.Packaging.WordprocessingDocument m_Document;
    /// <summary>
    /// Main part of the open package; UpdateSave saves through it and the image code lists, deletes
    /// and relates image parts through it.
    /// </summary>
    private static DocumentFormat.OpenXml.Packaging.MainDocumentPart m_MainDocumentPart;
    /// <summary>
    /// Root body of the main document; table lookups use its direct Table children and the image
    /// walk starts at its direct children.
    /// </summary>
    private static DocumentFormat.OpenXml.Wordprocessing.Body m_Body;
    /// <summary>
    /// 1-based index of the selected table among the body's direct Table children, with 0 meaning
    /// none selected. Open sets 1 when the body has any table, Create sets 0, and SelectTable
    /// changes it; each table method subtracts 1 before ElementAt.
    /// </summary>
    private static uint m_curtTableNO;
    /// <summary>
    /// Set once _SubstitutionOfImage_Image has attached a new image. Every walker checks it first
    /// in modes 1 to 4 and returns 1 at once, and the loops above break on that result, so one call
    /// replaces at most one image.
    /// </summary>
    private static bool m_SubstitutionOfImageflg;
    /// <summary>
    /// Counter with two uses: in modes 1 and 4 it numbers the images met in walk order so the one
    /// equal to SerialNo is chosen, and in mode -99 it counts references to
    /// m_SubstitutionOfImageID. _SubstitutionOfImage_Image resets it to 0 before its counting walk,
    /// and in mode -99 the walkers return at once when it reaches 2.
    /// </summary>
    private static Int32 m_SubstitutionOfImageCnt;
    /// <summary>
    /// Relationship ID whose references the -99 walk counts; _SubstitutionOfImage_Image sets it to
    /// the ID of the image about to be replaced.
    /// </summary>
    private static string m_SubstitutionOfImageID;

    /// <summary>
    /// Init nulls the static fields, so constructing another instance makes every instance lose
    /// track of a document opened earlier, without calling Close on its package.
    /// </summary>
    public OOXmlWpdLib()
    {
      Init();
    }
    /// <summary>
    /// Empty finalizer; the package is released by Close, which Open and Create also call before
    /// taking a new document.
    /// </summary>
    ~OOXmlWpdLib()
    {
    }

    /// <summary>
    /// ファイルを開く
    /// </summary>
    /// <param name="FilePath">ファイルパス</param>
    /// <param name="OpenMode">OpenMode(true:読み書きモード/false:読み込み専用モード)</param>
    /// <returns>(0:失敗/1:成功)</returns>
    public int Open(string FilePath, bool OpenMode)
    {
      // Returns 1 only when the package opened and has a main document part; any exception, such
      // as a missing file or an invalid package, is caught and reported as 0.
      int ret = 0;
      // Closes a previously opened package before Init clears the shared fields, so the old
      // package is closed rather than just forgotten.
      if (m_Document != null) Close();
      Init();

      try
      {
        // The second argument is the editable flag: true opens for reading and writing, false
        // opens read-only.
        m_Document = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(FilePath, OpenMode);
        if (m_Document != null)
        {
          m_MainDocumentPart = m_Document.MainDocumentPart;
          if (m_MainDocumentPart != null)
          {
            m_Body = m_MainDocumentPart.Document.Body;
            // Selects the first table by default so GetRowCount, SetStringValue and InsertRow work
            // without a prior SelectTable.
            if ((uint)GetTableCount() > 0)
              m_curtTableNO = 1;
            else
              m_curtTableNO = 0;
            ret = 1;
          }
          else
          {
            ret = 0;
          }
        }
      }
      catch
      {
        ret = 0;
      }
      return ret;
    }

    /// <summary>
    /// ファイルを作成する
    /// </summary>
    /// <param name="filepath">ファイルパス</param>
    /// <returns>(0:失敗/1:成功)</returns>
    public int Create(string filepath)
    {
      // Builds a new package at filepath with a main part holding a Document with one empty Body;
      // returns 1 on success and 0 on any exception.
      int ret = 0;
      // Unlike Open, Init is not called here, so the image flag and the old fields remain until
      // the assignments below replace m_MainDocumentPart, m_Body and m_curtTableNO.
      if (m_Document != null) Close();
      try
      {
        m_Document = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Create(filepath, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
        if (m_Document != null)
        {
          // A freshly created package has no main part, so one is added before any content can be
          // attached.
          var mainPart = m_Document.AddMainDocumentPart();
          if (mainPart != null)
          {
            m_MainDocumentPart = mainPart;
            DocumentFormat.OpenXml.Wordprocessing.Document document = new DocumentFormat.OpenXml.Wordprocessing.Document();
            if (document == null)
            {
              m_MainDocumentPart = null;
              Close();
              return ret;
            }
            DocumentFormat.OpenXml.Wordprocessing.Body body = new DocumentFormat.OpenXml.Wordprocessing.Body();
            if (body == null)
            {
              m_MainDocumentPart = null;
              Close();
              return ret;
            }
            // The body goes inside the Document before the Document is assigned to the part;
            // m_Body keeps a reference to that same element, so later edits land in this document.
            document.Append(body);
            m_Body = body;
            m_Document.MainDocumentPart.Document = document;
            // A new document has no tables, so no table is selected, and SelectTable returns 0
            // until the body contains one.
            m_curtTableNO = 0;
            ret = 1;
          }
          else
            Close();
        }
      }
      catch
      {
        ret = 0;
      }
      return ret;
    }

    /// <summary>
    /// 文書を閉じる
    /// </summary>
    public void Close()
    {
      // Closing ends access to the package; only m_Document is reset, and because the table, save
      // and image methods check it first they all treat the document as closed afterwards.
      if (m_Document != null)
      {
        m_Document.Close();
        m_Document = null;
      }
    }

    /// <summary>
    /// 文書を保存する
    /// </summary>
    /// <returns>(0:失敗/1:成功)</returns>
    public int UpdateSave()
    {
      // Writes the in-memory main document XML back into its package part; nothing is written when
      // no document is open, and an exception while saving is turned into 0.
      int ret = 0;
      try
      {
        if (m_Document != null && m_MainDocumentPart != null)
        {
          m_MainDocumentPart.Document.Save();
          ret = 1;
        }
      }
      catch
      {
        ret = 0;
      }
      return ret;
    }


    /// <summary>
    /// 表の数を取得します
    /// </summary>
    /// <returns>表の数(文書が開かれていない時は0)</returns>
    public int GetTableCount()
    {
      // Counts only tables that are direct children of the body, in document order; tables nested
      // in cells or other containers are not counted, and this is the numbering SelectTable and
      // the other table methods use.
      if (m_Document == null || m_Body == null)
        return 0;

      return m_Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Table>().Count();
    }

    /// <summary>
    /// 表の行数を取得します
    /// </summary>
    /// <returns>表の行数(表が選択されていない時は0)</returns>
    public int GetRowCount()
    {
      // Returns the number of TableRow children of the selected table, or 0 when no document is
      // open or no table is selected.
      if (m_Document == null || m_Body == null)
        return 0;

      if (m_curtTableNO <= 0)
        return 0;

      DocumentFormat.OpenXml.Wordprocessing.Table table = m_Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Table>().ElementAt((int)m_curtTableNO - 1);

      if (table != null)
        return table.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRow>().Count();

      return 0;
    }

    /// <summary>
    /// 表を選択する
    /// </summary>
    /// <param name="No">表NO(1~)</param>
    /// <returns>(0:失敗/1:成功)</returns>
    public int SelectTable(uint No)
    {
      // Selects a table by 1-based number among the body's direct tables and returns 1, or leaves
      // the selection unchanged and returns 0.
      int ret = 0;
      // No is unsigned, so No - 1 wraps to uint.MaxValue for 0 and the test fails. With 3 tables,
      // No = 3 gives 3 > 2 and is accepted, and No = 4 gives 3 > 3 and is rejected.
      if ((uint)GetTableCount() > (No - 1))
      {
        m_curtTableNO = No;
        ret = 1;
      }
      return ret;
    }


    /// <summary>
    /// 行の挿入処理
    /// </summary>
    /// <param name="rowIndex">挿入行数</param>
    /// <param name="srcRowIndex">コピー行数</param>
    /// <returns>(0:失敗/1:成功)</returns>
    public static int InsertRow(int rowIndex, int srcRowIndex)
    {
      // Inserts a deep copy of row srcRowIndex at position rowIndex in the selected table, then
      // renumbers row references in field codes. Both indexes are 1-based, and srcRowIndex counts
      // rows before the insertion. Negative arguments become very large after the uint casts
      // below, and CopyRow or InsertRowMain then reject them.
      int ret = 1;

      // The copy is detached from the table, which is what InsertBeforeSelf and InsertAfterSelf in
      // InsertRowMain need.
      DocumentFormat.OpenXml.Wordprocessing.TableRow newRow = CopyRow((uint)srcRowIndex);
      if (newRow == null)
        return 0; // 行のコピーに失敗しました

      // Formulas are updated only after a successful insert, because UpdateAllCelFormulaText
      // numbers rows by their position after the insertion and treats row rowIndex as the new row.
      if (InsertRowMain((uint)rowIndex, newRow) != null)
      {
        UpdateAllCelFormulaText((uint)rowIndex, (uint)srcRowIndex);
        ret = 1;
      }
      else
      {
        ret = 0;
      }

      return ret;
    }


    /// <summary>
    /// セルの文字列を設定します
    /// </summary>
    /// <param name="Column">列(1~)</param>
    /// <param name="Row">行(1~)</param>
    /// <param name="Value">値</param>
    /// <returns>(0:失敗/1:成功)</returns>
    public int SetStringValue(int Column, int Row, string Value)
    {
      // Writes Value into the cell at 1-based Column and Row of the selected table. Returns 0
      // without changing anything when the document, selection, row or cell is missing.
      if (m_Document == null || m_Body == null)
        return 0;
      if (m_curtTableNO <= 0)
        return 0;
      if (Column <= 0 || Row <= 0)
        return 0;
      // Guards against a selection that points past the current number of body-level tables before
      // ElementAt is used.
      if (m_Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Table>().Count() < m_curtTableNO)
        return 0;
      DocumentFormat.OpenXml.Wordprocessing.Table table = m_Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Table>().ElementAt((int)m_curtTableNO - 1);
      if (table == null)
        return 0;
      if (table.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRow>().Count() < Row)
        return 0;
      DocumentFormat.OpenXml.Wordprocessing.TableRow tableRow = table.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRow>().ElementAt(Row - 1);
      if (tableRow == null)
        return 0;
      // Columns are counted as TableCell elements of the row, so a cell spanning several grid
      // columns counts once; Column 2 means the second cell element, not necessarily the second
      // grid column.
      if (tableRow.Elements<DocumentFormat.OpenXml.Wordprocessing.TableCell>().Count() < Column)
        return 0;
      DocumentFormat.OpenXml.Wordprocessing.TableCell tableCell = tableRow.Elements<DocumentFormat.OpenXml.Wordprocessing.TableCell>().ElementAt(Column - 1);
      if (tableCell == null)
        return 0;
      // Only the first paragraph, its first run and that run's first Text are written. Text in
      // later Text elements, runs or paragraphs of the cell stays, so the cell shows Value
      // followed by that remaining text.
      DocumentFormat.OpenXml.Wordprocessing.Paragraph paragraph = tableCell.Elements<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().First();
      if (paragraph == null)
      {
        paragraph = new DocumentFormat.OpenXml.Wordprocessing.Paragraph();
        if (paragraph == null)
          return 0;
        tableCell.Append(paragraph);
      }
      DocumentFormat.OpenXml.Wordprocessing.Run run = null;
      // Reusing the existing first run keeps its run properties, so Value appears with the
      // formatting that run already had.
      if (paragraph.Elements<DocumentFormat.OpenXml.Wordprocessing.Run>().Count() != 0)
      {
        run = paragraph.Elements<DocumentFormat.OpenXml.Wordprocessing.Run>().First();
      }
      else
      {
        // A run created here already holds an empty Text, so the lookup below finds it and no
        // second Text is appended.
        run = new DocumentFormat.OpenXml.Wordprocessing.Run(new DocumentFormat.OpenXml.Wordprocessing.Text());
        if (run == null)
          return 0;
        paragraph.Append(run);
      }
      DocumentFormat.OpenXml.Wordprocessing.Text text = null;
      if (run.Elements<DocumentFormat.OpenXml.Wordprocessing.Text>().Count() != 0)
      {
        text = run.Elements<DocumentFormat.OpenXml.Wordprocessing.Text>().First();
      }
      else
      {
        text = new DocumentFormat.OpenXml.Wordprocessing.Text();
        if (text == null)
          return 0;
        run.Append(text);
      }

      if (text == null)
        return 0;
      text.Text = Value;

      return 1;
    }
    #region "SubstitutionOfImage"
    /// <summary>
    /// 画像の置き換え処理
    /// </summary>
    /// <param name="ImageName">置き換え画像の指定用の文字列  ※ChkFlagで使用方法が変わります</param>
    /// <param name="FilePath">置き換え画像ファイルのパス</param>
    /// <param name="Type">0:そのまま置換/1:画像サイズチェックのみ/2:置き換え画像のアスペクト比を置き換え前の画像に合わせる</param>
    /// <param name="ChkFlag">画像を判別するチェックフラグ　1:指定番の画像/2:図形ID・名前がパラメータに渡した文字列と一致する画像/3:代替テキストがパラメータに渡した文字列と一致する画像/4:指定番の画像/-99:置き換え対象IDの参照数の確認</param>
    /// <param name="SerialNo">指定番の画像の置き換え</param>
    /// <returns>(0:失敗/1:成功)</returns>
    public static int SubstitutionOfImage(string ImageName, string FilePath, int Type = 1, int ChkFlag = 1, Int32 SerialNo = -1)
    {
      // Resets the per-call state: the replaced flag, the counter used for SerialNo matching and
      // the counted ID, so a previous call cannot make this one skip or miscount. With the default
      // SerialNo of -1, modes 1 and 4 match no image, because the counter is already 1 or more
      // when it is compared.
      m_SubstitutionOfImageflg = false;
      m_SubstitutionOfImageCnt = 0;
      m_SubstitutionOfImageID = "";

      // Delegates to the shared driver, which _SubstitutionOfImage_Image also calls in mode -99
      // for its reference count.
      return _SubstitutionOfImage(ImageName, FilePath, Type, ChkFlag, SerialNo);
    }
    #endregion
    private void Init()
    {
      // Clears the shared document fields and the replaced flag; the image counter and counted ID
      // are reset only by SubstitutionOfImage and _SubstitutionOfImage_Image.
      m_Document = null;
      m_MainDocumentPart = null;
      m_Body = null;
      m_curtTableNO = 0;
      m_SubstitutionOfImageflg = false;
    }

    /// <summary>
    /// 行のコピー
    /// </summary>
    /// <param name="rowIndex">対象指定行</param>
    /// <returns>成功:コピー行オブジェクト / 失敗:null</returns>
    private static DocumentFormat.OpenXml.Wordprocessing.TableRow CopyRow(uint rowIndex)
    {
      // Returns a deep copy of 1-based row rowIndex of the selected table, or null when nothing is
      // open, no table is selected or the row does not exist.
      DocumentFormat.OpenXml.Wordprocessing.TableRow newRow = null;

      if (m_Document == null || m_Body == null || m_curtTableNO == 0)
        return newRow;

      // rowIndex is unsigned, so this test rejects only 0.
      if (rowIndex <= 0)
        return newRow;

      if (m_Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Table>().Count() < m_curtTableNO)
        return newRow;

      DocumentFormat.OpenXml.Wordprocessing.Table table = m_Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Table>().ElementAt((int)m_curtTableNO - 1);
      if (table == null)
        return newRow;

      // Example: with 4 rows, rowIndex 4 passes and clones the last row, while rowIndex 5 returns
      // null.
      if ((uint)table.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRow>().Count() < rowIndex)
        return newRow;

      DocumentFormat.OpenXml.Wordprocessing.TableRow curtRow = table.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRow>().ElementAt((int)rowIndex - 1);

      if (curtRow != null)
      {
        // CloneNode(true) copies the whole subtree, including cells, paragraphs and field codes,
        // so the new row starts with the source row's formulas, which UpdateAllCelFormulaText then
        // renumbers.
        newRow = (DocumentFormat.OpenXml.Wordprocessing.TableRow)curtRow.CloneNode(true);
      }

      return newRow;
    }

    /// <summary>
    /// 行の挿入処理
    /// </summary>
    /// <param name="rowIndex">挿入行数</param>
    /// <param name="insertRow">挿入行</param>
    /// <returns>(成功:挿入行オブジェクト / 失敗:null)</returns>
    private static DocumentFormat.OpenXml.Wordprocessing.TableRow InsertRowMain(uint rowIndex, DocumentFormat.OpenXml.Wordprocessing.TableRow insertRow)
    {
      // Places insertRow so that it becomes row rowIndex. Values from 1 to the row count insert
      // before the row now at that position, and count + 1 appends after the last row. Any other
      // value, or an empty table, returns null.
      DocumentFormat.OpenXml.Wordprocessing.TableRow newRow = null;

      if (m_Document == null || m_Body == null || insertRow == null)
        return newRow;

      // No selection check is made here; in InsertRow this runs only after CopyRow succeeded, and
      // CopyRow requires m_curtTableNO to be non-zero.
      DocumentFormat.OpenXml.Wordprocessing.Table table = m_Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Table>().ElementAt((int)m_curtTableNO - 1);
      if (table == null)
        return newRow;

      int listCount = table.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRow>().Count();
      if (listCount > 0)
      {
        // Example: with 5 rows, rowIndex 3 inserts before the current third row, so old rows 3 to
        // 5 become 4 to 6; rowIndex 6 takes the else branch and appends after row 5.
        if ((rowIndex > 0) && (rowIndex <= listCount))
        {
          DocumentFormat.OpenXml.Wordprocessing.TableRow curtRow = table.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRow>().ElementAt((int)rowIndex - 1);
          if (curtRow != null)
          {
            // InsertBeforeSelf returns the inserted element, and a non-null result is what
            // InsertRow treats as success.
            newRow = curtRow.InsertBeforeSelf(insertRow);
          }
        }
        else if (rowIndex == (listCount + 1))
        {
          DocumentFormat.OpenXml.Wordprocessing.TableRow curtRow = table.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRow>().ElementAt(listCount - 1);
          if (curtRow != null)
          {
            newRow = curtRow.InsertAfterSelf(insertRow);
          }
        }
      }

      return newRow;
    }
    /// <summary>
    /// 行の挿入処理に伴い全てのセルの数式更新を行う処理
    /// </summary>
    /// <param name="rowIndex">挿入行数</param>
    /// <param name="srcRowIndex">コピー元の行番号</param>
    /// <remarks>挿入した行の行番号に変わる文字列も対象とする為rowIndexだけで判別が不可能です</remarks>
    private static void UpdateAllCelFormulaText(uint rowIndex, uint srcRowIndex)
    {
      // Rewrites the field code text of every run in the selected table after an insertion,
      // passing each row's 1-based position so UpdateCelFormulaText can tell the inserted row, at
      // position rowIndex, from the others.
      if (m_Document == null || m_Body == null || m_curtTableNO == 0)
        return;

      DocumentFormat.OpenXml.Wordprocessing.Table table = m_Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Table>().ElementAt((int)m_curtTableNO - 1);
      if (table == null)
        return;

      uint indexNo = 0;
      // indexNo counts rows after the insertion: when rowIndex was 3, the former row 3 is now seen
      // as row 4.
      foreach (DocumentFormat.OpenXml.Wordprocessing.TableRow item in table.Elements<DocumentFormat.OpenXml.Wordprocessing.TableRow>())
      {
        indexNo++;
        foreach (DocumentFormat.OpenXml.Wordprocessing.TableCell item2 in item.Elements<DocumentFormat.OpenXml.Wordprocessing.TableCell>())
        {
          foreach (DocumentFormat.OpenXml.Wordprocessing.Paragraph item3 in item2.Elements<DocumentFormat.OpenXml.Wordprocessing.Paragraph>())
          {
            foreach (DocumentFormat.OpenXml.Wordprocessing.Run item4 in item3.Elements<DocumentFormat.OpenXml.Wordprocessing.Run>())
            {
              // Only the first FieldCode child of each run is read, and only paragraphs directly
              // in cells are visited, so field codes in nested tables are not updated.
              DocumentFormat.OpenXml.Wordprocessing.FieldCode fieldCode = item4.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.FieldCode>();
              if (fieldCode != null && fieldCode.Text.Length > 0)
              {
                string formulaText = UpdateCelFormulaText(indexNo, rowIndex, srcRowIndex, fieldCode.Text);
                // An empty result leaves the field code as it was.
                if (formulaText.Length > 0)
                  fieldCode.Text = formulaText;
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// 行全体の数式の変更用の文字列の作成
    /// </summary>
    /// <param name="curRowIndex">変更の対象行</param>
    /// <param name="rowIndex">挿入行の行番号</param>
    /// <param name="srcRowIndex">コピー元の行番号</param>
    /// <param name="form">変更元の行の数式</param>
    /// <returns>変更用の文字列</returns>
    private static string UpdateCelFormulaText(uint curRowIndex, uint rowIndex, uint srcRowIndex, string form)
    {
      // Rebuilds one field code from the pieces ExtractionOfRow returns: text pieces are copied as
      // they are, and each number that followed letters is treated as a row reference and
      // renumbered.
      string ret = "";
      Int32 i;
      List<stFormulaString> formulaList = ExtractionOfRow(form);
      for (i = 0; i < formulaList.Count; i++)
      {
        switch (formulaList[i].type)
        {
          case 0:     // 数式部分
            ret += formulaList[i].value;
            break;
          case 1:     // 行番号・列番号の文字列
            Int64 val = Int64.Parse(formulaList[i].value);
            // In the inserted row, references keep their distance from the row. With srcRowIndex 2
            // and rowIndex 3, A2 equals the source and becomes A3, and B1 gets adjustment 3 - 2 =
            // 1 and becomes B2.
            if ((curRowIndex == rowIndex) && (srcRowIndex > 0))
            {
              if (val == srcRowIndex)
              {
                val = rowIndex;
              }
              else
              {
                Int64 adjustment = (Int64)rowIndex - srcRowIndex;
                // When the source lay at or below the insert point, a reference above the new row
                // moves one step further. With rowIndex 2 and srcRowIndex 4, A3 becomes 3 - 2 = 1,
                // but A1 becomes 1 - 3 = -2, which is then written as #REF!.
                if ((val < rowIndex) && (srcRowIndex >= rowIndex))
                {
                  adjustment--;
                }
                val += adjustment;
              }
            }
            else
            {
              // In every other row, references at or after the insert point move by one, down when
              // a source row was given and up when srcRowIndex is 0. With srcRowIndex above 0,
              // SUM(A1:A5) in row 7 becomes SUM(A1:A6) after inserting at row 3.
              Int64 adjustment = (srcRowIndex > 0 ? 1 : -1);
              if (val >= rowIndex)
              {
                val += adjustment;
              }
            }

            // A row number of 0 or less cannot be referenced: the trailing uppercase column
            // letters already added to ret are removed and #REF! is appended. For example, ret
            // "=B" with val -2 becomes "=#REF!". A lowercase letter stops the scan and is kept.
            if (val <= 0)
            {
              Int32 vacancy;
              for (vacancy = ret.Length - 1; 0 <= vacancy; vacancy--)
              {
                if ((ret[vacancy] < 'A') ||
                    (('Z' < ret[vacancy])) ||
                    (('a' <= ret[vacancy]) && (ret[vacancy] <= 'z')) )
                {
                  break;
                }
              }
              if (vacancy >= 0)
                ret = ret.Remove(vacancy + 1);
              else
                ret = ""; // すべて削除した状態
              ret += "#REF!";
            }
            else
              ret += val.ToString();
            break;
        }
      }


      return ret;
    }
    /// <summary>
    /// 数式の変更用の文字列を数式部分と行・列番号に分離するための構造体
    /// </summary>
    private struct stFormulaString
    {
      /// <summary>
      /// Text of the piece: formula text for Type 0, or the digits of one row number for Type 1,
      /// which UpdateCelFormulaText parses with Int64.Parse.
      /// </summary>
      public string Value;    // 変更用の文字列
      public int Type;      // 0:数式部分 / 1:行・列番号
      public stFormulaString(string value, int type)
      { Value = value; Type = type; }
      /// <summary>
      /// Lowercase property wrappers over the two fields; UpdateCelFormulaText reads the pieces
      /// through these.
      /// </summary>
      public string value { get { return Value; } set { Value = value; } }
      public int type { get { return Type; } set { Type = value; } }
    };
    /// <summary>
    /// 列の文字や"で括られた文字列を除いた行番号を抜き出し数式部分と分離する
    /// </summary>
    /// <param name="text">入力文字列</param>
    /// <returns>数式部分と行・列番号の文字列の分割情報</returns>
    private static List<stFormulaString> ExtractionOfRow(string text)
    {
      // Splits a field code into Type 0 text and Type 1 digit runs. A digit run counts as a row
      // number only when it directly follows an ASCII letter and is not itself followed by a
      // letter. Quoted text is copied whole. Example: =A1*2 gives text '=A', number '1' and text
      // '*2', so the constant 2 stays text.
      List<stFormulaString> retList = new List<stFormulaString>();
      string inString = text;
      // True when the last non-digit character was an ASCII letter, so following digits form a row
      // number; it stays true through those digits.
      bool isLetter = false;
      // True while a row number is being collected; if a letter follows, the digits are folded
      // back into the text.
      bool isNextNumber = false;
      // True inside a double-quoted string, where every character is copied as text until the
      // closing quote.
      bool isQuotation = false;
      string outName = "";
      string outNumb = "";

      for (int i = 0; i < inString.Length; i++)
      {
        if (isQuotation)
        {
          outName += inString[i].ToString();
          if (inString[i] == '\"')
            isQuotation = false;
        }
        else if (Char.IsNumber(inString, i))
        {
          // Digits after a letter start or extend a row number, and the text gathered so far is
          // flushed first, so A12 yields text 'A', an empty text piece and number '12'.
          if (isLetter)
          {
            stFormulaString items = new stFormulaString(outName, 0);
            retList.Add(items);
            outName = "";

            outNumb += inString[i].ToString();
            isNextNumber = true;
          }
          else
          {
            // Digits not preceded by a letter, such as the 2 in *2, are kept as text.
            isNextNumber = false;
            outName += inString[i].ToString();
          }
        }
        else if (inString[i] == '\"')
        {
          // An opening quote ends any pending row number; the closing quote is handled by the
          // isQuotation branch above.
          if (outNumb.Length > 0)
          {
            stFormulaString items = new stFormulaString(outNumb, 1);
            retList.Add(items);
            outNumb = "";
          }
          isQuotation = isQuotation ? false : true;
          outName += inString[i].ToString();
          isLetter = false;
          isNextNumber = false;
        }
        else if (
                  (('A' <= inString[i]) && (inString[i] <= 'Z')) ||
                  (('a' <= inString[i]) && (inString[i] <= 'z'))
                )
        {
          if (isLetter)
          {
            // A letter right after a row number means the digits belonged to a name, so they
            // return to the text: A1B2 yields text 'A', text '1B' and number '2'.
            if (isNextNumber)
            {
              outName += outNumb;
              outNumb = "";
              isNextNumber = false;
            }
          }
          outName += inString[i].ToString();
          isLetter = true;
        }
        else
        {
          // Any other character, such as an operator, colon, parenthesis or '$', closes a pending
          // row number and is kept as text. isLetter is cleared, so the next digits are constants;
          // in $A$1 the 1 follows '$' and stays text.
          if (outNumb.Length > 0)
          {
            stFormulaString items = new stFormulaString(outNumb, 1);
            retList.Add(items);
            outNumb = "";
          }
          outName += inString[i].ToString();
          isLetter = false;
        }
      }
      // Flushes the tail; when the text ends in a row number, outName is already empty, so the
      // pieces stay in order.
      if (outName.Length > 0)
      {
        stFormulaString items = new stFormulaString(outName, 0);
        retList.Add(items);
      }
      if (outNumb.Length > 0)
      {
        stFormulaString items = new stFormulaString(outNumb, 1);
        retList.Add(items);
      }

      return retList;
    }

    /// <summary>
    /// 画像ファイルの拡張子から画像の種類を取得する
    /// </summary>
    /// <param name="sImagePath">画像ファイルのパス</param>
    /// <returns>画像の種類(不明な拡張子はBmp)</returns>
    private static DocumentFormat.OpenXml.Packaging.ImagePartType _GetImageType(string sImagePath)
    {
      // Maps the file extension, compared in upper case, to an image part type; a missing or
      // unknown extension gives Bmp. The enum name is also used by _SubstitutionOfImage_Image to
      // build the new part's file name and content type.
      DocumentFormat.OpenXml.Packaging.ImagePartType ret = DocumentFormat.OpenXml.Packaging.ImagePartType.Bmp;
      switch (System.IO.Path.GetExtension(sImagePath).ToUpper())
      {
        case ".BMP":
        case ".DIB":
        case ".RLE":
        case ".BMZ":
          ret = DocumentFormat.OpenXml.Packaging.ImagePartType.Bmp;
          break;
        case ".GIF":
          ret = DocumentFormat.OpenXml.Packaging.ImagePartType.Gif;
          break;
        case ".PNG":
          ret = DocumentFormat.OpenXml.Packaging.ImagePartType.Png;
          break;
        case ".TIFF":
        case ".TIF":
          ret = DocumentFormat.OpenXml.Packaging.ImagePartType.Tiff;
          break;
        case ".ICO":
          ret = DocumentFormat.OpenXml.Packaging.ImagePartType.Icon;
          break;
        case ".PCX":
          ret = DocumentFormat.OpenXml.Packaging.ImagePartType.Pcx;
          break;
        case ".JPEG":
        case ".JPG":
        case ".JFIF":
        case ".JPE":
          ret = DocumentFormat.OpenXml.Packaging.ImagePartType.Jpeg;
          break;
        case ".EMF":
          ret = DocumentFormat.OpenXml.Packaging.ImagePartType.Emf;
          break;
        case ".WMF":
          ret = DocumentFormat.OpenXml.Packaging.ImagePartType.Wmf;
          break;
        default:
          ret = DocumentFormat.OpenXml.Packaging.ImagePartType.Bmp;
          break;
      }
      return ret;
    }

    /// <summary>
    /// 画像の置き換え前後のサイズの計算に使用する関数 (Img：画像を元に計算 / 渡されたパラメータから計算)
    /// </summary>
    /// <param name="FilePath">置き換え画像ファイルのパス</param>
    /// <param name="Type">0:そのまま置換/1:画像サイズチェックのみ/2:置き換え画像のアスペクト比を置き換え前の画像に合わせる</param>
    /// <param name="ChkFlag">画像を判別するチェックフラグ　1:指定番の画像/2:図形ID・名前がパラメータに渡した文字列と一致する画像/3:代替テキストがパラメータに渡した文字列と一致する画像/4:指定番の画像/-99:置き換え対象IDの参照数の確認</param>
    /// <param name="ID">置き換え対象の画像ID(置き換え後は新しい画像ID)</param>
    /// <param name="offsetX">Left</param>
    /// <param name="offsetY">Top</param>
    /// <param name="width">幅</param>
    /// <param name="height">高さ</param>
    /// <returns>診断結果(0:置き換えなし / 1:置き換えあり)</returns>
    private static int _SubstitutionOfImage_Image(string FilePath, int Type, int ChkFlag, ref string ID, ref double offsetX, ref double offsetY, ref double width, ref double height)
    {
      // Adds FilePath as a new image part when ID names an image part of the main document, then
      // returns 1 and passes the new relationship ID back through ID. It returns 0 when ID matches
      // no part or no reference to the part is counted. For Type 2 it also shrinks width or height
      // to the new image's aspect ratio and centres it.
      int ret = 0;

      // Every walker starts with these two guards: once an image has been replaced, modes 1 to 4
      // answer 1 immediately, and in mode -99 two counted references are already enough.
      if (1 <= ChkFlag && ChkFlag <= 4 && m_SubstitutionOfImageflg == true) return 1;   // 既に置き換えているのでスルーへ
      if (ChkFlag == -99 && m_SubstitutionOfImageCnt >= 2) return 1;   // 画像が2個以上置き換えされてて置き換え対象IDが未定なのでスルーへ

      // 画像リストを取得して置き換え
      List<DocumentFormat.OpenXml.Packaging.ImagePart> imagePart = new List<DocumentFormat.OpenXml.Packaging.ImagePart>();
      // Lists the main part's image parts; each is matched by comparing its relationship ID from
      // the main part with ID.
      m_MainDocumentPart.GetPartsOfType<DocumentFormat.OpenXml.Packaging.ImagePart>(imagePart);
      foreach (DocumentFormat.OpenXml.Packaging.ImagePart item in imagePart)
      {
        // Only the first matching part is handled, because every path out of this block ends with
        // break.
        if (ID.CompareTo(m_MainDocumentPart.GetIdOfPart(item)) == 0)
        {
          long pxWidth = 0;
          long pxHeight = 0;

          using (System.IO.FileStream fs = new System.IO.FileStream(FilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
          {
            using (System.Drawing.Image img = System.Drawing.Image.FromStream(fs, false, false))
            {
              // Converts pixels to EMU using the file's resolution, with the per-pixel factor
              // truncated to an integer: 200 px at 96 dpi gives 200 × 9525 = 1,905,000, and at 350
              // dpi the factor 2612.57 becomes 2612. An unreadable file throws here, before the
              // package is changed.
              pxWidth = img.Width * (Int64)(914400.0d / img.HorizontalResolution);
              pxHeight = img.Height * (Int64)(914400.0d / img.VerticalResolution);
            }
            fs.Dispose();
          }
          if (Type == 2)
          {
            // Type 2 fits the new image inside the old box: for a 1000 × 1000 box and a 2000 ×
            // 1000 image, 2 > 1, so height becomes 1000 × 1000 / 2000 = 500 and offsetY moves down
            // by the truncated (1000 - 500) / 2 = 250. Types 0 and 1 leave the box unchanged.
            if (((double)pxWidth / pxHeight) > (width / height))
            {
              double offsetinit = height;
              height = (width * pxHeight) / pxWidth;

              offsetY += System.Math.Truncate((offsetinit - height) / 2.0d);
            }
            else
            {
              double offsetinit = width;
              // The other case narrows the width instead: a 1000 × 1000 box with a 1000 × 2000
              // image gets width 500 and offsetX + 250.
              width = (height * pxWidth) / pxHeight;

              offsetX += System.Math.Truncate((offsetinit - width) / 2.0d);
            }
          }

          // Counts the body references to the old ID by running the whole walk again in mode -99.
          // The walkers stop at 2, which is enough to know whether the part is shared, and this
          // nested walk does not save the document.
          m_SubstitutionOfImageID = ID;
          m_SubstitutionOfImageCnt = 0;
          _SubstitutionOfImage("", "", 1, -99, 1);
          // No counted reference means the part found here is not referenced from the walked body
          // content, so nothing is added and 0 is returned.
          if (m_SubstitutionOfImageCnt == 0)
            break;

          // 置き換え先のファイルを追加 
          string srcFilePath = "image" + string.Format("{0}.{1}", DateTime.Now.Ticks, _GetImageType(FilePath).ToString());
          Uri uri = new Uri("/word/media/" + srcFilePath, UriKind.Relative);
          if (uri == null)
            break;
          string imageType = _GetImageType(FilePath).ToString().ToLower();
          // The content type is image/ plus the lowercased type name, with an x- prefix for emf,
          // wmf, icon and pcx, giving for example image/png or image/x-emf.
          string contentType = "image/" + ((imageType == "emf" || imageType == "wmf" || imageType == "icon" || imageType == "pcx") ? "x-" : "") + imageType;
          System.IO.Packaging.PackagePart package = m_Document.Package.CreatePart(uri, contentType);
          if (package == null)
            break;
          // The part is created on the underlying System.IO.Packaging package and filled with the
          // file's raw bytes, so the image is stored unchanged.
          byte[] buf = System.IO.File.ReadAllBytes(FilePath);
          package.GetStream().Write(buf, 0, buf.Length);

          // 置き換え先のファイルのパスとリレーションを作成 
          System.IO.Packaging.PackageRelationship newRid = m_MainDocumentPart.OpenXmlPackage.Package.GetPart(new Uri("/word/document.xml", UriKind.Relative)).CreateRelationship(new Uri("media/" + srcFilePath, UriKind.Relative), System.IO.Packaging.TargetMode.Internal, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image");

          // The relationship runs from the part at /word/document.xml to media/<name> with the
          // image relationship type; its generated ID replaces the old one in ID, and the caller
          // writes it into the blip or imagedata.
          ID = newRid.Id;
          ret = 1;
          // Marks the call as done, so every walker returns at once in modes 1 to 4 from here on.
          m_SubstitutionOfImageflg = true;
          // The old part is deleted only when exactly one reference used it, the one now being
          // replaced; with two counted references it stays for the other user.
          if (m_SubstitutionOfImageCnt == 1)
          {
            // 置き換え前のファイルを削除 
            m_MainDocumentPart.DeletePart(item);
          }
          break;
        }
      }

      return ret;
    }

    /// <summary>
    /// 画像の置き換え後のサイズを矩形情報に記録する
    /// </summary>
    /// <param name="x">Left</param>
    /// <param name="y">Top</param>
    /// <param name="width">幅</param>
    /// <param name="height">高さ</param>
    /// <param name="rect">0:scx/1:scy/2:ecx/3:ecy</param>
    /// <param name="flag">矩形情報を初期化する場合はtrueを渡す</param>
    private static void _SubstitutionOfImage_SetRect(double x, double y, double width, double height, ref double[] rect, bool flag = false)
    {
      // Keeps rect as the union bounding box of the child boxes, stored as left, top, right,
      // bottom. flag true starts it from the first box, and later calls only widen it. Example:
      // (0, 0, 100, 50) then (80, 20, 40, 40) gives right = max(100, 120) = 120 and bottom =
      // max(50, 60) = 60.
      if (flag)
      {
        rect[0] = x;
        rect[1] = y;
        rect[2] = x + width;
        rect[3] = y + height;
        return;
      }
      if (rect[0] > x)
        rect[0] = x;
      if (rect[1] > y)
        rect[1] = y;
      if (rect[2] < (x + width))
        rect[2] = x + width;
      if (rect[3] < (y + height))
        rect[3] = y + height;
    }

    /// <summary>
    /// 画像の置き換え処理(VML図形(v)専用)
    /// </summary>
    /// <param name="ImageName">置き換え画像の指定用の文字列  ※ChkFlagで使用方法が変わります</param>
    /// <param name="FilePath">置き換え画像ファイルのパス</param>
    /// <param name="Type">0:そのまま置換/1:画像サイズチェックのみ/2:置き換え画像のアスペクト比を置き換え前の画像に合わせる</param>
    /// <param name="ChkFlag">画像を判別するチェックフラグ　1:指定番の画像/2:図形ID・名前がパラメータに渡した文字列と一致する画像/3:代替テキストがパラメータに渡した文字列と一致する画像/4:指定番の画像/-99:置き換え対象IDの参照数の確認</param>
    /// <param name="SerialNo">指定番の画像の置き換え</param>
    /// <param name="shape">参照元の図形</param>
    /// <returns>診断結果(0:置き換えなし / 1:置き換えあり)</returns>
    private static int _SubstitutionOfImage_vShape(string ImageName, string FilePath, int Type, int ChkFlag, int SerialNo, DocumentFormat.OpenXml.Vml.Shape shape)
    {
      // Handles a VML shape whose first imagedata child carries the relationship ID. It decides
      // from ChkFlag whether the shape is the target, reads its style box into EMU and asks
      // _SubstitutionOfImage_Image to add the new image. It then repoints the imagedata, and for
      // Type 2 rewrites the style with the fitted box.
      int ret = 0;
      if (1 <= ChkFlag && ChkFlag <= 4 && m_SubstitutionOfImageflg == true) return 1;   // 既に置き換えているのでスルーへ
      if (ChkFlag == -99 && m_SubstitutionOfImageCnt >= 2) return 1;   // 画像が2個以上置き換えされてて置き換え対象IDが未定なのでスルーへ
      if (shape == null)
        return ret;

      string ChkIDstr = "";
      // A shape without imagedata is not treated as an image and returns 0 in every mode.
      DocumentFormat.OpenXml.Vml.ImageData imgData = shape.GetFirstChild<DocumentFormat.OpenXml.Vml.ImageData>();
      if (imgData == null)
        return ret;

      switch (ChkFlag)
      {
        case -99:
          // Mode -99 only counts shapes that reference the old ID and returns 1 for them; no
          // replacement happens in this mode.
          if (m_SubstitutionOfImageID == (string)imgData.RelationshipId)
          {
            m_SubstitutionOfImageCnt++;
            return 1;
          }
          break;
        case 2:
          if ((shape.Id != null) &&
              (ImageName.CompareTo((string)shape.Id) == 0))
          {
            ChkIDstr = (string)imgData.RelationshipId;
          }
          break;
        case 3:
          if ((shape.Alternate != null) &&
              (ImageName.CompareTo((string)shape.Alternate) == 0))
          {
            ChkIDstr = (string)imgData.RelationshipId;
          }
          break;
        case 1:
        case 4:
          // Modes 1 and 4 count every imagedata shape met, and DrawingML pictures share the same
          // counter, so SerialNo 2 selects the second image in walk order across both kinds.
          m_SubstitutionOfImageCnt++;
          if (SerialNo == m_SubstitutionOfImageCnt)
          {
            ChkIDstr = (string)imgData.RelationshipId;
          }
          break;
      }

      if (ChkIDstr.Length > 0)
      {
        // Holds the box in EMU in left, top, width, height order; entries missing from the style
        // stay 0.
        double[] offset = new double[4];  // 0:left / 1:Top / 2:width / 3:height
        string[] styleandvalue = { "left:", "top:", "width:", "height:" };
        // Type 1 skips parsing, so the box stays zero; Types 0 and 2 read left, top, width and
        // height from the style.
        if ((Type != 1) && (shape.Style != null))
        {
          foreach (string style in ((string)shape.Style).Split(new char[] { ';' }))
          {
            for (Int32 i = 0; i < 4; i++)
            {
              // Only entries starting exactly with these names are read: margin-left:10pt does not
              // start with left: and is ignored. A value without cm, mm, in, pt or px is taken as
              // EMU, and width:72pt gives 72 × 12700 = 914400 EMU.
              if (!style.StartsWith(styleandvalue[i], StringComparison.CurrentCultureIgnoreCase))
                continue;

              eLenUnits unit = eLenUnits.emu;
              string strvalue = style.Substring(styleandvalue[i].Length);
              if (strvalue.EndsWith("cm", StringComparison.CurrentCultureIgnoreCase))
              {
                unit = eLenUnits.cm;
                strvalue = strvalue.Substring(0, strvalue.Length - 2);
              }
              else if (strvalue.EndsWith("mm", StringComparison.CurrentCultureIgnoreCase))
              {
                unit = eLenUnits.mm;
                strvalue = strvalue.Substring(0, strvalue.Length - 2);
              }
              else if (strvalue.EndsWith("in", StringComparison.CurrentCultureIgnoreCase))
              {
                unit = eLenUnits.inch;
                strvalue = strvalue.Substring(0, strvalue.Length - 2);
              }
              else if (strvalue.EndsWith("pt", StringComparison.CurrentCultureIgnoreCase))
              {
                unit = eLenUnits.pt;
                strvalue = strvalue.Substring(0, strvalue.Length - 2);
              }
              else if (strvalue.EndsWith("px", StringComparison.CurrentCultureIgnoreCase))
              {
                unit = eLenUnits.px;
                strvalue = strvalue.Substring(0, strvalue.Length - 2);
              }
              // Parsed with the invariant culture, so a dot is the decimal separator; an
              // unparsable value throws, and the catch in _SubstitutionOfImage turns the whole
              // call into 0.
              double val = double.Parse(strvalue, System.Globalization.CultureInfo.InvariantCulture);
              double emu = 0;
              if (_UnitConversionOfLength(unit, val, eLenUnits.emu, ref emu) != 1)
              {
                break;
              }
              offset[i] = emu;
              break;
            }
          }
        }

        if (_SubstitutionOfImage_Image(FilePath, Type, ChkFlag, ref ChkIDstr, ref offset[0], ref offset[1], ref offset[2], ref offset[3]) == 1)
        {
          // Points the shape at the new relationship ID returned through ChkIDstr.
          imgData.RelationshipId.Value = ChkIDstr;
          ret = 1;

          // Type 2 rebuilds the style: each left, top, width or height entry is rewritten from
          // offset[] in the unit it was written in, and all other entries are kept as they were.
          if (Type == 2)
          {
            string[] styles = ((string)shape.Style).Split(new char[] { ';' });
            string stylestr = "";
            Int32 i;
            bool flag = false;
            foreach (string style in styles)
            {
              string addstring = style;
              for (i = 0; i < 4; i++)
              {
                if (!style.StartsWith(styleandvalue[i], StringComparison.CurrentCultureIgnoreCase))
                  continue;

                double src = 0;
                double dst = 0;
                addstring = "";
                switch (i)
                {
                  case 0:
                    src = offset[0];
                    // Records that left or top was present; when neither was, the fitted position
                    // is appended after the loop.
                    flag = true;
                    break;
                  case 1:
                    src = offset[1];
                    flag = true;
                    break;
                  case 2:
                    src = offset[2];
                    break;
                  case 3:
                    src = offset[3];
                    break;
                }
                // The unit is taken again from the old entry, so the new value keeps that unit;
                // for example, a width written in pt is rewritten as the fitted EMU divided by
                // 12700, followed by pt.
                string strvalue = style.Substring(styleandvalue[i].Length);
                if (strvalue.EndsWith("cm", StringComparison.CurrentCultureIgnoreCase))
                {
                  if (_UnitConversionOfLength(eLenUnits.emu, src, eLenUnits.cm, ref dst) != 1)
                  {
                    break;
                  }
                  addstring = styleandvalue[i] + dst.ToString(System.Globalization.CultureInfo.InvariantCulture) + "cm";
                }
                else if (strvalue.EndsWith("mm", StringComparison.CurrentCultureIgnoreCase))
                {
                  if (_UnitConversionOfLength(eLenUnits.emu, src, eLenUnits.mm, ref dst) != 1)
                  {
                    break;
                  }
                  addstring = styleandvalue[i] + dst.ToString(System.Globalization.CultureInfo.InvariantCulture) + "mm";
                }
                else if (strvalue.EndsWith("in", StringComparison.CurrentCultureIgnoreCase))
                {
                  if (_UnitConversionOfLength(eLenUnits.emu, src, eLenUnits.inch, ref dst) != 1)
                  {
                    break;
                  }
                  addstring = styleandvalue[i] + dst.ToString(System.Globalization.CultureInfo.InvariantCulture) + "in";
                }
                else if (strvalue.EndsWith("pt", StringComparison.CurrentCultureIgnoreCase))
                {
                  if (_UnitConversionOfLength(eLenUnits.emu, src, eLenUnits.pt, ref dst) != 1)
                  {
                    break;
                  }
                  addstring = styleandvalue[i] + dst.ToString(System.Globalization.CultureInfo.InvariantCulture) + "pt";
                }
                else if (strvalue.EndsWith("px", StringComparison.CurrentCultureIgnoreCase))
                {
                  if (_UnitConversionOfLength(eLenUnits.emu, src, eLenUnits.px, ref dst) != 1)
                  {
                    break;
                  }
                  addstring = styleandvalue[i] + dst.ToString(System.Globalization.CultureInfo.InvariantCulture) + "px";
                }
                else
                {
                  if (_UnitConversionOfLength(eLenUnits.emu, src, eLenUnits.emu, ref dst) != 1)
                  {
                    break;
                  }
                  // An entry without a recognised unit is written back as a plain EMU number.
                  addstring = styleandvalue[i] + dst.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                break;
              }
              stylestr += addstring + ";";
            }
            // When the style had no left or top, both are appended in pixels at 96 dpi and written
            // without a unit: an offset of 9525 EMU becomes left:1;.
            if (flag == false)
            {
              string offsetstr = "";
              double dst_offset = 0.0d;
              if (_UnitConversionOfLength(eLenUnits.emu, offset[0], eLenUnits.px, ref dst_offset) == 1)
              {
                offsetstr = styleandvalue[0] + dst_offset.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";";
                if (_UnitConversionOfLength(eLenUnits.emu, offset[1], eLenUnits.px, ref dst_offset) == 1)
                {
                  offsetstr += styleandvalue[1] + dst_offset.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";";
                }
              }
              stylestr += offsetstr + ";";
            }
            shape.Style = stylestr;
          }
        }
      }

      return ret;
    }

    /// <summary>
    /// 画像の置き換え処理(グループ図形(v)専用)
    /// </summary>
    /// <param name="ImageName">置き換え画像の指定用の文字列  ※ChkFlagで使用方法が変わります</param>
    /// <param name="FilePath">置き換え画像ファイルのパス</param>
    /// <param name="Type">0:そのまま置換/1:画像サイズチェックのみ/2:置き換え画像のアスペクト比を置き換え前の画像に合わせる</param>
    /// <param name="ChkFlag">画像を判別するチェックフラグ　1:指定番の画像/2:図形ID・名前がパラメータに渡した文字列と一致する画像/3:代替テキストがパラメータに渡した文字列と一致する画像/4:指定番の画像/-99:置き換え対象IDの参照数の確認</param>
    /// <param name="SerialNo">指定番の画像の置き換え</param>
    /// <param name="group">参照元のグループ図形</param>
    /// <returns>診断結果(0:置き換えなし / 1:置き換えあり)</returns>
    private static int _SubstitutionOfImage_vGroup(string ImageName, string FilePath, int Type, int ChkFlag, int SerialNo, DocumentFormat.OpenXml.Vml.Group group)
    {
      // Recurses through a VML group's shapes and nested groups in order. Outside mode -99 it
      // stops at the first child that reports 1, while mode -99 visits every child so each
      // reference is counted; the result is that of the last child visited.
      int ret = 0;
      if (1 <= ChkFlag && ChkFlag <= 4 && m_SubstitutionOfImageflg == true) return 1;   // 既に置き換えているのでスルーへ
      if (ChkFlag == -99 && m_SubstitutionOfImageCnt >= 2) return 1;   // 画像が2個以上置き換えされてて置き換え対象IDが未定なのでスルーへ
      if (group == null)
        return ret;

      foreach (object childObj in group.Elements())
      {
        if (childObj is DocumentFormat.OpenXml.Vml.Shape)
        {
          ret = _SubstitutionOfImage_vShape(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Vml.Shape)childObj);
        }
        else if (childObj is DocumentFormat.OpenXml.Vml.Group)
        {
          ret = _SubstitutionOfImage_vGroup(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Vml.Group)childObj);
        }
        if (ChkFlag != -99 && ret == 1)
          break;
      }
      return ret;
    }

    /// <summary>
    /// 画像の置き換え処理("w:pict"専用)
    /// </summary>
    /// <param name="ImageName">置き換え画像の指定用の文字列  ※ChkFlagで使用方法が変わります</param>
    /// <param name="FilePath">置き換え画像ファイルのパス</param>
    /// <param name="Type">0:そのまま置換/1:画像サイズチェックのみ/2:置き換え画像のアスペクト比を置き換え前の画像に合わせる</param>
    /// <param name="ChkFlag">画像を判別するチェックフラグ　1:指定番の画像/2:図形ID・名前がパラメータに渡した文字列と一致する画像/3:代替テキストがパラメータに渡した文字列と一致する画像/4:指定番の画像/-99:置き換え対象IDの参照数の確認</param>
    /// <param name="SerialNo">指定番の画像の置き換え</param>
    /// <param name="pict">参照元のオブジェクト</param>
    /// <returns>診断結果(0:置き換えなし / 1:置き換えあり)</returns>
    private static int _SubstitutionOfImage_wPicture(string ImageName, string FilePath, int Type, int ChkFlag, int SerialNo, DocumentFormat.OpenXml.Wordprocessing.Picture pict)
    {
      // Same traversal as _SubstitutionOfImage_vGroup, applied to the VML content of a w:pict
      // element, whose direct children may be shapes or groups; other children are skipped.
      int ret = 0;
      if (1 <= ChkFlag && ChkFlag <= 4 && m_SubstitutionOfImageflg == true) return 1;   // 既に置き換えているのでスルーへ
      if (ChkFlag == -99 && m_SubstitutionOfImageCnt >= 2) return 1;   // 画像が2個以上置き換えされてて置き換え対象IDが未定なのでスルーへ
      if (pict == null)
        return ret;

      foreach (object childObj in pict.Elements())
      {
        if (childObj is DocumentFormat.OpenXml.Vml.Shape)
        {
          ret = _SubstitutionOfImage_vShape(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Vml.Shape)childObj);
        }
        else if (childObj is DocumentFormat.OpenXml.Vml.Group)
        {
          ret = _SubstitutionOfImage_vGroup(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Vml.Group)childObj);
        }
        if (ChkFlag != -99 && ret == 1)
          break;
      }
      return ret;
    }

    /// <summary>
    /// 画像の置き換え処理(DrawingMLグループ図形 / DrawingMLワードプロセッシンググループ図形 専用)
    /// </summary>
    /// <param name="ImageName">置き換え画像の指定用の文字列  ※ChkFlagで使用方法が変わります</param>
    /// <param name="FilePath">置き換え画像ファイルのパス</param>
    /// <param name="Type">0:そのまま置換/1:画像サイズチェックのみ/2:置き換え画像のアスペクト比を置き換え前の画像に合わせる</param>
    /// <param name="ChkFlag">画像を判別するチェックフラグ　1:指定番の画像/2:図形ID・名前がパラメータに渡した文字列と一致する画像/3:代替テキストがパラメータに渡した文字列と一致する画像/4:指定番の画像/-99:置き換え対象IDの参照数の確認</param>
    /// <param name="SerialNo">指定番の画像の置き換え</param>
    /// <param name="pict">参照元のオブジェクト</param>
    /// <param name="OutoffsetX">置き換え前のLeft</param>
    /// <param name="OutoffsetY">置き換え前のTop</param>
    /// <param name="OutWidth">置き換え前の幅</param>
    /// <param name="OutHeight">置き換え前の高さ</param>
    /// <param name="DpId">親要素の図形ID(-1:なし)</param>
    /// <returns>診断結果(0:置き換えなし / 1:置き換えあり)</returns>
    private static int _SubstitutionOfImage_picPicture(string ImageName, string FilePath, int Type, int ChkFlag, int SerialNo, DocumentFormat.OpenXml.Drawing.Pictures.Picture pict, ref double OutoffsetX, ref double OutoffsetY, ref double OutWidth, ref double OutHeight, Int32 DpId = -1)
    {
      // Handles a DrawingML picture. It takes the relationship ID from the blip and decides from
      // ChkFlag whether this picture is the target; on a match, _SubstitutionOfImage_Image adds
      // the new image and the blip is repointed. The Out parameters report the transform box
      // before replacement, updated to the fitted box when Type 2 succeeds.
      int ret = 0;
      if (1 <= ChkFlag && ChkFlag <= 4 && m_SubstitutionOfImageflg == true) return 1;   // 既に置き換えているのでスルーへ
      if (ChkFlag == -99 && m_SubstitutionOfImageCnt >= 2) return 1;   // 画像が2個以上置き換えされてて置き換え対象IDが未定なのでスルーへ
      if (pict == null)
        return ret;

      // 画像要素
      DocumentFormat.OpenXml.Drawing.Pictures.BlipFill picBlipFill = pict.Elements<DocumentFormat.OpenXml.Drawing.Pictures.BlipFill>().FirstOrDefault();
      if (picBlipFill != null)
      {
        double offsetX = 0.0d;
        double offsetY = 0.0d;
        double width = 0.0d;
        double height = 0.0d;
        string ChkIDstr = "";

        DocumentFormat.OpenXml.Drawing.Blip blip = picBlipFill.Elements<DocumentFormat.OpenXml.Drawing.Blip>().FirstOrDefault();
        if (blip != null)
        {
          DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties nvpicPr = pict.Elements<DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties>().FirstOrDefault();
          if (nvpicPr != null)
          {
            // Both nvPicPr and its cNvPr must exist; a picture without them is neither matched nor
            // counted.
            DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties cNvPr = nvpicPr.NonVisualDrawingProperties;
            if (cNvPr != null)
            {

              // A DpId other than -1 means an enclosing inline or anchor already matched its name
              // or description, so modes 2 and 3 take this picture without comparing its own
              // properties.
              if (DpId != -1)
              {
                switch (ChkFlag)
                {
                  case -99:
                    if (m_SubstitutionOfImageID == (string)blip.Embed)
                    {
                      m_SubstitutionOfImageCnt++;
                      return 1;
                    }
                    break;
                  case 1:
                  case 4:
                    m_SubstitutionOfImageCnt++;
                    if (SerialNo == m_SubstitutionOfImageCnt)
                    {
                      ChkIDstr = (string)blip.Embed;
                    }
                    break;
                  case 2:
                  case 3:
                    ChkIDstr = (string)blip.Embed;
                    break;
                }
              }
              else
              {
                // Without a parent match, mode 2 compares the picture's own name and mode 3 its
                // description with ImageName through CompareTo.
                switch (ChkFlag)
                {
                  case -99:
                    if (m_SubstitutionOfImageID == (string)blip.Embed)
                    {
                      m_SubstitutionOfImageCnt++;
                      return 1;
                    }
                    break;
                  case 2:
                    if ((cNvPr.Name != null) &&
                        (ImageName.CompareTo((string)cNvPr.Name) == 0))
                    {
                      ChkIDstr = (string)blip.Embed;
                    }
                    break;
                  case 3:
                    if ((cNvPr.Description != null) &&
                        (ImageName.CompareTo((string)cNvPr.Description) == 0))
                    {
                      ChkIDstr = (string)blip.Embed;
                    }
                    break;
                  case 1:
                  case 4:
                    m_SubstitutionOfImageCnt++;
                    if (SerialNo == m_SubstitutionOfImageCnt)
                    {
                      ChkIDstr = (string)blip.Embed;
                    }
                    break;
                }
              }

              if (ChkIDstr.Length > 0)
              {
                // Type 2 needs the current transform, so in this mode a picture without spPr or
                // xfrm is not replaced and returns 0.
                if (Type == 2)
                {
                  DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties shapeProp = pict.Elements<DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties>().FirstOrDefault();
                  if (shapeProp != null)
                  {
                    DocumentFormat.OpenXml.Drawing.Transform2D xform = shapeProp.Elements<DocumentFormat.OpenXml.Drawing.Transform2D>().FirstOrDefault();
                    if (xform != null)
                    {
                      // サイズ指定
                      if (xform.Offset != null)
                      {
                        // Offsets and extents are EMU values from a:off and a:ext; a missing
                        // element leaves its pair at 0.
                        offsetX = xform.Offset.X.Value;
                        offsetY = xform.Offset.Y.Value;
                      }
                      if (xform.Extents != null)
                      {
                        width = xform.Extents.Cx.Value;
                        height = xform.Extents.Cy.Value;
                      }
                      OutoffsetX = offsetX;
                      OutoffsetY = offsetY;
                      OutWidth = width;
                      OutHeight = height;
                      // ret is set as soon as the transform is read, so the caller also receives 1
                      // and the old box when _SubstitutionOfImage_Image returns 0.
                      ret = 1;

                      if (_SubstitutionOfImage_Image(FilePath, Type, ChkFlag, ref ChkIDstr, ref offsetX, ref offsetY, ref width, ref height) == 1)
                      {
                        blip.Embed.Value = ChkIDstr;
                        // Writes the centred position back as whole EMU, truncating any fraction.
                        if ((xform.Offset != null) && (Type == 2))
                        {
                          xform.Offset.X.Value = (Int64)System.Math.Truncate(offsetX);
                          xform.Offset.Y.Value = (Int64)System.Math.Truncate(offsetY);
                        }
                        OutoffsetX = offsetX;
                        OutoffsetY = offsetY;
                        // The fitted size is written only when both values are non-zero, so a
                        // picture whose extents were 0 keeps them.
                        if ((xform.Extents != null) && (width != 0.0d) && (height != 0.0d))
                        {
                          xform.Extents.Cx.Value = (Int64)System.Math.Truncate(width);
                          xform.Extents.Cy.Value = (Int64)System.Math.Truncate(height);
                          OutWidth = width;
                          OutHeight = height;
                        }
                        ret = 1;
                      }
                    }
                  }
                }
                else
                {
                  // Types 0 and 1 only repoint the blip; position and size stay as they were.
                  if (_SubstitutionOfImage_Image(FilePath, Type, ChkFlag, ref ChkIDstr, ref offsetX, ref offsetY, ref width, ref height) == 1)
                  {
                    blip.Embed.Value = ChkIDstr;
                    ret = 1;
                  }
                }
              }
            }
          }
        }
      }
      return ret;
    }

    /// <summary>
    /// 画像の置き換え処理(DrawingMLグループ図形専用)
    /// </summary>
    /// <param name="ImageName">置き換え画像の指定用の文字列  ※ChkFlagで使用方法が変わります</param>
    /// <param name="FilePath">置き換え画像ファイルのパス</param>
    /// <param name="Type">0:そのまま置換/1:画像サイズチェックのみ/2:置き換え画像のアスペクト比を置き換え前の画像に合わせる</param>
    /// <param name="ChkFlag">画像を判別するチェックフラグ　1:指定番の画像/2:図形ID・名前がパラメータに渡した文字列と一致する画像/3:代替テキストがパラメータに渡した文字列と一致する画像/4:指定番の画像/-99:置き換え対象IDの参照数の確認</param>
    /// <param name="SerialNo">指定番の画像の置き換え</param>
    /// <param name="grpSp">参照元のオブジェクト</param>
    /// <param name="OutoffsetX">置き換え前のLeft</param>
    /// <param name="OutoffsetY">置き換え前のTop</param>
    /// <param name="OutWidth">置き換え前の幅</param>
    /// <param name="OutHeight">置き換え前の高さ</param>
    /// <returns>診断結果(0:置き換えなし / 1:置き換えあり)</returns>
    private static int _SubstitutionOfImage_wpgGroupShape(string ImageName, string FilePath, int Type, int ChkFlag, int SerialNo, DocumentFormat.OpenXml.Office2010.Word.DrawingGroup.GroupShape grpSp, ref double OutoffsetX, ref double OutoffsetY, ref double OutWidth, ref double OutHeight)
    {
      // Recurses into a DrawingML group shape's pictures and nested group shapes, merging the
      // boxes that children report into rect. It returns 0 when no child reported 1; otherwise it
      // returns 1 with zero offsets.
      int ret = 0;
      if (1 <= ChkFlag && ChkFlag <= 4 && m_SubstitutionOfImageflg == true) return 1;   // 既に置き換えているのでスルーへ
      if (ChkFlag == -99 && m_SubstitutionOfImageCnt >= 2) return 1;   // 画像が2個以上置き換えされてて置き換え対象IDが未定なのでスルーへ
      if (grpSp == null)
        return ret;

      // rect has meaning only after the first child reports 1; flag stays true until then and
      // stands for 'nothing found'.
      double[] rect = new double[4];
      bool flag = true;
      foreach (object childObj in grpSp.Elements())
      {
        if (childObj is DocumentFormat.OpenXml.Drawing.Pictures.Picture)
        {
          double offsetX = 0.0d;
          double offsetY = 0.0d;
          double width = 0.0d;
          double height = 0.0d;
          if (_SubstitutionOfImage_picPicture(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Drawing.Pictures.Picture)childObj, ref offsetX, ref offsetY, ref width, ref height) == 1)
          {
            _SubstitutionOfImage_SetRect(offsetX, offsetY, width, height, ref rect, flag);
            flag = false;
          }
        }
        else if (childObj is DocumentFormat.OpenXml.Office2010.Word.DrawingGroup.GroupShape)
        {
          double offsetX = 0.0d;
          double offsetY = 0.0d;
          double width = 0.0d;
          double height = 0.0d;
          if (_SubstitutionOfImage_wpgGroupShape(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Office2010.Word.DrawingGroup.GroupShape)childObj, ref offsetX, ref offsetY, ref width, ref height) == 1)
          {
            _SubstitutionOfImage_SetRect(offsetX, offsetY, width, height, ref rect, flag);
            flag = false;
          }
        }
        // Outside mode -99 the first child that reports 1 ends the loop; mode -99 visits every
        // child.
        if (ChkFlag != -99 && flag != true)
          break;
      }
      if (flag)
        return ret;

      OutoffsetX = OutoffsetY = OutWidth = OutHeight = 0.0d;
      // For Type 2 the group's own extents are set to the union box size: a single child box at
      // (100, 200) of 300 × 150 gives rect [100, 200, 400, 350] and extents 300 × 150; zero sizes
      // are not written.
      if (Type == 2)
      {
        DocumentFormat.OpenXml.Office2010.Word.DrawingGroup.GroupShapeProperties grpSpPr = grpSp.Elements<DocumentFormat.OpenXml.Office2010.Word.DrawingGroup.GroupShapeProperties>().FirstOrDefault();
        if (grpSpPr != null)
        {
          DocumentFormat.OpenXml.Drawing.TransformGroup transformGroup = grpSpPr.Elements<DocumentFormat.OpenXml.Drawing.TransformGroup>().FirstOrDefault();
          OutWidth = rect[2 /*ecx*/] - rect[0 /*scx*/];
          OutHeight = rect[3 /*ecy*/] - rect[1 /*scy*/];
          if (transformGroup != null)
          {
            if ((transformGroup.Extents != null) && (OutWidth != 0.0d) && (OutHeight != 0.0d))
            {
              transformGroup.Extents.Cx.Value = (Int64)System.Math.Truncate(OutWidth);
              transformGroup.Extents.Cy.Value = (Int64)System.Math.Truncate(OutHeight);
            }
          }
        }
      }

      ret = 1;

      return ret;
    }

    /// <summary>
    /// 画像の置き換え処理(DrawingMLワードプロセッシンググループ図形専用)
    /// </summary>
    /// <param name="ImageName">置き換え画像の指定用の文字列  ※ChkFlagで使用方法が変わります</param>
    /// <param name="FilePath">置き換え画像ファイルのパス</param>
    /// <param name="Type">0:そのまま置換/1:画像サイズチェックのみ/2:置き換え画像のアスペクト比を置き換え前の画像に合わせる</param>
    /// <param name="ChkFlag">画像を判別するチェックフラグ　1:指定番の画像/2:図形ID・名前がパラメータに渡した文字列と一致する画像/3:代替テキストがパラメータに渡した文字列と一致する画像/4:指定番の画像/-99:置き換え対象IDの参照数の確認</param>
    /// <param name="SerialNo">指定番の画像の置き換え</param>
    /// <param name="wpgroup">参照元のオブジェクト</param>
    /// <param name="OutoffsetX">置き換え前のLeft</param>
    /// <param name="OutoffsetY">置き換え前のTop</param>
    /// <param name="OutWidth">置き換え前の幅</param>
    /// <param name="OutHeight">置き換え前の高さ</param>
    /// <returns>診断結果(0:置き換えなし / 1:置き換えあり)</returns>
    private static int _SubstitutionOfImage_wpgWordprocessingGroup(string ImageName, string FilePath, int Type, int ChkFlag, int SerialNo, DocumentFormat.OpenXml.Office2010.Word.DrawingGroup.WordprocessingGroup wpgroup, ref double OutoffsetX, ref double OutoffsetY, ref double OutWidth, ref double OutHeight)
    {
      // Same traversal as _SubstitutionOfImage_wpgGroupShape for a wpg group, but for Type 2 it
      // only reports values and writes nothing to the group's transform.
      int ret = 0;
      if (1 <= ChkFlag && ChkFlag <= 4 && m_SubstitutionOfImageflg == true) return 1;   // 既に置き換えているのでスルーへ
      if (ChkFlag == -99 && m_SubstitutionOfImageCnt >= 2) return 1;   // 画像が2個以上置き換えされてて置き換え対象IDが未定なのでスルーへ
      if (wpgroup == null)
        return ret;

      double[] rect = new double[4];
      bool flag = true;
      foreach (object childObj in wpgroup.Elements())
      {
        double offsetX = 0.0d;
        double offsetY = 0.0d;
        double width = 0.0d;
        double height = 0.0d;
        if (childObj is DocumentFormat.OpenXml.Drawing.Pictures.Picture)
        {
          if (_SubstitutionOfImage_picPicture(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Drawing.Pictures.Picture)childObj, ref offsetX, ref offsetY, ref width, ref height) == 1)
          {
            _SubstitutionOfImage_SetRect(offsetX, offsetY, width, height, ref rect, flag);
            flag = false;
          }
        }
        else if (childObj is DocumentFormat.OpenXml.Office2010.Word.DrawingGroup.GroupShape)
        {
          if (_SubstitutionOfImage_wpgGroupShape(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Office2010.Word.DrawingGroup.GroupShape)childObj, ref offsetX, ref offsetY, ref width, ref height) == 1)
          {
            _SubstitutionOfImage_SetRect(offsetX, offsetY, width, height, ref rect, flag);
            flag = false;
          }
        }
        if (ChkFlag != -99 && flag != true)
          break;
      }
      if (flag)
        return ret;

      OutoffsetX = OutoffsetY = OutWidth = OutHeight = 0.0d;
      if (Type == 2)
      {
        DocumentFormat.OpenXml.Office2010.Word.DrawingGroup.GroupShapeProperties grpSpPr = wpgroup.Elements<DocumentFormat.OpenXml.Office2010.Word.DrawingGroup.GroupShapeProperties>().FirstOrDefault();
        if (grpSpPr != null)
        {
          DocumentFormat.OpenXml.Drawing.TransformGroup transformGroup = grpSpPr.Elements<DocumentFormat.OpenXml.Drawing.TransformGroup>().FirstOrDefault();
          if (transformGroup != null)
          {
            if (transformGroup.Offset != null)
            {
              // Reports the group's existing offset, not the position of the union box.
              OutoffsetX = transformGroup.Offset.X.Value;
              OutoffsetY = transformGroup.Offset.Y.Value;
            }
          }
          OutWidth = rect[2 /*ecx*/] - rect[0 /*scx*/];
          OutHeight = rect[3 /*ecy*/] - rect[1 /*scy*/];
          if (transformGroup != null)
          {
            if ((transformGroup.Extents != null) && (OutWidth != 0.0d) && (OutHeight != 0.0d))
            {
              // When the transform has extents and the union box is non-zero, the group's existing
              // extents replace the union size in the report.
              OutWidth = transformGroup.Extents.Cx.Value;
              OutHeight = transformGroup.Extents.Cy.Value;
            }
          }
        }
      }

      ret = 1;
      return ret;
    }

    /// <summary>
    /// 画像の置き換え処理(DrawingML Canvasを含むドローイング図形専用)
    /// </summary>
    /// <param name="ImageName">置き換え画像の指定用の文字列  ※ChkFlagで使用方法が変わります</param>
    /// <param name="FilePath">置き換え画像ファイルのパス</param>
    /// <param name="Type">0:そのまま置換/1:画像サイズチェックのみ/2:置き換え画像のアスペクト比を置き換え前の画像に合わせる</param>
    /// <param name="ChkFlag">画像を判別するチェックフラグ　1:指定番の画像/2:図形ID・名前がパラメータに渡した文字列と一致する画像/3:代替テキストがパラメータに渡した文字列と一致する画像/4:指定番の画像/-99:置き換え対象IDの参照数の確認</param>
    /// <param name="SerialNo">指定番の画像の置き換え</param>
    /// <param name="wpcnvs">参照元のオブジェクト</param>
    /// <param name="OutoffsetX">置き換え前のLeft</param>
    /// <param name="OutoffsetY">置き換え前のTop</param>
    /// <param name="OutWidth">置き換え前の幅</param>
    /// <param name="OutHeight">置き換え前の高さ</param>
    /// <returns>診断結果(0:置き換えなし / 1:置き換えあり)</returns>
    private static int _SubstitutionOfImage_wpcWordprocessingCanvas(string ImageName, string FilePath, int Type, int ChkFlag, int SerialNo, DocumentFormat.OpenXml.Office2010.Word.DrawingCanvas.WordprocessingCanvas wpcnvs, ref double OutoffsetX, ref double OutoffsetY, ref double OutWidth, ref double OutHeight)
    {
      // Walks a drawing canvas's pictures and groups, stopping at the first child that reports 1
      // outside mode -99. It returns 1 with all Out values zero, so no box from the canvas reaches
      // the caller.
      int ret = 0;
      if (1 <= ChkFlag && ChkFlag <= 4 && m_SubstitutionOfImageflg == true) return 1;   // 既に置き換えているのでスルーへ
      if (ChkFlag == -99 && m_SubstitutionOfImageCnt >= 2) return 1;   // 画像が2個以上置き換えされてて置き換え対象IDが未定なのでスルーへ
      if (wpcnvs == null)
        return ret;

      double[] rect = new double[4];
      bool flag = true;
      foreach (object childObj in wpcnvs.Elements())
      {
        double offsetX = 0.0d;
        double offsetY = 0.0d;
        double width = 0.0d;
        double height = 0.0d;
        if (childObj is DocumentFormat.OpenXml.Drawing.Pictures.Picture)
        {
          if (_SubstitutionOfImage_picPicture(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Drawing.Pictures.Picture)childObj, ref offsetX, ref offsetY, ref width, ref height) == 1)
          {
            _SubstitutionOfImage_SetRect(offsetX, offsetY, width, height, ref rect, flag);
            flag = false;
          }
        }
        else if (childObj is DocumentFormat.OpenXml.Office2010.Word.DrawingGroup.WordprocessingGroup)
        {
          if (_SubstitutionOfImage_wpgWordprocessingGroup(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Office2010.Word.DrawingGroup.WordprocessingGroup)childObj, ref offsetX, ref offsetY, ref width, ref height) == 1)
          {
            _SubstitutionOfImage_SetRect(offsetX, offsetY, width, height, ref rect, flag);
            flag = false;
          }
        }
        if (ChkFlag != -99 && flag != true)
          break;
      }
      if (flag)
        return ret;

      OutoffsetX = OutoffsetY = OutWidth = OutHeight = 0.0d;
      ret = 1;

      return ret;
    }

    /// <summary>
    /// 画像の置き換え処理("a:graphic"専用)
    /// </summary>
    /// <param name="ImageName">置き換え画像の指定用の文字列  ※ChkFlagで使用方法が変わります</param>
    /// <param name="FilePath">置き換え画像ファイルのパス</param>
    /// <param name="Type">0:そのまま置換/1:画像サイズチェックのみ/2:置き換え画像のアスペクト比を置き換え前の画像に合わせる</param>
    /// <param name="ChkFlag">画像を判別するチェックフラグ　1:指定番の画像/2:図形ID・名前がパラメータに渡した文字列と一致する画像/3:代替テキストがパラメータに渡した文字列と一致する画像/4:指定番の画像/-99:置き換え対象IDの参照数の確認</param>
    /// <param name="SerialNo">指定番の画像の置き換え</param>
    /// <param name="graphic">参照元のオブジェクト</param>
    /// <param name="OutoffsetX">置き換え前のLeft</param>
    /// <param name="OutoffsetY">置き換え前のTop</param>
    /// <param name="OutWidth">置き換え前の幅</param>
    /// <param name="OutHeight">置き換え前の高さ</param>
    /// <param name="DpId">親要素の図形ID(-1:なし)</param>
    /// <returns>診断結果(0:置き換えなし / 1:置き換えあり)</returns>
    private static int _SubstitutionOfImage_AGraphic(string ImageName, string FilePath, int Type, int ChkFlag, int SerialNo, DocumentFormat.OpenXml.Drawing.Graphic graphic, ref double OutoffsetX, ref double OutoffsetY, ref double OutWidth, ref double OutHeight, Int32 DpId = -1)
    {
      // Dispatches the children of each graphicData under a graphic to the handler for their kind
      // and merges the reported boxes. DpId is forwarded only to direct pictures, telling them
      // that the enclosing inline or anchor already matched. For Type above 1 the Out size is the
      // union box size, and the Out offsets are zero.
      int ret = 0;
      if (1 <= ChkFlag && ChkFlag <= 4 && m_SubstitutionOfImageflg == true) return 1;   // 既に置き換えているのでスルーへ
      if (ChkFlag == -99 && m_SubstitutionOfImageCnt >= 2) return 1;   // 画像が2個以上置き換えされてて置き換え対象IDが未定なのでスルーへ
      if (graphic == null)
        return ret;

      double[] rect = new double[4];
      bool flag = true;
      foreach (DocumentFormat.OpenXml.Drawing.GraphicData graphicData in graphic.Elements<DocumentFormat.OpenXml.Drawing.GraphicData>())
      {
        foreach (object childObj in graphicData.Elements())
        {
          double offsetX = 0.0d;
          double offsetY = 0.0d;
          double width = 0.0d;
          double height = 0.0d;
          if (childObj is DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline)
          {
            if (_SubstitutionOfImage_wpInline(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline)childObj, ref offsetX, ref offsetY, ref width, ref height) == 1)
            {
              _SubstitutionOfImage_SetRect(offsetX, offsetY, width, height, ref rect, flag);
              flag = false;
            }
          }
          else if (childObj is DocumentFormat.OpenXml.Drawing.Wordprocessing.Anchor)
          {
            if (_SubstitutionOfImage_wpAnchor(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Drawing.Wordprocessing.Anchor)childObj, ref offsetX, ref offsetY, ref width, ref height) == 1)
            {
              _SubstitutionOfImage_SetRect(offsetX, offsetY, width, height, ref rect, flag);
              flag = false;
            }
          }
          else if (childObj is DocumentFormat.OpenXml.Drawing.Pictures.Picture)
          {
            if (_SubstitutionOfImage_picPicture(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Drawing.Pictures.Picture)childObj, ref offsetX, ref offsetY, ref width, ref height, DpId) == 1)
            {
              _SubstitutionOfImage_SetRect(offsetX, offsetY, width, height, ref rect, flag);
              flag = false;
            }
          }
          else if (childObj is DocumentFormat.OpenXml.Office2010.Word.DrawingGroup.WordprocessingGroup)
          {
            if (_SubstitutionOfImage_wpgWordprocessingGroup(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Office2010.Word.DrawingGroup.WordprocessingGroup)childObj, ref offsetX, ref offsetY, ref width, ref height) == 1)
            {
              _SubstitutionOfImage_SetRect(offsetX, offsetY, width, height, ref rect, flag);
              flag = false;
            }
          }
          else if (childObj is DocumentFormat.OpenXml.Office2010.Word.DrawingCanvas.WordprocessingCanvas)
          {
            if (_SubstitutionOfImage_wpcWordprocessingCanvas(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Office2010.Word.DrawingCanvas.WordprocessingCanvas)childObj, ref offsetX, ref offsetY, ref width, ref height) == 1)
            {
              _SubstitutionOfImage_SetRect(offsetX, offsetY, width, height, ref rect, flag);
              flag = false;
            }
          }
          else if (childObj is DocumentFormat.OpenXml.Vml.Group)
          {
            if (_SubstitutionOfImage_vGroup(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Vml.Group)childObj) == 1)
            {
              // A VML group reports no box, so only the found flag is set.
              flag = false;
            }
          }
          // Outside mode -99 the first child that reports 1 ends the inner loop, and the outer
          // loop then runs on only through the early guards.
          if (ChkFlag != -99 && flag != true)
            break;
        }
      }
      if (flag)
        return ret;

      OutoffsetX = OutoffsetY = OutWidth = OutHeight = 0.0d;
      if (Type > 1)
      {
        OutWidth = rect[2 /*ecx*/] - rect[0 /*scx*/];
        OutHeight = rect[3 /*ecy*/] - rect[1 /*scy*/];
      }

      ret = 1;
      return ret;
    }

    /// <summary>
    /// 画像の置き換え処理("wp:inline"専用)
    /// </summary>
    /// <param name="ImageName">置き換え画像の指定用の文字列  ※ChkFlagで使用方法が変わります</param>
    /// <param name="FilePath">置き換え画像ファイルのパス</param>
    /// <param name="Type">0:そのまま置換/1:画像サイズチェックのみ/2:置き換え画像のアスペクト比を置き換え前の画像に合わせる</param>
    /// <param name="ChkFlag">画像を判別するチェックフラグ　1:指定番の画像/2:図形ID・名前がパラメータに渡した文字列と一致する画像/3:代替テキストがパラメータに渡した文字列と一致する画像/4:指定番の画像/-99:置き換え対象IDの参照数の確認</param>
    /// <param name="SerialNo">指定番の画像の置き換え</param>
    /// <param name="inline">参照元のオブジェクト</param>
    /// <param name="OutoffsetX">置き換え前のLeft</param>
    /// <param name="OutoffsetY">置き換え前のTop</param>
    /// <param name="OutWidth">置き換え前の幅</param>
    /// <param name="OutHeight">置き換え前の高さ</param>
    /// <returns>診断結果(0:置き換えなし / 1:置き換えあり)</returns>
    private static int _SubstitutionOfImage_wpInline(string ImageName, string FilePath, int Type, int ChkFlag, int SerialNo, DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline inline, ref double OutoffsetX, ref double OutoffsetY, ref double OutWidth, ref double OutHeight)
    {
      // Matches an inline drawing through its docPr: modes 1, 4 and -99 take the first docPr
      // without a test, mode 2 compares its name and mode 3 its description with ImageName. On a
      // match, its graphics are searched with the docPr id as DpId, so the picture inside needs no
      // name of its own.
      int ret = 0;
      if (1 <= ChkFlag && ChkFlag <= 4 && m_SubstitutionOfImageflg == true) return 1;   // 既に置き換えているのでスルーへ
      if (ChkFlag == -99 && m_SubstitutionOfImageCnt >= 2) return 1;   // 画像が2個以上置き換えされてて置き換え対象IDが未定なのでスルーへ
      if (inline == null)
        return ret;

      double offsetX = 0.0d;
      double offsetY = 0.0d;
      double width = 0.0d;
      double height = 0.0d;
      int targetIDValue = -1;
      double[] rect = new double[4];
      bool flag = true;
      bool findObject = false;
      foreach (DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties item in inline.Elements<DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties>())
      {
        switch (ChkFlag)
        {
          case 1:
          case 4:
          case -99:
            // The unsigned id is cast to int; in the shown handlers, DpId is used only in the test
            // against -1.
            targetIDValue = (int)item.Id.Value;
            findObject = true;
            break;
          case 2:
            if ((item.Name != null) && (ImageName.CompareTo((string)item.Name) == 0))
            {
              targetIDValue = (int)item.Id.Value;
              findObject = true;
            }
            break;
          case 3:
            if ((item.Description != null) && (ImageName.CompareTo((string)item.Description) == 0))
            {
              targetIDValue = (int)item.Id.Value;
              findObject = true;
            }
            break;
        }
        if (findObject)
          break;
      }

      // When no docPr matched, the graphics are not visited and 0 is returned.
      if (findObject)
      {
        foreach (DocumentFormat.OpenXml.Drawing.Graphic item2 in inline.Elements<DocumentFormat.OpenXml.Drawing.Graphic>())
        {
          offsetX = offsetY = width = height = 0.0d;
          // The first graphic that reports 1 ends the search.
          if (_SubstitutionOfImage_AGraphic(ImageName, FilePath, Type, ChkFlag, SerialNo, item2, ref offsetX, ref offsetY, ref width, ref height, targetIDValue) == 1)
          {
            _SubstitutionOfImage_SetRect(offsetX, offsetY, width, height, ref rect, flag);
            flag = false;
            break;
          }
        }
      }

      // 置き換えなし
      if (flag)
        return ret;

      // The inline's own extent is not changed here, and all Out values are returned as zero.
      OutoffsetX = OutoffsetY = OutWidth = OutHeight = 0.0d;
      ret = 1;
      return ret;
    }

    /// <summary>
    /// 画像の置き換え処理("wp:anchor"専用)
    /// </summary>
    /// <param name="ImageName">置き換え画像の指定用の文字列  ※ChkFlagで使用方法が変わります</param>
    /// <param name="FilePath">置き換え画像ファイルのパス</param>
    /// <param name="Type">0:そのまま置換/1:画像サイズチェックのみ/2:置き換え画像のアスペクト比を置き換え前の画像に合わせる</param>
    /// <param name="ChkFlag">画像を判別するチェックフラグ　1:指定番の画像/2:図形ID・名前がパラメータに渡した文字列と一致する画像/3:代替テキストがパラメータに渡した文字列と一致する画像/4:指定番の画像/-99:置き換え対象IDの参照数の確認</param>
    /// <param name="SerialNo">指定番の画像の置き換え</param>
    /// <param name="anchor">参照元のオブジェクト</param>
    /// <param name="OutoffsetX">置き換え前のLeft</param>
    /// <param name="OutoffsetY">置き換え前のTop</param>
    /// <param name="OutWidth">置き換え前の幅</param>
    /// <param name="OutHeight">置き換え前の高さ</param>
    /// <param name="bSizeflg">矩形内の画像のサイズと座標を全部置き換えるときはfalse(単体)/trueを渡す(グループ)</param>
    /// <returns>診断結果(0:置き換えなし / 1:置き換えあり)</returns>
    private static int _SubstitutionOfImage_wpAnchor(string ImageName, string FilePath, int Type, int ChkFlag, int SerialNo, DocumentFormat.OpenXml.Drawing.Wordprocessing.Anchor anchor, ref double OutoffsetX, ref double OutoffsetY, ref double OutWidth, ref double OutHeight, bool bSizeflg = false)
    {
      // Matches a floating drawing through its docPr in the same way as
      // _SubstitutionOfImage_wpInline and searches its graphics. For Type 2 it can also resize the
      // anchor's extent and shift its position offsets.
      int ret = 0;
      if (1 <= ChkFlag && ChkFlag <= 4 && m_SubstitutionOfImageflg == true) return 1;   // 既に置き換えているのでスルーへ
      if (ChkFlag == -99 && m_SubstitutionOfImageCnt >= 2) return 1;   // 画像が2個以上置き換えされてて置き換え対象IDが未定なのでスルーへ
      if (anchor == null)
        return ret;

      int targetIDValue = -1;
      double offsetX = 0.0d;
      double offsetY = 0.0d;
      double width = 0.0d;
      double height = 0.0d;
      double[] rect = new double[4];
      bool flag = true;
      bool findObject = false;
      foreach (DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties item in anchor.Elements<DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties>())
      {
        switch (ChkFlag)
        {
          case 1:
          case 4:
          case -99:
            targetIDValue = (int)item.Id.Value;
            findObject = true;
            break;
          case 2:
            if ((item.Name != null) && (ImageName.CompareTo((string)item.Name) == 0))
            {
              targetIDValue = (int)item.Id.Value;
              findObject = true;
            }
            break;
          case 3:
            if ((item.Description != null) && (ImageName.CompareTo((string)item.Description) == 0))
            {
              targetIDValue = (int)item.Id.Value;
              findObject = true;
            }
            break;
        }
        if (findObject)
          break;
      }

      if (findObject)
      {
        foreach (DocumentFormat.OpenXml.Drawing.Graphic item2 in anchor.Elements<DocumentFormat.OpenXml.Drawing.Graphic>())
        {
          width = height = offsetY = offsetX = 0.0d;
          if (_SubstitutionOfImage_AGraphic(ImageName, FilePath, Type, ChkFlag, SerialNo, item2, ref offsetX, ref offsetY, ref width, ref height, targetIDValue) == 1)
          {
            _SubstitutionOfImage_SetRect(offsetX, offsetY, width, height, ref rect, flag);
            flag = false;
          }
          // The first graphic that reports 1 ends the search.
          if (flag != true)
            break;
        }
      }

      // 置き換えなし
      if (flag)
        return ret;

      OutoffsetX = OutoffsetY = OutWidth = OutHeight = 0.0d;
      if (Type == 2)
      {
        // 縮小含む画像サイズの置き換え
        if (bSizeflg)
        {
          // The extent is set to the truncated union box size only when bSizeflg is true, which is
          // how _SubstitutionOfImage_wDrawing calls this; _SubstitutionOfImage_AGraphic uses the
          // default false.
          OutWidth = rect[2 /*ecx*/] - rect[0 /*scx*/];
          OutHeight = rect[3 /*ecy*/] - rect[1 /*scy*/];
          if ((anchor.Extent != null) && (OutWidth != 0.0d) && (OutHeight != 0.0d))
          {
            anchor.Extent.Cx.Value = (Int64)System.Math.Truncate(OutWidth);
            anchor.Extent.Cy.Value = (Int64)System.Math.Truncate(OutHeight);
          }
        }

        // アスペクト比が変わっても画像の左上隅の位置変更
        Int64 offset = 0;
        // Position offsets are stored as text, so the truncated left edge of the union box is
        // added to the parsed horizontal offset and written back; 1000000 plus 250000 becomes
        // 1250000, which is also reported. A missing positionOffset leaves the position alone, and
        // a parse exception ends the call through the catch in _SubstitutionOfImage.
        OutoffsetX = rect[0 /*scx*/];
        if (anchor.HorizontalPosition?.PositionOffset != null)
        {
          offset = Int64.Parse(anchor.HorizontalPosition.PositionOffset.Text) + (Int64)System.Math.Truncate(OutoffsetX);
          anchor.HorizontalPosition.PositionOffset.Text = offset.ToString();
          OutoffsetX = offset;
        }
        OutoffsetY = rect[1 /*scy*/];
        if (anchor.VerticalPosition?.PositionOffset != null)
        {
          offset = Int64.Parse(anchor.VerticalPosition.PositionOffset.Text) + (Int64)System.Math.Truncate(OutoffsetY);
          anchor.VerticalPosition.PositionOffset.Text = offset.ToString();
          OutoffsetY = offset;
        }
      }

      ret = 1;
      return ret;
    }

    /// <summary>
    /// 画像の置き換え処理("w:drawing"専用)
    /// </summary>
    /// <param name="ImageName">置き換え画像の指定用の文字列  ※ChkFlagで使用方法が変わります</param>
    /// <param name="FilePath">置き換え画像ファイルのパス</param>
    /// <param name="Type">0:そのまま置換/1:画像サイズチェックのみ/2:置き換え画像のアスペクト比を置き換え前の画像に合わせる</param>
    /// <param name="ChkFlag">画像を判別するチェックフラグ　1:指定番の画像/2:図形ID・名前がパラメータに渡した文字列と一致する画像/3:代替テキストがパラメータに渡した文字列と一致する画像/4:指定番の画像/-99:置き換え対象IDの参照数の確認</param>
    /// <param name="SerialNo">指定番の画像の置き換え</param>
    /// <param name="drawing">参照元のオブジェクト</param>
    /// <returns>診断結果(0:置き換えなし / 1:置き換えあり)</returns>
    private static int _SubstitutionOfImage_wDrawing(string ImageName, string FilePath, int Type, int ChkFlag, int SerialNo, DocumentFormat.OpenXml.Wordprocessing.Drawing drawing)
    {
      // Sends each inline or anchor child of a w:drawing to its handler, passing bSizeflg true for
      // anchors; outside mode -99 the first child that reports 1 ends the loop.
      int ret = 0;
      if (1 <= ChkFlag && ChkFlag <= 4 && m_SubstitutionOfImageflg == true) return 1;   // 既に置き換えているのでスルーへ
      if (ChkFlag == -99 && m_SubstitutionOfImageCnt >= 2) return 1;   // 画像が2個以上置き換えされてて置き換え対象IDが未定なのでスルーへ
      if (drawing == null)
        return ret;

      double offsetX = 0.0d;
      double offsetY = 0.0d;
      double width = 0.0d;
      double height = 0.0d;

      foreach (object childObj in drawing.Elements())
      {
        offsetX = 0.0d;
        offsetY = 0.0d;
        width = 0.0d;
        height = 0.0d;

        if (childObj is DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline)
        {
          ret = _SubstitutionOfImage_wpInline(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline)childObj, ref offsetX, ref offsetY, ref width, ref height);
        }
        else if (childObj is DocumentFormat.OpenXml.Drawing.Wordprocessing.Anchor)
        {
          ret = _SubstitutionOfImage_wpAnchor(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Drawing.Wordprocessing.Anchor)childObj, ref offsetX, ref offsetY, ref width, ref height, true);
        }
        if (ChkFlag != -99 && ret == 1)
          break;
      }

      return ret;
    }

    /// <summary>
    /// 画像の置き換え処理("w:p"専用)
    /// </summary>
    /// <param name="ImageName">置き換え画像の指定用の文字列  ※ChkFlagで使用方法が変わります</param>
    /// <param name="FilePath">置き換え画像ファイルのパス</param>
    /// <param name="Type">0:そのまま置換/1:画像サイズチェックのみ/2:置き換え画像のアスペクト比を置き換え前の画像に合わせる</param>
    /// <param name="ChkFlag">画像を判別するチェックフラグ　1:指定番の画像/2:図形ID・名前がパラメータに渡した文字列と一致する画像/3:代替テキストがパラメータに渡した文字列と一致する画像/4:指定番の画像/-99:置き換え対象IDの参照数の確認</param>
    /// <param name="SerialNo">指定番の画像の置き換え</param>
    /// <param name="paragraph">参照元の段落</param>
    /// <returns>診断結果(0:置き換えなし / 1:置き換えあり)</returns>
    private static int _SubstitutionOfImage_wParagraph(string ImageName, string FilePath, int Type, int ChkFlag, int SerialNo, DocumentFormat.OpenXml.Wordprocessing.Paragraph paragraph)
    {
      // Looks at the direct children of each run for w:drawing and w:pict; runs inside hyperlinks
      // or other containers in the paragraph are not direct children and are not visited.
      int ret = 0;
      if (1 <= ChkFlag && ChkFlag <= 4 && m_SubstitutionOfImageflg == true) return 1;   // 既に置き換えているのでスルーへ
      if (ChkFlag == -99 && m_SubstitutionOfImageCnt >= 2) return 1;   // 画像が2個以上置き換えされてて置き換え対象IDが未定なのでスルーへ
      if (paragraph == null)
        return ret;

      foreach (DocumentFormat.OpenXml.Wordprocessing.Run run in paragraph.Elements<DocumentFormat.OpenXml.Wordprocessing.Run>())
      {
        foreach (object childObj in run.Elements())
        {
          if (childObj is DocumentFormat.OpenXml.Wordprocessing.Drawing)
          {
            ret = _SubstitutionOfImage_wDrawing(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Wordprocessing.Drawing)childObj);
          }
          else if (childObj is DocumentFormat.OpenXml.Wordprocessing.Picture)
          {
            ret = _SubstitutionOfImage_wPicture(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Wordprocessing.Picture)childObj);
          }
          if (ChkFlag != -99 && ret == 1)
            break;
        }
        // Outside mode -99 a result of 1 also stops the run loop, so the paragraph stops at the
        // first replacement or pass-through.
        if (ChkFlag != -99 && ret == 1)
          break;
      }
      return ret;
    }

    /// <summary>
    /// 画像の置き換え関数下請
    /// </summary>
    /// <param name="ImageName">置き換え画像の指定用の文字列  ※ChkFlagで使用方法が変わります</param>
    /// <param name="FilePath">置き換え画像ファイルのパス</param>
    /// <param name="Type">0:そのまま置換/1:画像サイズチェックのみ/2:置き換え画像のアスペクト比を置き換え前の画像に合わせる</param>
    /// <param name="ChkFlag">画像を判別するチェックフラグ　1:指定番の画像/2:図形ID・名前がパラメータに渡した文字列と一致する画像/3:代替テキストがパラメータに渡した文字列と一致する画像/4:指定番の画像/-99:置き換え対象IDの参照数の確認</param>
    /// <param name="SerialNo">指定番の画像の置き換え</param>
    /// <returns>診断結果(0:置き換えなし / 1:置き換えあり)</returns>
    private static int _SubstitutionOfImage(string ImageName, string FilePath, int Type, int ChkFlag, Int32 SerialNo)
    {
      // Shared driver for the public call and the nested -99 count. It walks the body's direct
      // paragraphs and the paragraphs directly inside cells of its direct tables, in order, and
      // saves the main document after a successful replacement. It returns 0 when nothing is open
      // or when ChkFlag is not 1 to 4 or -99.
      int ret = 0;

      if (m_Document == null || m_Body == null)
        return ret;

      if (((ChkFlag < 1) || (4 < ChkFlag)) &&
           (ChkFlag != -99))
        return ret;

      try
      {
        // In mode -99 each child overwrites ret, so _SubstitutionOfImage_Image reads
        // m_SubstitutionOfImageCnt rather than this result.
        foreach (object childObj in m_Body.Elements())
        {
          if (childObj is DocumentFormat.OpenXml.Wordprocessing.Paragraph)
          {
            ret = _SubstitutionOfImage_wParagraph(ImageName, FilePath, Type, ChkFlag, SerialNo, (DocumentFormat.OpenXml.Wordprocessing.Paragraph)childObj);
          }
          else if (childObj is DocumentFormat.OpenXml.Wordprocessing.Table)
          {
            // Tables are searched one level deep, through paragraphs directly inside cells; a
            // table nested in a cell is not entered.
            foreach (DocumentFormat.OpenXml.Wordprocessing.TableRow r in ((DocumentFormat.OpenXml.Wordprocessing.Table)childObj).Elements<DocumentFormat.OpenXml.Wordprocessing.TableRow>())
            {
              foreach (DocumentFormat.OpenXml.Wordprocessing.TableCell c in r.Elements<DocumentFormat.OpenXml.Wordprocessing.TableCell>())
              {
                foreach (DocumentFormat.OpenXml.Wordprocessing.Paragraph p in c.Elements<DocumentFormat.OpenXml.Wordprocessing.Paragraph>())
                {
                  ret = _SubstitutionOfImage_wParagraph(ImageName, FilePath, Type, ChkFlag, SerialNo, p);
                  if (ChkFlag != -99 && ret == 1)
                    break;
                }
                if (ChkFlag != -99 && ret == 1)
                  break;
              }
              if (ChkFlag != -99 && ret == 1)
                break;
            }
          }
          if (ChkFlag != -99 && ret == 1)
            break;
        }
        // Only a real replacement saves; the nested -99 walk and calls that found nothing leave
        // the saved XML as it was.
        if (ChkFlag != -99 && ret == 1)
          m_MainDocumentPart.Document.Save();
      }
      catch
      {
        // Any exception in the walk, including file, parse and package errors from the helpers,
        // ends the call with 0; changes made before the exception stay in memory and are not saved
        // here.
        ret = 0;
      }

      return ret;
    }

    /// <summary>
    /// 距離単位の変換
    /// </summary>
    /// <param name="srcType">変換元の単位</param>
    /// <param name="srcVal">変換元の値</param>
    /// <param name="dstType">変換先の単位</param>
    /// <param name="dstVal">変換先の値</param>
    /// <param name="dpi">px変換時の解像度</param>
    /// <returns>(0:失敗/1:成功)</returns>
    private static int _UnitConversionOfLength(eLenUnits srcType, double srcVal, eLenUnits dstType, ref double dstVal, double dpi = 96.0d)
    {
      // Converts through EMU: 914400 per inch, 12700 per point, and pixels at dpi, which defaults
      // to 96. For example, 2.54 cm gives 914400 EMU and then 96 px. Equal units copy the value,
      // and 0 is returned for px with a zero dpi or for an unlisted unit.
      if (srcType == dstType)
      {
        dstVal = srcVal;
        return 1;
      }

      double baseVal = 0.0d;
      double pxVal = dpi;
      switch (srcType)
      {
        // Metric units go through inches, with 0.0254 m, 2.54 cm or 25.4 mm per inch.
        case eLenUnits.m: baseVal = (srcVal / 0.0254) * 914400.0d; break;
        case eLenUnits.cm: baseVal = (srcVal / 2.54) * 914400.0d; break;
        case eLenUnits.mm: baseVal = (srcVal / 25.4) * 914400.0d; break;
        case eLenUnits.inch: baseVal = (srcVal) * 914400.0d; break;
        case eLenUnits.pt: baseVal = (srcVal) * 12700.0d; break;
        case eLenUnits.px:
          // A zero dpi cannot convert pixels, so 0 is returned and dstVal is left as it was.
          if (pxVal == 0.0d)
          {
            return 0;
          }
          else
            baseVal = (srcVal / pxVal) * 914400.0d;
          break;
        case eLenUnits.emu: baseVal = srcVal; break;
        default:
          return 0;
      }

      switch (dstType)
      {
        case eLenUnits.m: dstVal = (baseVal / 914400.0d) * 0.0254; break;
        case eLenUnits.cm: dstVal = (baseVal / 914400.0d) * 2.54; break;
        case eLenUnits.mm: dstVal = (baseVal / 914400.0d) * 25.4; break;
        case eLenUnits.inch: dstVal = (baseVal / 914400.0d); break;
        case eLenUnits.pt: dstVal = (baseVal / 12700.0d); break;
        // Pixels are inches times dpi, so 914400 EMU at 96 dpi gives 96 px.
        case eLenUnits.px:
          if (pxVal == 0.0d)
          {
            return 0;
          }
          else
            baseVal = (baseVal / 914400.0d) * pxVal;
          dstVal = baseVal;
          break;
        case eLenUnits.emu: dstVal = baseVal; break;
        default:
          return 0;
      }

      return 1;
    }

    /// <summary>
    /// 単位
    /// </summary>
    private enum eLenUnits
    {
      m,
      cm,
      mm,
      inch,
      pt,
      px,
      /// <summary>
      /// EMU, the DrawingML length unit of 914400 per inch, which _SubstitutionOfImage_Image and
      /// the style parsing use as the common unit.
      /// </summary>
      emu
    }
  }
}
